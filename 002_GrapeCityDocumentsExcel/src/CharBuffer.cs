using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The reusable buffer the number formatters write a number into from its last character to
    /// its first (exponent, fraction, decimal separator, integer digits, sign), so each step puts
    /// its text in front of what is there. Append and Prepend both put in front (the formatters
    /// that walk the integer digits from the units outward call it appending); u, h, b, c, d, e, q
    /// and x are the letters the fast formatters use for Clear, Prepend, PrependFraction,
    /// PrependInteger, the grouped PrependInteger, PrependDecimalSeparator, PrependNumber and
    /// ToCharArray.
    /// </summary>
    internal sealed class CharBuffer
    {
        private char[] chars = new char[64];

        private int start = 64;

        private string decimalSeparator;

        private string groupSeparator;

        public CharBuffer(string decimalSeparator, string groupSeparator)
        {
            SetSeparators(decimalSeparator, groupSeparator);
        }

        public void SetSeparators(string decimalSeparator, string groupSeparator)
        {
            this.decimalSeparator = string.IsNullOrEmpty(decimalSeparator) ? "." : decimalSeparator;
            this.groupSeparator = groupSeparator ?? string.Empty;
        }

        /// <summary>The number of characters written.</summary>
        public int Length => chars.Length - start;

        public void Clear()
        {
            start = chars.Length;
        }

        public void u() => Clear();

        public void Prepend(char c)
        {
            if (start == 0)
            {
                var larger = new char[chars.Length * 2];
                Array.Copy(chars, 0, larger, chars.Length, chars.Length);
                start = chars.Length;
                chars = larger;
            }
            chars[--start] = c;
        }

        public void Append(char c) => Prepend(c);

        public void h(char c) => Prepend(c);

        public void Prepend(string text)
        {
            for (int i = text.Length - 1; i >= 0; i--)
                Prepend(text[i]);
        }

        public void PrependDecimalSeparator() => Prepend(decimalSeparator);

        public void AppendDecimalSeparator() => Prepend(decimalSeparator);

        public void e() => Prepend(decimalSeparator);

        /// <summary>The fraction digits, padded with zeros after them to at least count.</summary>
        public void PrependFraction(PackedNumber.PackedDigitView digits, int count)
        {
            for (int i = Math.Max(count, digits.TotalLength) - 1; i >= 0; i--)
                Prepend((char)('0' + (i < digits.TotalLength ? digits[i] : 0)));
        }

        public void b(PackedNumber.PackedDigitView digits, int count) => PrependFraction(digits, count);

        /// <summary>The integer digits, padded with zeros in front to at least minDigits.</summary>
        public void PrependInteger(PackedNumber.PackedDigitView digits, int minDigits)
        {
            PrependInteger(digits, minDigits, false);
        }

        public void c(PackedNumber.PackedDigitView digits, int minDigits) => PrependInteger(digits, minDigits, false);

        /// <summary>The integer digits with the group separator between each three.</summary>
        public void d(PackedNumber.PackedDigitView digits, int minDigits) => PrependInteger(digits, minDigits, true);

        private void PrependInteger(PackedNumber.PackedDigitView digits, int minDigits, bool grouped)
        {
            int count = Math.Max(digits.TotalLength, minDigits);
            for (int n = 0; n < count; n++)
            {
                if (grouped && n > 0 && n % 3 == 0)
                    Prepend(groupSeparator);
                int index = digits.TotalLength - 1 - n;
                Prepend((char)('0' + (index >= 0 ? digits[index] : 0)));
            }
        }

        /// <summary>A non-negative whole number, padded with zeros in front to at least minDigits.</summary>
        public void PrependNumber(int value, int minDigits)
        {
            int n = 0;
            do
            {
                Prepend((char)('0' + value % 10));
                value /= 10;
                n++;
            }
            while (value > 0 || n < minDigits);
        }

        public void q(int value, int minDigits) => PrependNumber(value, minDigits);

        public char[] ToCharArray()
        {
            var result = new char[Length];
            Array.Copy(chars, start, result, 0, result.Length);
            return result;
        }

        public char[] ToArray() => ToCharArray();

        public char[] x() => ToCharArray();

        public override string ToString() => new string(chars, start, Length);
    }
}
