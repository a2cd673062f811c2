/*
 * Two limit locations for math content: UnderOver (0) or subSup (1).
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal enum LimitLocation
    {
        UnderOver,
        subSup,
    }
}
