namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// An entry of an item index (ItemIndex, ThicknessAndItemIndex.cs) under its two integer keys: the cells it
    /// covers (i), which the index moves and resizes in place as rows and columns are inserted
    /// and deleted.
    /// </summary>
    internal class CellEntry
    {
        public CellRange i;
    }
}
