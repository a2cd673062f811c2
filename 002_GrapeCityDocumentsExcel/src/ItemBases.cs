namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The base of a sheet's index of items by cell (ItemIndex: the items of each row and
    /// column, moved and resized with the rows and columns). No member of the base is used.
    /// </summary>
    internal abstract class MergedCells
    {
    }

    /// <summary>
    /// The base of a list of items anchored to a block of cells (AnnotatedItems). No member of
    /// the base is used.
    /// </summary>
    internal abstract class ItemBase
    {
    }
}
