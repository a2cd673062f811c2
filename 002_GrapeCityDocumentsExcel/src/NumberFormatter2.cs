/*
 * Formats numbers and other cell values as text. Each number becomes a PackedNumber, and its Span
 * selects fixed or exponential notation and a rounding width. Both writers fill a per-thread
 * CharBuffer from right to left and copy the result into a new string.
 */
namespace GrapeCity.Documents.Excel
{
    using System;

    internal static class NumberFormatter2
    {
        /// <summary>
        /// Each thread gets its own reused buffer. Because a ThreadStatic field has no per-thread
        /// initializer, GetBuffer has to create it on first use in each thread.
        /// </summary>
        [ThreadStatic]
        private static CharBuffer buffer;

        /// <summary>
        /// A double is formatted, a bool becomes "TRUE" or "FALSE" and a CalcError becomes its
        /// error text. A string gives null, and anything else, including null, gives an empty
        /// string.
        /// </summary>
        public static string FormatValue(object value, string decimalSeparator, string groupSeparator)
        {
            if (value is double d)
            {
                return FormatDouble(d, decimalSeparator, groupSeparator);
            }

            if (value is string)
            {
                return null;
            }
            else if (value is bool b)
            {
                return b ? "TRUE" : "FALSE";
            }
            else if (value is CalcError error)
            {
                return CalcErrors.GetErrorText(error);
            }

            return string.Empty;
        }

        public static string FormatDouble(double value, string decimalSeparator, string groupSeparator)
        {
            return FormatDecimal(PackedNumber.FromDouble(value), decimalSeparator, groupSeparator);
        }

        public static string FormatDecimal(PackedNumber number, string decimalSeparator, string groupSeparator)
        {
            int exponent = number.Span;
            // A Span of 11 or more switches to exponential form, with 6 passed to RoundAbsolute.
            if (exponent >= 11) return FormatExponential(number.RoundAbsolute(6), decimalSeparator, groupSeparator);
            if (exponent >= -4)
            {
                int n;
                // The rounding width depends on the Span: 10 plus the Span when it is negative (a
                // Span of -3 gives 7), 10 for Spans 0 through 9, and 11 for a Span of exactly 10.
                if (exponent < 0) n = 10 + exponent;
                else if (exponent < 10) n = 10;
                else n = 11;
                return FormatFixed(number.RoundAbsolute(n).ShiftUpOne(), decimalSeparator, groupSeparator);
            }
            // For Spans -9 through -5, fixed form is kept only while DigitCount minus the Span is
            // at most 10. For example, a Span of -6 with 3 digits gives 9 and stays fixed, while 5
            // digits gives 11 and goes exponential.
            if (exponent >= -9 && number.DigitCount - exponent <= 10) return FormatFixed(number.RoundAbsolute(6).ShiftUpOne(), decimalSeparator, groupSeparator);
            else return FormatExponential(number.RoundAbsolute(6), decimalSeparator, groupSeparator);
        }

        private static CharBuffer GetBuffer(string decimalSeparator, string groupSeparator)
        {
            if (buffer == null)
            {
                buffer = new CharBuffer(decimalSeparator, groupSeparator);
            }
            else
            {
                // A buffer from an earlier call is reused, so its separators are reset and its
                // contents cleared before use.
                buffer.SetSeparators(decimalSeparator, groupSeparator);
                buffer.Clear();
            }

            return buffer;
        }

        // Formats the specified mantissa and exponent
        private static string FormatExponential(PackedNumber number, string decimalSeparator, string groupSeparator)
        {
            // Zero returns "0" immediately, without touching the shared buffer.
            if (number.IsZero) return Zero;

            CharBuffer chars = GetBuffer(decimalSeparator, groupSeparator);

            // The text is built backwards: first the exponent digits, then the sign and E, then
            // the fraction and decimal separator, then the integer digits and a leading minus.
            var exp = number.Span;

            chars.PrependNumber(Math.Abs(exp), 2);
            // A zero exponent falls into the else branch and gets '+'.
            if (exp < 0)
            {
                chars.Prepend('-');
            }
            else
            {
                chars.Prepend('+');
            }

            chars.Prepend('E');
            var m = number.FractionDigits;
            // The decimal separator is written only when there are fraction digits, so a whole
            // mantissa prints with no separator.
            if (m.TotalLength > 0)
            {
                chars.PrependFraction(m, 1);
                chars.PrependDecimalSeparator();
            }

            chars.PrependInteger(number.IntegerDigits, 1);

            if (number.IsNegative)
            {
                chars.Prepend('-');
            }

            // A new string is built because the buffer is reused by the next call on this thread.
            return new string(chars.ToCharArray());
        }

        private static string FormatFixed(PackedNumber number, string decimalSeparator, string groupSeparator)
        {
            if (number.IsZero) return Zero;

            CharBuffer chars = GetBuffer(decimalSeparator, groupSeparator);
            var m = number.FractionDigits;
            if (m.TotalLength > 0)
            {
                chars.PrependFraction(m, 1);
                chars.PrependDecimalSeparator();
            }

            var integerDigits = number.IntegerDigits;
            chars.PrependInteger(integerDigits, 1);

            if (number.IsNegative)
            {
                chars.Prepend('-');
            }

            return new string(chars.ToCharArray());
        }

        /// <summary>
        /// Formats a number with 15 passed to RoundAbsolute. NaN and infinities give the Num error
        /// text instead of digits.
        /// </summary>
        public static string FormatRounded(double value, string decimalSeparator, string groupSeparator)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return CalcErrors.GetErrorText(CalcError.Num);
            }
            var number = PackedNumber.FromDouble(value);
            var exp = number.Span;

            // A Span of 20 or more, or of -18 or less, uses exponential form. Everything in
            // between is written fixed.
            if (exp >= 20 || exp <= -18) return FormatExponential(number.RoundAbsolute(15), decimalSeparator, groupSeparator);
            return FormatFixed(number.RoundAbsolute(15).ShiftUpOne(), decimalSeparator, groupSeparator);
        }

        static readonly string Zero = "0";
    }
}
