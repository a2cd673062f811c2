namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A run of row or column indexes from a first index up to an end that is not part of it: a
    /// span that begins at 4 and ends at 7 holds 4, 5 and 6. The default span is empty at 0.
    /// The parts of the code name the same two bounds in several ways (Begin, Start, Min and iux
    /// for the first index; End and iuy for the end; Size, Count, Length and c for the number of
    /// indexes): setting the first index keeps the end, setting the number moves the end.
    /// </summary>
    internal struct IndexSpan
    {
        private int start;
        private int end;

        public IndexSpan(int start, int end)
        {
            this.start = start;
            this.end = end;
        }

        /// <summary>The first index.</summary>
        public int iux
        {
            get { return start; }
            set { start = value; }
        }

        /// <summary>The end: the index after the last one.</summary>
        public int iuy
        {
            get { return end; }
            set { end = value; }
        }

        /// <summary>The number of indexes; setting it moves the end.</summary>
        public int c
        {
            get { return end - start; }
            set { end = start + value; }
        }

        public int Start
        {
            get { return start; }
            set { start = value; }
        }

        public int Begin
        {
            get { return start; }
            set { start = value; }
        }

        public int Min
        {
            get { return start; }
            set { start = value; }
        }

        public int End
        {
            get { return end; }
            set { end = value; }
        }

        public int Count
        {
            get { return end - start; }
            set { end = start + value; }
        }

        public int Size
        {
            get { return end - start; }
            set { end = start + value; }
        }

        public int Length
        {
            get { return end - start; }
            set { end = start + value; }
        }

        /// <summary>
        /// Sets both bounds at once: from the first index up to the end.
        /// </summary>
        public void SetBounds(int first, int end)
        {
            this.start = first;
            this.end = end;
        }

        public override string ToString()
        {
            return "[" + start + ", " + end + ")";
        }
    }
}
