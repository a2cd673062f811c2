/*
 * Turns a numeric picture of up to three ';'-separated sections into sign-dependent formatting.
 * The constructor normalises the raw text (leading whitespace dropped, a double-quoted expression
 * cut at its closing quote and allowed spaces, otherwise trailing whitespace dropped), then
 * TraverseAndParse splits it outside single quotes into positive, negative and zero sections via
 * SectionBuilder. Format picks the section for the value and hands it with the culture to a fresh
 * NumberFormatter, so faults inside a section surface only when a value selecting it is formatted.
 */
using System;

namespace GrapeCity.Documents.Fields
{
    //
    // The implementation here is based on https://support.office.com/ja-jp/article/%e3%83%a6%e3%83%bc%e3%82%b6%e3%83%bc%e8%a8%ad%e5%ae%9a%e3%81%ae%e3%82%b5%e3%83%b3%e3%83%97%e3%83%ab%e3%83%87%e3%83%bc%e3%82%bf%e3%83%95%e3%82%a9%e3%83%bc%e3%83%9e%e3%83%83%e3%83%88%e3%81%ae%e6%95%b0%e5%80%a4-0f5cfa24-e2b1-44ac-8fbb-2fd5c53c5f79
    //
    /// <summary>
    ///     Represents a general purpose formatting expression parser
    /// </summary>
    internal class NumberFormat
    {
        //
        // Properties
        //
        private string _plusStr;
        /// <summary>
        /// These stay null when the expression has fewer sections; _plusStr is always set once
        /// parsing ends, so SelectExpressionFor can fall back to it.
        /// </summary>
        private string _minusStr;
        private string _nilStr;

        /// <summary>
        /// The culture used to format the values
        /// </summary>
        private readonly System.Globalization.CultureInfo _culture;

        /// <summary>
        /// Indicates whether the original expression was enclosed in double quotes, which allows spaces
        /// </summary>
        private bool _canUseOtherColorsThanBlack;

        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="raw"></param>
        /// <param name="culture"></param>
        public NumberFormat(string raw, System.Globalization.CultureInfo culture)
        {
            // Parsing only splits text and never reads the culture; it is passed to
            // NumberFormatter on each Format call.
            _culture = culture;
            Parse(raw);
        }

        /// <summary>
        /// Applies the parsed formatting expression and returns the corresponding string representation
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string Format(double value)
        {
            // Each call builds and parses a new NumberFormatter for the chosen section, so a
            // section the formatter rejects, or a value above 1e50, throws ArgumentException here.
            var provider = new NumberFormatter(SelectExpressionFor(value), _culture);
            var res = provider.Format(value);
            return res;
        }

        /// <summary>
        /// Picks the section by sign with the positive one as fallback; -0.0 equals 0 and takes the
        /// zero section, and NaN fails both tests and takes the positive one. With "0;(0);-", 5, -5
        /// and 0 use "0", "(0)" and "-".
        /// </summary>
        private string SelectExpressionFor(double value)
        {
            string used;

            // order matters here
            if (value == 0)
            {
                used = _nilStr ?? _plusStr;
            }
            else
            if (value < 0)
            {
                used = _minusStr ?? _plusStr;
            }
            else
            {
                used = _plusStr;
            }

            return used;
        }

        private void Parse(string raw)
        {
            _canUseOtherColorsThanBlack = CheckQuotationMarkAndLeadingSpaces(ref raw);
            TraverseAndParse(raw);
        }

