/*
 * Converts an octal number argument to hexadecimal text for OCT2HEX by the same route as OCT2BIN.
 * It accepts -536870912 through 536870911 and calls NumberConversion.v with base 16.
 */
using System;
namespace GrapeCity.Documents.Excel.Functions
{
internal class Oct2HexFunction : TextFunctionBase
{
	public Oct2HexFunction() : base(new string[] { "OCT2HEX" })
	{
		m = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Element), new ArgSpec(ArgType.Element) });
	}
	
	public override String ComputeText(CalcContext2 context, Dependency args)
	{
		const double maxOctal = 7.777777777E+09d;
		const double minValue = -5.36870912E+08d;
		const double maxValue = 536870911;
		var hasPlaces = args.or(1);
		double places = 1d;
		// Places is read and checked first, so its error comes before the NA for a missing number.
		// When it is absent, places stays 1 and hasPlaces false skips the length check.
		if (hasPlaces)
		{
			const double minPlaces = 1d;
			const double maxPlaces = 10d;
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

		var number = NumberConversion.l(context, args, 0, 0d, maxOctal, false);
		if (context.jz != 0)
		{
			return String.Empty;
		}

		long value;
		int parsedLength;
		string result;
		// The number's default ToString text is what NumberConversion.u parses with base 8. Any
		// unparsed remainder, shown by parsedLength, gives Num.
		string text = number.ToString();
		value = NumberConversion.u(text, 8, out parsedLength);
		if (parsedLength < text.Length)
		{
			context.jz = CalcError.Num;
			return String.Empty;
		}

		if (value < minValue || value > maxValue)
		{
			context.jz = CalcError.Num;
			return String.Empty;
		}

		result = NumberConversion.v(value, 16, (long)places);
		// Negative values skip the length check. Otherwise places 2 with a three-character result
		// gives Num.
		if (hasPlaces && 0 <= value && places < result.Length)
		{
			context.jz = CalcError.Num;
			return String.Empty;
		}

		return result;
	}
}
}
