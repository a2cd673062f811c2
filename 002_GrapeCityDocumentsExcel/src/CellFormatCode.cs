
/*
 * Works out what the spreadsheet CELL function reports for a number format code. The format is
 * split into sections at semicolons that stand outside quotes and brackets, and the second section
 * is checked for a colour name. The first section is reduced to its bare placeholders and date
 * letters, noting currency signs and literal parentheses along the way. BaseCode classifies that
 * bare text and counts its decimals, and Analyze appends the "-" and "()" flags. All the work
 * happens once in the constructor, and the properties are read-only afterwards.
 */
using System.Text;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The CELL function's reading of a number format code: whether negative numbers are shown in a colour
    /// (CELL("color")), whether positive or all numbers are shown in parentheses (CELL("parentheses")), and the
    /// short code CELL("format") gives: "G" General (and fractions, texts), "F0".."F9" fixed, ",0".. with
    /// thousands separators, "C0".. currency, "P0".. percent, "S0".. scientific, "D1".."D9" dates and times,
    /// with "-" appended when negatives are coloured and "()" when positives are in parentheses.
    /// </summary>
    internal sealed class CellFormatCode
    {
        /// <summary>
        /// Null when no culture or no number format is given. An empty symbol is treated the same,
        /// and then only a $ or a [$...] bracket in the format marks it as currency.
        /// </summary>
        private readonly string currencySymbol;

        /// <summary>
        /// A null format is read as the empty format, which ends as code "G" with both flags false.
        /// </summary>
        public CellFormatCode(string numberFormat, FormatContext culture)
        {
            this.currencySymbol = culture?.NumberFormat?.CurrencySymbol;
            this.Analyze(numberFormat ?? string.Empty);
        }

        /// <summary>Negative numbers are shown in a colour (the second section names one): CELL("color") is 1.</summary>
        public bool IsNegativeColored { get; private set; }

        /// <summary>Positive (or all) numbers are shown in parentheses: CELL("parentheses") is 1.</summary>
        public bool HasParentheses { get; private set; }

        /// <summary>The CELL("format") code.</summary>
        public string Code { get; private set; }

        public bool g => this.IsNegativeColored;

        public bool h => this.HasParentheses;

        public string i => this.Code;

        private void Analyze(string format)
        {
            // SplitSections always returns at least one entry, so sections[0] exists even for an
            // empty format.
            string[] sections = SplitSections(format);
            string first = sections[0];
            // Only the second (negative) section sets the colour flag, so "[Blue]0" leaves it
            // false. Example: "0.00;[Red]-0.00" sets it and gives "F2-".
            if (sections.Length > 1 && HasColor(sections[1]))
            {
                this.IsNegativeColored = true;
            }

            // Parentheses come from the first section only. "(#,##0)" gives ",0()".
            // "#,##0_);(#,##0)" gives ",0", because the first section's ")" follows an underscore
            // and the "(" stands in the second section.
            string plain = Plain(first, out bool currency, out bool parentheses);
            this.HasParentheses = parentheses;
            // The culture's symbol counts as currency only when it stands among the first
            // section's literal texts. Example: with symbol "€", "#,##0.00 €" keeps "€" as a
            // literal. Plain turns the section into "#,##0.00€", and the result is "C2".
            string code = BaseCode(plain, currency || (this.currencySymbol != null && this.currencySymbol.Length > 0 && Literals(first).Contains(this.currencySymbol)));
            // The flags are appended in this order, so both together give for example "C2-()".
            if (this.IsNegativeColored)
            {
                code += "-";
            }
            if (this.HasParentheses)
            {
                code += "()";
            }
            this.Code = code;
        }

        /// <summary>
        /// The checks run in a fixed order: empty, General or text first, then date and time
        /// letters, then fractions, then the decimal count with scientific, percent, currency,
        /// thousands and fixed in that order.
        /// </summary>
        private static string BaseCode(string plain, bool currency)
        {
            string lower = plain.ToLowerInvariant();
            if (lower.Trim().Length == 0 || lower.Trim() == "general" || lower.Trim() == "@")
            {
                return "G";
            }

            bool hasDay = lower.IndexOf('d') >= 0;
            bool hasYear = lower.IndexOf('y') >= 0;
            bool hasHour = lower.IndexOf('h') >= 0;
            bool hasSecond = lower.IndexOf('s') >= 0;
            bool hasAmPm = lower.Contains("am/pm") || lower.Contains("a/p");
            // An "m" is a month only beside a day or a year, or when no hour or second letter is
            // present; otherwise it is minutes. Example: "h:mm" has no month, while "mmm" alone
            // has one.
            bool hasMonth = lower.IndexOf('m') >= 0 && (hasDay || hasYear || (!hasHour && !hasSecond));
            // A lone month counts as a date only when no digit placeholder is present, so a stray
            // "m" beside "0.00" does not make a date.
            if (hasDay || hasYear || hasHour || hasSecond || (hasMonth && lower.IndexOfAny(new[] { '0', '#', '?' }) < 0))
            {
                // Precedence reads hasDay || hasYear || (hasMonth && !hasHour). Traces: "m/d/yyyy"
                // gives D4, "d-mmm-yy" gives D1, "d-mmm" gives D2, "mmm-yy" gives D3 and "mm/dd"
                // gives D5. A date with an hour, such as "m/d/yyyy h:mm", gives D4.
                if (hasDay || hasYear || hasMonth && !hasHour)
                {
                    bool monthName = lower.Contains("mmm");
                    if (hasHour)
                    {
                        return "D4";
                    }
                    if (hasDay && hasYear)
                    {
                        return monthName ? "D1" : "D4";
                    }
                    if (hasDay)
                    {
                        return monthName ? "D2" : "D5";
                    }
                    if (hasYear)
                    {
                        return "D3";
                    }
                    return "D4";
                }
                // Pure times: "h:mm:ss AM/PM" gives D6 and "h:mm AM/PM" gives D7. "[h]:mm:ss"
                // gives D8 and "h:mm" gives D9.
                if (hasAmPm)
                {
                    return hasSecond ? "D6" : "D7";
                }
                return hasSecond ? "D8" : "D9";
            }

            // A slash outside a date marks a fraction such as "# ?/?", which is reported as
            // General.
            if (lower.IndexOf('/') >= 0)
            {
                return "G";
            }

            // Counts the placeholders after the first point, passing over commas and stopping at
            // any other character. "0.00%" gives 2, and "0.00," gives 2. "0.0E+00" gives 1,
            // because Plain has dropped the "+" and the "e" stops the count.
            int decimals = 0;
            int point = lower.IndexOf('.');
            if (point >= 0)
            {
                for (int k = point + 1; k < lower.Length; k++)
                {
                    char c = lower[k];
                    if (c == '0' || c == '#' || c == '?')
                    {
                        decimals++;
                    }
                    else if (c != ',')
                    {
                        break;
                    }
                }
            }
            // The code holds one digit, so 12 decimals are reported as 9.
            if (decimals > 9)
            {
                decimals = 9;
            }

            // An "e" left once date letters are ruled out marks scientific notation: "0.00E+00"
            // gives "S2".
            if (lower.IndexOf('e') >= 0)
            {
                return "S" + decimals;
            }
            if (lower.IndexOf('%') >= 0)
            {
                return "P" + decimals;
            }
            if (currency)
            {
                return "C" + decimals;
            }
            if (HasThousands(lower))
            {
                return "," + decimals;
            }
            return "F" + decimals;
        }

        /// <summary>A comma between digit placeholders (not a trailing scaling comma).</summary>
        private static bool HasThousands(string lower)
        {
            // Starts at index 1 and stops before the last character, so both neighbours always
            // exist. "#,##0" is caught at index 1. "0," and "0,," have no placeholder after the
            // comma and do not count.
            for (int k = 1; k < lower.Length - 1; k++)
            {
                if (lower[k] == ',' && IsDigitPlaceholder(lower[k - 1]) && IsDigitPlaceholder(lower[k + 1]))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsDigitPlaceholder(char c) => c == '0' || c == '#' || c == '?';

        /// <summary>
        /// The section without its quoted texts, escaped characters, fills, paddings and brackets; tells whether
        /// it holds a currency sign ($ or a [$sign-locale] bracket) and literal parentheses.
        /// </summary>
        private static string Plain(string section, out bool currency, out bool parentheses)
        {
            currency = false;
            parentheses = false;
            StringBuilder text = new StringBuilder();
            for (int k = 0; k < section.Length; k++)
            {
                char c = section[k];
                switch (c)
                {
                    // Quoted text is dropped from the result but still searched, so a quoted "("
                    // sets parentheses and a quoted "$" sets currency. An unclosed quote swallows
                    // the rest of the section.
                    case '"':
                        int close = section.IndexOf('"', k + 1);
                        string quoted = close < 0 ? section.Substring(k + 1) : section.Substring(k + 1, close - k - 1);
                        if (quoted.IndexOf('$') >= 0)
                        {
                            currency = true;
                        }
                        if (quoted.IndexOf('(') >= 0)
                        {
                            parentheses = true;
                        }
                        k = close < 0 ? section.Length : close;
                        break;
                    // A backslash escapes, an underscore pads and an asterisk repeats the next
                    // character. That character is skipped with them, so "_)" leaves no ")"
                    // behind. Only an escaped $ or ( sets a flag.
                    case '\\':
                    case '_':
                    case '*':
                        if (k + 1 < section.Length)
                        {
                            if (c == '\\' && section[k + 1] == '$')
                            {
                                currency = true;
                            }
                            if (c == '\\' && section[k + 1] == '(')
                            {
                                parentheses = true;
                            }
                            k++;
                        }
                        break;
                    // Brackets are dropped: [$...] marks currency, and colours and conditions
                    // vanish. An elapsed-time part is kept as one letter, so "[h]:mm" still reads
                    // as a time. An unclosed bracket ends the section.
                    case '[':
                        int end = section.IndexOf(']', k + 1);
                        string inner = end < 0 ? section.Substring(k + 1) : section.Substring(k + 1, end - k - 1);
                        if (inner.StartsWith("$"))
                        {
                            currency = true;
                        }
                        else if (inner.Length > 0 && (inner[0] == 'h' || inner[0] == 'H' || inner[0] == 'm' || inner[0] == 'M' || inner[0] == 's' || inner[0] == 'S') && inner.Trim(inner[0]).Length == 0)
                        {
                            // an elapsed time ([h], [mm], [ss]) stays a time part
                            text.Append(char.ToLowerInvariant(inner[0]));
                        }
                        k = end < 0 ? section.Length : end;
                        break;
                    case '$':
                        currency = true;
                        break;
                    case '(':
                        parentheses = true;
                        break;
                    // Signs, closing parentheses and spaces are left out. Every other character
                    // goes through unchanged, including placeholders, points, commas, letters and
                    // "%".
                    case ')':
                    case '-':
                    case '+':
                    case ' ':
                        break;
                    default:
                        text.Append(c);
                        break;
                }
            }
            return text.ToString();
        }

        /// <summary>The quoted and escaped literal texts of a section (where a culture's currency sign may stand).</summary>
        private static string Literals(string section)
        {
            StringBuilder text = new StringBuilder();
            for (int k = 0; k < section.Length; k++)
            {
                char c = section[k];
                if (c == '"')
                {
                    int close = section.IndexOf('"', k + 1);
                    text.Append(close < 0 ? section.Substring(k + 1) : section.Substring(k + 1, close - k - 1));
                    k = close < 0 ? section.Length : close;
                }
                else if (c == '\\' && k + 1 < section.Length)
                {
                    text.Append(section[k + 1]);
                    k++;
                }
                else if (c == '[')
                {
                    int end = section.IndexOf(']', k + 1);
                    k = end < 0 ? section.Length : end;
                }
                else if (!char.IsLetterOrDigit(c) && "#?.,%;@_* ()+-/:".IndexOf(c) < 0)
                {
                    text.Append(c);
                }
            }
            return text.ToString();
        }

        /// <summary>A section names a colour: [Red], [Blue], ..., [Color n].</summary>
        private static bool HasColor(string section)
        {
            // Checks each [...] in turn, and the first closed bracket holding one of the eight
            // colour names decides. A name starting with "color" also counts; case is ignored and
            // spaces are trimmed. An unclosed bracket ends the search with false.
            int k = 0;
            while ((k = section.IndexOf('[', k)) >= 0)
            {
                int end = section.IndexOf(']', k + 1);
                if (end < 0)
                {
                    return false;
                }
                string inner = section.Substring(k + 1, end - k - 1).Trim().ToLowerInvariant();
                switch (inner)
                {
                    case "black":
                    case "blue":
                    case "cyan":
                    case "green":
                    case "magenta":
                    case "red":
                    case "white":
                    case "yellow":
                        return true;
                }
                if (inner.StartsWith("color"))
                {
                    return true;
                }
                k = end + 1;
            }
            return false;
        }

        /// <summary>The sections of a format code split at the semicolons outside quotes and brackets.</summary>
        private static string[] SplitSections(string format)
        {
            System.Collections.Generic.List<string> sections = new System.Collections.Generic.List<string>();
            int start = 0;
            bool quoted = false;
            bool bracket = false;
            for (int k = 0; k < format.Length; k++)
            {
                char c = format[k];
                // A backslash outside quotes skips the next character, so an escaped ";" does not
                // split.
                if (c == '\\' && !quoted)
                {
                    k++;
                }
                else if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (!quoted && c == '[')
                {
                    bracket = true;
                }
                else if (!quoted && c == ']')
                {
                    bracket = false;
                }
                else if (!quoted && !bracket && c == ';')
                {
                    sections.Add(format.Substring(start, k - start));
                    start = k + 1;
                }
            }
            // The tail after the last semicolon is always added. So "0;-0;;@" gives four sections
            // with an empty third, and a format ending in ";" gets an empty last section.
            sections.Add(start <= format.Length ? format.Substring(start) : string.Empty);
            return sections.ToArray();
        }
    }
}
