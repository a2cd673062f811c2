namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The margin of a cell's label, in pixels, kept as a padding value.
    /// </summary>
    public class Margin
    {
        private readonly PaddingParser _values;

        /// <summary>
        /// Initializes a margin that is the same on all sides.
        /// </summary>
        public Margin(int all)
        {
            _values = new PaddingParser(all);
        }

        /// <summary>
        /// Initializes a margin from its four sides, in the order top, right, bottom, left.
        /// </summary>
        public Margin(int top, int right, int bottom, int left)
        {
            _values = new PaddingParser(top, right, bottom, left);
        }

        internal Margin(PaddingParser values)
        {
            _values = values;
        }

        internal PaddingParser b => _values;

        /// <summary>Gets the left margin.</summary>
        public int Left => _values.Left;

        /// <summary>Gets the right margin.</summary>
        public int Right => _values.Right;

        /// <summary>Gets the top margin.</summary>
        public int Top => _values.Top;

        /// <summary>Gets the bottom margin.</summary>
        public int Bottom => _values.Bottom;

        /// <summary>
        /// Reads a margin from its style text (one to four numbers, as <see cref="PaddingParser.Parse"/> reads them).
        /// </summary>
        internal static Margin a(string text)
        {
            return new Margin(PaddingParser.Parse(text));
        }
    }
}
