/*
 * Four fraction layouts, bar, Skewed, Linear and noBar, with ordinals 0 to 3.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal enum FractionType
    {
        bar,
        Skewed,
        Linear,
        noBar,
    }
}
