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
