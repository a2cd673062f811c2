/*
 * Parses hexadecimal text for HEX2DEC with NumberConversion.u in base 16 and returns the result as
 * a double. The only checks are NumberConversion.i, the 10-character limit and the parsed length.
 */
namespace GrapeCity.Documents.Excel.Functions
{
internal class Hex2DecFunction : FunctionBase2
{
	public Hex2DecFunction() : base(new string[] { "HEX2DEC" })
	{
		m = new ArgSpecList(ArgType.Text, 1);
	}
	
	protected override double ComputeNumber(CalcContext2 context, Dependency args)
	{
		if (!args.or(0))
		{
			context.jz = CalcError.NA;
			return 0d;
		}

		var text = args.op(context, 0);
		if (NumberConversion.i(text))
		{
			context.jz = CalcError.Value;
			return 0d;
		}

		int maxLength = 10;
		if (maxLength < text.Length)
		{
			context.jz = CalcError.Num;
			return 0d;
		}

		long value;
		int parsedLength;
		value = NumberConversion.u(text, 16, out parsedLength);
		// Any text left over after the parse, as shown by parsedLength, gives Num rather than a
		// partial value.
		if (parsedLength < text.Length)
		{
			context.jz = CalcError.Num;
			return 0d;
		}

		return value;
	}
}
}
