
namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// The first row (u) and the first column (v) of a page, where the exporter's page break lists
    /// take them from.
    /// </summary>
    internal static class PageSegmentNames
    {
        extension(RowPageSegment segment)
        {
            public int u => segment.Start;
        }

        extension(ColumnPageSegment segment)
        {
            public int v => segment.Start;
        }
    }
}
