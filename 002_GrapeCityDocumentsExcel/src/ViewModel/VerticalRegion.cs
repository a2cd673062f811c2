/*
 * Vertical regions Top, ColumnHeader, Cells and Bottom, with ordinals 0 to 3.
 */
namespace GrapeCity.Documents.Excel.ViewModel
{
    internal enum VerticalRegion
    {
        Top,
        ColumnHeader,
        Cells,
        Bottom,
    }
}
