/*
 * Path drawing commands: Close (0), MoveTo, ArcTo, LnTo, CubicBezTo and QuadBezTo.
 */
namespace GrapeCity.Documents.Excel.ViewModel
{
    internal enum PathCommand
    {
        Close,

        MoveTo,

        ArcTo,

        LnTo,

        CubicBezTo,

        QuadBezTo
    }
}
