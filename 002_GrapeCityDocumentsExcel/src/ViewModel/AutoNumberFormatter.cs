// The numbers of a shape text's auto-numbered paragraphs (a:buAutoNum, ShapeDrawingBuilder)
// and the chart engine's date values (ChartOptionBuilder's date axes).
using System;
using System.Globalization;
using System.Text;

namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// The text of an auto-numbered paragraph's number in its scheme (a:buAutoNum type, given in
    /// lower case as the shape builder passes it): arabic, alphabetic (a..z, then aa, bb ... as
    /// Office repeats the letter), roman, circled, full-width (Db) and the East Asian, Thai, Hindi and
    /// Hebrew digits, each with the scheme's punctuation: "(1)" ParenBoth, "1)" ParenR, "1." Period,
    /// "1" Plain, "- 1 -" 2Minus, "1 -" 1Minus.
    /// </summary>
    internal static class AutoNumberFormatter
    {
        public static string Format(string scheme, int number)
        {
            string name = (scheme ?? "arabicperiod").Trim().ToLowerInvariant();
            if (number < 1)
            {
                number = 1;
            }
            string digits = Digits(name, number);
            if (name.EndsWith("parenboth", StringComparison.Ordinal))
            {
                return "(" + digits + ")";
            }
            if (name.EndsWith("parenr", StringComparison.Ordinal))
            {
                return digits + ")";
            }
            if (name.EndsWith("dbperiod", StringComparison.Ordinal))
            {
                return digits + "\uFF0E";
            }
            if (name.EndsWith("period", StringComparison.Ordinal))
            {
                return digits + ".";
            }
            if (name.EndsWith("2minus", StringComparison.Ordinal))
            {
                return "- " + digits + " -";
            }
            if (name.EndsWith("1minus", StringComparison.Ordinal))
            {
                return digits + " -";
            }
            return digits;
        }

        /// <summary>The number in the scheme's digits (its name's start says which).</summary>
        private static string Digits(string name, int number)
        {
            if (name.StartsWith("alphalc", StringComparison.Ordinal))
            {
                return Alpha(number, 'a');
            }
            if (name.StartsWith("alphauc", StringComparison.Ordinal))
            {
                return Alpha(number, 'A');
            }
            if (name.StartsWith("romanlc", StringComparison.Ordinal))
            {
                return Roman(number).ToLowerInvariant();
            }
            if (name.StartsWith("romanuc", StringComparison.Ordinal))
            {
                return Roman(number);
            }
            if (name.StartsWith("circlenum", StringComparison.Ordinal))
            {
                // Circled digits go up to 20 (U+2460..U+2473); the white-on-black ones up to 10 (U+2776..).
                if (name.Contains("wdblack") && number <= 10)
                {
                    return ((char)(0x2775 + number)).ToString();
                }
                return number <= 20 ? ((char)(0x245F + number)).ToString() : number.ToString(CultureInfo.InvariantCulture);
            }
            if (name.StartsWith("arabicdb", StringComparison.Ordinal))
            {
                return MapDigits(number, '\uFF10');
            }
            if (name.StartsWith("ea1", StringComparison.Ordinal))
            {
                return EastAsian(number);
            }
            if (name.StartsWith("thainum", StringComparison.Ordinal))
            {
                return MapDigits(number, '\u0E50');
            }
            if (name.StartsWith("thaialpha", StringComparison.Ordinal))
            {
                return Letter(number, "\u0E01\u0E02\u0E04\u0E07\u0E08\u0E09\u0E0A\u0E0B\u0E0C\u0E0D\u0E0E\u0E0F\u0E10\u0E11\u0E12\u0E13\u0E14\u0E15\u0E16\u0E17\u0E18\u0E19\u0E1A\u0E1B\u0E1C\u0E1D\u0E1E\u0E1F\u0E20\u0E21\u0E22\u0E23\u0E25\u0E27\u0E28\u0E29\u0E2A\u0E2B\u0E2C\u0E2D\u0E2E");
            }
            if (name.StartsWith("hindinum", StringComparison.Ordinal))
            {
                return MapDigits(number, '\u0966');
            }
            if (name.StartsWith("hindialpha", StringComparison.Ordinal))
            {
                return Letter(number, "\u0915\u0916\u0917\u0918\u0919\u091A\u091B\u091C\u091D\u091E\u091F\u0920\u0921\u0922\u0923\u0924\u0925\u0926\u0927\u0928\u092A\u092B\u092C\u092D\u092E\u092F\u0930\u0932\u0935\u0936\u0937\u0938\u0939");
            }
            if (name.StartsWith("hebrew", StringComparison.Ordinal))
            {
                return Letter(number, "\u05D0\u05D1\u05D2\u05D3\u05D4\u05D5\u05D6\u05D7\u05D8\u05D9\u05DB\u05DC\u05DE\u05E0\u05E1\u05E2\u05E4\u05E6\u05E7\u05E8\u05E9\u05EA");
            }
            return number.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>a..z, then the letter twice (aa, bb ...), three times and so on.</summary>
        private static string Alpha(int number, char first)
        {
            int index = (number - 1) % 26;
            int repeat = (number - 1) / 26 + 1;
            return new string((char)(first + index), repeat);
        }

        /// <summary>The letters of a script in turn, repeated as Alpha does past the last one.</summary>
        private static string Letter(int number, string letters)
        {
            int index = (number - 1) % letters.Length;
            int repeat = (number - 1) / letters.Length + 1;
            return new string(letters[index], repeat);
        }

        private static string Roman(int number)
        {
            if (number >= 4000)
            {
                return number.ToString(CultureInfo.InvariantCulture);
            }
            int[] values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
            string[] symbols = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < values.Length; i++)
            {
                while (number >= values[i])
                {
                    text.Append(symbols[i]);
                    number -= values[i];
                }
            }
            return text.ToString();
        }

        /// <summary>The decimal digits of the number in a script whose zero is at zero.</summary>
        private static string MapDigits(int number, char zero)
        {
            string plain = number.ToString(CultureInfo.InvariantCulture);
            StringBuilder text = new StringBuilder(plain.Length);
            foreach (char c in plain)
            {
                text.Append((char)(zero + (c - '0')));
            }
            return text.ToString();
        }

        /// <summary>The number in Chinese numerals (一 二 ... 十 十一 ... 九十九; larger ones digit by digit).</summary>
        private static string EastAsian(int number)
        {
            const string ones = "\u3007\u4E00\u4E8C\u4E09\u56DB\u4E94\u516D\u4E03\u516B\u4E5D";
            const char ten = '\u5341';
            if (number < 10)
            {
                return ones[number].ToString();
            }
            if (number < 100)
            {
                int tens = number / 10;
                int unit = number % 10;
                return (tens > 1 ? ones[tens].ToString() : string.Empty) + ten + (unit > 0 ? ones[unit].ToString() : string.Empty);
            }
            StringBuilder text = new StringBuilder();
            foreach (char c in number.ToString(CultureInfo.InvariantCulture))
            {
                text.Append(ones[c - '0']);
            }
            return text.ToString();
        }
    }

    /// <summary>The chart engine's date values: milliseconds since 1970-01-01 (a script date's time value).</summary>
    internal static class DateConverter
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Unspecified);

        /// <summary>The date's time value, read as the same clock time in UTC (no zone shift).</summary>
        public static double ToTimestamp(DateTime date)
        {
            return (DateTime.SpecifyKind(date, DateTimeKind.Unspecified) - Epoch).TotalMilliseconds;
        }

        /// <summary>The date of a time value.</summary>
        public static DateTime FromTimestamp(double milliseconds)
        {
            return Epoch.AddMilliseconds(milliseconds);
        }
    }
}
