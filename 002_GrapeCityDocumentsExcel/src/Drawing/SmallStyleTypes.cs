namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The display settings a comment holds (CommentStyle: visible, scale, text, locked,
    /// priority); a comment's copy takes a copy of them (Clone), the only member the code calls.
    /// </summary>
    internal interface IStyle
    {
        IStyle Clone();
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The layout part of a form control's import options (SeriesFormatting.Layout, beside its
    /// format and options). No member of it is read or written by the code.
    /// </summary>
    internal struct LayoutInfo
    {
    }
}

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// The cell format a template cell's content carries (CellContent.CellFormat). No member of
    /// it is read or written by the code.
    /// </summary>
    internal class Format2
    {
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Orders numbers from the smallest up (the colour scale's percentile threshold sorts the
    /// range's numbers with it); NaN comes first, as double.CompareTo puts it.
    /// </summary>
    internal sealed class NaNFirstDoubleComparer : System.Collections.Generic.IComparer<double>
    {
        public int Compare(double x, double y) => x.CompareTo(y);
    }
}
