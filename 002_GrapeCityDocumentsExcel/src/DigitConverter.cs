/*
 * Splits numbers into decimal digits and trims doubles to 15 significant digits. IntDigits,
 * LongDigits and DoubleDigits return digits least significant first, and the wider ones hand off
 * to the narrower one when the value fits its range.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal static class DigitConverter
    {
        public static int[] ToIntArray(PackedNumber.PackedDigitView digits)
        {
            int[] result = new int[digits.TotalLength];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = digits[i];
            }
            return result;
        }

        public static int[] ToReversedIntArray(PackedNumber.PackedDigitView digits)
        {
            int[] result = new int[digits.TotalLength];
            for (int i = 0; i < result.Length; i++)
            {
                result[result.Length - i - 1] = digits[i];
            }
            return result;
        }
        /// <summary>
        /// Peels off the units digit each pass without the % operator; 305 yields [5, 0, 3], and 0
        /// yields [0].
        /// </summary>
        internal static IReadOnlyList<int> IntDigits(int number)
        {
            List<int> list = new List<int>(10);

            while (number >= 10)
            {
                int nextNumber = number / 10;
                int unitDigit = number - nextNumber * 10;
                list.Add(unitDigit);
                number = nextNumber;
            }
            list.Add(number);

            return list;
        }

        internal static IReadOnlyList<int> LongDigits(long number)
        {
            // Values below this bound fit in an int, so the cheaper int loop is used.
            if (number < 2147483646L)
            {
                return IntDigits((int)number);
            }

            List<int> list = new List<int>(19);

            while (number >= 10)
            {
                var nextNumber = number / 10;
                long unitDigit = number - nextNumber * 10;
                list.Add((int)unitDigit);
                number = nextNumber;
            }
            list.Add((int)number);

            return list;
        }

        internal static IReadOnlyList<int> DoubleDigits(double numberDouble)
        {
            // Values under 0.1 give no digits, while values from 0.1 up to 1 truncate to 0 and
            // give [0].
            if (numberDouble < 0.1)
            {
                return EmptyArray;
            }

            if (numberDouble < 9.2233720368547758E+18)
            {
                return LongDigits((long)numberDouble);
            }

            List<int> list = new List<int>(19);
            // Beyond the long range the '#' format gives the integer text. Subtracting 48 turns
            // each char '0' to '9' into its digit, and reversing puts units first.
            string doubleString = numberDouble.ToString("#");

            for (int i = 0; i < doubleString.Length; i++)
            {
                list.Add(doubleString[i] - 48);
            }
            list.Reverse();
            return list;
        }

        /// <summary>
        /// Counts integer digits by dividing the ref argument down below 10, so the caller also
        /// gets the scaled value back: 1234.5 returns 4 and leaves 1.2345.
        /// </summary>
        public static int CountDigits(ref double number)
        {
            int length = 1;
            while (number >= 10)
            {
                length++;
                number = number / 10;
            }

            return length;
        }

        public static double TrimTo15Digits(double number)
        {
            if (double.IsNaN(number) || double.IsInfinity(number) || number == 0)
            {
                return number;
            }
            return double.Parse(number.ToString("G15"));
        }

        private static readonly int[] EmptyArray = new int[] { };

    }
}
