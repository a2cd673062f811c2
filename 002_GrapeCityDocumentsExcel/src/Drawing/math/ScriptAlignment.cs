/*
 * Three script alignments, top, center and Bottom, with ordinals 0 to 2.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal enum ScriptAlignment
    {
        top,
        center,
        Bottom,
    }
}
