namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The Range indexers of a worksheet: a range by its reference text (an address, a defined
    /// name or a table reference, resolved against the sheet), by one cell, or by a block of
    /// cells.
    /// </summary>
    internal class RangeProviderImpl : IRangeProvider
    {
        private readonly WorksheetImpl worksheet;

        public RangeProviderImpl(WorksheetImpl worksheet)
        {
            this.worksheet = worksheet;
        }

        public IRange this[string reference] => RangeFactory.CreateFromName(worksheet, reference);

        public IRange this[int row, int column] => RangeFactory.CreateBlock(worksheet, row, column, 1, 1);

        public IRange this[int row, int column, int rowCount, int columnCount] => RangeFactory.CreateBlock(worksheet, row, column, rowCount, columnCount);
    }
}
