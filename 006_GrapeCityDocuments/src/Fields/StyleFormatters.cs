/*
 * Maps a number style or a character-case style to a formatter delegate that turns a field value's
 * text into display text. Number formatters first round the text to an int through Parse, then
 * hand it to one of the conversion helpers (Roman, letters, words, ordinals, marks, enclosed
 * digits), and they ignore the culture argument. Case formatters work on the raw string and fall
 * back to the invariant culture when none is given.
 */
using System;
using System.Globalization;
using System.Text;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Fields;

namespace GrapeCity.Documents.Fields
{
    /// <summary>
    /// Turns numbers into the text of a number style (list level labels, page numbers, the \*
    /// switch of a field): each formatter takes the number as its decimal digits and a culture.
    /// </summary>
    internal static class StyleFormatters
    {
        /// <summary>
        /// Indexed directly by values 0 to 19; ToWords also uses it for the hundreds digit and for
        /// the last digit of 21 to 99.
        /// </summary>
        private static readonly string[] Ones =
        {
            "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten", "eleven",
            "twelve", "thirteen", "fourteen", "fifteen", "sixteen", "seventeen", "eighteen", "nineteen"
        };

        /// <summary>
        /// Indexed by the tens digit; entries 0 and 1 are never read, because ToWords handles
        /// values below 20 through Ones.
        /// </summary>
        private static readonly string[] Tens =
        {
            "", "", "twenty", "thirty", "forty", "fifty", "sixty", "seventy", "eighty", "ninety"
        };

        private static readonly string[] ChicagoMarks = { "*", "\u2020", "\u2021", "\u00A7" };

