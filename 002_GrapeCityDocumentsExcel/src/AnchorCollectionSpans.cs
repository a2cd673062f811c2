namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The indexes an axis collection of runs (AnchorCollection) sets apart from its default, as a
    /// set of spans: the outline-grouped rows or columns (ISheet.at), the sized ones (ISheet.ar).
    /// The sheet writers (WorksheetPart, SheetSerializer.3) mark them as run boundaries.
    /// </summary>
    internal static class AnchorCollectionSpans
    {
        public static CellRefSet at<T>(this AnchorCollection<T> runs)
        {
            CellRefSet spans = new CellRefSet();
            foreach (RangeEntry<T> entry in runs)
            {
                if (entry.d > 0 && !System.Collections.Generic.EqualityComparer<T>.Default.Equals(entry.ivb, runs.DefaultValue))
                {
                    spans.Add(entry.iuz, entry.d);
                }
            }
            return spans;
        }
    }
}
