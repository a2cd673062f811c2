/*
 * Exposes one CommentThread from the worksheet's threaded-comment store, reached through
 * SheetDataAccess.Sparklines. A thread is top-level when Title is null. A reply's Title holds the
 * id of its top-level thread and ParentThread links back to it, so most members branch on Title.
 * Once the top-level thread is resolved, editing text, adding replies and deleting replies are
 * refused. Replies always go under the top-level thread, keeping threads one level deep.
 * Navigation walks the store's bn list for top-level threads and the parent's Replies for replies.
 */
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Resources;
using System;
namespace GrapeCity.Documents.Excel
{
    internal class ThreadedComment : ICommentThreaded, IThreadedCommentMarker
    {
        private readonly WorksheetImpl _workSheetImp;
        private readonly CommentsSheet _summary;
        private readonly CommentThread commentShape;

        public ThreadedComment(WorksheetImpl workSheetImp, CommentThread commentShapes)
        {
            _workSheetImp = workSheetImp;
            // Parent looks up top-level threads in this store by id, and Next and Previous index
            // into it.
            _summary = workSheetImp.SheetDataAccess.Sparklines;
            commentShape = commentShapes;
        }

        public bool IsResolved
        {
            get => commentShape.IsResolved;
            set => commentShape.IsResolved = value;
        }

        public string Text
        {
            get => commentShape.Text;
            set
            {
                // A top-level comment checks its own IsResolved, but a reply checks its parent's,
                // so a reply's own flag never blocks an edit.
                if (commentShape.Title == null && IsResolved || commentShape.Title != null && Parent.IsResolved)
                {
                    throw new InvalidOperationException(LocalizedMessages.ExceptionCommentThreadedModifyWhenResolved);
                }
                commentShape.Text = value;
            }
        }

        public ICommentsThreaded Replies
        {
            get
            {
                // Returns null for replies, which carry no replies of their own. For a top-level
                // thread, a new collection wraps its Replies list.
                if (commentShape.Title != null) return null;
                var commentShapes = commentShape.Replies;
                return new ThreadedCommentCollection(_workSheetImp, commentShapes);
            }
        }

        public IAuthor Author
        {
            get
            {
                var author = commentShape.AuthorId;
                // The author id is looked up in the workbook's names on every access, and each
                // call yields a new CommentAuthor wrapper.
                return new CommentAuthor(((SpreadsheetDocument)_workSheetImp.ParentWorkbook.w_).ObjectModel.FindName(author));
            }
        }

        public DateTime Date => commentShape.Timestamp;

        public ICommentThreaded Parent
        {
            get
            {
                var id = commentShape.Title;
                if (id == null)
                {
                    return null;
                }
                // Returns null for a top-level comment; a reply gets a new wrapper around the
                // thread whose id matches its Title.
                return new ThreadedComment(_workSheetImp, _summary.FindComment(id));
            }
        }

        public IShape Shape => ((ShapeCollection2)_workSheetImp.Shapes).GetThreadedCommentShape(commentShape.Anchor.Row, commentShape.Anchor.Column);
        public CellRange5 Anchor => commentShape.Anchor;

        public CommentsSheet Collection => _summary;

        public ICommentThreaded AddReply(string text, string author = null)
        {
            if (commentShape.Title == null && IsResolved || commentShape.Title != null && Parent.IsResolved)
            {
                throw new InvalidOperationException(LocalizedMessages.ExceptionCommentThreadedModifyWhenResolved);
            }
            // Whitespace-only text adds nothing and returns null; a null text throws
            // NullReferenceException from Trim.
            if (string.IsNullOrEmpty(text.Trim()))
            {
                return null;
            }
            DefinedName2 target = ((Worksheet2)_workSheetImp.SheetDataAccess).Book.ObjectModel.GetName(author);
            CommentThread reply;
            // A reply to a reply becomes a sibling under the same top-level thread and copies its
            // Title. A reply to a top-level thread takes that thread's Id as its Title.
            if (commentShape.Title != null)
            {
                reply = new CommentThread(text, commentShape.Anchor, commentShape.ParentThread, target.Id);
                reply.Title = commentShape.Title;
                commentShape.ParentThread.Replies.Add(reply);
            }
            else
            {
                reply = new CommentThread(text, commentShape.Anchor, commentShape, target.Id);
                reply.Title = commentShape.Id;
                commentShape.Replies.Add(reply);
            }
            return new ThreadedComment(_workSheetImp, reply);
        }

