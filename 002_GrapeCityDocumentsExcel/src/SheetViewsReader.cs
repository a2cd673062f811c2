/*
 * Handles the "sheetViews" container and owns one SheetViewReader child that shares the workbook
 * writer. Reset clears sheet.ColumnLayoutInfo.b, so views from an earlier read do not remain
 * beside the ones the child adds.
 */
#pragma warning disable 0067
#pragma warning disable 0169
#pragma warning disable 0414
#pragma warning disable 0108
#pragma warning disable 0219
namespace GrapeCity.Documents.Excel
{
	internal class SheetViewsReader : SheetPartBase
	{
		private readonly Worksheet sheet;
		public SheetViewsReader(Worksheet sheet, DxfXmlWriter workbook)
		{
			this.sheet = sheet;
			this.b = "sheetViews";
			f.Add(new SheetViewReader(sheet)
				{
					a = workbook
				});

			this.c = 2;
		}

		public override void Reset()
		{
			this.sheet.ColumnLayoutInfo.b.Clear();
		}
	}
}