        /// <summary>
        /// Gets the formatter of a number style, or null for a style that has none here (the
        /// callers then fall back to decimal numbers).
        /// </summary>
        public static Func<string, CultureInfo, object> FormatHandler(NumberStyle style)
        {
            switch (style)
            {
                case NumberStyle.Decimal:
                case NumberStyle.DecimalHalfWidth:
                    // Both styles give the plain invariant digits of the rounded value, e.g. "3.6"
                    // gives "4".
                    return (s, c) => Parse(s).ToString(CultureInfo.InvariantCulture);
                case NumberStyle.DecimalZero:
                    // Pads to at least two digits: 5 gives "05", while 123 stays "123".
                    return (s, c) => Parse(s).ToString("00", CultureInfo.InvariantCulture);
                case NumberStyle.DecimalFullWidth:
                    return (s, c) => Shift(Parse(s).ToString(CultureInfo.InvariantCulture), '0', '\uFF10');
                case NumberStyle.UpperRoman:
                    // Values outside 1 to 3999 come back as decimal digits, so upper-casing leaves
                    // them unchanged.
                    return (s, c) => ToRoman(Parse(s)).ToUpperInvariant();
                case NumberStyle.LowerRoman:
                    return (s, c) => ToRoman(Parse(s));
                case NumberStyle.UpperLetter:
                    return (s, c) => ToLetters(Parse(s), 'A', 26);
                case NumberStyle.LowerLetter:
                    return (s, c) => ToLetters(Parse(s), 'a', 26);
                case NumberStyle.RussianUpper:
                    // Uses 32 consecutive letters from the given code point, with the same
                    // doubling rule as the Latin letters after the 32nd.
                    return (s, c) => ToLetters(Parse(s), '\u0410', 32);
                case NumberStyle.RussianLower:
                    return (s, c) => ToLetters(Parse(s), '\u0430', 32);
                case NumberStyle.Ordinal:
                    return (s, c) => ToOrdinal(Parse(s));
                case NumberStyle.CardinalText:
                    return (s, c) => ToWords(Parse(s));
                case NumberStyle.OrdinalText:
                    return (s, c) => ToOrdinalWords(Parse(s));
                case NumberStyle.Hex:
                    // Upper-case hexadecimal without a prefix: 255 gives "FF", and a negative
                    // number gives its two's complement digits, so -1 gives "FFFFFFFF".
                    return (s, c) => Parse(s).ToString("X", CultureInfo.InvariantCulture);
                case NumberStyle.Chicago:
                    return (s, c) => ToChicago(Parse(s));
                case NumberStyle.NumberInDash:
                    // Example: 7 gives "- 7 -".
                    return (s, c) => "- " + Parse(s).ToString(CultureInfo.InvariantCulture) + " -";
                case NumberStyle.DecimalEnclosedCircle:
                    return (s, c) => Enclosed(Parse(s), '\u2460');
                case NumberStyle.DecimalEnclosedFullstop:
                    return (s, c) => Enclosed(Parse(s), '\u2488');
                case NumberStyle.DecimalEnclosedParen:
                    return (s, c) => Enclosed(Parse(s), '\u2474');
                case NumberStyle.None:
                case NumberStyle.Bullet:
                    // Both styles show no number text at all.
                    return (s, c) => string.Empty;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets the formatter of a character case (the \* Upper, Lower, FirstCap and Caps switches),
        /// or null for none.
        /// </summary>
        public static Func<string, CultureInfo, object> FormatHandler(StringStyle style)
        {
            switch (style)
            {
                case StringStyle.Upper:
                    // Null text stays null, and a null culture falls back to invariant casing.
                    return (s, c) => s?.ToUpper(c ?? CultureInfo.InvariantCulture);
                case StringStyle.Lower:
                    return (s, c) => s?.ToLower(c ?? CultureInfo.InvariantCulture);
                case StringStyle.FirstCap:
                    return (s, c) => FirstCapFormatter.Format(s, c);
                case StringStyle.Caps:
                    return (s, c) => ToTitleCase(s, c ?? CultureInfo.InvariantCulture);
                default:
                    return null;
            }
        }

        private static string ToTitleCase(string s, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(s))
                return s;
            var sb = new StringBuilder(s);
            for (int i = 0; i < sb.Length; i++)
            {
                // Only a letter at the start or right after whitespace is raised, and the rest is
                // kept as it is, so "hELLO well-known" becomes "HELLO Well-known".
                if (char.IsLetter(sb[i]) && (i == 0 || char.IsWhiteSpace(sb[i - 1])))
                    sb[i] = char.ToUpper(sb[i], culture);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The number a value's text stands for, rounded to a whole number (field results may
        /// carry a fraction); text that is no number counts as 0.
        /// </summary>
        private static int Parse(string s)
        {
            // Text is read in the invariant culture, so "3.6" parses but a comma decimal separator
            // does not; any failure gives 0.
            if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                return 0;
            // The value is clamped to the int range before the cast, so "1e12" gives int.MaxValue.
            // Math.Round rounds halves to even, so "2.5" gives 2 and "3.5" gives 4.
            return (int)Math.Round(Math.Max(int.MinValue, Math.Min(int.MaxValue, value)));
        }

        private static string Shift(string digits, char from, char to)
        {
            var sb = new StringBuilder(digits.Length);
            foreach (char ch in digits)
                sb.Append(ch >= from && ch <= from + 9 ? (char)(ch - from + to) : ch);
            return sb.ToString();
        }

        /// <summary>Lower-case Roman numerals; 0, negative numbers and 4000 up stay decimal.</summary>
        internal static string ToRoman(int value)
        {
            if (value <= 0 || value >= 4000)
                return value.ToString(CultureInfo.InvariantCulture);
            int[] numbers = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
            string[] digits = { "m", "cm", "d", "cd", "c", "xc", "l", "xl", "x", "ix", "v", "iv", "i" };
            var sb = new StringBuilder();
            for (int i = 0; i < numbers.Length; i++)
            {
                // Greedy subtraction from the largest value down, with pairs such as 900 and 4
                // covering the subtractive forms: 1994 takes m, cm, xc, iv and gives "mcmxciv".
                for (; value >= numbers[i]; value -= numbers[i])
                    sb.Append(digits[i]);
            }
            return sb.ToString();
        }

        /// <summary>1 to n give the letters, then each letter doubled, tripled and so on, as Word counts.</summary>
        internal static string ToLetters(int value, char first, int count)
        {
            if (value <= 0)
                return value.ToString(CultureInfo.InvariantCulture);
            // Example with 26 letters from 'a': 27 gives "aa", 28 gives "bb", and 53 gives "aaa".
            char letter = (char)(first + (value - 1) % count);
            return new string(letter, (value - 1) / count + 1);
        }

        internal static string ToOrdinal(int value)
        {
            // The last two digits settle 11th to 13th first, so 112 gives "112th" while 121 gives
            // "121st"; negatives use their absolute value, so -2 gives "-2nd".
            int tens = Math.Abs(value) % 100;
            string suffix = "th";
            if (tens < 11 || tens > 13)
            {
                switch (Math.Abs(value) % 10)
                {
                    case 1: suffix = "st"; break;
                    case 2: suffix = "nd"; break;
                    case 3: suffix = "rd"; break;
                }
            }
            return value.ToString(CultureInfo.InvariantCulture) + suffix;
        }

        /// <summary>English words for a number, lower case ("one hundred twenty-three").</summary>
        internal static string ToWords(int value)
        {
            // Negatives are worded from the positive value: -5 gives "minus five".
            if (value < 0)
                return "minus " + ToWords(-value);
            if (value < 20)
                return Ones[value];
            if (value < 100)
                return Tens[value / 10] + (value % 10 != 0 ? "-" + Ones[value % 10] : "");
            // Example: 123 gives "one hundred" plus ToWords(23), "twenty-three".
            if (value < 1000)
                return Ones[value / 100] + " hundred" + (value % 100 != 0 ? " " + ToWords(value % 100) : "");
            if (value < 1000000)
                return ToWords(value / 1000) + " thousand" + (value % 1000 != 0 ? " " + ToWords(value % 1000) : "");
            // From a million up, the count of millions is itself worded recursively: 1000001 gives
            // "one million one".
            return ToWords(value / 1000000) + " million" + (value % 1000000 != 0 ? " " + ToWords(value % 1000000) : "");
        }

        /// <summary>English ordinal words ("twenty-first"): the last word of the cardinal made ordinal.</summary>
        internal static string ToOrdinalWords(int value)
        {
            string words = ToWords(value);
            // The cut falls after the last space or hyphen, or at 0 for a single word, so only the
            // final word is changed; e.g. 21 keeps "twenty-" and turns "one" into "first".
            int cut = Math.Max(words.LastIndexOf(' '), words.LastIndexOf('-')) + 1;
            string last = words.Substring(cut);
            switch (last)
            {
                case "one": last = "first"; break;
                case "two": last = "second"; break;
                case "three": last = "third"; break;
                case "five": last = "fifth"; break;
                case "eight": last = "eighth"; break;
                case "nine": last = "ninth"; break;
                case "twelve": last = "twelfth"; break;
                default:
                    // A word ending in y drops it, so "twenty" gives "twentieth"; others add th,
                    // so "hundred" gives "hundredth", "four" gives "fourth" and "zero" gives
                    // "zeroth".
                    last = last.EndsWith("y", StringComparison.Ordinal) ? last.Substring(0, last.Length - 1) + "ieth" : last + "th";
                    break;
            }
            return words.Substring(0, cut) + last;
        }

        /// <summary>*, †, ‡, §, then each mark doubled, tripled and so on.</summary>
        internal static string ToChicago(int value)
        {
            if (value <= 0)
                return value.ToString(CultureInfo.InvariantCulture);
            var sb = new StringBuilder();
            // Example: 5 takes the mark at index 0 and repeats it (4 / 4) + 1 = 2 times.
            string mark = ChicagoMarks[(value - 1) % ChicagoMarks.Length];
            for (int i = 0; i <= (value - 1) / ChicagoMarks.Length; i++)
                sb.Append(mark);
            return sb.ToString();
        }

        /// <summary>1 to 20 as the enclosed digit characters from <paramref name="one"/>; others stay decimal.</summary>
        private static string Enclosed(int value, char one) =>
            value >= 1 && value <= 20 ? ((char)(one + value - 1)).ToString() : value.ToString(CultureInfo.InvariantCulture);
    }
}
