/*
 * Computes ERFC.PRECISE as 1 minus NumberConversion.a(ref error, x, null), passing x with its sign
 * unchanged.
 */
namespace GrapeCity.Documents.Excel.Functions
{
internal class ErfcPreciseFunction : FunctionBase2
{
	public ErfcPreciseFunction() : base(new string[] { "ERFC.PRECISE" })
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

		// The error starts at None rather than at context.jz, and context.jz is changed only when
		// the call reports something.
		CalcError erfError = CalcError.None;
		var erf = NumberConversion.a(ref erfError, x, null);
		if (erfError != CalcError.None)
		{
			context.jz = erfError;
			return 0d;
		}

		return 1d - erf;
	}
}
}
