using System.Collections.Generic;
using GrapeCity.Documents.Excel.TemplateSpread;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel.AutoIo.Styles
{
    /// <summary>
    /// A block of cells of a range template cell type as its JSON style writes it (row, col,
    /// rowCount, colCount).
    /// </summary>
    internal class CellTypeBounds
    {
        public int? e;
        public int? f;
        public int? g;
        public int? h;
    }

    /// <summary>
    /// The span of a merged cell inside a range template, relative to the template (rowOffset,
    /// colOffset, rowCount, colCount).
    /// </summary>
    internal class SpanRange
    {
        public int? e;
        public int? f;
        public int? g;
        public int? h;
    }

    /// <summary>
    /// The body of a range template cell type: its spill ranges (e; f is the same list under the
    /// misspelt spillRangs name), whether dynamic arrays are allowed (g), the template's range (h)
    /// and the template sheet as JSON (i).
    /// </summary>
    internal class CellTypeBody
    {
        public List<CellTypeBounds> e;
        public List<CellTypeBounds> f;
        public bool? g;
        public CellTypeBounds h;
        public string i;
    }

    /// <summary>
    /// The layout of a range template cell type: its row and column counts (i, j), the place of
    /// each row and column (k, l), the style of each cell (m), its sparklines as raw JSON (n) and
    /// its total width and height in points (o, p). The named properties are the same fields as
    /// the style schema maps them.
    /// </summary>
    internal class CellTypeLayout
    {
        public int? i;
        public int? j;
        public List<CellTypeSegment> k;
        public List<CellTypeSegment> l;
        public List<CellStyleEntry> m;
        public JToken n;
        public double? o;
        public double? p;

        public int? RowCount { get { return i; } set { i = value; } }

        public int? ColCount { get { return j; } set { j = value; } }

        public List<CellTypeSegment> RowSize { get { return k; } set { k = value; } }

        public List<CellTypeSegment> ColSize { get { return l; } set { l = value; } }

        public List<CellStyleEntry> CellStyleList { get { return m; } set { m = value; } }

        public JToken Sparklines { get { return n; } set { n = value; } }

        public double? TotalWidth { get { return o; } set { o = value; } }

        public double? TotalHeight { get { return p; } set { p = value; } }
    }

    /// <summary>
    /// A column of a table sheet as its JSON style writes it: name, displayName, formatter, size
    /// and visible.
    /// </summary>
    internal class ColumnInfo
    {
        public string f;
        public string g;
        public string h;
        public BoxSizeInfo i;
        public bool? j;
    }

    /// <summary>
    /// The hyperlink cell type of a style as JSON writes it: typeName, linkColor,
    /// visitedLinkColor, text, linkToolTip, target (how the link opens), link and activeOnClick.
    /// </summary>
    internal class HyperlinkEditor
    {
        public string i;
        public string j;
        public string k;
        public string l;
        public string m;
        public int? n;
        public string o;
        public bool? p;
    }
}

namespace GrapeCity.Documents.Excel.AutoIo.Styles
{
    /// <summary>
    /// A drop-down (or button) of a cell type with its option, as JSON writes it: type (adv),
    /// submitCommand (adw) and option (adx). The style converter names the same three fields
    /// Transparency, Background and Pattern.
    /// </summary>
    internal class CellDropDown : IFillStyle
    {
        /// <summary>A copy of the drop-down (its settings are texts, numbers and flags), as a cell style's Clone makes.</summary>
        public CellDropDown Clone() => (CellDropDown)this.MemberwiseClone();

        public int? adv;
        public string adw;
        public ButtonOption adx;

        public int? Transparency
        {
            get { return adv; }
            set { adv = value; }
        }

        public string Background
        {
            get { return adw; }
            set { adw = value; }
        }

        public ButtonOption Pattern
        {
            get { return adx; }
            set { adx = value; }
        }
    }
}
