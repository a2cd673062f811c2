using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The threaded comments of a worksheet: the threads in sheet order (IThreadedCommentSheet: bn,
    /// Count, Add, IndexOf, as the public thread collection reads them), their index over the
    /// cells, and the edits the sheet passes on when its cells move.
    /// </summary>
    internal interface CommentsSheet : IThreadedCommentSheet
    {
        List<CommentThread> Comments { get; }

        /// <summary>The thread with the id among Comments, or null (a reply's parent by its id).</summary>
        CommentThread FindComment(string id) => this.Comments.Find(thread => thread.Id == id);

        /// <summary>The threads in sheet order (the sheet's own view of IThreadedCommentSheet.bn).</summary>
        new List<CommentThread> bn { get; }

        /// <summary>A new thread of the text at the range's cell, with its comment shape (null when the cell has one already).</summary>
        GrapeCity.Documents.Excel.Drawing.Shape2 Add(CellRange5 range, string text, string name = null);

        CellRange5 UsedRange { get; }

        /// <summary>The thread index of every cell that has a thread.</summary>
        RangeMap<int> GetIndex();

        void InsertCommentThread(CommentThread comment, object cellData, CellRange5 sourceRange, bool move);

        void InsertRows(int index, int count);

        void InsertColumns(int index, int count);

        void DeleteRows(int index, int count);

        void DeleteColumns(int index, int count);

        /// <summary>Cells inserted at the block: the threads of its rows to its right (shift) or of its columns below it move with the cells.</summary>
        void InsertCells(int row, int column, int rowCount, int columnCount, bool shift);

        void DeleteCells(int row, int column, int rowCount, int columnCount, bool shift);

        /// <summary>Copies the threads of the source block over the destination block of the target sheet (repeated where the destination is a multiple of it).</summary>
        void FillRangeBlocks(CellRange5 source, CellRange5 destination, CommentsSheet target);

        /// <summary>Copies the threads of the source block to the target sheet at row, column.</summary>
        void FillRangeAt(CellRange5 source, int row, int column, CommentsSheet target);

        /// <summary>Moves the threads of the source block to the target sheet at row, column (a cut and paste).</summary>
        void CopyRange(CellRange5 source, int row, int column, CommentsSheet target);

        /// <summary>Takes the thread of the range out of the index only (its shape is being deleted by the sheet).</summary>
        void RemoveCommentAt(CellRange5 range);

        /// <summary>Adds a thread to the index at its anchor, without a shape.</summary>
        void AddCommentThread(CommentThread comment);

        void RemoveComment(CellRange5 range);

        /// <summary>The threads of the area's cells are removed (the area is cleared).</summary>
        void Remove(CellRange5 area);

        /// <summary>The areas are merged: each keeps only the thread of its top-left cell.</summary>
        void Merge(System.Collections.Generic.IEnumerable<CellRange5> areas);

        void RemoveCommentsInRow(int rowCount, int row, int column);

        /// <summary>Gives every thread a new id.</summary>
        void RegenerateIds();
    }
}
