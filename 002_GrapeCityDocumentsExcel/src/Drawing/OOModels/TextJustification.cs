/*
 * Seven text justification modes; Left is the zero default and thaiDist is the last.
 */
namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal enum TextJustification
    {
        Left,
        Center,
        Right,
        just,
        justLow,
        dist,
        thaiDist,
    }
}
