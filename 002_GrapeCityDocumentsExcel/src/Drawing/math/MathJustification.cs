/*
 * Four math justifications: left, right, center and centerGroup.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal enum MathJustification
    {
        left,
        right,
        center,
        centerGroup,
    }
}
