/*
 * Kinds of cell overlap: MergeCell or OverFlowCell.
 */
namespace GrapeCity.Documents.Excel.ViewModel
{
    internal enum CellOverlapKind
    {
        MergeCell,
        OverFlowCell,
    }
}
