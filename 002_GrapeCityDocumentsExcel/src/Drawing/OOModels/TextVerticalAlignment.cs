/*
 * Vertical text alignments with auto as zero; @base escapes the C# keyword base.
 */
namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal enum TextVerticalAlignment
    {
        auto,
        Top,
        Center,
        @base,
        Bottom,
    }
}
