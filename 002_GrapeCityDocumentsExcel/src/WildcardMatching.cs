using System.Text;
using System.Text.RegularExpressions;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The criteria functions' wildcards (COUNTIF, SUMIF, MATCH, a filter's text condition): '*'
    /// any run of characters, '?' any one character, '~' before '*', '?' or '~' that character
    /// itself.
    /// </summary>
    internal static class WildcardHelper
    {
        /// <summary>The text holds a wildcard ('*' or '?' not escaped by '~'), so it is matched as a pattern.</summary>
        public static bool HasWildcard(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '~')
                {
                    i++;
                }
                else if (c == '*' || c == '?')
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>The wildcard pattern as a regular expression (everything but the wildcards literal).</summary>
        internal static string ToRegex(string pattern)
        {
            StringBuilder result = new StringBuilder(pattern.Length + 8);
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                if (c == '~' && i + 1 < pattern.Length && (pattern[i + 1] == '*' || pattern[i + 1] == '?' || pattern[i + 1] == '~'))
                {
                    result.Append(Regex.Escape(pattern[++i].ToString()));
                }
                else if (c == '*')
                {
                    result.Append(".*");
                }
                else if (c == '?')
                {
                    result.Append('.');
                }
                else
                {
                    result.Append(Regex.Escape(c.ToString()));
                }
            }
            return result.ToString();
        }
    }

    /// <summary>Text matched against a wildcard pattern (WildcardHelper's syntax).</summary>
    internal static class TextMatcher
    {
        /// <summary>
        /// Whether the text matches the pattern: ignoring case unless caseSensitive (in the
        /// invariant culture, as the plain comparison beside it), the whole text when matchWhole
        /// else anywhere in it, with multiline '^'/'$' line anchors when multiline. A null text is
        /// empty.
        /// </summary>
        public static bool IsMatch(string text, string pattern, bool caseSensitive, bool matchWhole, bool multiline, FormatContext culture)
        {
            string expression = WildcardHelper.ToRegex(pattern ?? string.Empty);
            if (matchWhole)
            {
                expression = "^(?:" + expression + ")$";
            }
            RegexOptions options = RegexOptions.CultureInvariant | RegexOptions.Singleline;
            if (!caseSensitive)
            {
                options |= RegexOptions.IgnoreCase;
            }
            if (multiline)
            {
                options |= RegexOptions.Multiline;
            }
            return Regex.IsMatch(text ?? string.Empty, expression, options);
        }
    }
}
