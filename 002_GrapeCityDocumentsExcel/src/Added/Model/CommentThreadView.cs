namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// A threaded comment as the drawing layer sees it (ThreadedCommentShape, the sheet's shape
    /// commands): the cell it is on (br) and a copy of it for a copied shape (cx). The root
    /// namespace's CommentThread implements it.
    /// </summary>
    internal interface CommentThread
    {
        /// <summary>The cell the thread is on.</summary>
        CellRange5 br { get; }

        /// <summary>A copy of the thread (its replies copied too).</summary>
        CommentThread cx();
    }
}
