namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A run of a column's value store: the rows from c (d rows, up to e exclusive) hold values of
    /// one kind (iml), kept in consecutive slots of that kind's value array from b (up to f
    /// exclusive). A run is a value: copies are changed apart from the original.
    /// </summary>
    internal struct SegmentInfo
    {
        public ValueFlags iml;
        public int b;
        public int c;
        public int d;

        /// <summary>The row after the last row of the run.</summary>
        public int e => c + d;

        /// <summary>The slot after the last slot of the run.</summary>
        public int f => b + d;

        /// <summary>The slot of a row of the run.</summary>
        public int a(int row)
        {
            return b + (row - c);
        }

        public ValueFlags Flags
        {
            get { return iml; }
            set { iml = value; }
        }

        public ValueFlags Kind
        {
            get { return iml; }
            set { iml = value; }
        }

        public int Start
        {
            get { return c; }
            set { c = value; }
        }

        public int Length
        {
            get { return d; }
            set { d = value; }
        }

        public int ValueIndex
        {
            get { return b; }
            set { b = value; }
        }

        public int End => e;

        // The same run under the names the cell value index (CellValueIndex) reads it by: its first
        // row (Col), the row after its last (ColPast), its kind (Item) and its first slot (RowOffset).

        public int Col
        {
            get { return c; }
            set { c = value; }
        }

        public int ColPast => e;

        public ValueFlags Item
        {
            get { return iml; }
            set { iml = value; }
        }

        public int RowOffset
        {
            get { return b; }
            set { b = value; }
        }
    }
}
