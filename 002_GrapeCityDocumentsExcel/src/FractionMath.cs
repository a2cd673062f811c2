/*
 * Converts doubles to reduced fractions and rounds them at a decimal place. ToReducedFraction
 * scales by a power of ten and cancels with Gcd, falling back to ApproximateFraction when the
 * denominator still reaches 10^maxDigits. RoundToDigits shifts the decimal exponent in the value's
 * text before rounding.
 */
using System;
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
	internal static class FractionMath
	{
		private static readonly int[] PowersOfTen = new int[] { 1, 10, 100, 1000, 10000, 100000, 1000000, 10000000, 100000000, 1000000000 };

		/// <summary>
		/// Euclid's algorithm with Reduce in place of %. For Gcd(12, 18), 18 reduces to 6, then 12
		/// reduces to 0, giving 6. Gcd(x, 0) is x.
		/// </summary>
		public static uint Gcd(uint first, uint second)
		{
			if (first >= second)
			{
				if (second == 0u)
				{
					return first;
				}
				first = Reduce(first, second);
			}
			while (true)
			{
				if (first == 0u)
				{
					return second;
				}
				second = Reduce(second, first);
				if (second == 0u)
				{
					return first;
				}
				first = Reduce(first, second);
			}
		}

		/// <summary>
		/// Remainder by repeated subtraction, capped at 32 steps before falling back to %. It
		/// expects value &gt;= divisor &gt; 0, which Gcd keeps by always reducing the larger
		/// operand.
		/// </summary>
		private static uint Reduce(uint value, uint divisor)
		{
			for (int steps = 32; steps > 0; steps--)
			{
				value -= divisor;
				if (value < divisor)
				{
					return value;
				}
			}
			return value % divisor;
		}

		/// <summary>
		/// Picks how many decimal places to scale by: 9 minus the integer digit count, at most 8,
		/// plus one more when the scaled value still fits in a uint. For 3.75 this gives 9, because
		/// 3.75e9 fits.
		/// </summary>
		private static int GetDenominatorDigits(double value)
		{
			int magnitude = (int)Math.Log10(value);
			int digits = Math.Min(PowersOfTen.Length - 1 - magnitude, 8);
			int moreDigits = digits + 1;
			int result = (value * Math.Pow(10.0, moreDigits) <= 4.294967294E+09) ? moreDigits : digits;
			if (result < 0)
			{
				result = 0;
			}
			return result;
		}

		public static void ToReducedFraction(double value, int maxDigits, out uint numerator, out uint denominator)
		{
			int digitLimit = Math.Min(maxDigits, PowersOfTen.Length - 1);
			int digits = FractionMath.GetDenominatorDigits(value);
			numerator = (uint)(value * (double)PowersOfTen[digits]);
			uint maxDenominator = (uint)PowersOfTen[digitLimit];
			denominator = (uint)PowersOfTen[digits];
			uint divisor = FractionMath.Gcd(numerator, denominator);
			numerator /= divisor;
			denominator /= divisor;
			if (denominator >= maxDenominator)
			{
				FractionMath.ApproximateFraction(value, digitLimit, out numerator, out denominator);
				uint commonDivisor = FractionMath.Gcd(numerator, denominator);
				if (commonDivisor > 0u)
				{
					numerator /= commonDivisor;
					denominator /= commonDivisor;
				}
			}
		}

		/// <summary>
		/// Tries each numerator below the limit with its nearest denominator, keeping the smallest
		/// error until the denominator would pass the limit. Parts above 0.5 are searched as 1 -
		/// part and flipped back: 0.75 finds 1/4 and returns 3/4.
		/// </summary>
		private static void ApproximateFraction(double value, int maxDigits, out uint numerator, out uint denominator)
		{
			denominator = 0u;
			numerator = 0u;
			uint first = 1u;
			uint limit = (uint)PowersOfTen[maxDigits];
			double bestError = value;
			uint wholePart = (uint)Math.Truncate(value);
			double fraction = value - (double)wholePart;
			bool complement = false;
			if (fraction > 0.5)
			{
				fraction = 1.0 - fraction;
				complement = true;
			}
			for (uint candidate = first; candidate < limit; candidate++)
			{
				double ratio = (double)candidate / fraction;
				uint candidateDenominator = (uint)Math.Round(ratio);
				double approximation = (double)candidate / (double)candidateDenominator;
				double error = Math.Abs(approximation - fraction);
				// If even numerator 1 needs too big a denominator, the part is set to whichever of
				// 0/1 or 1/(limit - 1) is nearer.
				if (candidateDenominator + 1u > limit)
				{
					if (candidate == first)
					{
						double distanceToZero = Math.Abs(fraction);
						double distanceToSmallest = Math.Abs(1.0 / (double)(limit - 1u) - fraction);
						if (distanceToZero <= distanceToSmallest)
						{
							numerator = 0u;
							denominator = 1u;
						}
						else
						{
							numerator = 1u;
							denominator = limit - 1u;
						}
					}
					break;
				}
				if (error < bestError)
				{
					denominator = candidateDenominator;
					numerator = (uint)Math.Round(approximation * ratio);
					bestError = error;
				}
			}
			if (complement)
			{
				numerator = denominator - numerator;
			}
			numerator += wholePart * denominator;
		}

		internal static double RoundToDigits(double value, int digits)
		{
			double rounded = 0.0;
			if (FractionMath.TryRoundByExponent(value, digits, ref rounded))
			{
				return rounded;
			}
			return Math.Round(value, digits, MidpointRounding.AwayFromZero);
		}

		private static bool TryRoundByExponent(double value, int digits, ref double result)
		{
			if (double.IsNaN(value) || double.IsInfinity(value))
			{
				result = value;
				return true;
			}
			bool negative = value < 0.0;
			value = negative ? (0.0 - value) : value;
			if (digits == 0)
			{
				value = Math.Round(value, MidpointRounding.AwayFromZero);
				result = negative ? (0.0 - value) : value;
				return true;
			}
			// Splitting the invariant text on 'E' gives mantissa and exponent. The exponent is
			// raised by digits, so rounding to an integer rounds at the wanted place. With 2
			// digits, 2.675 becomes 2.675E2, parses as 267.5, rounds to 268 and is shifted back to
			// 2.68.
			string[] parts = value.ToString(CultureInfo.InvariantCulture).Split('E');
			int exponent = (parts.Length >= 2) ? (Convert.ToInt32(parts[1], CultureInfo.InvariantCulture) + digits) : digits;
			if (exponent > 292 || exponent < -292)
			{
				return false;
			}
			value = Math.Round(Convert.ToDouble(parts[0] + "E" + Convert.ToString(exponent, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture), MidpointRounding.AwayFromZero);
			value = negative ? (0.0 - value) : value;
			parts = value.ToString(CultureInfo.InvariantCulture).Split('E');
			result = Convert.ToDouble(parts[0] + "E" + Convert.ToString((parts.Length >= 2) ? (Convert.ToInt32(parts[1], CultureInfo.InvariantCulture) - digits) : (-digits), CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
			return true;
		}
	}
}
