/*
 * Handles the two-argument ERF form. Each bound is tested with args.or and converted with
 * NumberConversion.g, then both are passed in order to NumberConversion.e, whose error is written
 * back to context.jz.
 */
namespace GrapeCity.Documents.Excel.Functions
{
internal class ErfRangeFunction : FunctionBase2
{
	public ErfRangeFunction() : base(new string[] { "ERF" })
	{
		m = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Element), new ArgSpec(ArgType.Element) });
	}
	
	protected override double ComputeNumber(CalcContext2 context, Dependency args)
	{
		FormatContext settings = args.ho;
		double lower;
		double upper;

		// Arguments are checked strictly in order, so a missing or bad lower bound is reported
		// before the upper bound is looked at.
		if (!args.or(0))
		{
			context.jz = CalcError.NA;
			return 0d;
		}

		CalcError lowerError = CalcError.None;
		lower = NumberConversion.g(args.on(context, 0), ref lowerError, settings, context);
		if (lowerError != CalcError.None)
		{
			context.jz = lowerError;
			return 0d;
		}

		if (!args.or(1))
		{
			context.jz = CalcError.NA;
			return 0d;
		}

		CalcError upperError = CalcError.None;
		upper = NumberConversion.g(args.on(context, 1), ref upperError, settings, context);
		if (upperError != CalcError.None)
		{
			context.jz = upperError;
			return 0d;
		}

		// Unlike the one-argument form, the second value passed here is the converted upper bound
		// instead of 0.
		CalcError error = context.jz;
		var result = NumberConversion.e(ref error, lower, upper);
		context.jz = error;
		return result;
	}
}
}
