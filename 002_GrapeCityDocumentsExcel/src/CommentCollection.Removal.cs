namespace GrapeCity.Documents.Excel
{
    /// <summary>A note taken off the sheet's note list (IComment.Delete of the public note).</summary>
    internal partial class CommentCollection
    {
        /// <summary>Drops the note of the cell from the positions; the sorted list is built again on its next read.</summary>
        public void RemoveComment(CellRange5 cell)
        {
            this.RemovePosition(cell);
            this.InvalidateSorted();
        }
    }
}
