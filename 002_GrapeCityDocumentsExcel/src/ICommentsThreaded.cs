using System;
using System.Collections;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel
{
    /// <summary>The author of a threaded comment: name, label and e-mail address.</summary>
    public interface IAuthor
    {
        string Name { get; }

        string Label { get; }

        string Email { get; }
    }

    /// <summary>
    /// A threaded comment on a cell: its text, author and date, whether its thread is resolved,
    /// its replies (a reply knows the comment it answers, Parent), the shape that shows it, and
    /// the threads before and after it on the sheet.
    /// </summary>
    public interface ICommentThreaded
    {
        string Text { get; set; }

        IAuthor Author { get; }

        DateTime Date { get; }

        bool IsResolved { get; set; }

        ICommentsThreaded Replies { get; }

        /// <summary>The comment this one answers, or null for the first comment of a thread.</summary>
        ICommentThreaded Parent { get; }

        IShape Shape { get; }

        /// <summary>Adds a reply at the end of the thread.</summary>
        ICommentThreaded AddReply(string text, string author = null);

        ICommentThreaded Next();

        ICommentThreaded Previous();

        void Delete();

        string ToJson();
    }

    /// <summary>The threaded comments of a worksheet (or the replies of a thread), in order.</summary>
    public interface ICommentsThreaded : IEnumerable
    {
        int Count { get; }

        ICommentThreaded this[int index] { get; }
    }
}
