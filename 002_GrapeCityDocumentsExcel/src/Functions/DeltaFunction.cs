/*
 * Returns 1 or 0 for DELTA depending on CellReader.a(first, second), after converting both element
 * arguments through NumberConversion.g.
 */
namespace GrapeCity.Documents.Excel.Functions
{
internal class DeltaFunction : FunctionBase2
{
	public DeltaFunction() : base(new string[] { "DELTA" })
	{
		m = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Element), new ArgSpec(ArgType.Element) });
	}
	
	protected override double ComputeNumber(CalcContext2 context, Dependency args)
	{
		FormatContext settings = args.ho;
		double first = 0d;
		double second = 0d;

		CalcValue2 secondValue;

		// The second argument is read and converted before the first is tested with args.or, so an
		// error from it takes precedence over the NA for a missing first argument.
		secondValue = args.on(context, 1);
		if (context.jz != 0)
		{
			return 0d;
		}

		CalcError secondError = CalcError.None;
		second = NumberConversion.g(secondValue, ref secondError, settings, context);
		if (secondError != CalcError.None)
		{
			context.jz = secondError;
			return 0d;
		}

		if (!args.or(0))
		{
			context.jz = CalcError.NA;
			return 0d;
		}

		CalcValue2 firstValue;

		firstValue = args.on(context, 0);
		if (context.jz != 0)
		{
			return 0d;
		}

		CalcError firstError = CalcError.None;
		first = NumberConversion.g(firstValue, ref firstError, settings, context);
		if (firstError != CalcError.None)
		{
			context.jz = firstError;
			return 0d;
		}

		// Reached only when both conversions succeeded; every earlier failure has already returned
		// 0 with context.jz set.
		return CellReader.a(first, second) ? 1 : 0;
	}
}
}
