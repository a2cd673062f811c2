namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A formula cell that names a sheet the workbook does not have (Worksheet2.Cloning.cs collects them
    /// after a load and logs one warning listing each): the cell's row and column and the sheet
    /// name. Its text is the cell's A1 address and the missing sheet, one item of that list.
    /// </summary>
    internal class NameReference
    {
        public NameReference(int row, int column, string sheetName)
        {
            this.Row = row;
            this.Column = column;
            this.SheetName = sheetName;
        }

        public int Row { get; }

        public int Column { get; }

        public string SheetName { get; }

        public override string ToString()
        {
            return CellReferenceHelper.e(this.Column) + (this.Row + 1).ToString(System.Globalization.CultureInfo.InvariantCulture) + ": " + this.SheetName;
        }
    }
}
