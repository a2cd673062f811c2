/*
 * Whether a cell is a plain Cell, a RowHeader or a ColumnHeader.
 */
namespace GrapeCity.Documents.Excel.Template
{
    internal enum CellKind
    {
        Cell,
        RowHeader,
        ColumnHeader,
    }
}