        /// <summary>
        /// Splits on ';' outside single quotes and keeps the quote characters in each section for
        /// NumberFormatter. After the third section the scan stops, so in "0;-0;z;more" the text
        /// "more" is ignored.
        /// </summary>
        private void TraverseAndParse(string raw)
        {
            var state = ParseState.Normal;
            var multiProvider = new SectionBuilder();
            System.Text.StringBuilder temporaryBank = new System.Text.StringBuilder();

            var rawLength = raw.Length;
            bool mustEnd = false;
            for (int i = 0; i < rawLength; i++)
            {
                var c = raw[i];

                switch (state)
                {
                    case ParseState.Normal:
                        switch (c)
                        {
                            case '\'':
                                // Inside single quotes ';' and spaces are kept without splitting
                                // or throwing.
                                state = ParseState.InQuotes;
                                temporaryBank.Append(c);
                                break;
                            case ';':
                                mustEnd = !multiProvider.AddSection(temporaryBank.ToString());
                                temporaryBank.Clear();
                                break;
                            case ' ':
                                // Unquoted spaces are accepted only when the expression opened
                                // with a double quote, so 0 kg throws while "0 kg" in double
                                // quotes is accepted.
                                if (!_canUseOtherColorsThanBlack)
                                {
                                    throw new ArgumentException(FieldMessages.FieldFormatSpaceRestricted);
                                }

                                temporaryBank.Append(c);
                                break;
                            default:
                                temporaryBank.Append(c);
                                break;
                        }

                        break;
                    case ParseState.InQuotes:
                        if (c == '\'')
                        {
                            state = ParseState.Normal;
                        }

                        temporaryBank.Append(c);
                        break;
                }

                if (mustEnd)
                {
                    break;
                }
            }

            // remaining bank
            if (state == ParseState.InQuotes)
            {
                throw new ArgumentException(FieldMessages.FieldFormatUnmatchedQuote);
            }

            // The text after the last ';' becomes the next section: "0" alone fills only the
            // positive section, and "0;" adds an empty negative section that negative values then
            // use instead of the positive one.
            if (!mustEnd)
            {
                multiProvider.AddSection(temporaryBank.ToString());
            }

            _plusStr = multiProvider.PositivePattern;
            _minusStr = multiProvider.NegativePattern;
            _nilStr = multiProvider.ZeroPattern;
        }


        /// <summary>
        /// Returns true if the expression starts with a double quotation.
        /// </summary>
        /// <param name="raw"></param>
        /// <returns></returns>
        private static bool CheckQuotationMarkAndLeadingSpaces(ref string raw)
        {
            // Leading whitespace never matters, so "  0" parses like "0"; an empty or
            // all-whitespace expression throws.
            var whiteSpaceRemoved = raw.TrimStart();
            if (whiteSpaceRemoved.Length == 0)
            {
                throw new ArgumentException(FieldMessages.FieldFormatNoArgument);
            }

            var whiteSpaceRemovedAtHead = whiteSpaceRemoved;
            if (whiteSpaceRemoved.StartsWith("\""))
            {
                // only a double quotation
                if (whiteSpaceRemoved.Length == 1)
                {
                    raw = " ";
                }

                raw = RemoveEscapedStrWithDoubleQuotes(whiteSpaceRemoved.Substring(1));
                return true;
            }

            // Unquoted expressions also lose trailing whitespace, while inner spaces reach
            // TraverseAndParse, which throws on them.
            raw = whiteSpaceRemovedAtHead.TrimEnd();
            return false;
        }

        /// <summary>
        /// Checks the text after the opening double quote and drops the closing one. A backslash
        /// escapes the next character, so an escaped quote stays as content; an unescaped quote
        /// ends the region and only spaces may follow. Backslashes stay in the result for
        /// NumberFormatter to interpret. Example: 0.0 kg" followed by two spaces becomes 0.0 kg,
        /// and text with no closing quote comes back unchanged.
        /// </summary>
        private static string RemoveEscapedStrWithDoubleQuotes(string str)
        {
            bool escapeMode = false;
            bool endTentatively = false;
            foreach (var c in str)
            {
                if (endTentatively && c != ' ')
                {
                    // Any non-space after the closing quote, as in 0" x, throws.
                    throw new ArgumentException(FieldMessages.FieldFormatExceedQuotedRegion);
                }

                if (c == '"')
                {
                    if (escapeMode)
                    {
                        escapeMode = false;
                        continue;
                    }

                    endTentatively = true;
                    continue;
                }

                if (c == '\\')
                {
                    // Toggling lets a doubled backslash cancel itself, so the character after the
                    // pair is not escaped.
                    escapeMode = !escapeMode;
                    continue;
                }

                // otherwise
                if (escapeMode)
                {
                    escapeMode = false;
                }
            }

            if (endTentatively)
            {
                str = str.TrimEnd();
                return str.Substring(0, str.Length - 1);
            }

            return str;
        }

        private enum ParseState
        {
            Normal,
            InQuotes
        }
    }
}
