using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// The underlines of text, in the format's order (w:u).
    /// </summary>
    public enum Underline
    {
        None,
        Single,
        Words,
        Double,
        Thick,
        Dotted,
        DottedHeavy,
        Dash,
        DashHeavy,
        DashLong,
        DashLongHeavy,
        DotDash,
        DotDashHeavy,
        DotDotDash,
        DotDotDashHeavy,
        Wavy,
        WavyHeavy,
        WavyDouble,
    }

    /// <summary>
    /// Maps <see cref="Underline"/> to and from the values the format writes.
    /// </summary>
    internal static class UnderlineKinds
    {
        private static readonly string[] s_xml =
        {
            "none", "single", "words", "double", "thick", "dotted", "dottedHeavy", "dash", "dashedHeavy", "dashLong",
            "dashLongHeavy", "dotDash", "dashDotHeavy", "dotDotDash", "dashDotDotHeavy", "wave", "wavyHeavy", "wavyDouble",
        };

        internal static Underline FromXml(string value)
        {
            int i = Array.IndexOf(s_xml, value);
            return i < 0 ? Underline.Single : (Underline)i;
        }

        internal static string ToXml(Underline value) => s_xml[(int)value];
    }

    /// <summary>
    /// How a paragraph's line spacing is measured (w:lineRule).
    /// </summary>
    public enum LineSpacingRule
    {
        /// <summary>At least the given points; more where a line needs it.</summary>
        AtLeast,
        /// <summary>Exactly the given points.</summary>
        Exactly,
        /// <summary>A multiple of single lines.</summary>
        Multiple,
    }

    /// <summary>
    /// How a table cell is merged with the cells beside it (w:hMerge).
    /// </summary>
    public enum CellMerge
    {
        /// <summary>Not merged.</summary>
        None,
        /// <summary>The first cell of merged cells.</summary>
        Restart,
        /// <summary>A cell merged into the one before.</summary>
        Continue,
    }

    /// <summary>
    /// How the document's pages are printed on sheets (the document settings).
    /// </summary>
    public enum MultiPagePrintingType
    {
        /// <summary>One page a sheet.</summary>
        Normal,
        /// <summary>Inside and outside margins mirror on facing pages.</summary>
        MirrorMargins,
        /// <summary>Two pages on each sheet.</summary>
        TwoPagesPerSheet,
        /// <summary>Pages laid out for a folded booklet.</summary>
        BookFold,
        /// <summary>A booklet read right to left.</summary>
        BookFoldReverse,
    }

    /// <summary>
    /// The fill behind text, a paragraph, a table or a cell: a pattern of a foreground color over a
    /// background color (w:shd).
    /// </summary>
    public class Shading
    {
        /// <summary>
        /// The format's pattern values, in the order of <see cref="TexturePattern"/>.
        /// </summary>
        private static readonly string[] s_patterns =
        {
            "nil", "clear", "solid", "horzStripe", "vertStripe", "reverseDiagStripe", "diagStripe", "horzCross", "diagCross",
            "thinHorzStripe", "thinVertStripe", "thinReverseDiagStripe", "thinDiagStripe", "thinHorzCross", "thinDiagCross",
            "pct5", "pct10", "pct12", "pct15", "pct20", "pct25", "pct30", "pct35", "pct37", "pct40", "pct45", "pct50", "pct55",
            "pct60", "pct62", "pct65", "pct70", "pct75", "pct80", "pct85", "pct87", "pct90", "pct95",
        };

        private readonly W.Shading _shading;

        internal Shading(W.Shading shading)
        {
            _shading = shading;
        }

        /// <summary>Gets whether any shading is given.</summary>
        public bool IsSet => _shading != null;

        /// <summary>Gets the background color (w:fill); empty is automatic (none).</summary>
        public WordColor BackgroundPatternColor => new WordColor(Hex(_shading?.Fill?.Value));

        /// <summary>Gets the color of the pattern (w:color); empty is automatic.</summary>
        public WordColor ForegroundPatternColor => new WordColor(Hex(_shading?.Color?.Value));

        /// <summary>Gets the pattern; Nil where no shading is given.</summary>
        public TexturePattern Texture
        {
            get
            {
                var v = _shading?.Val;
                if (v == null)
                    return TexturePattern.Nil;
                int i = Array.IndexOf(s_patterns, ((IEnumValue)v.Value).Value);
                return i < 0 ? TexturePattern.Clear : (TexturePattern)i;
            }
        }

        private static string Hex(string value) => value == null || value == "auto" ? null : value;
    }

    /// <summary>
    /// The four sides of a set of borders.
    /// </summary>
    public abstract class BorderCollection
    {
        /// <summary>Gets the top border.</summary>
        public abstract Border Top { get; }

        /// <summary>Gets the left border.</summary>
        public abstract Border Left { get; }

        /// <summary>Gets the bottom border.</summary>
        public abstract Border Bottom { get; }

        /// <summary>Gets the right border.</summary>
        public abstract Border Right { get; }
    }

    /// <summary>
    /// The borders around a section's pages (w:pgBorders), with where they are measured from and
    /// which pages show them.
    /// </summary>
    public class PageBorderCollection : BorderCollection
    {
        private readonly W.PageBorders _borders;
        private readonly W.Settings _settings;

        internal PageBorderCollection(W.PageBorders borders, W.Settings settings)
        {
            _borders = borders;
            _settings = settings;
        }

        public override Border Top => new Border(_borders?.TopBorder);
        public override Border Left => new Border(_borders?.LeftBorder);
        public override Border Bottom => new Border(_borders?.BottomBorder);
        public override Border Right => new Border(_borders?.RightBorder);

        /// <summary>Gets the pages of the section that show the borders.</summary>
        public PageBorderAppliesTo AppliesTo
        {
            get
            {
                var v = _borders?.Display;
                if (v == null)
                    return PageBorderAppliesTo.AllPages;
                switch (((IEnumValue)v.Value).Value)
                {
                    case "firstPage":
                        return PageBorderAppliesTo.FirstPage;
                    case "notFirstPage":
                        return PageBorderAppliesTo.OtherPages;
                    default:
                        return PageBorderAppliesTo.AllPages;
                }
            }
        }

        /// <summary>Gets whether the borders' spaces are measured from the page's edges or from the text.</summary>
        public PageBorderOffsetFrom OffsetFrom =>
            _borders?.OffsetFrom != null && ((IEnumValue)_borders.OffsetFrom.Value).Value == "page" ? PageBorderOffsetFrom.PageEdge : PageBorderOffsetFrom.Text;

        /// <summary>Gets whether the borders are drawn in front of the text (unless they are put behind it).</summary>
        public bool AlwaysInFront => _borders?.ZOrder == null || ((IEnumValue)_borders.ZOrder.Value).Value != "back";

        /// <summary>Gets whether the borders take the header in (unless the document says not).</summary>
        public bool SurroundsHeader => !IsOn(_settings?.GetFirstChild<W.BordersDoNotSurroundHeader>());

        /// <summary>Gets whether the borders take the footer in (unless the document says not).</summary>
        public bool SurroundsFooter => !IsOn(_settings?.GetFirstChild<W.BordersDoNotSurroundFooter>());

        private static bool IsOn(W.OnOffType e) => e != null && (e.Val == null || e.Val.Value);
    }

    /// <summary>
    /// How the document's pages are printed on sheets.
    /// </summary>
    public class MultiPagePrinting
    {
        internal MultiPagePrinting(W.Settings settings)
        {
            if (On(settings?.GetFirstChild<W.BookFoldReversePrinting>()))
                Type = MultiPagePrintingType.BookFoldReverse;
            else if (On(settings?.GetFirstChild<W.BookFoldPrinting>()))
                Type = MultiPagePrintingType.BookFold;
            else if (On(settings?.GetFirstChild<W.PrintTwoOnOne>()))
                Type = MultiPagePrintingType.TwoPagesPerSheet;
            else if (On(settings?.GetFirstChild<W.MirrorMargins>()))
                Type = MultiPagePrintingType.MirrorMargins;
            else
                Type = MultiPagePrintingType.Normal;
        }

        /// <summary>Gets how pages go on sheets.</summary>
        public MultiPagePrintingType Type { get; }

        private static bool On(W.OnOffType e) => e != null && (e.Val == null || e.Val.Value);
    }

    /// <summary>
    /// Where a floating table stands on one axis: at an alignment or at an offset from what it is
    /// placed relative to.
    /// </summary>
    public class TableHorizontalPosition
    {
        internal TableHorizontalPosition(W.TablePositionProperties position)
        {
            var align = position?.TablePositionXAlignment?.Value;
            Type = align == null ? TablePositionType.Points : TablePositionType.Alignment;
            Offset = (position?.TablePositionX?.Value ?? 0) / 20f;
            switch (align == null ? null : ((IEnumValue)align.Value).Value)
            {
                case "center": Alignment = TableHorizontalRelativeAlignment.Center; break;
                case "right": Alignment = TableHorizontalRelativeAlignment.Right; break;
                case "inside": Alignment = TableHorizontalRelativeAlignment.Inside; break;
                case "outside": Alignment = TableHorizontalRelativeAlignment.Outside; break;
                default: Alignment = TableHorizontalRelativeAlignment.Left; break;
            }
            switch (position?.HorizontalAnchor == null ? "text" : ((IEnumValue)position.HorizontalAnchor.Value).Value)
            {
                case "page": RelativeTo = TableHorizontalRelativePosition.Page; break;
                case "margin": RelativeTo = TableHorizontalRelativePosition.Margin; break;
                default: RelativeTo = TableHorizontalRelativePosition.Column; break;
            }
        }

        /// <summary>Gets whether the table stands at <see cref="Alignment"/> or at <see cref="Offset"/>.</summary>
        public TablePositionType Type { get; }

        /// <summary>Gets the alignment, where <see cref="Type"/> is Alignment.</summary>
        public TableHorizontalRelativeAlignment Alignment { get; }

        /// <summary>Gets what the table is placed relative to.</summary>
        public TableHorizontalRelativePosition RelativeTo { get; }

        /// <summary>Gets the offset in points, where <see cref="Type"/> is Points.</summary>
        public float Offset { get; }
    }

    /// <summary>
    /// Where a floating table stands vertically.
    /// </summary>
    public class TableVerticalPosition
    {
        internal TableVerticalPosition(W.TablePositionProperties position)
        {
            var align = position?.TablePositionYAlignment?.Value;
            Type = align == null ? TablePositionType.Points : TablePositionType.Alignment;
            Offset = (position?.TablePositionY?.Value ?? 0) / 20f;
            switch (align == null ? null : ((IEnumValue)align.Value).Value)
            {
                case "inline": Alignment = TableVerticalRelativeAlignment.Inline; break;
                case "center": Alignment = TableVerticalRelativeAlignment.Center; break;
                case "bottom": Alignment = TableVerticalRelativeAlignment.Bottom; break;
                case "inside": Alignment = TableVerticalRelativeAlignment.Inside; break;
                case "outside": Alignment = TableVerticalRelativeAlignment.Outside; break;
                default: Alignment = TableVerticalRelativeAlignment.Top; break;
            }
            switch (position?.VerticalAnchor == null ? "text" : ((IEnumValue)position.VerticalAnchor.Value).Value)
            {
                case "page": RelativeTo = TableVerticalRelativePosition.Page; break;
                case "margin": RelativeTo = TableVerticalRelativePosition.Margin; break;
                default: RelativeTo = TableVerticalRelativePosition.Paragraph; break;
            }
        }

        /// <summary>Gets whether the table stands at <see cref="Alignment"/> or at <see cref="Offset"/>.</summary>
        public TablePositionType Type { get; }

        /// <summary>Gets the alignment, where <see cref="Type"/> is Alignment.</summary>
        public TableVerticalRelativeAlignment Alignment { get; }

        /// <summary>Gets what the table is placed relative to.</summary>
        public TableVerticalRelativePosition RelativeTo { get; }

        /// <summary>Gets the offset in points, where <see cref="Type"/> is Points.</summary>
        public float Offset { get; }
    }

    /// <summary>
    /// The position of a floating table (w:tblpPr) and the space it keeps from the text around it.
    /// </summary>
    public class TablePosition
    {
        private readonly W.TablePositionProperties _position;

        internal TablePosition(W.TablePositionProperties position)
        {
            _position = position;
        }

        /// <summary>Gets the space between the table and the text around it.</summary>
        public CellPadding Distance =>
            new CellPadding((_position?.TopFromText?.Value ?? 0) / 20f, (_position?.LeftFromText?.Value ?? 0) / 20f,
                (_position?.BottomFromText?.Value ?? 0) / 20f, (_position?.RightFromText?.Value ?? 0) / 20f);

        /// <summary>Gets the horizontal position.</summary>
        public TableHorizontalPosition Horizontal => new TableHorizontalPosition(_position);

        /// <summary>Gets the vertical position.</summary>
        public TableVerticalPosition Vertical => new TableVerticalPosition(_position);
    }

    public partial class Font
    {
        /// <summary>Gets the shading behind the text.</summary>
        public Shading Shading => new Shading(Find<W.Shading>());

        /// <summary>Gets whether the nearest properties that give a size are the owner's own (w:sz).</summary>
        public bool HasOwnSize => _read()?.GetFirstChild<W.FontSize>() != null;

        /// <summary>Gets whether the owner gives its own size of complex script text (w:szCs).</summary>
        public bool HasOwnSizeBi => _read()?.GetFirstChild<W.FontSizeComplexScript>() != null;
    }

    public partial class ParagraphFormat
    {
        /// <summary>Gets the shading behind the paragraph.</summary>
        public Shading Shading => new Shading(Find<W.Shading>());

        /// <summary>Gets how <see cref="LineSpacing"/> is measured.</summary>
        public LineSpacingRule LineSpacingRule
        {
            get
            {
                var rule = Find<W.SpacingBetweenLines>(x => x.Line != null)?.LineRule;
                if (rule == null)
                    return LineSpacingRule.Multiple;
                switch (((IEnumValue)rule.Value).Value)
                {
                    case "atLeast": return LineSpacingRule.AtLeast;
                    case "exact": return LineSpacingRule.Exactly;
                    default: return LineSpacingRule.Multiple;
                }
            }
        }
    }

    public partial class Spacing
    {
        /// <summary>Gets how <see cref="LineSpacing"/> is measured.</summary>
        public LineSpacingRule LineSpacingRule { get; internal set; }
    }

    public partial class TableFormat
    {
        /// <summary>Gets the shading behind the table.</summary>
        public Shading Shading => new Shading(Properties?.Shading);

        /// <summary>Gets the position of the table where it floats (see <see cref="WrapAroundText"/>).</summary>
        public TablePosition Position => new TablePosition(Properties?.TablePositionProperties);
    }

    public partial class CellFormat
    {
        /// <summary>Gets the shading of the cell.</summary>
        public Shading Shading => new Shading(Properties?.Shading);

        /// <summary>Gets how the cell merges with the cells beside it.</summary>
        public CellMerge HorizontalMerge
        {
            get
            {
                var m = Properties?.HorizontalMerge;
                if (m == null)
                    return CellMerge.None;
                return m.Val != null && m.Val.Value == W.MergedCellValues.Restart ? CellMerge.Restart : CellMerge.Continue;
            }
        }
    }

    public partial class PageSetup
    {
        /// <summary>Gets the borders around the section's pages.</summary>
        public PageBorderCollection Borders => new PageBorderCollection(Properties?.GetFirstChild<W.PageBorders>(), Settings());

        /// <summary>Gets how the document's pages are printed on sheets.</summary>
        public MultiPagePrinting MultiPagePrinting => new MultiPagePrinting(Settings());

        /// <summary>Gets the direction the section's text flows in.</summary>
        public TextFlowDirection TextFlowDirection
        {
            get
            {
                var v = Properties?.GetFirstChild<W.TextDirection>()?.Val;
                switch (v == null ? null : ((IEnumValue)v.Value).Value)
                {
                    case "tbRl":
                    case "rl":
                        return TextFlowDirection.TopToBottomRightToLeft;
                    case "btLr":
                    case "lr":
                        return TextFlowDirection.BottomToTopLeftToRight;
                    case "lrTbV":
                    case "tbV":
                        return TextFlowDirection.LeftToRightTopToBottomRotated;
                    case "tbRlV":
                    case "rlV":
                        return TextFlowDirection.TopToBottomRightToLeftRotated;
                    case "tbLrV":
                    case "lrV":
                        return TextFlowDirection.TopToBottomLeftToRightRotated;
                    default:
                        return TextFlowDirection.LefToRightTopToBottom;
                }
            }
        }

        private W.Settings Settings() => _section.Document.Package.MainPart.DocumentSettingsPart?.Settings;
    }
}
