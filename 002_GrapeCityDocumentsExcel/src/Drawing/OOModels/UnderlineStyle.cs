/*
 * Eighteen underline styles, from none at value 0 through dotted, dashed and wavy variants,
 * several with a Heavy form, ending at wavyDbl with value 17.
 */
namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal enum UnderlineStyle
    {
        none,
        words,
        sng,
        dbl,
        heavy,
        dotted,
        dottedHeavy,
        dash,
        dashHeavy,
        dashLong,
        dashLongHeavy,
        dotDash,
        dotDashHeavy,
        dotDotDash,
        dotDotDashHeavy,
        wavy,
        wavyHeavy,
        wavyDbl,
    }
}
