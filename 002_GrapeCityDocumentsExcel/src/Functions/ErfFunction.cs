/*
 * Evaluates the one-argument ERF form: the element is converted to a double with
 * NumberConversion.g and passed to NumberConversion.e with 0 as the second bound.
 */
namespace GrapeCity.Documents.Excel.Functions
{
internal class ErfFunction : FunctionBase2
{
	public ErfFunction() : base(new string[] { "ERF" })
	{
		m = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Element) });
	}
	
	protected override double ComputeNumber(CalcContext2 context, Dependency args)
	{
		if (!args.or(0))
		{
			context.jz = CalcError.NA;
			return 0d;
		}

		CalcError parseError = CalcError.None;
		var x = NumberConversion.g(args.on(context, 0), ref parseError, args.ho, context);
		if (parseError != CalcError.None)
		{
			context.jz = parseError;
			return 0d;
		}

		// The current context.jz seeds the error passed by ref, and whatever NumberConversion.e
		// leaves in it is written back.
		CalcError error = context.jz;
		var result = NumberConversion.e(ref error, x, 0d);
		context.jz = error;
		return result;
	}
}
}
