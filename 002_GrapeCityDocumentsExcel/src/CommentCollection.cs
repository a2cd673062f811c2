/*
 * Gives indexed and enumerable access to a worksheet's legacy comments, all held in the sheet's
 * CellComments store. Each access wraps the entry in a new ShapeComment. The indexer takes the
 * entry at a position in bl.g and then looks it up again by its range through FindComment.
 * AddComment adds to the same store after checking the threaded comments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Resources;


namespace GrapeCity.Documents.Excel
{
    //Comments
    internal class WorksheetCommentCollection : IComments, IEnumerable
    {
        //Data
        private readonly LegacyCommentsSheet _commentsSummary;
        private readonly WorksheetImpl _worksheet;

        //Initialize
        public WorksheetCommentCollection(WorksheetImpl worksheetImp)
        {
            _commentsSummary = worksheetImp.SheetDataAccess.CellComments;
            _worksheet = worksheetImp;
        }
        //Method
        public void RemoveComment(CellRange5 range)
        {
            _commentsSummary.ht(range);
        }

        public IEnumerator GetEnumerator()
        {
            // Count is read once before the loop, so if an entry is removed during enumeration the
            // indexer yields null for the trailing positions.
            for (int i = 0, count = Count; i < count; i++)
            {
                yield return this[i];
            }
        }

        internal IComment AddComment(CellRange5 range, string text)
        {
            // The add is blocked by any threaded comment whose anchor lies inside the new range,
            // which keeps legacy comments off cells that already hold a threaded comment.
            for (var i = 0; i < _worksheet.CommentsThreaded.Count; i++)
            {
                if (range.ContainsRange(((ThreadedComment)_worksheet.CommentsThreaded[i]).Anchor))
                {
                    throw new ArgumentException(LocalizedMessages.ExceptionCommentAddFail);
                }
            }
            var shape = _worksheet.SheetDataAccess.CellComments.Add(range, text, null);
            // A null result from Add is reported with the same exception as the threaded-comment
            // conflict.
            if (shape == null)
            {
                throw new ArgumentException(LocalizedMessages.ExceptionCommentAddFail);
            }

            return new ShapeComment(_worksheet, (shape as CommentShape2).Comment as LegacyComment);
        }

        public int Count => _commentsSummary.bl.g.Count;

        public IComment this[int index]
        {
            get
            {
                // Out-of-range indices return null instead of throwing; with 3 entries, both -1
                // and 3 give null.
                if (index < 0 || index > _commentsSummary.bl.g.Count - 1)
                {
                    return null;
                }
                return FindComment(_commentsSummary.bl.g[index].h);
            }
        }

        internal IComment FindComment(CellRange5 range)
        {
            // Matches by range equality, not containment, and returns null when no entry's range
            // is equal.
            for (var index = 0; index < _worksheet.SheetDataAccess.CellComments.bl.g.Count; index++)
            {
                var shape = _worksheet.SheetDataAccess.CellComments.bl.g[index];
                if (shape.h.Equals(range))
                {
                    return new ShapeComment(_worksheet, shape);
                }
            }
            return null;
        }
    }
}
