namespace GrapeCity.Documents.Excel
{
    /// <summary>The range's notes, through the sheet's note collection (WorksheetCommentCollection).</summary>
    internal partial class RangeImpl
    {
        private WorksheetCommentCollection Notes => (WorksheetCommentCollection)this.sheet.Comments;

        /// <summary>The note on the first cell (null when it has none).</summary>
        public IComment Comment
        {
            get { return this.Notes.FindComment(new CellRange5(this.Row, this.Column, 1, 1)); }
        }

        /// <summary>Adds a note with the text to the first cell (refused where a threaded comment is).</summary>
        public IComment AddComment(string text)
        {
            IComment note = this.Notes.AddComment(new CellRange5(this.Row, this.Column, 1, 1), text);
            this.j();
            return note;
        }

        /// <summary>Removes the notes on the cells of the areas (the sheet's notes remove what a range covers).</summary>
        public void ClearComments()
        {
            foreach (CellRange5 area in this.areas)
            {
                this.Core.CellComments.RemoveComment(area);
            }
            this.j();
        }
    }
}
