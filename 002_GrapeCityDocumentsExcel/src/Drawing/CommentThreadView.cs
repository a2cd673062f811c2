namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// A threaded comment as the drawing layer sees it (ThreadedCommentShape, the sheet's shape
    /// commands): the cell it is on (br, Range), its author (Author, bs) and a copy of it for a copied
    /// shape (cx). The root
    /// namespace's CommentThread implements it.
    /// </summary>
    internal interface CommentThread
    {
        /// <summary>The cell the thread is on.</summary>
        CellRange5 br { get; }

        /// <summary>The cell the thread is on (br), as the shape list reads it.</summary>
        CellRange5 Range => this.br;

        /// <summary>The name of the thread's author.</summary>
        string Author { get; }

        /// <summary>The author's name as the thread's shape heads its text with it (Author).</summary>
        string bs => this.Author;

        /// <summary>A copy of the thread (its replies copied too).</summary>
        CommentThread cx();

        /// <summary>The name the thread's shape takes when the sheet's comment shapes are made (ShapeCollection's ShapeEntry.Name).</summary>
        string ShapeName { get; }
    }
}
