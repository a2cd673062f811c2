// The PDF exporter's names for the paginator's page segments: RowPageSegment the rows of a page (built with
// isRow set), ColumnPageSegment its columns (built with the row headings' width).
global using RowPageSegment = GrapeCity.Documents.Excel.ViewModel.RowPageSegment;
global using ColumnPageSegment = GrapeCity.Documents.Excel.ViewModel.ColumnPageSegment;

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
