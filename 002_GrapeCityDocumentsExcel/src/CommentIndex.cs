namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The cells of a sheet mapped to values of a numbered table (StyleLookup2): c holds each
    /// cell's number (-1 for a cell without a value), the table the values. The sheet's comments
    /// (CommentCollection) and cell styles (CheckBoxStyles) are kept so: a value is stored once,
    /// however many cells show it.
    /// </summary>
    internal sealed class CommentIndex<T>
    {
        private readonly StyleLookup2<T> lookup;

        public CommentIndex(StyleLookup2<T> lookup)
        {
            this.lookup = lookup;
            this.CellNumbers = new RangeMap<int>(-1, true);
        }

        /// <summary>Each cell's number in the table.</summary>
        public RangeMap<int> CellNumbers { get; private set; }

        /// <summary>The table the numbers point into.</summary>
        public StyleLookup2<T> Lookup => this.lookup;

        /// <summary>Gives the cells of the range the value (numbered in the table first).</summary>
        public void Add(CellRange5 range, T value)
        {
            this.CellNumbers.ac(range, this.lookup.Add(value));
        }

        /// <summary>The value of a cell, or the default when it has none.</summary>
        public T Get(int row, int column)
        {
            int number = this.CellNumbers.c(row, column);
            return number < 0 ? default(T) : this.lookup.a(number);
        }

        /// <summary>
        /// A copy of the index over another table (a copy of this one's, numbered alike): the cells
        /// keep their numbers.
        /// </summary>
        public CommentIndex<T> CopyFor(StyleLookup2<T> other)
        {
            CommentIndex<T> copy = new CommentIndex<T>(other);
            copy.CellNumbers = this.CellNumbers.au();
            return copy;
        }
    }
}
