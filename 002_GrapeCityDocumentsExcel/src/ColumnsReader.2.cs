/*
 * Holds the column records under one container. A single child ColumnReader, given the load
 * options, handles each record. Apply then prunes the collapsed-column set against the span
 * covered by outline-level runs.
 */
namespace GrapeCity.Documents.Excel
{
    internal class ColumnsReader : JsonConverterBase
    {
        private readonly Worksheet2 sheet;

        public ColumnsReader(Worksheet2 sheet, LoadOptions options, SheetViewState styles)
        {
            this.sheet = sheet;
            b = "cols";
            f.Add(new ColumnReader(sheet, styles) { a = options });
            c = 2;
        }

        public override void Apply()
        {
            // With no outline-level runs, every collapsed index is dropped. Otherwise indexes
            // below the first run's iuz or above the last run's iva plus one are removed. For
            // example, with runs from 2 to 5, index 7 is removed and index 6 is kept.
            if (sheet.Columns.at.RunCount == 0)
            {
                sheet.Columns.au.Clear();
            }
            else
            {
                int minIndex = sheet.Columns.at[0].iuz;
                int maxIndex = sheet.Columns.at[sheet.Columns.at.RunCount - 1].iva + 1;
                sheet.Columns.au.RemoveWhere(index => index < minIndex || index > maxIndex);
            }
        }
    }
}
