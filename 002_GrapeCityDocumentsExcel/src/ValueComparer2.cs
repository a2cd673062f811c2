using System;
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Compares numbers the way formulas do: at 15 significant digits (MathHelpers.RoundTo15Digits),
    /// so that values which differ only in the binary digits past that (0.1 + 0.2 and 0.3) count as
    /// equal.
    /// </summary>
    internal static class ValueComparer2
    {
        /// <summary>-1, 0 or 1 as the left number is below, equal to or above the right at 15 digits.</summary>
        public static int f(double left, double right)
        {
            if (left == right)
            {
                return 0;
            }
            return Math.Sign(left.RoundTo15Digits().CompareTo(right.RoundTo15Digits()));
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

        /// <summary>
        /// Whether a value stands for a number: a number of any type, or a text that is a number
        /// literal (as <see cref="a(string)"/>).
        /// </summary>
        public static bool a(object value)
        {
            switch (value)
            {
                case string text:
                    return a(text);
                case double _:
                case float _:
                case decimal _:
                case int _:
                case long _:
                case short _:
                case byte _:
                case uint _:
                case ulong _:
                case ushort _:
                case sbyte _:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>Whether the text is a number literal (invariant notation, as formulas store them).</summary>
        public static bool a(string text)
        {
            return !string.IsNullOrEmpty(text) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
        }
    }
}
