/*
 * Parses a number format code once into sections of tokens and then renders values through them.
 * The constructor splits the code on unprotected semicolons and tokenizes each section. It then
 * relabels m runs as minutes where hours or seconds are adjacent, and derives the digit counts,
 * scale, grouping and exponent or slash position a section needs. At format time Choose picks a
 * number's section by sign or by [condition], and the value goes to FormatDate, FormatFraction,
 * FormatNumeric or the General path; text goes through TextSection. Sections never change after
 * construction; the FormatContext supplies separators and month and day names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A number format code parsed into its sections and laid out on values: the text a cell shows
    /// for a number, a date, a text or a logical value under a format such as "#,##0.00",
    /// "0.0%", "yyyy-mm-dd h:mm AM/PM", "[Red]-0;0" or "@". Up to four sections separated by
    /// semicolons apply to positive numbers, negative numbers, zero and text (or, with
    /// [condition] prefixes, to the values meeting the conditions). Format characters follow the
    /// spreadsheet's rules: 0 # ? digit placeholders, . decimal point, , thousands separator (or
    /// thousands scaling after the last digit), % percent, E+ E- exponent, ?/? fractions, y m d h s
    /// date and time parts, AM/PM, [h] [m] [s] elapsed time, @ the text, "..." and \x literals,
    /// _x a space as wide as x, *x a fill (shown once), [Red] and the other colour names, and
    /// [$sym-lcid] currency symbols. The output uses the culture's decimal and group separators
    /// and its month and day names.
    /// </summary>
    internal sealed class NumberFormatEngine
    {
        /// <summary>
        /// Some kinds are rewritten after tokenizing (Month to Minute, Thousands, DecimalPoint or
        /// placeholders to Literal), so a token's kind is final only once ParseSection returns.
        /// </summary>
        private enum TokenKind
        {
            Literal,
            Digit0,
            DigitSharp,
            DigitQuestion,
            DecimalPoint,
            Thousands,
            Percent,
            Exponent,
            Slash,
            Text,
            General,
            Year,
            Month,
            Day,
            Hour,
            Minute,
            Second,
            FractionSecond,
            AmPm,
            ElapsedHour,
            ElapsedMinute,
            ElapsedSecond,
        }

        /// <summary>
        /// Text holds a literal's characters, the exponent's E+ or E- as written, or the AM/PM
        /// spelling; Count holds the run length of a date letter, of elapsed-time letters, or of
        /// the zeros after a seconds point.
        /// </summary>
        private sealed class Token
        {
            public TokenKind Kind;
            public string Text;
            public int Count;
        }

        /// <summary>
        /// IntegerDigits and FractionDigits count placeholders before and after the point,
        /// excluding those after the exponent and all placeholders in a fraction section. Scale is
        /// the power of ten applied before rounding (+2 per %, -3 per trailing comma).
        /// ExponentIndex and SlashIndex hold the first such token, or -1.
        /// </summary>
        private sealed class Section
        {
            public readonly List<Token> Tokens = new List<Token>();
            public ColorName? Color;
            public string ConditionOperator;
            public double ConditionValue;
            public bool IsDate;
            public bool IsText;
            public bool IsGeneral;
            public bool HasNumber;
            public bool Hour12;
            public bool Grouping;
            public int Scale;
            public int IntegerDigits;
            public int FractionDigits;
            public bool HasDecimalPoint;
            public int ExponentIndex = -1;
            public int SlashIndex = -1;
        }

        /// <summary>
        /// Kept in the order written: without conditions index 0 serves positives and the default,
        /// 1 negatives, 2 zero, and 3 text.
        /// </summary>
        private readonly List<Section> sections = new List<Section>();

        private readonly FormatContext context;

        /// <summary>
        /// True when any section carries a [condition]; this switches Choose from sign-based to
        /// condition-based selection.
        /// </summary>
        private readonly bool hasConditions;

        /// <summary>
        /// A null context falls back to the invariant one and a null code to an empty string;
        /// SplitSections always yields at least one piece, so an empty code still gives one
        /// section.
        /// </summary>
        public NumberFormatEngine(string formatCode, FormatContext context)
        {
            this.context = context ?? FormatContext.Invariant;
            Code = formatCode ?? string.Empty;
            foreach (string part in SplitSections(Code))
            {
                Section section = ParseSection(part);
                hasConditions |= section.ConditionOperator != null;
                sections.Add(section);
            }
            if (sections.Count == 0)
                sections.Add(ParseSection("General"));
        }

        /// <summary>The format code.</summary>
        public string Code { get; }

        /// <summary>Whether a section gives a colour.</summary>
        public bool HasColor
        {
            get
            {
                // True if any section names a colour, not only the section a particular value
                // would pick.
                foreach (Section section in sections)
                {
                    if (section.Color.HasValue)
                        return true;
                }
                return false;
            }
        }

        /// <summary>Whether the format shows numbers as dates or times (its first section does).</summary>
        public bool IsDateTime => sections[0].IsDate;

        /// <summary>Whether the section a number falls in shows it as a date or a time.</summary>
        public bool IsDateFor(double value) => Choose(value, out _).IsDate;

        /// <summary>Whether the first section shows a date (year, month or day), not a time alone.</summary>
        public bool HasDateParts
        {
            get
            {
                // Only the first section is examined, so a time-only code such as h:mm gives
                // false.
                foreach (Token t in sections[0].Tokens)
                {
                    if (t.Kind == TokenKind.Year || t.Kind == TokenKind.Month || t.Kind == TokenKind.Day)
                        return true;
                }
                return false;
            }
        }

        /// <summary>Whether the format is the text format (@ alone).</summary>
        public bool IsText => sections.Count == 1 && sections[0].IsText && !sections[0].HasNumber;

        /// <summary>Whether the format is General.</summary>
        public bool IsGeneral => sections.Count == 1 && sections[0].IsGeneral && sections[0].Tokens.Count == 1;

        /// <summary>
        /// A context without number format info falls back to the invariant culture's separators.
        /// </summary>
        private NumberFormatInfo NumberInfo => context.NumberFormat ?? CultureInfo.InvariantCulture.NumberFormat;

        private DateTimeFormatInfo DateInfo => context.ch?.DateTimeFormat ?? CultureInfo.InvariantCulture.DateTimeFormat;

        #region Parsing

        /// <summary>
        /// Splits on semicolons outside double quotes, outside [...] and not escaped, so 0";"0;-0
        /// gives the two sections 0";"0 and -0. The last piece is yielded even when empty, so a
        /// trailing semicolon adds an empty final section.
        /// </summary>
        private static IEnumerable<string> SplitSections(string code)
        {
            var current = new StringBuilder();
            bool quoted = false;
            bool bracket = false;
            for (int i = 0; i < code.Length; i++)
            {
                char c = code[i];
                // An escaped character is copied with its backslash and skipped over, so \;
                // neither splits nor \" toggles quoting.
                if (!quoted && !bracket && c == '\\' && i + 1 < code.Length)
                {
                    current.Append(c).Append(code[++i]);
                    continue;
                }
                // A quote inside brackets does not toggle quoting, and a bracket inside quotes
                // does not open one, so each protects the other's contents.
                if (c == '"' && !bracket)
                    quoted = !quoted;
                else if (c == '[' && !quoted)
                    bracket = true;
                else if (c == ']' && !quoted)
                    bracket = false;
                if (c == ';' && !quoted && !bracket)
                {
                    yield return current.ToString();
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            yield return current.ToString();
        }

        /// <summary>
        /// Case-insensitive, so general, am/pm and a/p match as well.
        /// </summary>
        private static bool StartsWith(string s, int i, string value)
        {
            return string.Compare(s, i, value, 0, value.Length, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Counts characters from i equal to c ignoring case; c must be lower case, e.g.
        /// Run("yyyy-mm", 0, 'y') is 4.
        /// </summary>
        private static int Run(string s, int i, char c)
        {
            int n = 0;
            while (i + n < s.Length && char.ToLowerInvariant(s[i + n]) == c)
                n++;
            return n;
        }

        /// <summary>
        /// Walks the section once, left to right. The branch order matters: quotes, backslash, _
        /// and * consume their next character before anything else can read it. General, AM/PM and
        /// A/P are matched whole before their letters could become literals or date parts. E+ or E-
        /// is taken as an exponent before a lone e can mean a year.
        /// </summary>
        private Section ParseSection(string part)
        {
            var section = new Section();
            var tokens = section.Tokens;
            int i = 0;
            while (i < part.Length)
            {
                char c = part[i];
                char lower = char.ToLowerInvariant(c);
                if (c == '"')
                {
                    // A missing closing quote takes the rest of the section as literal text.
                    int end = part.IndexOf('"', i + 1);
                    if (end < 0)
                        end = part.Length;
                    AddLiteral(tokens, part.Substring(i + 1, end - i - 1));
                    i = end + 1;
                }
                else if (c == '\\' && i + 1 < part.Length)
                {
                    AddLiteral(tokens, part[i + 1].ToString());
                    i += 2;
                }
                else if (c == '_' && i + 1 < part.Length)
                {
                    // _x reserves the width of x; as text it becomes one space and x itself is
                    // dropped.
                    AddLiteral(tokens, " ");
                    i += 2;
                }
                else if (c == '*' && i + 1 < part.Length)
                {
                    // A fill repeats its character across the cell's free width; as plain text the
                    // character stands once.
                    AddLiteral(tokens, part[i + 1].ToString());
                    i += 2;
                }
                else if (c == '[')
                {
                    // An unclosed bracket takes the rest of the section as its content.
                    int end = part.IndexOf(']', i + 1);
                    if (end < 0)
                        end = part.Length;
                    ParseBracket(section, part.Substring(i + 1, end - i - 1));
                    i = end + 1;
                }
                else if (StartsWith(part, i, "General"))
                {
                    tokens.Add(new Token { Kind = TokenKind.General });
                    section.IsGeneral = true;
                    section.HasNumber = true;
                    // General also sets HasNumber, so Choose and FormatNumber treat the section as
                    // numeric.
                    i += 7;
                }
                else if (StartsWith(part, i, "AM/PM"))
                {
                    tokens.Add(new Token { Kind = TokenKind.AmPm, Text = part.Substring(i, 5) });
                    section.Hour12 = true;
                    section.IsDate = true;
                    i += 5;
                }
                else if (StartsWith(part, i, "A/P"))
                {
                    tokens.Add(new Token { Kind = TokenKind.AmPm, Text = part.Substring(i, 3) });
                    section.Hour12 = true;
                    section.IsDate = true;
                    i += 3;
                }
                else if (c == '0' || c == '#' || c == '?')
                {
                    // Each placeholder is its own token; how many there are and where they stand
                    // relative to the point is worked out later in AnalyzeNumber.
                    tokens.Add(new Token { Kind = c == '0' ? TokenKind.Digit0 : c == '#' ? TokenKind.DigitSharp : TokenKind.DigitQuestion });
                    section.HasNumber = true;
                    i++;
                }
                else if (c == '.')
                {
                    // After seconds a point starts fractional seconds (ss.00).
                    if (tokens.Count > 0 && (tokens[tokens.Count - 1].Kind == TokenKind.Second || tokens[tokens.Count - 1].Kind == TokenKind.ElapsedSecond) && i + 1 < part.Length && part[i + 1] == '0')
                    {
                        // Counts the zeros after the point, so ss.000 gives a FractionSecond with
                        // Count 3; a point after seconds without a following 0 stays a decimal
                        // point.
                        int n = Run(part, i + 1, '0');
                        tokens.Add(new Token { Kind = TokenKind.FractionSecond, Count = n });
                        i += 1 + n;
                    }
                    else
                    {
                        tokens.Add(new Token { Kind = TokenKind.DecimalPoint });
                        i++;
                    }
                }
                else if (c == ',')
                {
                    // A comma is only marked here; AnalyzeNumber decides from its position whether
                    // it groups, scales or prints as a comma.
                    tokens.Add(new Token { Kind = TokenKind.Thousands });
                    i++;
                }
                else if (c == '%')
                {
                    tokens.Add(new Token { Kind = TokenKind.Percent, Text = "%" });
                    i++;
                }
                else if ((lower == 'e') && i + 1 < part.Length && (part[i + 1] == '+' || part[i + 1] == '-'))
                {
                    // Text keeps the letter's case and the sign, which FormatNumeric writes back
                    // as given.
                    tokens.Add(new Token { Kind = TokenKind.Exponent, Text = part.Substring(i, 2) });
                    i += 2;
                }
                else if (c == '/' && section.HasNumber && !section.IsDate)
                {
                    // A slash is a fraction bar only after a placeholder and before any date
                    // letter, so in m/d/yyyy it stays literal, and so does a slash ahead of every
                    // placeholder.
                    tokens.Add(new Token { Kind = TokenKind.Slash });
                    i++;
                }
                else if (c == '@')
                {
                    tokens.Add(new Token { Kind = TokenKind.Text });
                    section.IsText = true;
                    i++;
                }
                else if (lower == 'y' || lower == 'd' || lower == 'h' || lower == 's' || lower == 'm')
                {
                    // A run such as yyyy or mmm becomes one token with its length in Count; every
                    // m run starts as Month, and ResolveMinutes later turns those in minute
                    // position into Minute.
                    int n = Run(part, i, lower);
                    TokenKind kind = lower == 'y' ? TokenKind.Year : lower == 'd' ? TokenKind.Day : lower == 'h' ? TokenKind.Hour : lower == 's' ? TokenKind.Second : TokenKind.Month;
                    tokens.Add(new Token { Kind = kind, Count = n });
                    section.IsDate = true;
                    i += n;
                }
                else if (lower == 'e' && section.IsDate)
                {
                    // The year of the era (as yyyy in the Gregorian calendar).
                    tokens.Add(new Token { Kind = TokenKind.Year, Count = 4 });
                    i++;
                }
                else
                {
                    // Any other character, including letters with no format meaning and the digits
                    // 1 to 9, joins the preceding literal run.
                    AddLiteral(tokens, c.ToString());
                    i++;
                }
            }
            // Both passes look at neighbouring tokens, so they run only once the whole section is
            // tokenized.
            ResolveMinutes(tokens);
            AnalyzeNumber(section);
            return section;
        }

        private static void AddLiteral(List<Token> tokens, string text)
        {
            // Consecutive literals merge into one token; FormatFraction relies on this, reading
            // the fixed denominator in ?/16 from the single literal 16.
            if (tokens.Count > 0 && tokens[tokens.Count - 1].Kind == TokenKind.Literal)
                tokens[tokens.Count - 1].Text += text;
            else
                tokens.Add(new Token { Kind = TokenKind.Literal, Text = text });
        }

        private void ParseBracket(Section section, string content)
        {
            if (content.Length == 0)
                return;
            if (content[0] == '$')
            {
                // [$sym-lcid]: the symbol before the dash is shown.
                int dash = content.IndexOf('-');
                // For [$€-407] the symbol is €. With no dash, everything after $ is the symbol,
                // and an empty symbol adds nothing.
                string symbol = dash < 0 ? content.Substring(1) : content.Substring(1, dash - 1);
                if (symbol.Length > 0)
                    AddLiteral(section.Tokens, symbol);
                return;
            }
            char first = content[0];
            if (first == '<' || first == '>' || first == '=')
            {
                // The operator is one character or, when followed by = or >, two, so [<=10],
                // [>=10] and [<>0] keep their full operator.
                int n = 1;
                if (content.Length > 1 && (content[1] == '=' || content[1] == '>'))
                    n = 2;
                // The number is parsed with the invariant culture whatever the context; a value
                // that fails to parse leaves the section without a condition.
                if (double.TryParse(content.Substring(n), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                {
                    section.ConditionOperator = content.Substring(0, n);
                    section.ConditionValue = value;
                }
                return;
            }
            string lower = content.ToLowerInvariant();
            // Brackets holding only h, only m or only s, in any case and count, are elapsed-time
            // fields whose Count is the minimum digit count, so [hh] shows 5 hours as 05.
            if (lower.Trim('h').Length == 0)
            {
                section.Tokens.Add(new Token { Kind = TokenKind.ElapsedHour, Count = content.Length });
                section.IsDate = true;
                return;
            }
            if (lower.Trim('m').Length == 0)
            {
                section.Tokens.Add(new Token { Kind = TokenKind.ElapsedMinute, Count = content.Length });
                section.IsDate = true;
                return;
            }
            if (lower.Trim('s').Length == 0)
            {
                section.Tokens.Add(new Token { Kind = TokenKind.ElapsedSecond, Count = content.Length });
                section.IsDate = true;
                return;
            }
            // Enum.TryParse also accepts numeric strings, so pure integers are excluded to keep
            // [1] or [3] from being read as a colour.
            if (Enum.TryParse(content, true, out ColorName color) && !int.TryParse(content, out _))
            {
                section.Color = color;
                return;
            }
            // [ColorN], [DBNumN], locale and calendar tags change nothing in the text.
        }

        /// <summary>An m right after hours or right before seconds is minutes, else the month.</summary>
        private static void ResolveMinutes(List<Token> tokens)
        {
            // Runs of three or more m stay months. For m or mm the nearest non-literal token
            // before it decides first: Hour or ElapsedHour makes it minutes. Only if that fails
            // does the nearest non-literal after it count, with Second or ElapsedSecond making it
            // minutes. So h:mm and mm:ss show minutes, while yyyy-mm-dd keeps the month.
            for (int i = 0; i < tokens.Count; i++)
            {
                if (tokens[i].Kind != TokenKind.Month || tokens[i].Count > 2)
                    continue;
                bool minute = false;
                for (int j = i - 1; j >= 0; j--)
                {
                    TokenKind k = tokens[j].Kind;
                    if (k == TokenKind.Literal)
                        continue;
                    minute = k == TokenKind.Hour || k == TokenKind.ElapsedHour;
                    break;
                }
                if (!minute)
                {
                    for (int j = i + 1; j < tokens.Count; j++)
                    {
                        TokenKind k = tokens[j].Kind;
                        if (k == TokenKind.Literal)
                            continue;
                        minute = k == TokenKind.Second || k == TokenKind.ElapsedSecond;
                        break;
                    }
                }
                if (minute)
                    tokens[i].Kind = TokenKind.Minute;
            }
        }

        private static bool IsDigit(TokenKind kind)
        {
            return kind == TokenKind.Digit0 || kind == TokenKind.DigitSharp || kind == TokenKind.DigitQuestion;
        }

        private static void AnalyzeNumber(Section section)
        {
            var tokens = section.Tokens;
            // firstDigit and lastDigit bound the placeholders before any exponent; they decide
            // what each comma means below.
            int lastDigit = -1;
            int firstDigit = -1;
            for (int i = 0; i < tokens.Count; i++)
            {
                TokenKind k = tokens[i].Kind;
                if (k == TokenKind.Exponent && section.ExponentIndex < 0)
                    section.ExponentIndex = i;
                if (k == TokenKind.Slash && section.SlashIndex < 0)
                    section.SlashIndex = i;
                if (IsDigit(k) && section.ExponentIndex < 0)
                {
                    if (firstDigit < 0)
                        firstDigit = i;
                    lastDigit = i;
                }
            }
            bool afterPoint = false;
            // The second pass stops after the exponent token, so exponent digits count towards
            // neither IntegerDigits nor FractionDigits; afterPoint flips at the first decimal
            // point.
            for (int i = 0; i < tokens.Count; i++)
            {
                Token t = tokens[i];
                if (section.ExponentIndex >= 0 && i > section.ExponentIndex)
                    break;
                switch (t.Kind)
                {
                    case TokenKind.DecimalPoint:
                        // Only the first point of a number section is the decimal point; any later
                        // one, as in 0.0.0, becomes a literal dot.
                        if (!afterPoint && !section.IsDate)
                        {
                            afterPoint = true;
                            section.HasDecimalPoint = true;
                        }
                        else
                        {
                            t.Kind = TokenKind.Literal;
                            t.Text = ".";
                        }
                        break;
                    case TokenKind.Digit0:
                    case TokenKind.DigitSharp:
                    case TokenKind.DigitQuestion:
                        // In a fraction section FormatFraction counts placeholders itself, so
                        // IntegerDigits and FractionDigits stay zero.
                        if (section.SlashIndex >= 0)
                            break;
                        if (afterPoint)
                            section.FractionDigits++;
                        else
                            section.IntegerDigits++;
                        break;
                    case TokenKind.Thousands:
                        // Commas after the last digit placeholder divide by a thousand each; a comma
                        // between digits turns on grouping. Elsewhere (and in dates) it is a comma.
                        t.Kind = TokenKind.Literal;
                        t.Text = string.Empty;
                        // For #,##0.0, the first comma sits between placeholders before the point,
                        // so grouping turns on and the comma prints nothing. The last comma
                        // follows the last placeholder, so Scale drops by 3 and 1234567 shows as
                        // 1,234.6.
                        if (section.IsDate || lastDigit < 0 || i < firstDigit)
                            t.Text = ",";
                        else if (i > lastDigit)
                            section.Scale -= 3;
                        else if (!afterPoint)
                            section.Grouping = true;
                        break;
                    case TokenKind.Percent:
                        // Each % multiplies the value by a hundred while the % sign still prints
                        // as a literal, so 0.0% turns 0.125 into 12.5%.
                        section.Scale += 2;
                        break;
                }
            }
            if (section.IsDate)
            {
                // Placeholders in a date section are literals (as in "yyyy0").
                foreach (Token t in tokens)
                {
                    // Restores the character each placeholder came from, so a date section prints
                    // them as written. HasNumber then goes false, so FormatNumber never sends a
                    // date section down the number path.
                    if (IsDigit(t.Kind) || t.Kind == TokenKind.DecimalPoint)
                    {
                        t.Text = t.Kind == TokenKind.DecimalPoint ? "." : t.Kind == TokenKind.Digit0 ? "0" : t.Kind == TokenKind.DigitSharp ? "#" : "?";
                        t.Kind = TokenKind.Literal;
                    }
                }
                section.HasNumber = false;
            }
        }

        #endregion

        #region Choosing the section

        private static bool Meets(Section section, double value)
        {
            // A section without a condition has a null operator and accepts every value; = and <>
            // compare the doubles exactly.
            switch (section.ConditionOperator)
            {
                case "<": return value < section.ConditionValue;
                case "<=": return value <= section.ConditionValue;
                case ">": return value > section.ConditionValue;
                case ">=": return value >= section.ConditionValue;
                case "=": return value == section.ConditionValue;
                case "<>": return value != section.ConditionValue;
                default: return true;
            }
        }

        /// <summary>The section a number falls in, and whether its sign is left to the section.</summary>
        private Section Choose(double value, out bool signInSection)
        {
            signInSection = false;
            // Text-only sections (@ with no placeholders and no date parts) cannot take numbers
            // and are left out, while General sections always stay; if nothing is left, all
            // sections are used.
            var numeric = sections.FindAll(s => !(s.IsText && !s.HasNumber && !s.IsDate) || s.IsGeneral);
            if (numeric.Count == 0)
                numeric = sections;
            // With conditions, sections are tried in order. A conditional section wins when its
            // condition holds, and a negative value loses its sign there unless it is the first
            // section. An unconditional section wins when it is last or the next one is
            // unconditional too. So for [>=100]0;[<0](0);0.00, 150 takes the first section, -5 the
            // second and shows (5), and 3 the third.
            if (hasConditions)
            {
                for (int i = 0; i < numeric.Count; i++)
                {
                    Section s = numeric[i];
                    if (s.ConditionOperator != null)
                    {
                        if (Meets(s, value))
                        {
                            signInSection = value < 0 && i > 0;
                            return s;
                        }
                    }
                    else if (i == numeric.Count - 1 || numeric[i + 1].ConditionOperator == null)
                    {
                        signInSection = false;
                        return s;
                    }
                }
                // When no section accepts the value, the last one is used and the sign stays with
                // the value.
                return numeric[numeric.Count - 1];
            }
            // Without conditions, negatives take the second section and zero the third, each
            // writing its own sign. So 0;(0);"-" shows -3 as (3) and 0 as -, while a single
            // section keeps the minus sign.
            if (value < 0 && numeric.Count >= 2)
            {
                signInSection = true;
                return numeric[1];
            }
            if (value == 0 && numeric.Count >= 3)
            {
                signInSection = true;
                return numeric[2];
            }
            return numeric[0];
        }

        private Section TextSection()
        {
            // A fourth section is the text section whatever it holds; with fewer sections the
            // first one containing @ is used, and null means text shows unchanged.
            if (sections.Count >= 4)
                return sections[3];
            foreach (Section s in sections)
            {
                if (s.IsText)
                    return s;
            }
            return null;
        }

        #endregion

        #region Formatting

        /// <summary>
        /// The text of a value: numbers (and dates as serial numbers) through their section, text
        /// through the text section, logical values as TRUE/FALSE. width, when above zero, is the
        /// number of characters the General format may take.
        /// </summary>
        public string Format(object value, double width = 0)
        {
            // DateTime and TimeSpan go through their serial numbers (OLE Automation date and total
            // days), so they format like the equal double. Logical values skip any text section.
            // Any other non-numeric object is shown by its ToString through the text section.
            switch (value)
            {
                case null:
                    return string.Empty;
                case string text:
                    return FormatText(text);
                case bool b:
                    return FormatText(b ? "TRUE" : "FALSE", false);
                case DateTime date:
                    return FormatNumber(date.ToOADate(), width);
                case TimeSpan span:
                    return FormatNumber(span.TotalDays, width);
                case char ch:
                    return FormatText(ch.ToString());
                case IConvertible convertible when IsNumber(convertible):
                    return FormatNumber(convertible.ToDouble(CultureInfo.InvariantCulture), width);
                default:
                    return FormatText(value.ToString());
            }
        }

        private static bool IsNumber(IConvertible value)
        {
            // Only numeric type codes count; bool, char, string and DateTime also implement
            // IConvertible but are routed elsewhere by the callers.
            switch (value.GetTypeCode())
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>The colour the section of a value gives, if any.</summary>
        public ColorName? GetColor(object value)
        {
            // Strings take the text section's colour, or none without a text section; numbers and
            // DateTime use the section Choose picks when formatting. TimeSpan, bool and other
            // objects give null.
            if (value is string)
                return TextSection()?.Color;
            if (value is IConvertible convertible && IsNumber(convertible))
                return Choose(convertible.ToDouble(CultureInfo.InvariantCulture), out _).Color;
            if (value is DateTime date)
                return Choose(date.ToOADate(), out _).Color;
            return null;
        }

        /// <summary>Text through the text section (@ is the text); without one, the text as it is.</summary>
        public string FormatText(string text, bool useSection = true)
        {
            // Only @, literal and % tokens are written, so placeholders in a text section print
            // nothing; with "Total: "@ the text 12 becomes Total: 12.
            Section section = useSection ? TextSection() : null;
            if (section == null)
                return text;
            var result = new StringBuilder();
            foreach (Token t in section.Tokens)
            {
                if (t.Kind == TokenKind.Text)
                    result.Append(text);
                else if (t.Kind == TokenKind.Literal || t.Kind == TokenKind.Percent)
                    result.Append(t.Text);
            }
            return result.ToString();
        }

        /// <summary>The text of a number.</summary>
        public string FormatNumber(double value, double width = 0)
        {
            // NaN and infinities cannot be laid out and show as #NUM!.
            if (double.IsNaN(value) || double.IsInfinity(value))
                return "#NUM!";
            Section section = Choose(value, out bool signInSection);
            // When the section writes its own sign only the magnitude goes on; otherwise the
            // signed value goes through and the number path prints the minus itself.
            double magnitude = signInSection ? Math.Abs(value) : value;
            // A negative serial reaches FormatDate only when its sign stays with the value, and
            // then prints eight # signs.
            if (section.IsDate)
                return FormatDate(section, magnitude);
            if (section.IsText && !section.HasNumber)
            {
                // A number under a text section is shown as General text in the section's place.
                return FormatText(FormatGeneral(magnitude, width));
            }
            if (!section.HasNumber)
            {
                // A section of literals only shows them (e.g. "-" for zero).
                return Literals(section, magnitude < 0 ? "-" : string.Empty);
            }
            return FormatNumeric(section, magnitude, width);
        }

        private static string Literals(Section section, string prefix)
        {
            var result = new StringBuilder(prefix);
            foreach (Token t in section.Tokens)
            {
                if (t.Kind == TokenKind.Literal || t.Kind == TokenKind.Percent)
                    result.Append(t.Text);
            }
            return result.ToString();
        }

        /// <summary>
        /// The General form: integers as they are, other numbers to at most ten significant digits
        /// without trailing zeros, and scientific notation from 1E+11 up or below 1E-9.
        /// </summary>
        public string FormatGeneral(double value, double width = 0)
        {
            NumberFormatInfo nfi = NumberInfo;
            double abs = Math.Abs(value);
            string text;
            // Zero is handled apart because Log10 of 0 is negative infinity.
            if (abs == 0)
                text = "0";
            else if (abs >= 1E11 || abs < 1E-9)
                text = Scientific(value, 5, nfi);
            else
            {
                // Ten significant digits minus the digits before the point: 123.456789012 has 3,
                // so it keeps 7 decimals and shows 123.456789. For 0.1+0.2 the floor of Log10 is
                // -1, which gives 10 decimals and 0.3.
                int digits = Math.Max(0, 10 - ((int)Math.Floor(Math.Log10(abs)) + 1));
                double rounded = RoundShown(value, Math.Min(digits, 15));
                // The format drops trailing zeros and never switches to exponent notation; it is
                // built with the invariant culture and the separator is swapped afterwards.
                text = rounded.ToString("0.###############", CultureInfo.InvariantCulture);
                if (nfi.NumberDecimalSeparator != ".")
                    text = text.Replace(".", nfi.NumberDecimalSeparator);
            }
            if (width > 0 && text.Length > width)
            {
                // Fewer digits until it fits; numbers too large for the room go scientific.
                int room = (int)width;
                // With width 8, 1234567.891 keeps its 7 integer digits, leaving max(0, 8 - 7 - 1)
                // = 0 decimals, so it shows as 1234568. A number whose integer part and minus sign
                // alone exceed the room goes scientific, trying 5 decimals down to 0 until it
                // fits; at 0 it may still be too long.
                if (abs >= 1E11 || Math.Floor(abs).ToString(CultureInfo.InvariantCulture).Length + (value < 0 ? 1 : 0) > room)
                {
                    for (int d = 5; d >= 0; d--)
                    {
                        text = Scientific(value, d, nfi);
                        if (text.Length <= room)
                            break;
                    }
                }
                else
                {
                    int integerLength = Math.Floor(abs).ToString(CultureInfo.InvariantCulture).Length + (value < 0 ? 1 : 0);
                    int decimals = Math.Max(0, room - integerLength - 1);
                    // Rounds the double directly rather than through RoundShown; TrimEnd removes a
                    // point left with no decimals after it.
                    double rounded = Math.Round(value, decimals, MidpointRounding.AwayFromZero);
                    text = rounded.ToString("0." + new string('#', Math.Max(decimals, 0)), CultureInfo.InvariantCulture).TrimEnd('.');
                    if (nfi.NumberDecimalSeparator != ".")
                        text = text.Replace(".", nfi.NumberDecimalSeparator);
                }
            }
            return text;
        }

        /// <summary>
        /// Rounds half away from zero on the number as it is shown (its 15 significant decimal
        /// digits), so that 2.675 with two decimals gives 2.68 although its binary value is a
        /// little below.
        /// </summary>
        private static double RoundShown(double value, int decimals)
        {
            // From 7.9E27 upward the decimal conversion is skipped and the double itself is
            // rounded.
            if (Math.Abs(value) < 7.9E27)
                return (double)Math.Round((decimal)value, decimals, MidpointRounding.AwayFromZero);
            return Math.Round(value, decimals, MidpointRounding.AwayFromZero);
        }

        private static string Scientific(double value, int decimals, NumberFormatInfo nfi)
        {
            // The mantissa keeps up to the given number of decimals without trailing zeros, and
            // the exponent keeps a sign and at least two digits, so with 2 decimals 0.000123456
            // becomes 1.23E-04.
            string text = value.ToString((decimals > 0 ? "0." + new string('#', decimals) : "0") + "E+00", CultureInfo.InvariantCulture);
            if (nfi.NumberDecimalSeparator != ".")
                text = text.Replace(".", nfi.NumberDecimalSeparator);
            return text;
        }

        private string FormatNumeric(Section section, double value, double width)
        {
            NumberFormatInfo nfi = NumberInfo;
            bool negative = value < 0;
            // Scale applies before rounding, so 0.0% rounds 0.12345 as 12.345 to 12.3, and #,##0,
            // rounds 1499 as 1.499 to 1.
            double abs = Math.Abs(value) * Math.Pow(10, section.Scale);
            // A General token with no other placeholders prints the General form of the magnitude,
            // with the section's literals kept around it and any minus first, so General" kg"
            // shows 2.5 as 2.5 kg.
            if (section.IsGeneral && section.IntegerDigits == 0 && section.FractionDigits == 0)
            {
                string general = FormatGeneral(abs, width);
                var sb = new StringBuilder(negative ? "-" : string.Empty);
                foreach (Token t in section.Tokens)
                {
                    if (t.Kind == TokenKind.General)
                        sb.Append(general);
                    else if (t.Kind == TokenKind.Literal || t.Kind == TokenKind.Percent)
                        sb.Append(t.Text);
                }
                return sb.ToString();
            }
            if (section.SlashIndex >= 0)
                return FormatFraction(section, abs, negative);

            int exponent = 0;
            if (section.ExponentIndex >= 0 && abs != 0)
            {
                int integerPlaces = Math.Max(1, section.IntegerDigits);
                exponent = (int)Math.Floor(Math.Log10(abs));
                // For 0.00E+00, 12345 gives floor(log10) = 4 minus (IntegerDigits - 1) = 0, so the
                // mantissa is 1.2345 and shows as 1.23E+04. With # among several integer
                // placeholders the exponent becomes a multiple of their count: ##0.0E+0 gives
                // 12345 exponent 3 and mantissa 12.345.
                if (section.IntegerDigits > 1 && HasSharpInteger(section))
                    exponent = (int)Math.Floor((double)exponent / integerPlaces) * integerPlaces;
                else
                    exponent -= integerPlaces - 1;
                abs /= Math.Pow(10, exponent);
                double check = Math.Round(abs, section.FractionDigits, MidpointRounding.AwayFromZero);
                // Rounding can carry the mantissa to 10, so 9.999 under 0.00E+00 would print
                // 10.00E+00; dividing once more gives 1.00E+01.
                if (section.IntegerDigits <= 1 && check >= 10)
                {
                    abs /= 10;
                    exponent++;
                }
            }

            // More than 15 fraction placeholders are capped for rounding and for the F format; the
            // extra placeholders then read 0 below.
            double rounded = RoundShown(abs, Math.Min(section.FractionDigits, 15));
            string digits = rounded.ToString("F" + Math.Min(section.FractionDigits, 15), CultureInfo.InvariantCulture);
            int point = digits.IndexOf('.');
            string integerDigits = point < 0 ? digits : digits.Substring(0, point);
            string fractionDigits = point < 0 ? string.Empty : digits.Substring(point + 1);
            // A lone 0 integer part becomes empty, so # shows nothing and 0 pads it back: 0.5
            // shows as .50 under #.00 but as 0.50 under 0.00.
            if (integerDigits == "0")
                integerDigits = string.Empty;
            // A negative value that rounds to zero loses its minus, so -0.001 under 0.00 shows
            // 0.00.
            if (negative && rounded == 0)
                negative = false;

            var tokens = section.Tokens;
            // Digits, point and literals are laid out only up to the exponent token; everything
            // after it belongs to the exponent step.
            int end = section.ExponentIndex >= 0 ? section.ExponentIndex : tokens.Count;
            int pointIndex = -1;
            for (int i = 0; i < end; i++)
            {
                if (tokens[i].Kind == TokenKind.DecimalPoint)
                {
                    pointIndex = i;
                    break;
                }
            }
            int integerEnd = pointIndex < 0 ? end : pointIndex;

            // The integer placeholders take the digits from the right; the first placeholder takes
            // every digit left over.
            var integerText = new string[integerEnd];
            int digitPos = integerDigits.Length;
            int placeholdersLeft = section.IntegerDigits;
            // Right to left, 5551234 under 000-0000 fills the four rightmost placeholders with 4,
            // 3, 2 and 1, the next two with 5 and 5, and the leftmost with the remaining 5. When
            // digits run out, 0 pads with 0, ? with a space and # with nothing.
            for (int i = integerEnd - 1; i >= 0; i--)
            {
                Token t = tokens[i];
                if (!IsDigit(t.Kind))
                    continue;
                placeholdersLeft--;
                string piece;
                if (placeholdersLeft == 0)
                {
                    piece = digitPos > 0 ? integerDigits.Substring(0, digitPos) : Pad(t.Kind);
                    digitPos = 0;
                }
                else if (digitPos > 0)
                {
                    piece = integerDigits.Substring(digitPos - 1, 1);
                    digitPos--;
                }
                else
                {
                    piece = Pad(t.Kind);
                }
                integerText[i] = piece;
            }

            var result = new StringBuilder();
            if (negative)
                result.Append('-');
            var integerPart = new StringBuilder();
            bool digitsWritten = false;
            // Literals before the first placeholder are written straight out. A literal between
            // placeholders first flushes the digits gathered so far through Group, giving 555-1234
            // above. The empty literals left by grouping or scaling commas are skipped.
            for (int i = 0; i < integerEnd; i++)
            {
                Token t = tokens[i];
                if (IsDigit(t.Kind))
                {
                    if (!digitsWritten && integerPart.Length > 0)
                    {
                        result.Append(integerPart);
                        integerPart.Clear();
                    }
                    digitsWritten = true;
                    integerPart.Append(integerText[i]);
                }
                else if (!(t.Kind == TokenKind.Literal && string.IsNullOrEmpty(t.Text)))
                {
                    if (digitsWritten)
                    {
                        result.Append(Group(integerPart.ToString(), section.Grouping, nfi));
                        integerPart.Clear();
                        digitsWritten = false;
                    }
                    AppendLiteral(result, t, section, fractionDigits);
                }
            }
            // Grouping covers the whole final run of digits: 1234567 under #,##0 becomes 1,234,567
            // with the culture's group separator.
            result.Append(digitsWritten ? Group(integerPart.ToString(), section.Grouping, nfi) : integerPart.ToString());

            if (pointIndex >= 0)
            {
                result.Append(nfi.NumberDecimalSeparator);
                int fractionPos = 0;
                // Trailing zeros are dropped where # stands and become spaces where ? stands.
                int significant = fractionDigits.TrimEnd('0').Length;
                for (int i = pointIndex + 1; i < end; i++)
                {
                    Token t = tokens[i];
                    if (IsDigit(t.Kind))
                    {
                        // Placeholders past the rounded digits read 0. Under 0.0#, 1.5 gives
                        // fraction 50 with one significant digit, so the # prints nothing and the
                        // result is 1.5; under 0.0? it ends in a space.
                        char d = fractionPos < fractionDigits.Length ? fractionDigits[fractionPos] : '0';
                        if (fractionPos < significant || t.Kind == TokenKind.Digit0)
                            result.Append(d);
                        else if (t.Kind == TokenKind.DigitQuestion)
                            result.Append(' ');
                        fractionPos++;
                    }
                    else
                    {
                        AppendLiteral(result, t, section, fractionDigits);
                    }
                }
            }

            if (section.ExponentIndex >= 0)
            {
                Token e = tokens[section.ExponentIndex];
                // A negative exponent always shows -, a positive one shows + only under E+, so
                // 0.0E-0 writes 1200 as 1.2E3.
                result.Append(e.Text[0]);
                if (exponent < 0)
                    result.Append('-');
                else if (e.Text[1] == '+')
                    result.Append('+');
                int expDigits = 0;
                int k = section.ExponentIndex + 1;
                var tail = new StringBuilder();
                for (; k < tokens.Count && IsDigit(tokens[k].Kind); k++)
                    expDigits++;
                // The exponent gets as many digits as placeholders follow it, at least one, so
                // E+00 pads 5 to 05.
                result.Append(Math.Abs(exponent).ToString(new string('0', Math.Max(1, expDigits)), CultureInfo.InvariantCulture));
                // Whatever follows the exponent placeholders is written only if it is a literal or
                // %.
                for (; k < tokens.Count; k++)
                    AppendLiteral(tail, tokens[k], section, fractionDigits);
                result.Append(tail);
            }
            return result.ToString();
        }

        private static bool HasSharpInteger(Section section)
        {
            foreach (Token t in section.Tokens)
            {
                if (t.Kind == TokenKind.DecimalPoint || t.Kind == TokenKind.Exponent)
                    break;
                if (t.Kind == TokenKind.DigitSharp)
                    return true;
            }
            return false;
        }

        private static string Pad(TokenKind kind)
        {
            // An unfilled 0 prints a zero, ? a space that keeps the column width, and # nothing.
            return kind == TokenKind.Digit0 ? "0" : kind == TokenKind.DigitQuestion ? " " : string.Empty;
        }

        private static void AppendLiteral(StringBuilder result, Token t, Section section, string fraction)
        {
            switch (t.Kind)
            {
                case TokenKind.Literal:
                case TokenKind.Percent:
                    result.Append(t.Text);
                    break;
                case TokenKind.Text:
                    break;
            }
        }

        private static string Group(string digits, bool grouping, NumberFormatInfo nfi)
        {
            if (!grouping)
                return digits;
            // Leading non-digits, such as the spaces ? pads with, are set aside, and the digits
            // are grouped in threes from the right once there are four or more; 1234567 has head 1
            // and becomes 1,234,567.
            int firstDigit = 0;
            while (firstDigit < digits.Length && !char.IsDigit(digits[firstDigit]))
                firstDigit++;
            string lead = digits.Substring(0, firstDigit);
            string body = digits.Substring(firstDigit);
            if (body.Length <= 3)
                return digits;
            var sb = new StringBuilder();
            int head = body.Length % 3;
            if (head > 0)
                sb.Append(body, 0, head);
            for (int i = head; i < body.Length; i += 3)
            {
                if (sb.Length > 0)
                    sb.Append(nfi.NumberGroupSeparator);
                sb.Append(body, i, 3);
            }
            return lead + sb;
        }

        /// <summary>"# ?/?", "?/8" and the like: a whole part where the format has one, then the fraction.</summary>
        private string FormatFraction(Section section, double abs, bool negative)
        {
            var tokens = section.Tokens;
            int slash = section.SlashIndex;
            // The numerator is the run of placeholders just before the slash; a whole part stands
            // before it when placeholders precede with something between.
            int numeratorStart = slash - 1;
            // For # ?/? the tokens are #, a space literal, ?, slash and ?, so the numerator starts
            // at the ? before the slash, and the # before the literal makes a whole part. In
            // ??/??, with nothing before, there is no whole part and 1.25 shows as 5/4.
            while (numeratorStart - 1 >= 0 && IsDigit(tokens[numeratorStart - 1].Kind))
                numeratorStart--;
            bool hasWhole = false;
            for (int i = 0; i < numeratorStart; i++)
            {
                if (IsDigit(tokens[i].Kind))
                    hasWhole = true;
            }
            int denominatorDigits = 0;
            int fixedDenominator = 0;
            int k = slash + 1;
            for (; k < tokens.Count && IsDigit(tokens[k].Kind); k++)
                denominatorDigits++;
            // With no placeholder after the slash, leading digits of the literal there give a
            // fixed denominator: ?/8 shows 0.3 as 2/8, since 0.3 × 8 = 2.4 rounds to 2.
            if (denominatorDigits == 0 && k < tokens.Count && tokens[k].Kind == TokenKind.Literal)
            {
                string lit = tokens[k].Text;
                int n = 0;
                while (n < lit.Length && char.IsDigit(lit[n]))
                    n++;
                if (n > 0)
                    int.TryParse(lit.Substring(0, n), out fixedDenominator);
            }
            double whole = hasWhole ? Math.Floor(abs) : 0;
            double rest = abs - whole;
            long num, den;
            if (fixedDenominator > 0)
            {
                den = fixedDenominator;
                num = (long)Math.Round(rest * den, MidpointRounding.AwayFromZero);
            }
            else
            {
                // Otherwise the denominator may have as many digits as there are placeholders: ?
                // allows up to 9, ?? up to 99.
                long maxDen = (long)Math.Pow(10, Math.Max(1, denominatorDigits)) - 1;
                Approximate(rest, maxDen, out num, out den);
            }
            // A fraction that reaches a whole unit carries into the whole part, so 0.97 under #
            // ?/? approximates to 1/1 and shows as 1.
            if (hasWhole && num == den && den != 0)
            {
                whole++;
                num = 0;
            }
            var result = new StringBuilder();
            // The minus appears only when something nonzero is shown, and it is written once
            // before everything else.
            if (negative && (whole != 0 || num != 0))
                result.Append('-');
            bool wholeWritten = false;
            for (int i = 0; i < tokens.Count; i++)
            {
                Token t = tokens[i];
                // The whole part is written once, at its first placeholder, and left out when it
                // is zero and a fraction follows, so 0.25 under # ?/? shows 1/4, not 0 1/4.
                // Literals before the numerator are kept only while the whole part shows or
                // nothing has been written yet.
                if (i < numeratorStart)
                {
                    if (IsDigit(t.Kind))
                    {
                        if (!wholeWritten)
                        {
                            if (whole != 0 || num == 0)
                                result.Append(whole.ToString("0", CultureInfo.InvariantCulture));
                            wholeWritten = true;
                        }
                    }
                    else if (t.Kind == TokenKind.Literal || t.Kind == TokenKind.Percent)
                    {
                        if (whole != 0 || num == 0 || !wholeWritten)
                            result.Append(t.Text);
                    }
                }
                else if (i < slash)
                {
                    // Numerator, slash and denominator all disappear when a whole part stands and
                    // the fraction is 0, so 2 under # ?/? shows just 2 once trailing spaces are
                    // trimmed.
                    if (i == numeratorStart)
                        result.Append(hasWhole && num == 0 ? string.Empty : num.ToString(CultureInfo.InvariantCulture));
                }
                else if (i == slash)
                {
                    if (!(hasWhole && num == 0))
                        result.Append('/');
                }
                else if (IsDigit(t.Kind))
                {
                    if (i == slash + 1 && !(hasWhole && num == 0))
                        result.Append(den.ToString(CultureInfo.InvariantCulture));
                }
                else if (t.Kind == TokenKind.Literal)
                {
                    if (!(hasWhole && num == 0) || i != slash + 1 || fixedDenominator == 0)
                        result.Append(i == slash + 1 && fixedDenominator > 0 ? t.Text : t.Text);
                }
            }
            // TrimEnd removes the space literal left behind when the fraction part is dropped.
            return result.ToString().TrimEnd();
        }

        /// <summary>The closest fraction num/den to value with den at most maxDen (continued fractions).</summary>
        private static void Approximate(double value, long maxDen, out long num, out long den)
        {
            // p and q hold the last two convergents. For 0.333 with maxDen 9 the convergents are
            // 0/1, then 1/3, and the next, 333/1000, exceeds 9. The semiconvergent 2/7 is farther
            // from 0.333 than 1/3, so the result is 1/3.
            long p0 = 0, q0 = 1, p1 = 1, q1 = 0;
            double x = value;
            for (int i = 0; i < 64; i++)
            {
                long a = (long)Math.Floor(x);
                long p2 = a * p1 + p0;
                long q2 = a * q1 + q0;
                if (q2 > maxDen)
                {
                    // The best semiconvergent within the limit.
                    long t = (maxDen - q0) / q1;
                    long ps = t * p1 + p0, qs = t * q1 + q0;
                    if (qs > 0 && Math.Abs(value - (double)ps / qs) < Math.Abs(value - (double)p1 / q1))
                    {
                        p1 = ps;
                        q1 = qs;
                    }
                    break;
                }
                p0 = p1; q0 = q1; p1 = p2; q1 = q2;
                double frac = x - a;
                // A near-zero remainder ends the expansion, as for 0.25, which stops at 1/4; the
                // loop also stops after 64 terms.
                if (frac < 1E-12)
                    break;
                x = 1 / frac;
            }
            num = p1;
            // A zero denominator is never returned.
            den = q1 == 0 ? 1 : q1;
        }

        private string FormatDate(Section section, double serial)
        {
            // Serials below 0 or above 2958465.99999 print eight # signs.
            if (serial < 0 || serial > 2958465.99999)
                return new string('#', 8);
            var tokens = section.Tokens;
            // Times round to the shown fraction of a second (whole seconds without one).
            int secondDecimals = 0;
            foreach (Token t in tokens)
            {
                if (t.Kind == TokenKind.FractionSecond)
                    secondDecimals = Math.Min(3, t.Count);
            }
            double unit = Math.Pow(10, secondDecimals);
            // Rounding happens on the total seconds before the split into days, so a time a hair
            // before midnight rolls over: 0.9999999 under h:mm:ss gives day 1 at 0:00:00. With
            // ss.00 the rounding is to hundredths instead.
            double totalSeconds = Math.Round(serial * 86400.0 * unit, MidpointRounding.AwayFromZero) / unit;
            double days = Math.Floor(totalSeconds / 86400.0);
            double secondsOfDay = totalSeconds - days * 86400.0;
            int dayNumber = (int)days;
            // Serial 1 is 1 January 1900, and the spreadsheet counts a 29 February 1900.
            int year, month, day;
            DayOfWeek weekday;
            if (dayNumber == 60)
            {
                year = 1900; month = 2; day = 29; weekday = DayOfWeek.Wednesday;
            }
            else
            {
                // From 61 on, one day is taken off to skip the counted 29 February, so 61 lands on
                // 1 March 1900 and 59 on 28 February.
                DateTime date = new DateTime(1899, 12, 31).AddDays(dayNumber < 60 ? dayNumber : dayNumber - 1);
                // Serial 0 shows as day 0 of January 1900.
                if (dayNumber == 0)
                    date = new DateTime(1900, 1, 1).AddDays(-1);
                year = dayNumber == 0 ? 1900 : date.Year;
                month = dayNumber == 0 ? 1 : date.Month;
                day = dayNumber == 0 ? 0 : date.Day;
                weekday = date.DayOfWeek;
            }
            // Hour, minute and second come from the already rounded seconds of the day, so minutes
            // and seconds never show 60.
            int hour = (int)(secondsOfDay / 3600);
            int minute = (int)(secondsOfDay % 3600 / 60);
            double second = secondsOfDay % 60;
            int wholeSecond = (int)Math.Floor(second);
            DateTimeFormatInfo dfi = DateInfo;
            var result = new StringBuilder();
            foreach (Token t in tokens)
            {
                switch (t.Kind)
                {
                    case TokenKind.Literal:
                    case TokenKind.Percent:
                        result.Append(t.Text);
                        break;
                    case TokenKind.Year:
                        // y and yy show the last two digits of the year; three or more show all
                        // four.
                        result.Append(t.Count <= 2 ? (year % 100).ToString("00", CultureInfo.InvariantCulture) : year.ToString("0000", CultureInfo.InvariantCulture));
                        break;
                    case TokenKind.Month:
                        // m and mm are numbers and mmm the culture's short name. mmmmm is the
                        // first letter of the full name, and mmmm or any other length is the full
                        // name.
                        if (t.Count == 1)
                            result.Append(month.ToString(CultureInfo.InvariantCulture));
                        else if (t.Count == 2)
                            result.Append(month.ToString("00", CultureInfo.InvariantCulture));
                        else if (t.Count == 3)
                            result.Append(dfi.AbbreviatedMonthNames[month - 1]);
                        else if (t.Count == 5)
                            result.Append(dfi.MonthNames[month - 1].Substring(0, 1));
                        else
                            result.Append(dfi.MonthNames[month - 1]);
                        break;
                    case TokenKind.Day:
                        // d and dd give the day of the month; ddd and longer name the weekday in
                        // the culture's language.
                        if (t.Count == 1)
                            result.Append(day.ToString(CultureInfo.InvariantCulture));
                        else if (t.Count == 2)
                            result.Append(day.ToString("00", CultureInfo.InvariantCulture));
                        else if (t.Count == 3)
                            result.Append(dfi.AbbreviatedDayNames[(int)weekday]);
                        else
                            result.Append(dfi.DayNames[(int)weekday]);
                        break;
                    case TokenKind.Hour:
                        int h = hour;
                        // With AM/PM or A/P anywhere in the section, hours run from 1 to 12: hour
                        // 0 shows as 12 and 13 as 1.
                        if (section.Hour12)
                        {
                            h = hour % 12;
                            if (h == 0)
                                h = 12;
                        }
                        result.Append(h.ToString(t.Count >= 2 ? "00" : "0", CultureInfo.InvariantCulture));
                        break;
                    case TokenKind.Minute:
                        result.Append(minute.ToString(t.Count >= 2 ? "00" : "0", CultureInfo.InvariantCulture));
                        break;
                    case TokenKind.Second:
                        result.Append(wholeSecond.ToString(t.Count >= 2 ? "00" : "0", CultureInfo.InvariantCulture));
                        break;
                    case TokenKind.FractionSecond:
                        // The fraction is formatted with a point, and the digits after it are
                        // re-joined with the culture's separator; seconds were already rounded to
                        // this precision above.
                        string frac = (second - wholeSecond).ToString("F" + Math.Min(3, t.Count), CultureInfo.InvariantCulture);
                        result.Append(NumberInfo.NumberDecimalSeparator).Append(frac.Substring(frac.IndexOf('.') + 1));
                        break;
                    case TokenKind.AmPm:
                        bool pm = hour >= 12;
                        // A/P keeps the case written for each letter, so a/p gives a or p. AM/PM
                        // uses the culture's designators, falling back to AM and PM where they are
                        // empty.
                        if (t.Text.Length == 3)
                            result.Append(pm ? (char.IsUpper(t.Text[2]) ? "P" : "p") : (char.IsUpper(t.Text[0]) ? "A" : "a"));
                        else
                            result.Append(pm ? (string.IsNullOrEmpty(dfi.PMDesignator) ? "PM" : dfi.PMDesignator) : (string.IsNullOrEmpty(dfi.AMDesignator) ? "AM" : dfi.AMDesignator));
                        break;
                    case TokenKind.ElapsedHour:
                        // Elapsed fields count from serial 0 and never wrap: 1.5 days under [h]:mm
                        // shows 36:00, with Count giving the minimum number of digits.
                        result.Append(((long)Math.Floor(totalSeconds / 3600)).ToString(new string('0', t.Count), CultureInfo.InvariantCulture));
                        break;
                    case TokenKind.ElapsedMinute:
                        result.Append(((long)Math.Floor(totalSeconds / 60)).ToString(new string('0', t.Count), CultureInfo.InvariantCulture));
                        break;
                    case TokenKind.ElapsedSecond:
                        result.Append(((long)Math.Floor(totalSeconds)).ToString(new string('0', t.Count), CultureInfo.InvariantCulture));
                        break;
                }
            }
            return result.ToString();
        }

        #endregion
    }
}
