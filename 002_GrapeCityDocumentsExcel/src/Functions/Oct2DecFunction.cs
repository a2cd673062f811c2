/*
 * Returns the value of an octal number argument for OCT2DEC. NumberConversion.l reads the argument
 * within 0 to maxOctal, and its ToString text is parsed by NumberConversion.u with base 8. The
 * result must lie between minValue and maxValue.
 */
namespace GrapeCity.Documents.Excel.Functions
{
internal class Oct2DecFunction : FunctionBase2
{
	public Oct2DecFunction() : base(new string[] { "OCT2DEC" })
	{
		m = new ArgSpecList(ArgType.Element, 1);
	}
	
	protected override double ComputeNumber(CalcContext2 context, Dependency args)
	{
		const double maxOctal = 7.777777777E+09d;
		const double maxValue = 536870911;
		const double minValue = -5.36870912E+08d;
		if (!args.or(0))
		{
			context.jz = CalcError.NA;
			return 0d;
		}

		var number = NumberConversion.l(context, args, 0, 0d, maxOctal, false);
		if (context.jz != 0)
		{
			return 0d;
		}

		long value;
		int parsedLength;
		string text;
		text = number.ToString();
		// The text is the double's default ToString, so its digits are read as base 8, and a
		// parsedLength short of the text gives Num.
		value = NumberConversion.u(text, 8, out parsedLength);
		if (parsedLength < text.Length)
		{
			context.jz = CalcError.Num;
			return 0d;
		}

		// A parsed value outside -536870912 to 536870911 gives Num rather than a number.
		if (value < minValue || value > maxValue)
		{
			context.jz = CalcError.Num;
			return 0d;
		}

		return value;
	}
}
}
