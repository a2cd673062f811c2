namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// An item with the place it had in its list, so that a stable order can fall back on that
    /// place when the item's own keys compare equal (GROUPBY/PIVOTBY's table layout).
    /// </summary>
    internal readonly struct IndexedPair<TContent, TIndex>
    {
        public IndexedPair(TContent content, TIndex index)
        {
            this.Content = content;
            this.Index = index;
        }

        public TContent Content { get; }

        public TIndex Index { get; }
    }
}
