/*
 * Two vertical positions: top at 0 and Bottom at 1.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal enum VerticalPosition
    {
        top,
        Bottom,
    }
}
