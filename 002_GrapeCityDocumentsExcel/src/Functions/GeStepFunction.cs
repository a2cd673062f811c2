/*
 * Returns 1 for GESTEP when the first argument is at least the second, otherwise 0, after
 * converting both with NumberConversion.g.
 */
namespace GrapeCity.Documents.Excel.Functions
{
internal class GeStepFunction : FunctionBase2
{
	public GeStepFunction() : base(new string[] { "GESTEP" })
	{
		m = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Element), new ArgSpec(ArgType.Element) });
	}
	
	protected override double ComputeNumber(CalcContext2 context, Dependency args)
	{
		FormatContext settings = args.ho;
		double step;
		double number;

		CalcValue2 stepValue;

		// The step argument is read and converted first, so its error takes precedence over the NA
		// given for a missing number.
		stepValue = args.on(context, 1);
		if (context.jz != 0)
		{
			return 0d;
		}

		CalcError stepError = CalcError.None;
		step = NumberConversion.g(stepValue, ref stepError, settings, context);
		if (stepError != CalcError.None)
		{
			context.jz = stepError;
			return 0d;
		}

		if (!args.or(0))
		{
			context.jz = CalcError.NA;
			return 0d;
		}

		CalcValue2 numberValue;

		numberValue = args.on(context, 0);
		if (context.jz != 0)
		{
			return 0d;
		}

		CalcError numberError = CalcError.None;
		number = NumberConversion.g(numberValue, ref numberError, settings, context);
		if (numberError != CalcError.None)
		{
			context.jz = numberError;
			return 0d;
		}

		// Equality counts as passing: number 5 with step 5 gives 1, and number 4.9 gives 0.
		return number >= step ? 1 : 0;
	}
}
}