        public void Delete()
        {
            // Three cases: a reply under a resolved thread throws; any other reply is only
            // detached; a top-level thread is removed from the store by its range, and then its
            // author may be dropped from the workbook.
            if (commentShape.Title != null && Parent.IsResolved)
            {
                throw new InvalidOperationException(LocalizedMessages.ExceptionCommentThreadedModifyWhenResolved);
            }
            else if (commentShape.Title != null)
            {
                commentShape.Detach();
            }
            else
            {
                _workSheetImp.SheetDataAccess.Sparklines.RemoveComment(commentShape.Range);
                DeleteFromWorkbook(commentShape.Author);
            }
        }

        public ICommentThreaded Next()
        {
            if (commentShape.Title == null)
            {
                var index1 = Collection.IndexOf(commentShape);
                // Returns null for the last top-level thread.
                if (index1 >= _summary.Count - 1)
                {
                    return null;
                }
                return new ThreadedComment(_workSheetImp, _summary.bn[index1 + 1]);
            }
            var index = commentShape.ParentThread.Replies.IndexOf(commentShape);
            // Same rule within the parent's Replies: the last reply has no next.
            if (index >= commentShape.ParentThread.Replies.Count - 1)
            {
                return null;
            }
            return new ThreadedComment(_workSheetImp, commentShape.ParentThread.Replies.Items[index + 1]);
        }

        public ICommentThreaded Previous()
        {
            if (commentShape.Title == null)
            {
                var index1 = Collection.IndexOf(commentShape);
                // Returns null for the first top-level thread.
                if (index1 <= 0)
                {
                    return null;
                }
                return new ThreadedComment(_workSheetImp, _summary.bn[index1 - 1]);
            }
            var index = commentShape.ParentThread.Replies.IndexOf(commentShape);
            if (index <= 0)
            {
                return null;
            }
            return new ThreadedComment(_workSheetImp, commentShape.ParentThread.Replies.Items[index - 1]);
        }

        public string ToJson()
        {
            var writer = JsonWriterFactory.CreateStringWriter();
            var firstSizes = new AnchorCollection<double>();
            var secondSizes = new AnchorCollection<double>();
            StyleConverter3.ApplyChartFontScale(_workSheetImp.SheetDataAccess as Worksheet2, firstSizes, secondSizes);
            ThreadedCommentSerializer.WriteThreadedComment(((ShapeFormat)Shape).a, writer, secondSizes, firstSizes, Shape.ZOrderPosition);
            return writer.ToString();
        }

        /// <summary>
        /// Scans every worksheet's top-level threads and their replies, and returns at the first
        /// one whose Author equals the given name. The name is removed from the workbook's name
        /// scope only when no sheet uses it anymore.
        /// </summary>
        public void DeleteFromWorkbook(string author)
        {
            for (var i = 0; i < _workSheetImp.ParentWorkbook.w_.Worksheets.Count; i++)
            {
                var shapes = ((Worksheet2)_workSheetImp.ParentWorkbook.w_.Worksheets[i]).Sparklines.bn;
                foreach (CommentThread threadedCommentShape in shapes)
                {
                    if (threadedCommentShape.Author.Equals(author))
                    {
                        return;
                    }

                    foreach (CommentThread childs in threadedCommentShape.Replies)
                    {
                        if (childs.Author.Equals(author))
                        {
                            return;
                        }
                    }
                }
            }
            ((DefinedNameScope)_workSheetImp.ParentWorkbook.w_.Owner).Remove(author);
        }
    }
}
