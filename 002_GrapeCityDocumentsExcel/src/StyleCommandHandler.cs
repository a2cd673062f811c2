/*
 * Parses a JSON argument object and, for the setStyle command, applies the style it reads to one
 * cell of a named sheet; any other command does nothing.
 */
using System.IO;

namespace GrapeCity.Documents.Excel;

internal class StyleCommandHandler
{
	public static void ApplyCommand(Workbook2 book, string command, string args)
	{
		JsonStreamReader json = new JsonStreamReader(new StringReader(args));
		if (command == "setStyle")
		{
			SetStyle(book, json);
		}
	}

	private static void SetStyle(Workbook2 book, JsonStreamReader json)
	{
		bool? flag = null;
		string text = null;
		int? num = null;
		int? num2 = null;
		CellStyle style = null;
		// Reads property by property until json.abx() returns false or an EndObject token comes
		// with json.ol at 0.
		while (json.abx())
		{
			if (json.oi == JsonTokenKind.EndObject && json.ol == 0)
			{
				break;
			}
			if (json.oi != JsonTokenKind.PropertyName)
			{
				continue;
			}
			switch (json.oj as string)
			{
			case "apply":
				flag = json.acc();
				break;
			case "sheet":
				text = json.abz();
				break;
			case "row":
				num = json.aby();
				break;
			case "column":
				num2 = json.aby();
				break;
			case "style":
				style = ReadStyle(json);
				break;
			}
		}
		// Nothing is applied unless sheet, row, column and style were all present.
		if (!(text == null) && num.HasValue && num2.HasValue && style != null)
		{
			bool? flag2 = flag;
			bool bValue = false;
			// Only an explicit apply of false calls vq on the single cell first; a missing apply
			// skips that call.
			if (flag2.GetValueOrDefault() == bValue && flag2.HasValue)
			{
				book.al[text].vq(new CellRange[] { new CellRange(num.Value, num2.Value, 1, 1) });
			}
			book.al[text].aoe(num.Value, num2.Value, style, true);
		}
	}

	private static CellStyle ReadStyle(JsonStreamReader json)
	{
		return DefaultStyleParser.gr(json, default(CellRange?), null).nnl;
	}
}
