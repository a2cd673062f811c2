namespace GrapeCity.Documents.Excel
{
    internal partial class Worksheet4
    {
        /// <summary>
        /// The sheet's merged areas and auto-merge settings as the other version's files read them
        /// (the JSON merge reader and the template regions write their areas back through it).
        /// </summary>
        internal WorksheetRangeView ar_ => MergeView;

        /// <summary>
        /// Stores a rich text cell (Worksheet2.SetRowGroups, the range's rich text): the runs get a
        /// string entry of their own in the shared strings (RichRunMap.Add, the map GetRowGroups
        /// reads them back from) and the cell holds its id; no runs leave the cell empty.
        /// </summary>
        public void SetRichText(int row, int column, System.Collections.Generic.List<RichTextRun> runs)
        {
            if (runs == null)
            {
                ClearRange(row, column, 1, 1);
                return;
            }
            SetEntry(row, column, 1, ValueFlags.Text, Book.y.Add(runs));
        }

        /// <summary>
        /// One cell's value slot as a column store's row reorder (CellValueStore.ReplaceRange)
        /// carries it to its new place: its kind (Kind), its integer value (IntValue: the text id, the
        /// logical 0 or 1, the error code, the user object id or the formula's reference id) and
        /// its number (Number).
        /// </summary>
        internal struct CellValueSlot
        {
            public ValueFlags Kind;
            public int IntValue;
            public double Number;
        }
    }
}
