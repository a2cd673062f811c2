/*
 * Produces DEC2OCT text the same way as the hexadecimal counterpart, but uses base 8 and passes
 * narrower bounds to NumberConversion.j. Places is read and checked first, then the number.
 */
using System;
namespace GrapeCity.Documents.Excel.Functions
{
internal class Dec2OctFunction : TextFunctionBase
{
	public Dec2OctFunction() : base(new string[] { "DEC2OCT" })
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

		double number = NumberConversion.j(context, args, 0, -536870912d, 536870911d);
		if (context.jz != 0)
		{
			return String.Empty;
		}

		var result = NumberConversion.v((long)number, 8, (long)places);
		// Negative numbers skip this check. Otherwise a result longer than the supplied places
		// gives Num, for example places 3 with a four-character result.
		if (args.or(1) && number >= 0d && places < result.Length)
		{
			context.jz = CalcError.Num;
			return String.Empty;
		}

		return result;
	}
}
}
