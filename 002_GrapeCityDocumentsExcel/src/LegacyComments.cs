// The comment serializer names a note's shape LegacyCommentShape (Fill, Line, Locked, TextFrame,
// Width, Height, Visible, PlacementOption): it is the comment shape of the drawing model,
// CommentShape2.
global using LegacyCommentShape = GrapeCity.Documents.Excel.Drawing.CommentShape2;
// A comment shape hands the text of its frame on as a list of rich text runs that it names Anchor
// (ShapeContainer.Anchors, CommentShape2's text frame model; ShapeCollection gives them to the
// comment as its runs): they are the shared-string runs, RichTextRun (FontRun).
global using Anchor = GrapeCity.Documents.Excel.RichTextRun;

using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The classic comments (notes) of a worksheet as the sheet and its readers, writers and
    /// shapes reach them (CommentSheet implements it): the comment list, the cells they cover, and
    /// the edits the sheet passes on when its cells move, are copied or filled.
    /// The sheet's edit code of another version names the edits by letters: cf inserts columns,
    /// cg deletes rows, ch deletes columns, ci inserts and cj deletes cells, ck fills a range
    /// (from a block or at a cell) and CopyTo copies a range to another sheet's comments; ht
    /// removes the comment of a cell.
    /// </summary>
    internal interface LegacyCommentsSheet
    {
        /// <summary>The comments with their authors.</summary>
        CommentCollection Comments { get; }

        /// <summary>The comments with their authors as the comment shapes and the note facade read them (Comments).</summary>
        CommentCollection bl => this.Comments;

        /// <summary>The cells that hold comments, over the whole sheet.</summary>
        CellRange5 UsedRange { get; }

        /// <summary>The cells that hold comments inside a range.</summary>
        CellRange5 GetUsedRange(CellRange5 range);

        void RemoveComment(CellRange5 range);

        /// <summary>Removes the comments of the ranges but each range's top-left cell's.</summary>
        void RemoveCommentsInRanges(IEnumerable<CellRange5> ranges);

        /// <summary>Merging the areas keeps only the comment of each area's top-left cell.</summary>
        void Merge(IEnumerable<CellRange5> areas) => this.RemoveCommentsInRanges(areas);

        /// <summary>Removes the area's comments (clearing the area).</summary>
        void Remove(CellRange5 area) => this.RemoveComment(area);

        /// <summary>Adds a note with the text to the range's first cell (named commentName, or a generated name); its shape, or null when it cannot stand there.</summary>
        Drawing.Shape2 Add(CellRange5 range, string text, string commentName = null);

        /// <summary>Removes the comments of a column from a row on, over rowCount rows.</summary>
        void RemoveCommentsInRow(int rowCount, int row, int column);

        /// <summary>Adds a comment (a copy or a moved one) with the data of its source cell.</summary>
        void InsertCommentEntry(LegacyComment comment, object cellData, CellRange5 sourceRange, bool move);

        void InsertRows(int index, int count);

        void InsertColumns(int index, int count);

        void DeleteRows(int index, int count);

        void DeleteColumns(int index, int count);

        void InsertCells(int row, int column, int rowCount, int columnCount, bool shift);

        void DeleteCells(int row, int column, int rowCount, int columnCount, bool shift);

        /// <summary>Fills destination with copies of the source block's comments, block after block.</summary>
        void FillRangeBlocks(CellRange5 source, CellRange5 destination, LegacyCommentsSheet target);

        /// <summary>Copies the source block's comments to the block at (row, column) of target.</summary>
        void FillRangeAt(CellRange5 source, int row, int column, LegacyCommentsSheet target);

        /// <summary>Moves the source block's comments to the block at (row, column) of target.</summary>
        void CopyRange(CellRange5 source, int row, int column, LegacyCommentsSheet target);

        void cf(int index, int count) => this.InsertColumns(index, count);

        void cg(int index, int count) => this.DeleteRows(index, count);

        void ch(int index, int count) => this.DeleteColumns(index, count);

        void ci(int row, int column, int rowCount, int columnCount, bool shift) => this.InsertCells(row, column, rowCount, columnCount, shift);

        void cj(int row, int column, int rowCount, int columnCount, bool shift) => this.DeleteCells(row, column, rowCount, columnCount, shift);

        void ck(CellRange5 source, CellRange5 destination, LegacyCommentsSheet target) => this.FillRangeBlocks(source, destination, target);

        void ck(CellRange5 source, int row, int column, LegacyCommentsSheet target) => this.FillRangeAt(source, row, column, target);

        void CopyTo(CellRange5 source, int row, int column, LegacyCommentsSheet target) => this.CopyRange(source, row, column, target);

        void ht(CellRange5 range) => this.RemoveComment(range);
    }

    /// <summary>
    /// A classic comment (a note) of a cell as the comments part holds it: its cell (h), the index
    /// of its author in the sheet's author list (i), the id of the threaded comment it stands for
    /// (j, uid), the id of its VML shape (ShapeId), its text runs (l) and the options of its
    /// shape as the JSON form keeps them.
    /// </summary>
    internal class LegacyComment : Drawing.IComment2
    {
        /// <summary>the cell</summary>
        public CellRange5 h;
        /// <summary>authorId</summary>
        public int i;
        /// <summary>uid</summary>
        public string j;
        /// <summary>shapeId</summary>
        public int? ShapeId;
        /// <summary>the text runs</summary>
        public IList<RichTextRun> l = new List<RichTextRun>();

        /// <summary>The cell of the comment (as a source range: where it was copied from).</summary>
        public CellRange5 o
        {
            get { return this.h; }
        }

        public CellRange5 Range
        {
            get { return this.h; }
            set { this.h = value; }
        }

        public CellRange5 Location
        {
            get { return this.h; }
        }

        public int AuthorIndex
        {
            get { return this.i; }
            set { this.i = value; }
        }

        public string ThreadGuid
        {
            get { return this.j; }
            set { this.j = value; }
        }

        public IList<RichTextRun> Runs
        {
            get { return this.l; }
            set { this.l = value; }
        }

        /// <summary>The runs as the comment shape hands them on (ShapeContainer.Anchors).</summary>
        public IList<RichTextRun> Anchors
        {
            get { return this.l; }
            set { this.l = value; }
        }

        public Drawing.CommentShapeOptions ShapeOptions { get; set; } = new Drawing.CommentShapeOptions();

        /// <summary>A copy with its own list of the same runs (CommentShape2's name: Clone).</summary>
        public LegacyComment Clone()
        {
            return this.a();
        }

        /// <summary>The copy the sheet's comment list makes of a note (CommentSheet adds notes there).</summary>
        Drawing.IComment2 Drawing.IComment2.cb()
        {
            return this.a();
        }

        /// <summary>A copy with its own list of the same runs.</summary>
        public LegacyComment a()
        {
            LegacyComment copy = (LegacyComment)this.MemberwiseClone();
            copy.l = new List<RichTextRun>(this.l);
            if (this.ShapeOptions != null)
            {
                copy.ShapeOptions = this.ShapeOptions.Clone();
            }
            return copy;
        }
    }
}

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The options of a comment's shape that the JSON form keeps: shown, opacity, label, locked and
    /// priority (each unset when null).
    /// </summary>
    internal class CommentShapeOptions
    {
        public bool? IsEnabled { get; set; }

        public double? Opacity { get; set; }

        public string Label { get; set; }

        public bool? IsLocked { get; set; }

        public int? Priority { get; set; }

        public CommentShapeOptions Clone()
        {
            return (CommentShapeOptions)this.MemberwiseClone();
        }
    }
}
