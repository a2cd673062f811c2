/*
 * Plain holder for a row, a column, row and column counts, and flags.
 */
#nullable disable
namespace GrapeCity.Documents.Excel
{
    internal class SpanRecord
    {
        public int Row, Column, RowCount, ColumnCount, Flags;

        public SpanRecord()
        {
        }
    }
}
