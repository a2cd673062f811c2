/*
 * Four paragraph alignments, Left, Center, Right and dec, with ordinals 0 to 3.
 */
namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal enum ParagraphAlignment2
    {
        Left,
        Center,
        Right,
        dec,
    }
}
