namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// An item of a pivot field (an &lt;item&gt; of a pivotField), the unit a pivot filter or a
    /// slicer shows or hides: its shared item index (x), its kind (n: data item, total, ...),
    /// its own name (l), hidden (r), missing from the source (k), child items (h), expanded (i),
    /// drill across (j), character (m) and details shown (s), and whether the reader is still
    /// setting it (f). The readable names are the same values.
    /// </summary>
    internal partial class FilterItem
    {
        public FilterItem(PivotField field)
        {
            Field = field;
        }

        public PivotField Field { get; }

        public bool f;

        public bool h;

        public bool i;

        public bool j = true;

        public bool k;

        public string l;

        public bool m;

        public PivotSummaryFunction n;

        public bool r;

        public bool s = true;

        public int x = -1;

        public bool IsLoading { get => f; set => f = value; }

        public bool Hidden { get => r; set => r = value; }

        public bool IsHidden => r;

        public int Index { get => x; set => x = value; }

        public PivotSummaryFunction ItemType { get => n; set => n = value; }

        public PivotSummaryFunction Kind => n;

        public string Name { get => l; set => l = value; }

        public bool ShowDetails { get => s; set => s = value; }

        /// <summary>The name the item is shown and looked up by.</summary>
        public string t => l;

        public object v => l;

        public FilterItem Clone() => (FilterItem)MemberwiseClone();
    }
}
