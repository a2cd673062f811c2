/*
 * Parses decimal text into a double without allocating. TryParseSpan skips leading control and
 * space characters and reads sign, digits, fraction and exponent into a 64-bit mantissa and a
 * power-of-ten exponent. For small exact cases it multiplies or divides directly; otherwise
 * ComputeFloat multiplies against PowerTables entries in 128 bits and builds the IEEE 754 bits.
 * When that result cannot be settled, it defers to double.TryParse with the invariant culture.
 * Parse wraps the try form and throws FormatException on failure.
 */
using System;
using System.Globalization;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace GrapeCity.Documents.Excel;

internal static class SpanDoubleParser
{
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static double Parse(string text)
	{
		return Parse(text.AsSpan());
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static double Parse(ReadOnlySpan<char> text)
	{
		if (!TryParseSpan(text, out var result))
		{
			throw new FormatException("Invalid double format");
		}
		return result;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool TryParse(string text, out double result)
	{
		return TryParseSpan(text.AsSpan(), out result);
	}

	/// <summary>
	/// Example: "12.5e1" gives mantissa 125, exponent -1 from the fraction and digitCount 3, then
	/// exponent 0 after e1, and the fast path returns 125.
	/// </summary>
	public static bool TryParseSpan(ReadOnlySpan<char> text, out double result)
	{
		result = 0.0;
		int i = 0;
		int length = text.Length;
		// Every character up to and including space counts as leading whitespace; text made only
		// of such characters fails.
		for (; i < length && text[i] <= ' '; i++)
		{
		}
		if (i == length)
		{
			return false;
		}
		bool negative = false;
		if (text[i] == '-')
		{
			negative = true;
			i++;
		}
		else if (text[i] == '+')
		{
			i++;
		}
		if (i == length)
		{
			return false;
		}
		// A character after the sign that is neither a digit nor a dot goes to the NaN and
		// infinity check.
		if (!IsDigit(text[i]) && text[i] != '.')
		{
			return TryParseSpecial(text, i, negative, out result);
		}
		int digitsStart = i;
		ulong mantissa = 0uL;
		// The mantissa wraps with more than 19 digits; digitCount catches that case below and the
		// digits are re-read.
		for (; i < length && IsDigit(text[i]); i++)
		{
			mantissa = mantissa * 10 + (uint)(text[i] - 48);
		}
		int integerEnd = i;
		long digitCount = integerEnd - digitsStart;
		long exponent = 0L;
		if (i < length && text[i] == '.')
		{
			i++;
			while (i < length && IsDigit(text[i]))
			{
				mantissa = mantissa * 10 + (uint)(text[i] - 48);
				i++;
			}
			// The exponent becomes minus the number of fraction digits, so "3.25" gives 1 + 1 - 4
			// = -2, and digitCount grows by the same count; "." alone leaves digitCount 0 and
			// fails.
			exponent = integerEnd + 1 - i;
			digitCount -= exponent;
		}
		if (digitCount == 0L)
		{
			return false;
		}
		long explicitExponent = 0L;
		if (i < length && (text[i] == 'e' || text[i] == 'E'))
		{
			i++;
			bool exponentNegative = false;
			if (i < length && text[i] == '-')
			{
				exponentNegative = true;
				i++;
			}
			else if (i < length && text[i] == '+')
			{
				i++;
			}
			// An e with no digits after it, as in "1e" or "1e+", makes the whole parse fail.
			if (i >= length || !IsDigit(text[i]))
			{
				return false;
			}
			long exponentValue = 0L;
			while (i < length && IsDigit(text[i]))
			{
				// Digits keep being consumed once the value passes 65536, but it stops growing,
				// which avoids overflow; such exponents already lie past the -342 and 308 limits.
				if (exponentValue < 65536)
				{
					exponentValue = exponentValue * 10 + (text[i] - 48);
				}
				i++;
			}
			if (exponentNegative)
			{
				exponentValue = -exponentValue;
			}
			exponent += exponentValue;
			explicitExponent = exponentValue;
		}
		bool truncated = false;
		// Leading zeros and dots carry no significance, so they are subtracted before deciding
		// whether the 64-bit mantissa could have overflowed.
		if (digitCount > 19)
		{
			for (int j = digitsStart; j < length && (text[j] == '0' || text[j] == '.'); j++)
			{
				if (text[j] == '0')
				{
					digitCount--;
				}
			}
			if (digitCount > 19)
			{
				// With more than 19 significant digits the mantissa is rebuilt until it reaches
				// 10^18, at most 19 digits, and the exponent is recomputed from where reading
				// stopped plus the explicit exponent.
				truncated = true;
				mantissa = 0uL;
				i = digitsStart;
				while (mantissa < 1000000000000000000uL && i < length && IsDigit(text[i]))
				{
					mantissa = mantissa * 10 + (uint)(text[i] - 48);
					i++;
				}
				if (mantissa >= 1000000000000000000uL)
				{
					exponent = integerEnd - i + explicitExponent;
				}
				else if (i < length && text[i] == '.')
				{
					i++;
					int fractionStart = i;
					while (mantissa < 1000000000000000000uL && i < length && IsDigit(text[i]))
					{
						mantissa = mantissa * 10 + (uint)(text[i] - 48);
						i++;
					}
					exponent = fractionStart - i + explicitExponent;
				}
			}
		}
		// An integer up to 2^53 converts to double exactly and exponents within 22 either way
		// index ExactPowersOfTen, so this path needs one rounded operation.
		if (-22 <= exponent && exponent <= 22 && mantissa <= 9007199254740992uL && !truncated)
		{
			result = ComposeFast(negative, mantissa, (int)exponent);
			return true;
		}
		DoubleBits bits = ComputeFloat(exponent, mantissa);
		// With dropped digits the true value lies between mantissa and mantissa + 1; if those
		// round to different doubles the result is undecided and Exponent -1 marks it for
		// fallback.
		if (truncated && bits != ComputeFloat(exponent, mantissa + 1))
		{
			bits.Exponent = -1;
		}
		if (bits.Exponent < 0)
		{
			// Exponent -1 is the fallback signal from ComputeFloat or the truncation check; the
			// framework parser then reads the original text.
			return double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result);
		}
		result = ToDouble(negative, bits);
		return true;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static bool IsDigit(char c)
	{
		return (uint)(c - 48) <= 9u;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static double ComposeFast(bool negative, ulong mantissa, int exponent)
	{
		double value = mantissa;
		if (exponent < 0)
		{
			value /= PowerTables.ExactPowersOfTen[-exponent];
		}
		else
		{
			value *= PowerTables.ExactPowersOfTen[exponent];
		}
		if (!negative)
		{
			return value;
		}
		return -value;
	}

	/// <summary>
	/// Matches case-insensitively at the given position, so "NaN", "inf" and "Infinity" are
	/// accepted; the sign applies to infinity but not to NaN, and characters after the match are
	/// not checked.
	/// </summary>
	private static bool TryParseSpecial(ReadOnlySpan<char> text, int start, bool negative, out double result)
	{
		result = 0.0;
		ReadOnlySpan<char> source = text.Slice(start);
		if (source.Length >= 3 && (source.StartsWith("NaN".AsSpan(), StringComparison.OrdinalIgnoreCase) || source.StartsWith("nan".AsSpan(), StringComparison.OrdinalIgnoreCase)))
		{
			result = double.NaN;
			return true;
		}
		if (source.StartsWith("Infinity".AsSpan(), StringComparison.OrdinalIgnoreCase) || source.StartsWith("inf".AsSpan(), StringComparison.OrdinalIgnoreCase))
		{
			result = (negative ? double.NegativeInfinity : double.PositiveInfinity);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Assembles the sign at bit 63, the biased exponent from bit 52 up and the 52-bit fraction
	/// below it.
	/// </summary>
	private static double ToDouble(bool negative, DoubleBits value)
	{
		ulong bits = value.Mantissa;
		bits |= (ulong)value.Exponent << 52;
		if (negative)
		{
			bits |= 0x8000000000000000uL;
		}
		return BitConverter.Int64BitsToDouble((long)bits);
	}

	/// <summary>
	/// A zero mantissa or an exponent below -342 gives +0 bits; above 308 gives exponent 2047 with
	/// a zero fraction, which is infinity. Otherwise the mantissa is shifted left until its top bit
	/// is set, multiplied by the table entry for the exponent, and the high word is cut down to the
	/// bits needed for rounding.
	/// </summary>
	private static DoubleBits ComputeFloat(long exponent, ulong mantissa)
	{
		DoubleBits result = default(DoubleBits);
		if (mantissa == 0uL || exponent < -342)
		{
			return default(DoubleBits);
		}
		if (exponent > 308)
		{
			result.Exponent = 2047;
			result.Mantissa = 0uL;
			return result;
		}
		int leadingZeros = BitOperations.LeadingZeroCount(mantissa);
		mantissa <<= leadingZeros;
		WideProduct product = ComputeProduct(55, exponent, mantissa);
		// A low word of all ones means the product may still be off; outside exponents -27 to 55
		// that cannot be ruled out, so the fallback is requested.
		if (product.Low == ulong.MaxValue)
		{
			bool inSafeRange = exponent >= -27 && exponent <= 55;
			if (!inSafeRange)
			{
				result.Exponent = -1;
				return result;
			}
		}
		int upperBit = (int)(product.High >> 63);
		result.Mantissa = product.High >> upperBit + 64 - 52 - 3;
		// Binary exponent: the estimate from Power10ToPower2, corrected for the top bit of the
		// product and the normalising shift, plus the 1023 bias.
		result.Exponent = Power10ToPower2((int)exponent) + upperBit - leadingZeros - -1023;
		// Subnormal result: shift right by 1 minus the exponent and round half up; the exponent
		// becomes 1 if rounding carried into bit 52, and a shift of 64 or more gives zero.
		if (result.Exponent <= 0)
		{
			if (-result.Exponent + 1 >= 64)
			{
				result.Exponent = 0;
				result.Mantissa = 0uL;
				return result;
			}
			result.Mantissa >>= -result.Exponent + 1;
			result.Mantissa += result.Mantissa & 1;
			result.Mantissa >>= 1;
			result.Exponent = ((result.Mantissa < 4503599627370496uL) ? 0 : 1);
			return result;
		}
		// An exactly halfway product with an even target: clearing the low bit stops the round-up
		// below, so ties go to even.
		if (product.Low <= 1 && exponent >= -4 && exponent <= 23 && (result.Mantissa & 3) == 1uL && result.Mantissa << upperBit + 64 - 52 - 3 == product.High)
		{
			result.Mantissa &= 18446744073709551614uL;
		}
		result.Mantissa += result.Mantissa & 1;
		result.Mantissa >>= 1;
		// Rounding carried to 2^53, so the fraction becomes 2^52 and the exponent moves up one.
		if (result.Mantissa >= 9007199254740992uL)
		{
			result.Mantissa = 4503599627370496uL;
			result.Exponent++;
		}
		// Clears bit 52, the implicit leading one that a normal double does not store.
		result.Mantissa &= 18442240474082181119uL;
		if (result.Exponent >= 2047)
		{
			result.Exponent = 2047;
			result.Mantissa = 0uL;
		}
		return result;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static int Power10ToPower2(int exp10)
	{
		return (217706 * exp10 >> 16) + 63;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static WideProduct ComputeProduct(int precision, long exponent, ulong mantissa)
	{
		int index = 2 * (int)(exponent - -342);
		WideProduct result = Multiply(mantissa, PowerTables.PowerOfFiveWord(index));
		ulong mask = (precision < 64) ? (ulong.MaxValue >> precision) : ulong.MaxValue;
		if ((result.High & mask) == mask)
		{
			WideProduct second = Multiply(mantissa, PowerTables.PowerOfFiveWord(index + 1));
			result.Low += second.High;
			if (second.High > result.Low)
			{
				result.High++;
			}
		}
		return result;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static WideProduct Multiply(ulong left, ulong right)
	{
		return new WideProduct(Math.BigMul(left, right, out var lower), lower);
	}

	/// <summary>
	/// Equality compares both fields so the truncation check can tell whether two candidate results
	/// differ.
	/// </summary>
	private struct DoubleBits : IEquatable<DoubleBits>
	{
		public ulong Mantissa;

		public int Exponent;

		public bool Equals(DoubleBits other)
		{
			return Mantissa == other.Mantissa && Exponent == other.Exponent;
		}

		public static bool operator ==(DoubleBits left, DoubleBits right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(DoubleBits left, DoubleBits right)
		{
			return !left.Equals(right);
		}

		public override bool Equals(object obj)
		{
			if (obj is DoubleBits other)
			{
				return Equals(other);
			}
			return false;
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(Mantissa, Exponent);
		}
	}

	private struct WideProduct
	{
		public ulong High;

		public ulong Low;

		public WideProduct(ulong high, ulong low)
		{
			High = high;
			Low = low;
		}
	}
}
