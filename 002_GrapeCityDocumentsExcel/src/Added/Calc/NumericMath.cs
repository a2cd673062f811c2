using System;
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Powers and factorials for the math and statistics functions: d gives an exact power of ten
    /// (the scale ROUND, ROUNDUP and ROUNDDOWN multiply by), b a factorial, c and Pow a power.
    /// </summary>
    internal static class NumericMath
    {
        /// <summary>x raised to y.</summary>
        public static double Pow(double x, double y)
        {
            return Math.Pow(x, y);
        }

        public static double c(double x, double y)
        {
            return Pow(x, y);
        }

        /// <summary>
        /// The factorial of the whole part of n: 1 for n below 2, infinity past 170 (where it leaves
        /// the range of a double).
        /// </summary>
        public static double b(double n)
        {
            double result = 1.0;
            for (int i = 2; i <= Math.Floor(n); i++)
            {
                result *= i;
                if (double.IsInfinity(result))
                {
                    break;
                }
            }
            return result;
        }

        /// <summary>10 to the power n, read from its decimal form so that it is the nearest double (1E-1 is 0.1).</summary>
        public static double d(int n)
        {
            return double.Parse("1E" + n.ToString(CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
