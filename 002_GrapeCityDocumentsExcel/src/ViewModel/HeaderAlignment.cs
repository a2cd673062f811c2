/*
 * Header alignments, with Center rather than Left as the default zero.
 */
namespace GrapeCity.Documents.Excel.ViewModel
{
    internal enum HeaderAlignment
    {
        Center,
        Left,
        Right
    }
}
