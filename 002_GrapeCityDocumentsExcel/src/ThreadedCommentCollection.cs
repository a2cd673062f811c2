/*
 * Indexed, enumerable view over a list of threaded comments: a worksheet's top-level threads with
 * the first constructor, or a thread's replies with the second, as used by
 * ThreadedComment.Replies. Each access wraps the entry at that position in a new ThreadedComment.
 * AddThreadedComment creates a top-level thread in the worksheet's store.
 */
using System;
using System.Collections;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel
{
    internal class ThreadedCommentCollection : ICommentsThreaded, IEnumerable
    {
        private readonly IThreadedCommentSheet _comments;
        private readonly WorksheetImpl _worksheet;

        public ThreadedCommentCollection(WorksheetImpl worksheet)
        {
            _worksheet = worksheet;
            _comments = worksheet.SheetDataAccess.Sparklines;
        }

        public ThreadedCommentCollection(WorksheetImpl worksheet, IThreadedCommentSheet comments)
        {
            _worksheet = worksheet;
            _comments = comments;
        }

        public ICommentThreaded this[int Index]
        {
            get
            {
                // Out-of-range indices return null instead of throwing.
                if (Index < 0 || Index >= _comments.Count)
                {
                    return null;
                }
                return new ThreadedComment(_worksheet, _comments.bn[Index]);
            }
        }

        public int Count => _comments.Count;

        public IEnumerator GetEnumerator()
        {
            // Count is read once, so entries removed during enumeration yield null for the
            // trailing positions.
            for (int i = 0, count = Count; i < count; i++)
            {
                yield return this[i];
            }
        }

        internal ICommentThreaded AddThreadedComment(CellRange5 range, string text, string author = null)
        {
            // Whitespace-only text returns null before any other check; a null text throws from
            // Trim.
            if (string.IsNullOrEmpty(text.Trim()))
            {
                return null;
            }
            for (var i = 0; i < _worksheet.Comments.Count; i++)
            {
                // Any existing legacy comment whose location lies inside the range blocks the add.
                // The cast assumes every entry from Comments is a ShapeComment.
                if (range.ContainsRange(((ShapeComment)_worksheet.Comments[i]).Location))
                {
                    throw new InvalidOperationException(LocalizedMessages.ExceptionCommentThreadedAlreadyExistWhenAdding);
                }
            }
            var shape = _worksheet.SheetDataAccess.Sparklines.Add(range, text, author);
            // A null from Add is reported with the same exception as the legacy-comment conflict.
            if (shape == null)
            {
                throw new InvalidOperationException(LocalizedMessages.ExceptionCommentThreadedAlreadyExistWhenAdding);
            }
            return new ThreadedComment(_worksheet, (shape as ThreadedCommentShape).CommentThread as CommentThread);
        }
    }
}
