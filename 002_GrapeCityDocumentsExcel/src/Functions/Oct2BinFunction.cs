/*
 * Converts an octal number given as an element to binary text for OCT2BIN. Places and the number
 * are read through NumberConversion.l, and the number's ToString digits are parsed by
 * NumberConversion.u with base 8. The value is then bounded to -512 through 511, and
 * NumberConversion.v renders it in base 2.
 */
using System;
namespace GrapeCity.Documents.Excel.Functions
{
internal class Oct2BinFunction : TextFunctionBase
{
	public Oct2BinFunction() : base(new string[] { "OCT2BIN" })
	{
		m = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Element), new ArgSpec(ArgType.Element) });
	}
	
	public override String ComputeText(CalcContext2 context, Dependency args)
	{
		var hasPlaces = args.or(1);
		double places = 1d;
		if (hasPlaces)
		{
			const double minPlaces = 1d;
			const double maxPlaces = 10d;
			// Places is read before the number, so a places error is reported ahead of the NA for
			// a missing number.
			places = NumberConversion.l(context, args, 1, minPlaces, maxPlaces, true);
			if (context.jz != 0)
			{
				return String.Empty;
			}
		}

		if (!args.or(0))
		{
			context.jz = CalcError.NA;
			return String.Empty;
		}

		const double maxOctal = 7.777777777E+09d;
		var number = NumberConversion.l(context, args, 0, 0d, maxOctal, false);
		if (context.jz != 0)
		{
			return String.Empty;
		}

		long value;
		int parsedLength;
		string result;
		// The digits come from the double's default ToString, so its decimal digits are what
		// NumberConversion.u reads as base 8. A parsedLength short of the text gives Num.
		var text = number.ToString();
		value = NumberConversion.u(text, 8, out parsedLength);
		if (parsedLength < text.Length)
		{
			context.jz = CalcError.Num;
			return String.Empty;
		}

		const double minValue = -512d;
		const double maxValue = 511d;
		if (value < minValue || maxValue < value)
		{
			context.jz = CalcError.Num;
			return String.Empty;
		}

		result = NumberConversion.v(value, 2, (long)places);
		// Applies only when places was supplied and the value is non-negative. The comparison uses
		// the double places, while v received it truncated.
		if (hasPlaces && 0 <= value && places < result.Length)
		{
			context.jz = CalcError.Num;
			return String.Empty;
		}

		return result;
	}
}
}
