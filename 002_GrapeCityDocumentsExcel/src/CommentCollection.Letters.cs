using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The sheet's notes (CommentSheet.Comments, the comments part's list) under the letters the
    /// sheet model, the readers and the writers call them by: e the authors (Strings), f the cells
    /// of the notes (Positions), g the notes in row and column order (SortedComments, also Items),
    /// h(row, column) the note of a cell, a(author) an author's index (added when new), b(sheet) a
    /// copy for another sheet; it is what the sheet's drawings add notes to (Drawing.ILegacyCommentList).
    /// </summary>
    internal partial class CommentCollection : Drawing.ILegacyCommentList
    {
        /// <summary>A note added (as the drawings add one: the comment shape's note).</summary>
        void Drawing.ILegacyCommentList.Add(LegacyComment comment) => this.Add(comment);

        public List<string> e
        {
            get => this.Strings;
            set => this.Strings = value;
        }

        public RangeMap<int> f => this.Positions;

        public List<LegacyComment> g => this.SortedComments;

        public List<LegacyComment> Items => this.SortedComments;

        public LegacyComment h(int row, int column) => this.GetComment(row, column);

        public int a(string author) => this.GetOrAddString(author);

        public CommentCollection b(Worksheet3 sheet) => this.CloneFor(sheet as IWorksheet2);
    }
}
