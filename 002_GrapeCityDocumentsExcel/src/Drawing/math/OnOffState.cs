/*
 * Two-state switch where on is 0 and off is 1, so default(OnOffState) is on.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal enum OnOffState
    {
        on,
        off,
    }
}
