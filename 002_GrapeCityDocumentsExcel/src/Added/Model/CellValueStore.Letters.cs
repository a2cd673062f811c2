namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A column's value store under the letters the range cursors read it by: jch its formula
    /// cells' slots (FormulaValues), jcq how many of them are in use (FormulaCount).
    /// </summary>
    internal partial class CellValueStore
    {
        internal CellValue3[] jch => this.FormulaValues;

        internal int jcq => this.FormulaCount;
    }
}
