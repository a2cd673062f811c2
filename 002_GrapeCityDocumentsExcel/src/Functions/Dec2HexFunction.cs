/*
 * Produces the DEC2HEX text for a number and an optional places argument, with the text coming
 * from NumberConversion.v in base 16. Places is read and checked before the number, so a places
 * error is reported first.
 */
using System;
namespace GrapeCity.Documents.Excel.Functions
{
internal class Dec2HexFunction : TextFunctionBase
{
	public Dec2HexFunction() : base(new string[] { "DEC2HEX" })
	{
		m = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number) });
	}
	
	public override String ComputeText(CalcContext2 context, Dependency args)
	{
		double places = 1d;
		if (args.or(1))
		{
			places = NumberConversion.j(context, args, 1, 1d, 10d);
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

		double number = NumberConversion.j(context, args, 0, -549755813888d, 549755813887d);
		if (context.jz != 0)
		{
			return String.Empty;
		}

		var result = NumberConversion.v((long)number, 16, (long)places);
		// Only a supplied places argument with a non-negative number is held to the length limit,
		// and the comparison uses the untruncated double: places 2.5 against a three-character
		// result gives Num.
		if (args.or(1) && number >= 0d && places < result.Length)
		{
			context.jz = CalcError.Num;
			return String.Empty;
		}

		return result;
	}
}
}
