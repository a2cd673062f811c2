using System;
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Compares numbers the way formulas do: at 15 significant digits, so that values which differ
    /// only in the binary digits past that (0.1 + 0.2 and 0.3) count as equal.
    /// </summary>
    internal static class ValueComparer2
    {
        /// <summary>The value rounded to 15 significant digits; 0, NaN and infinities as they are.</summary>
        public static double h(double value)
        {
            if (value == 0.0 || double.IsNaN(value) || double.IsInfinity(value))
            {
                return value;
            }
            return double.Parse(value.ToString("G15", CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>-1, 0 or 1 as the left number is below, equal to or above the right at 15 digits.</summary>
        public static int f(double left, double right)
        {
            if (left == right)
            {
                return 0;
            }
            return Math.Sign(h(left).CompareTo(h(right)));
        }

        public static int Compare(double left, double right)
        {
            return f(left, right);
        }

        /// <summary>Whether the two numbers are equal at 15 significant digits.</summary>
        public static bool e(double left, double right)
        {
            return f(left, right) == 0;
        }

        /// <summary>Whether the text is a number literal (invariant notation, as formulas store them).</summary>
        public static bool a(string text)
        {
            return !string.IsNullOrEmpty(text) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
        }
    }

    /// <summary>
    /// Orders texts the way formulas and criteria compare them: without regard to case, in the
    /// invariant culture (the fallback culture of CultureSources), so results do not depend on the
    /// machine's settings.
    /// </summary>
    internal static class StringCompareHelper
    {
        public static int Compare(string left, string right)
        {
            return c(left, right, false);
        }

        public static int a(string left, string right)
        {
            return c(left, right, false);
        }

        /// <summary>-1, 0 or 1; a null text orders as the empty text.</summary>
        public static int c(string left, string right, bool caseSensitive)
        {
            return Math.Sign(string.Compare(left ?? string.Empty, right ?? string.Empty, !caseSensitive, CultureInfo.InvariantCulture));
        }
    }
}
