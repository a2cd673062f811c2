/*
 * Converts a hexadecimal text argument to binary text for HEX2BIN. Places is converted first if
 * supplied. The text is then checked with NumberConversion.i, limited to 10 characters, parsed
 * with NumberConversion.u in base 16, bounded to -512 through 511, and rendered with
 * NumberConversion.v in base 2.
 */
using System;
namespace GrapeCity.Documents.Excel.Functions
{
internal class Hex2BinFunction : TextFunctionBase
{
	public Hex2BinFunction() : base(new string[] { "HEX2BIN" })
	{
		m = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Text), new ArgSpec(ArgType.Element) });
	}
	
	public override String ComputeText(CalcContext2 context, Dependency args)
	{
		double places;
		bool hasPlaces;
		if (args.or(1))
		{
			hasPlaces = true;
			FormatContext settings = args.ho;
			CalcError error = CalcError.None;
			places = NumberConversion.g(args.on(context, 1), ref error, settings, context);
			if (error != CalcError.None)
			{
				context.jz = error;
				return "";
			}
		}
		else
		{
			hasPlaces = false;
			// The default of 1 passes the places range check below, and hasPlaces false skips the
			// final length check.
			places = 1d;
		}

		if (!args.or(0))
		{
			context.jz = CalcError.NA;
			return "";
		}

		var text = args.op(context, 0);
		if (NumberConversion.i(text))
		{
			context.jz = CalcError.Value;
			return "";
		}

		const int maxLength = 10;
		if (maxLength < text.Length)
		{
			context.jz = CalcError.Num;
			return String.Empty;
		}

		const double minPlaces = 1d;
		const double maxPlaces = 10d;
		// Places is range-checked only after the text, so a text error wins; 0.5 and 10.5 both
		// give Num.
		if (places < minPlaces || maxPlaces < places)
		{
			context.jz = CalcError.Num;
			return String.Empty;
		}

		int parsedLength;
		var value = NumberConversion.u(text, 16, out parsedLength);
		// A parsedLength below text.Length gives Num, so the parse must account for every
		// character of the text.
		if (parsedLength < text.Length)
		{
			context.jz = CalcError.Num;
			return String.Empty;
		}

		const long minValue = -512;
		const long maxValue = 511;
		if (value < minValue || maxValue < value)
		{
			context.jz = CalcError.Num;
			return String.Empty;
		}

		var result = NumberConversion.v(value, 2, ArgConverter.a(places, context, CalcError.Num));
		// The length limit applies only to supplied places and non-negative values, compared
		// against the untruncated places.
		if (hasPlaces && 0 <= value && places < result.Length)
		{
			context.jz = CalcError.Num;
			return String.Empty;
		}

		return result;
	}
}
}
