/*
 * Horizontal regions Left, RowHeader, Cells and Right, with ordinals 0 to 3.
 */
namespace GrapeCity.Documents.Excel.ViewModel
{
    internal enum HorizontalRegion
    {
        Left,
        RowHeader,
        Cells,
        Right,
    }
}
