/*
 * Sizes the sheet's data grid from the ref attribute, which can be a single cell or a two-cell
 * range, and passes the resulting column count to the style state. Any other attribute is ignored.
 */
using System;

namespace GrapeCity.Documents.Excel
{
    internal class DimensionReader : JsonConverterBase
    {
        private readonly Worksheet2 sheet;
        private readonly SheetViewState styles;

        public DimensionReader(Worksheet2 sheet, SheetViewState styles)
        {
            this.sheet = sheet;
            b = "dimension";
            c = 2;
            this.styles = styles;
        }

        public override void ReadAttribute(JsonReader2 reader)
        {
            if (reader.aah() as string != "ref")
                return;
            // A ref with exactly one colon gives two parts. Any other count goes to the else
            // branch, which uses only parts[0].
            string[] parts = reader.aaf().Split(':');
            if (parts.Length == 2)
            {
                // 行、列の終端を探す
                int startRow = CellReferenceHelper.GetRow(parts[0]);
                int endRow = CellReferenceHelper.GetRow(parts[1]);
                int startColumn = CellReferenceHelper.GetColumn(parts[0]);
                int endColumn = CellReferenceHelper.GetColumn(parts[1]);
                // The counts come from the larger end plus one, so the order of the ends does not
                // matter. Row indexes 4 and 0 give a row count of 5 either way.
                int rowCount = Math.Max(startRow, endRow) + 1;
                int columnCount = Math.Max(startColumn, endColumn) + 1;

                sheet.Data.ColumnCount = columnCount;
                sheet.Data.RowCount = rowCount;
            }
            else
            {
                int rowIndex = CellReferenceHelper.GetRow(parts[0]);
                int columnIndex = CellReferenceHelper.GetColumn(parts[0]);
                int rowCount = rowIndex + 1;
                int columnCount = columnIndex + 1;

                sheet.Data.ColumnCount = columnCount;
                sheet.Data.RowCount = rowCount;
            }

            // This runs after either branch, so the style state always gets the column count that
            // was just set on Data.
            styles.SetColumnCount(sheet.Data.ColumnCount);
        }
    }
}
