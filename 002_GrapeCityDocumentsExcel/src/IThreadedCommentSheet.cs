using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A list of comment threads in sheet order: a sheet's threaded comments, or the replies of
    /// one thread.
    /// </summary>
    internal interface IThreadedCommentSheet
    {
        /// <summary>Gets the number of threads.</summary>
        int Count { get; }

        /// <summary>Gets the threads in order.</summary>
        List<CommentThread> bn { get; }

        /// <summary>Adds a thread.</summary>
        void Add(CommentThread commentThreadedData);

        /// <summary>Returns the index of a thread, or -1.</summary>
        int IndexOf(CommentThread item);
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A sheet's threaded comments as the drawing layer reaches them (IDrawingAnchor.Sparklines):
    /// the thread at a cell, and the threads with their shapes added.
    /// </summary>
    internal interface IThreadedCommentHost
    {
        /// <summary>Gets the number of threads.</summary>
        int Count { get; }

        /// <summary>The thread whose cell is the range's top-left cell, or null.</summary>
        CommentThread GetCommentAt(CellRange5 range);

        /// <summary>Adds a thread and a comment shape for it.</summary>
        void AddCommentWithShape(CommentThread comment);
    }
}
