using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The range as a format target (IFormatTarget): the font, borders, interior and display
    /// format facades read the format the areas share and write a format of the parts they set to
    /// every cell of the areas (borders through the sheet's border applier, which gives the outer
    /// edges to the outer cells and the inside edges to the cells between).
    /// </summary>
    internal partial class RangeImpl : IFormatTarget
    {
        private RangeFont font;

        private BordersImpl borders;

        private InteriorImpl interior;

        /// <summary>The format the cells of the areas share (the first cell's own for a single cell).</summary>
        public CellFormat4 GetFormat()
        {
            return this.Core.GetRangesStyle(this.areas) ?? new CellFormat4();
        }

        /// <summary>
        /// Writes the parts the format holds to the cells of the areas: borders through the
        /// sheet's border applier, the other parts as a format of those parts.
        /// </summary>
        public void ApplyFormat(CellFormat4 format, bool update = true)
        {
            if (format == null)
            {
                return;
            }
            StyleParts parts = format.appliedFlags;
            if (format.Font != null)
            {
                parts |= StyleParts.Font;
            }
            if (format.Fill != null)
            {
                parts |= StyleParts.Fill;
            }
            if (format.Alignment != null)
            {
                parts |= StyleParts.Alignment;
            }
            if (format.Border != null)
            {
                BorderCollection border = format.Border;
                border.nay |= SidesOf(border);
                this.Core.SetRangesFormat(this.areas, border, update);
                parts &= ~StyleParts.Border;
            }
            if (parts != StyleParts.None)
            {
                CellFormat4 rest = format.Clone();
                rest.Border = null;
                rest.appliedFlags = parts;
                this.Core.SetRangesOutline(this.areas, rest, update);
            }
            this.j();
        }

        /// <summary>
        /// Whether an edge carries a part to set: its style, or its colour (a colour given alone
        /// marks the edge's colour part as set, so the sheet's border applier takes it).
        /// </summary>
        private static bool Mark(ref BorderEdge edge)
        {
            if (edge.nbe.Flags != ColorComponents.None)
            {
                edge.nbd |= BorderPartFlags.Color;
            }
            return edge.nbd != BorderPartFlags.None;
        }

        /// <summary>The sides a border collection carries a line (or a line's colour) for.</summary>
        private static BorderSides SidesOf(BorderCollection border)
        {
            BorderSides sides = BorderSides.None;
            if (Mark(ref border.naz))
            {
                sides |= BorderSides.Left;
            }
            if (Mark(ref border.nba))
            {
                sides |= BorderSides.Right;
            }
            if (Mark(ref border.nbb))
            {
                sides |= BorderSides.Top;
            }
            if (Mark(ref border.nbc))
            {
                sides |= BorderSides.Bottom;
            }
            if (Mark(ref border.f))
            {
                sides |= BorderSides.Horizontal;
            }
            if (Mark(ref border.g))
            {
                sides |= BorderSides.Vertical;
            }
            return sides;
        }

        /// <summary>Removes the lines of the given sides from the cells of the areas.</summary>
        public void ClearEdges(BorderSides sides)
        {
            BorderCollection border = new BorderCollection();
            border.nay = sides;
            this.Core.SetRangesFormat(this.areas, border, true);
            this.j();
        }

        /// <summary>An RGB colour as it is; a theme or indexed colour through the workbook's theme.</summary>
        public ColorValue ToColor(ThemeColor2 color)
        {
            if (color.Kind == ColorKind.RGB)
            {
                return ColorValue.b(color.Value);
            }
            return this.sheet.ParentWorkbook.GetModelStyle(color);
        }

        public IFont Font
        {
            get
            {
                if (this.font == null)
                {
                    this.font = new RangeFont(new RangeFontTarget(this), this.sheet.ParentWorkbook);
                }
                return this.font;
            }
        }

        public IBorders Borders
        {
            get
            {
                if (this.borders == null)
                {
                    this.borders = new BordersImpl(this, this);
                }
                return this.borders;
            }
        }

        public IInterior Interior
        {
            get
            {
                if (this.interior == null)
                {
                    this.interior = new InteriorImpl(this);
                }
                return this.interior;
            }
        }

        /// <summary>The format as the cells are drawn (merges, hidden rows and columns, conditional formats).</summary>
        public IDisplayFormat DisplayFormat => new DisplayFormat(this);

        /// <summary>Whether the first cell's text is indented by the alignment (a distributed or justified indent).</summary>
        public bool AddIndent
        {
            get { return this.FirstAlignment.RelativeIndent != 0; }
            set { this.SetAlignment(AlignmentProperties.RelativeIndent, a => a.RelativeIndent = value ? 1 : 0); }
        }

        public ReadingOrder ReadingOrder
        {
            get { return this.FirstAlignment.ReadingOrder; }
            set { this.SetAlignment(AlignmentProperties.ReadingOrder, a => a.ReadingOrder = value); }
        }

        /// <summary>
        /// The named style of the first cell (the workbook's style its cell format is based on);
        /// set: the style's format parts go to every cell of the areas.
        /// </summary>
        public IStyle Style
        {
            get
            {
                IStyleCollection styles = this.sheet.ParentWorkbook.Styles;
                CellFormatRecord record = this.Core.Charts.GetWorkbookStyle(this.Core.Charts.GetCellIndex(this.Row, this.Column));
                int index = record.StyleXfId;
                return index >= 0 && index < styles.Count ? styles[index] : styles["Normal"];
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                CellFormatState state = this.sheet.ParentWorkbook.GetModelStyleByName(value.Name);
                if (state != null && state.Format != null)
                {
                    CellFormat4 format = state.Format.Clone();
                    StyleParts parts = StyleParts.None;
                    parts |= state.IncludeFont ? StyleParts.Font : StyleParts.None;
                    parts |= state.IncludeFill ? StyleParts.Fill : StyleParts.None;
                    parts |= state.IncludeBorder ? StyleParts.Border : StyleParts.None;
                    parts |= state.IncludeAlignment ? StyleParts.Alignment : StyleParts.None;
                    parts |= state.IncludeProtection ? StyleParts.Protection : StyleParts.None;
                    parts |= state.IncludeFormatCode ? StyleParts.FormatCode : StyleParts.None;
                    format.appliedFlags = parts;
                    this.Core.SetRangesOutline(this.areas, format, true);
                }
                this.j();
            }
        }
    }

    /// <summary>
    /// The range as the target of its font (RangeFont): the range's own format target, kept
    /// apart so that a font change can lay the range's rows out again (b is the range).
    /// </summary>
    internal sealed class RangeFontTarget : IFormatTarget
    {
        public RangeFontTarget(RangeImpl range)
        {
            this.b = range;
        }

        public RangeImpl b { get; }

        public CellFormat4 GetFormat() => this.b.GetFormat();

        public void ApplyFormat(CellFormat4 format, bool update = true) => this.b.ApplyFormat(format, update);

        public void ClearEdges(BorderSides sides) => this.b.ClearEdges(sides);

        public ColorValue ToColor(ThemeColor2 color) => this.b.ToColor(color);
    }
}
