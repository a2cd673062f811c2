namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A block of a sheet model's cells as the model hands it out (Worksheet2.UsedRange, ds, dt):
    /// the sheet, the block (Row first row, Column first column, RowCount rows, ColumnCount columns) and whether it stands
    /// for cells, whole rows or whole columns. The exporters (SheetSerializer.SheetDataWriting.cs,
    /// HtmlSheetExporter.cs) read its bounds; the other version named it PrintRange, the name the
    /// pivot table's print row span (PrintRange.cs) has here.
    /// </summary>
    internal class SheetRange
    {
        public SheetRange(Worksheet2 sheet, CellRange5 range, SelectionScope scope)
        {
            this.Sheet = sheet;
            this.Range = range;
            this.Scope = scope;
        }

        public SheetRange(Worksheet2 sheet, int row, int column, int rowCount, int columnCount)
            : this(sheet, new CellRange5(row, column, rowCount, columnCount), SelectionScope.Cell)
        {
        }

        public Worksheet2 Sheet { get; }

        public CellRange5 Range { get; }

        public SelectionScope Scope { get; }

        /// <summary>The first row.</summary>
        public int Row => this.Range.Row;

        /// <summary>The first column.</summary>
        public int Column => this.Range.Column;

        /// <summary>The number of rows.</summary>
        public int RowCount => this.Range.RowCount;

        /// <summary>The number of columns.</summary>
        public int ColumnCount => this.Range.ColumnCount;

        /// <summary>The row after the last (Row + RowCount).</summary>
        public int EndRow => this.Range.EndRow;

        /// <summary>The column after the last (Column + ColumnCount).</summary>
        public int EndColumn => this.Range.EndColumn;
    }
}
