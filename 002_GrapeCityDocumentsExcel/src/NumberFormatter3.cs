/*
 * Converts integers and doubles to ASCII decimal bytes, filling a per-thread 128-byte scratch
 * buffer from its end backwards, lowest digit first. FormatDouble copies the written tail into a
 * new array, while FormatInt returns a span over the shared buffer, which the next formatting call
 * on the same thread overwrites.
 */
using System;
using System.Text;

namespace GrapeCity.Documents.Excel
{
	internal static class NumberFormatter3
	{
		/// <summary>
		/// ThreadStatic fields start null on every thread, so each user allocates lazily instead of
		/// relying on an initializer.
		/// </summary>
		[ThreadStatic]
		private static byte[] scratch;

		public static byte[] GetBuffer()
		{
            if (scratch == null)
            {
                scratch = new byte[128];
            }
            return scratch;
        }

		public static byte[] FormatDouble(double value)
		{
            byte[] digits = NumberFormatter3.GetBuffer();
            byte[] result;
            // Write position: digits go to index 127 downwards, and the result is the 127 - i
            // bytes from i + 1.
            int i = 127;
            // Values outside this range skip the digit paths and use the round-trip "r" format.
            if ((value < -2147483647.0) || (value > 2147483646.0))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(value.ToString("r", FormatContext.e).ToCharArray());
                result = new byte[bytes.Length];
                Buffer.BlockCopy(bytes, 0, result, 0, bytes.Length);
                return result;
            }
            int integer = (int)value;
            // Whole numbers: digits of the magnitude, then a leading '-' if negative; -12 yields
            // "-12".
            if (value == (double)integer)
            {
                integer = Math.Abs(integer);
                while (integer >= 10)
                {
                    int quotient = integer / 10;
                    int digit = integer - (quotient * 10);
                    digits[i--] = (byte)(digit + 0x30);
                    integer = quotient;
                }
                digits[i--] = (byte)(integer + 0x30);
                if (value < 0.0)
                {
                    digits[i--] = 0x2d;
                }
                result = new byte[0x7f - i];
                Buffer.BlockCopy(digits, i + 1, result, 0, 0x7f - i);
                return result;
            }
            // More than nine decimal places cannot be written by the nine-digit fraction path, so
            // these also use the round-trip format.
            if (Math.Round(value, 9) != value)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(value.ToString("r", FormatContext.e).ToCharArray());
                result = new byte[bytes.Length];
                Buffer.BlockCopy(bytes, 0, result, 0, bytes.Length);
                return result;
            }
            // The cast truncates toward zero, so for -1.5 integer is -1 and fraction is 500000000.
            int fraction = (int)Math.Round((double)(Math.Abs((double)(value - integer)) * 1000000000.0));
            bool significant = false;
            // Trailing zeros are skipped until the first nonzero digit; once fraction is a single
            // digit, later passes pad with zeros. For 1.05 fraction 50000000 gives "05", so the
            // output is "1.05".
            for (int j = 0; j < 9; j++)
            {
                if (fraction >= 10)
                {
                    int quotient = fraction / 10;
                    int digit = fraction - (quotient * 10);
                    if (significant)
                    {
                        digits[i--] = (byte)(digit + 0x30);
                    }
                    else if (digit != 0)
                    {
                        significant = true;
                        digits[i--] = (byte)(digit + 0x30);
                    }
                    fraction = quotient;
                }
                else if (fraction > 0)
                {
                    digits[i--] = (byte)(fraction + 0x30);
                    fraction = 0;
                }
                else
                {
                    digits[i--] = 0x30;
                }
            }
            digits[i--] = 0x2e;
            integer = Math.Abs(integer);
            while (integer >= 10)
            {
                int quotient = integer / 10;
                int digit = integer - (quotient * 10);
                digits[i--] = (byte)(digit + 0x30);
                integer = quotient;
            }
            digits[i--] = (byte)(integer + 0x30);
            if (value < 0.0)
            {
                digits[i--] = 0x2d;
            }
            result = new byte[0x7f - i];
            Buffer.BlockCopy(digits, i + 1, result, 0, 0x7f - i);
            return result;
        }

		/// <summary>
		/// Writes the digits of a non-negative value, e.g. 305 gives "305"; the span aliases
		/// scratch.
		/// </summary>
		public static Span<byte> FormatInt(int value)
        {
            if (scratch == null)
            {
                scratch = new byte[128];
            }
            int i = 127;
            while (value >= 10)
            {
                int quotient = value / 10;
                int digit = value - (quotient * 10);
                scratch[i--] = (byte)(digit + 0x30);
                value = quotient;
            }
            scratch[i--] = (byte)(value + 0x30);
            return scratch.AsSpan(i + 1, 0x7f - i);
        }
	}
}
