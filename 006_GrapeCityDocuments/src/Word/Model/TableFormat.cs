using System;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// How the content of a cell is placed between its top and bottom.
    /// </summary>
    public enum CellVerticalAlignment
    {
        Top = 0,
        Center = 1,
        Bottom = 2,
    }

    /// <summary>
    /// How a cell takes part in a vertical merge.
    /// </summary>
    public enum CellVerticalMerge
    {
        /// <summary>Not merged.</summary>
        None = 0,
        /// <summary>The first cell of merged cells.</summary>
        Restart = 1,
        /// <summary>A cell merged into the one above.</summary>
        Continue = 2,
    }

    /// <summary>
    /// A width as the format gives it: points, a percent of the available width, or automatic.
    /// </summary>
    public class PreferredWidth
    {
        internal PreferredWidth(string value, EnumValue<W.TableWidthUnitValues> type)
        {
            float.TryParse(value?.TrimEnd('%'), NumberStyles.Float, CultureInfo.InvariantCulture, out var v);
            if (type == null || type.Value == W.TableWidthUnitValues.Dxa)
            {
                Type = value == null ? PreferredWidthType.None : PreferredWidthType.Points;
                Value = v / 20f;
            }
            else if (type.Value == W.TableWidthUnitValues.Pct)
            {
                Type = PreferredWidthType.Percent;
                // Fiftieths of a percent, unless written with a percent sign.
                Value = value != null && value.EndsWith("%") ? v : v / 50f;
            }
            else if (type.Value == W.TableWidthUnitValues.Auto)
            {
                Type = PreferredWidthType.Auto;
            }
            else
            {
                Type = PreferredWidthType.None;
            }
        }

        /// <summary>Gets the kind of the width.</summary>
        public PreferredWidthType Type { get; }

        /// <summary>Gets the width: points, or a percent.</summary>
        public float Value { get; }
    }

    /// <summary>
    /// The space between a cell's border and its content, in points.
    /// </summary>
    public class CellPadding
    {
        internal CellPadding(float top, float left, float bottom, float right)
        {
            Top = top;
            Left = left;
            Bottom = bottom;
            Right = right;
        }

        public float Top { get; }
        public float Left { get; }
        public float Bottom { get; }
        public float Right { get; }
    }

    internal static class TableUnits
    {
        internal static float Twips(string value, float fallback) =>
            value != null && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var t) ? t / 20f : fallback;

        internal static float Twips(StringValue value, float fallback) => Twips(value?.Value, fallback);

        /// <summary>
        /// Reads the margins of a w:tblCellMar or w:tcMar element over the given ones.
        /// </summary>
        internal static CellPadding Margins(OpenXmlElement margins, CellPadding fallback)
        {
            if (margins == null)
                return fallback;
            float Side(string start, string end, float f)
            {
                var e = margins.ChildElements.FirstOrDefault(c => c.LocalName == start) ?? margins.ChildElements.FirstOrDefault(c => c.LocalName == end);
                var w = e?.GetAttributes().FirstOrDefault(a => a.LocalName == "w").Value;
                return Twips(w, f);
            }
            return new CellPadding(Side("top", "top", fallback.Top), Side("left", "start", fallback.Left),
                Side("bottom", "bottom", fallback.Bottom), Side("right", "end", fallback.Right));
        }
    }

    /// <summary>
    /// How a row's height is given.
    /// </summary>
    public enum HeightRule
    {
        /// <summary>The row grows with its content.</summary>
        Auto = 0,
        /// <summary>The height is the least the row takes.</summary>
        AtLeast = 1,
        /// <summary>The height is exact.</summary>
        Exact = 2,
    }

    public partial class Table
    {
        internal W.TableProperties Properties => Element.GetFirstChild<W.TableProperties>();

        /// <summary>
        /// Gets the formatting of the table.
        /// </summary>
        public TableFormat Format => new TableFormat(this);

        /// <summary>
        /// The default padding of the table's cells (5.4 pt left and right, none above and below,
        /// where the table says nothing).
        /// </summary>
        internal CellPadding CellPadding =>
            TableUnits.Margins(Properties?.TableCellMarginDefault, new CellPadding(0f, 5.4f, 0f, 5.4f));
    }

    /// <summary>
    /// The formatting of a table.
    /// </summary>
    public partial class TableFormat
    {
        private readonly Table _table;

        internal TableFormat(Table table)
        {
            _table = table;
        }

        private W.TableProperties Properties => _table.Properties;

        /// <summary>
        /// Gets the horizontal alignment of the table between the margins.
        /// </summary>
        public TableAlignment Alignment
        {
            get
            {
                var jc = Properties?.TableJustification?.Val;
                if (jc == null)
                    return TableAlignment.Left;
                if (jc.Value == W.TableRowAlignmentValues.Center)
                    return TableAlignment.Center;
                if (jc.Value == W.TableRowAlignmentValues.Right)
                    return TableAlignment.Right;
                return TableAlignment.Left;
            }
        }

        /// <summary>Gets whether the columns adjust to their content (not a fixed layout).</summary>
        public bool AllowAutoFit => Properties?.TableLayout?.Type?.Value != W.TableLayoutValues.Fixed;

        /// <summary>Gets whether the table runs right to left.</summary>
        public bool Bidi
        {
            get
            {
                var b = Properties?.BiDiVisual;
                return b != null && (b.Val == null || b.Val.Value == W.OnOffOnlyValues.On);
            }
        }

        /// <summary>Gets the preferred width of the table.</summary>
        public PreferredWidth PreferredWidth => new PreferredWidth(Properties?.TableWidth?.Width?.Value, Properties?.TableWidth?.Type);

        /// <summary>Gets the indent of the table from the start margin, in points.</summary>
        public float Indent => (Properties?.TableIndentation?.Width?.Value ?? 0) / 20f;

        /// <summary>Gets the space between cells, in points.</summary>
        public float Spacing => TableUnits.Twips(Properties?.TableCellSpacing?.Width?.Value, 0f);

        /// <summary>Gets whether text flows around the table (it floats).</summary>
        public bool WrapAroundText => Properties?.TablePositionProperties != null;

        /// <summary>
        /// Gets the default padding of the table's cells (5.4 pt left and right, none above and
        /// below, where the table says nothing).
        /// </summary>
        public CellPadding Padding => _table.CellPadding;

        /// <summary>
        /// Gets the borders of the table: its own, else those of its style.
        /// </summary>
        public TableBorderCollection Borders => new TableBorderCollection(Properties?.TableBorders, _table.StyleBorders());
    }

    public partial class Row
    {
        internal W.TableRowProperties Properties => Element.GetFirstChild<W.TableRowProperties>();

        /// <summary>
        /// Gets the formatting of the row.
        /// </summary>
        public RowFormat Format => new RowFormat(this);
    }

    /// <summary>
    /// The formatting of a table row.
    /// </summary>
    public class RowFormat
    {
        private readonly Row _row;

        internal RowFormat(Row row)
        {
            _row = row;
        }

        private W.TableRowProperties Properties => _row.Properties;

        /// <summary>Gets the height of the row in points; 0 when it grows with its content.</summary>
        public float Height => (Properties?.GetFirstChild<W.TableRowHeight>()?.Val?.Value ?? 0U) / 20f;

        /// <summary>Gets how the height is given.</summary>
        public HeightRule HeightRule
        {
            get
            {
                var h = Properties?.GetFirstChild<W.TableRowHeight>();
                if (h == null || (h.Val?.Value ?? 0U) == 0U)
                    return HeightRule.Auto;
                if (h.HeightType?.Value == W.HeightRuleValues.Exact)
                    return HeightRule.Exact;
                if (h.HeightType?.Value == W.HeightRuleValues.Auto)
                    return HeightRule.Auto;
                return HeightRule.AtLeast;
            }
        }

        /// <summary>Gets whether the row repeats at the top of each page as a heading.</summary>
        public bool HeadingFormat
        {
            get
            {
                var h = Properties?.GetFirstChild<W.TableHeader>();
                return h != null && (h.Val == null || h.Val.Value == W.OnOffOnlyValues.On);
            }
        }

        /// <summary>Gets whether the row may break across pages (it may unless it says no).</summary>
        public bool AllowBreakAcrossPages
        {
            get
            {
                var c = Properties?.GetFirstChild<W.CantSplit>();
                return !(c != null && (c.Val == null || c.Val.Value == W.OnOffOnlyValues.On));
            }
        }
    }

    public partial class Cell
    {
        internal W.TableCellProperties Properties => Element.GetFirstChild<W.TableCellProperties>();

        /// <summary>
        /// Gets the formatting of the cell.
        /// </summary>
        public CellFormat Format => new CellFormat(this);
    }

    /// <summary>
    /// The formatting of a table cell.
    /// </summary>
    public partial class CellFormat
    {
        private readonly Cell _cell;

        internal CellFormat(Cell cell)
        {
            _cell = cell;
        }

        private W.TableCellProperties Properties => _cell.Properties;

        /// <summary>Gets whether the cell gives its preferred width.</summary>
        public bool HasPreferredWidth => Properties?.TableCellWidth != null;

        /// <summary>Gets the preferred width of the cell.</summary>
        public PreferredWidth PreferredWidth => new PreferredWidth(Properties?.TableCellWidth?.Width?.Value, Properties?.TableCellWidth?.Type);

        /// <summary>Gets whether the cell gives its own padding.</summary>
        public bool HasPadding => Properties?.TableCellMargin != null;

        /// <summary>Gets the number of grid columns the cell spans.</summary>
        public int GridSpan => Properties?.GridSpan?.Val?.Value ?? 1;

        /// <summary>Gets how the content is placed between the cell's top and bottom.</summary>
        public CellVerticalAlignment VerticalAlignment
        {
            get
            {
                var v = Properties?.TableCellVerticalAlignment?.Val;
                if (v == null)
                    return CellVerticalAlignment.Top;
                if (v.Value == W.TableVerticalAlignmentValues.Center)
                    return CellVerticalAlignment.Center;
                if (v.Value == W.TableVerticalAlignmentValues.Bottom)
                    return CellVerticalAlignment.Bottom;
                return CellVerticalAlignment.Top;
            }
        }

        /// <summary>Gets how the cell takes part in a vertical merge.</summary>
        public CellVerticalMerge VerticalMerge
        {
            get
            {
                var m = Properties?.VerticalMerge;
                if (m == null)
                    return CellVerticalMerge.None;
                return m.Val != null && m.Val.Value == W.MergedCellValues.Restart ? CellVerticalMerge.Restart : CellVerticalMerge.Continue;
            }
        }

        /// <summary>Gets whether the text is squeezed to fit the cell's width.</summary>
        public bool FitText
        {
            get
            {
                var f = Properties?.GetFirstChild<W.TableCellFitText>();
                return f != null && (f.Val == null || f.Val.Value == W.OnOffOnlyValues.On);
            }
        }

        /// <summary>Gets whether the text wraps inside the cell (it does unless the cell says no).</summary>
        public bool WordWrap
        {
            get
            {
                var n = Properties?.GetFirstChild<W.NoWrap>();
                return n == null || (n.Val != null && n.Val.Value == W.OnOffOnlyValues.Off);
            }
        }

        /// <summary>
        /// Gets the fill color of the cell as RRGGBB hex digits, or null for none.
        /// </summary>
        public string ShadingColorHex
        {
            get
            {
                var fill = Properties?.Shading?.Fill?.Value;
                return fill == null || fill == "auto" ? null : fill;
            }
        }

        /// <summary>
        /// Gets the space between the cell's borders and its content: its own, else the table's
        /// defaults.
        /// </summary>
        public CellPadding Padding
        {
            get
            {
                var table = _cell.Row?.Table;
                var defaults = table?.CellPadding ?? new CellPadding(0f, 5.4f, 0f, 5.4f);
                return TableUnits.Margins(Properties?.TableCellMargin, defaults);
            }
        }

        /// <summary>
        /// Gets the borders of the cell: its own per side, else the table's, else its style's.
        /// </summary>
        public CellBorderCollection Borders
        {
            get
            {
                var table = _cell.Row?.Table;
                return new CellBorderCollection(Properties?.TableCellBorders, table?.Properties?.TableBorders, table?.StyleBorders());
            }
        }
    }
}
