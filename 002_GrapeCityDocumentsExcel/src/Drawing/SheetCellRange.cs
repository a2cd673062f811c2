namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// A cell of a sheet as its drawings read it (Worksheet2.Range[row, column]), or the entire row or
    /// column of that cell: its column (aac) and row (aad), and whether it is hidden (aaf: an entire
    /// row or column when the sheet hides it, a cell when its row or its column is hidden).
    /// </summary>
    internal class SheetCellRange : IDrawingRange
    {
        /// <summary>What the range covers.</summary>
        internal enum Extent
        {
            Cell,
            EntireRow,
            EntireColumn
        }

        private readonly Worksheet2 sheet;
        private readonly int row;
        private readonly int column;
        private readonly Extent extent;

        public SheetCellRange(Worksheet2 sheet, int row, int column, Extent extent)
        {
            this.sheet = sheet;
            this.row = row;
            this.column = column;
            this.extent = extent;
        }

        public int aac
        {
            get { return this.column; }
        }

        public int aad
        {
            get { return this.row; }
        }

        public IDrawingRange zy
        {
            get { return new SheetCellRange(this.sheet, this.row, this.column, Extent.EntireRow); }
        }

        public IDrawingRange zz
        {
            get { return new SheetCellRange(this.sheet, this.row, this.column, Extent.EntireColumn); }
        }

        public bool aaf
        {
            get
            {
                switch (this.extent)
                {
                    case Extent.EntireRow:
                        return this.sheet.IsHiddenAt(this.row, true);
                    case Extent.EntireColumn:
                        return this.sheet.IsHiddenAt(this.column, false);
                    default:
                        return this.sheet.IsHiddenAt(this.row, true) || this.sheet.IsHiddenAt(this.column, false);
                }
            }
        }
    }
}
