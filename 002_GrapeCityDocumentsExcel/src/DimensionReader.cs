/*
 * Reads the "ref" attribute of the dimension part and sizes the sheet's ActiveCellStore from it.
 * It then passes the column count it just stored to the view settings through amq.
 */
using System;
#pragma warning disable 0067
#pragma warning disable 0169
#pragma warning disable 0414
#pragma warning disable 0108
#pragma warning disable 0219
namespace GrapeCity.Documents.Excel
{
	internal class DimensionReader : SheetPartBase
	{
		private readonly Worksheet sheet;
		private readonly ViewSettings settings;
		public DimensionReader(Worksheet sheet, ViewSettings settings)
		{
			this.sheet = sheet;
			this.b = "dimension";
			this.c = 2;
			this.settings = settings;
		}

		public override void ReadAttribute(JsonReader reader)
		{
			if ((reader.aao() as string) == "ref")
			{
				// A two-part value such as "A1:C5" takes the first branch. Any other split,
				// including a single reference, uses only parts[0].
				string[] parts = reader.aam().Split(':');
				if (parts.Length == 2)
				{
					int firstRow = CellReferenceHelper.a(parts[0]);
					int lastRow = CellReferenceHelper.a(parts[1]);
					int firstColumn = CellReferenceHelper.c(parts[0]);
					int lastColumn = CellReferenceHelper.c(parts[1]);
					// Each count is the larger of the two ends plus one, so reversed ends give the
					// same size. For example, if CellReferenceHelper.a yields 4 and 0, RowCount
					// becomes 5.
					int rowCount = Math.Max(firstRow, lastRow) + 1;
					int columnCount = Math.Max(firstColumn, lastColumn) + 1;
					this.sheet.ActiveCellStore.ColumnCount = columnCount;
					this.sheet.ActiveCellStore.RowCount = rowCount;
				}
				else
				{
					int row = CellReferenceHelper.a(parts[0]);
					int column = CellReferenceHelper.c(parts[0]);
					int rows = row + 1;
					int columns = column + 1;
					this.sheet.ActiveCellStore.ColumnCount = columns;
					this.sheet.ActiveCellStore.RowCount = rows;
				}

				// This runs after either branch, so amq always receives the ColumnCount just
				// assigned.
				this.settings.amq(this.sheet.ActiveCellStore.ColumnCount);
			}
		}
	}
}
