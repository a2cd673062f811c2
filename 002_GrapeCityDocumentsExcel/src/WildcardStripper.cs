/*
 * Removes each unquoted '*' together with the character after it, and copies backslash escapes and
 * double-quoted text through unchanged. So 0*-0 becomes 00, while "*" and \* are kept.
 */
namespace GrapeCity.Documents.Excel
{
    internal static class WildcardStripper
    {
        public static string StripWildcards(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            if (!input.Contains("*"))
            {
                return input;
            }

            // The input is returned unchanged when its last char is '*' or '\' and is either the
            // only char or not preceded by a backslash.
            char last = input[input.Length - 1];
            if (last == '*' || last == '\\')
            {
                if (input.Length == 1)
                {
                    return input;
                }
                if (input[input.Length - 2] != '\\')
                {
                    return input;
                }
            }

            var builder = StringBuilderPool.Alloc(16);
            bool isquting = false;
            for (int i = 0; i < input.Length; i++)
            {
                char iterate = input[i];
                if (iterate == '\"')
                {
                    builder.Append(iterate);
                    isquting = !isquting;
                    continue;
                }

                if (iterate == '\\')
                {
                    builder.Append(iterate);
                    // The escaped char is copied even if it is '*' or a quote, so it neither
                    // toggles quoting nor gets stripped.
                    i++;
                    if (i < input.Length)
                    {
                        builder.Append(input[i]);
                    }

                    continue;
                }

                if (iterate == '*')
                {
                    if (isquting)
                    {
                        builder.Append(iterate);
                    }
                    else
                    {
                        // Skipping one extra index drops the char that follows the '*' as well.
                        i++;
                    }

                    continue;
                }

                builder.Append(iterate);
            }

            return StringBuilderPool.ReturnAndFree(builder);
        }
    }
}
