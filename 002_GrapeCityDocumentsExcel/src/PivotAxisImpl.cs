/*
 * Binds a pivot table and a row flag; each read of PivotLines builds a fresh PivotLinesImpl from
 * those two values.
 */
namespace GrapeCity.Documents.Excel
{
    internal class PivotAxisImpl : IPivotAxis
    {
        private readonly PivotTableImpl table;
        private readonly bool isRow;

        public IPivotLines PivotLines =>
            new PivotLinesImpl(this.table, this.isRow);

        public PivotAxisImpl(PivotTableImpl table, bool isRow)
        {
            this.table = table;
            this.isRow = isRow;
        }
    }
}
