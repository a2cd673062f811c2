/*
 * Computes ERFC from NumberConversion.e applied to the magnitude of the argument, then reflects
 * the result according to the argument's sign.
 */
namespace GrapeCity.Documents.Excel.Functions
{
internal class ErfcFunction : FunctionBase2
{
	public ErfcFunction() : base(new string[] { "ERFC" })
	{
		m = new ArgSpecList(ArgType.Element, 1);
	}
	
	protected override double ComputeNumber(CalcContext2 context, Dependency args)
	{
		CalcError parseError = CalcError.None;
		var x = NumberConversion.g(args.on(context, 0), ref parseError, args.ho, context);
		if (parseError != CalcError.None)
		{
			context.jz = parseError;
			return 0d;
		}

		// NumberConversion.e always receives a non-negative value here. For x = -2 it receives 2
		// and the result is 1 plus its return value, while x = 2 gives 1 minus it.
		var isNegative = x < 0d;
		if (isNegative)
		{
			x = -x;
		}

		CalcError erfError = CalcError.None;
		var erf = NumberConversion.e(ref erfError, x, 0d);
		if (erfError != CalcError.None)
		{
			context.jz = erfError;
			return 0d;
		}

		if (isNegative)
		{
			return 1d + erf;
		}

		return 1d - erf;
	}
}
}
