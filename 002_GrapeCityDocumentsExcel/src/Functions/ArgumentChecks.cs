/*
 * Validates pairs of numeric arguments read through args.oo for functions that work on whole
 * numbers. The first argument must be an integer from 0 to MaxPackedValue, and a second shift
 * argument must have a magnitude no larger than 53. Each public check stores CalcError.Num in
 * context.jz and returns false on failure, so callers test the return value before using the out
 * values.
 */
using System;
namespace GrapeCity.Documents.Excel.Functions
{
internal static partial class ArgumentChecks
{
	
	/// <summary>
	/// 2^48 - 1, that is 281474976710655: the largest first argument any check here accepts.
	/// </summary>
	const long MaxPackedValue = (1L << 48) - 1;
	
	private static bool TryGetNonNegativeInteger(double value, out long result)
	{
		// Positive infinity fails the upper bound, and any fractional part of 1E-15 or more fails.
		// So 3.0 gives 3, while 3.5 and -1 give false.
		if (double.IsNaN(value) || value < 0d || MaxPackedValue < value || Math.Abs(value - Math.Truncate(value)) >= 1E-15)
		{
			result = 0L;
			return false;
		}

		result = (long)value;
		return true;
	}
	
	public static bool TryGetTwoLongs(CalcContext2 context, Dependency args, out long first, out long second)
	{
		double firstValue = args.oo(context, 0);
		double secondValue = args.oo(context, 1);
		if (!ArgumentChecks.TryGetNonNegativeInteger(firstValue, out first) || !ArgumentChecks.TryGetNonNegativeInteger(secondValue, out second))
		{
			context.jz = CalcError.Num;
			// The || stops after a failed first argument and leaves second unassigned, so it must
			// be set to zero here.
			second = 0L;
			return false;
		}

		return true;
	}
	
	public static bool TryGetLongAndInt(CalcContext2 context, Dependency args, out long number, out int shift)
	{
		double numberValue = args.oo(context, 0);
		double shiftValue = args.oo(context, 1);
		// The shift test uses Math.Abs, so a negative shift is held to the same limit of 53 as a
		// positive one. The signed value is converted again after the checks pass.
		if (!ArgumentChecks.TryGetNonNegativeInteger(numberValue, out number)
			|| double.IsNaN(shiftValue)
			|| ArgConverter.a(Math.Abs(shiftValue), context, CalcError.Num) > 53)
		{
			context.jz = CalcError.Num;
			// The || may stop before shift is assigned, so it is set to zero explicitly.
			shift = 0;
			return false;
		}

		shift = ArgConverter.a(shiftValue, context, CalcError.Num);
		return true;
	}
	
	public static bool CheckPackedRange(CalcContext2 context, long value)
	{
		// Accepts 0 through MaxPackedValue inclusive and rejects everything else with Num.
		if (value > MaxPackedValue || value < 0)
		{
			context.jz = CalcError.Num;
			return false;
		}

		return true;
	}
}
}
