using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
	/// <summary>
	/// Reads the external workbook part: defined names through the ExternalDefinedNamesReader child and cached cell values
	/// through SheetDataSetReader, which fills sheetRanges keyed by sheet name.
	/// </summary>
	internal class ExternalBookPart : JsonConverterBase
	{
		private readonly WorkbookBuilder builder;

		private readonly Dictionary<string, RangeMap<string>> sheetRanges;

		public ExternalBookPart(WorkbookBuilder builder)
		{
			this.sheetRanges = new Dictionary<string, RangeMap<string>>();
			this.builder = builder;
			this.f.Add(new ExternalDefinedNamesReader(builder));
			this.f.Add(new SheetDataSetReader(builder, this.sheetRanges));
			this.b = "externalBook"; this.c = 2;
		}

		public override void Complete()
		{
			foreach (SheetEntry entry in this.builder.Sheets)
			{
				// Throws KeyNotFoundException for any builder sheet whose name never got a
				// sheetDataSet entry, so every listed sheet must have one.
				RangeMap<string> range = this.sheetRanges[entry.Name];
				entry.Sheet.Charts.xt(range, true);
				// Copies the refreshError flag that the reader stored in IsSelected2 onto the
				// sheet entry.
				entry.IsHidden = entry.Sheet.IsSelected2;
			}
		}
	}
}
