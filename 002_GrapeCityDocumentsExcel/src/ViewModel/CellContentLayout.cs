/*
 * Lays out a cell's list entries, taken from Style.Items, as a grid of marker-and-text items and
 * builds the render tree that draws them. RenderCellShapes first calls BuildBackground to get the
 * content bounds and alignment. It then calls LayoutItems, which wraps each entry in a
 * CellLabelLayout through CreateItems, asks TextLayoutHelper.LayoutColumns for column widths,
 * places the items row by row or column by column according to Direction, and shifts the whole
 * group with GetOrigin. Most values derived from Style (text align, gaps, inset, format, marker
 * size) are computed on first read and cached in fields, so assigning a new Style later does not
 * refresh them. CellLabelLayout draws one entry, and its IsSelected compares the cell's data value
 * with the entry to decide whether it is checked.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GrapeCity.Documents.Excel.AutoIo.Styles;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Excel.Drawing;
namespace GrapeCity.Documents.Excel.ViewModel
{
    internal class CellContentLayout : CellIconRenderer
    {
        /// <summary>
        /// Extra distance subtracted in GetOrigin for Right and Bottom alignment, on top of the
        /// padding, so the group ends 1.5 short of the far edge.
        /// </summary>
        const double EdgeOffset = 1.5;
        AutoIo.Styles.CellStyle style;
        CellTypeTextAlign? textAlign;
        double? verticalGap;
        double? horizontalGap;
        Thickness textInset;
        CellFormat format;
        /// <summary>
        /// A size of (0,0) means "not measured yet" to FormatText, so a measurement that really is
        /// zero is redone on every read.
        /// </summary>
        MeasuredSize labelSize;
        /// <summary>
        /// Normalize runs only on a non-null style. A null style is stored as it is, but nearly
        /// every member dereferences Style, so this class needs a non-null style to render.
        /// </summary>
        public CellContentLayout(AutoIo.Styles.CellStyle style, CellContext context, PageSettings settings) : base(context, settings)
        {
            labelSize = new MeasuredSize(0, 0);
            if (style != null) style.Normalize();
            this.Style = style;
        }

        public AutoIo.Styles.CellStyle Style
        {
            get { return style; }
            set { style = value; }
        }

        /// <summary>
        /// Casts Style.TextAlign to CellTypeTextAlign, using 0 when it is unset, and caches the
        /// result. This member hides the base CellValue, so code that needs the cell's data value
        /// casts to CellContentBase, as BuildElements does.
        /// </summary>
        public CellTypeTextAlign CellValue
        {
            get
            {
                if (!textAlign.HasValue)
                    textAlign = (CellTypeTextAlign)(Style.TextAlign ?? 0);
                return textAlign.Value;
            }
        }

        /// <summary>
        /// Taken from TextLayoutHelper.GetPaddingTop and cached. It is the spacing between rows
        /// that LayoutColumns and LayoutItems both use.
        /// </summary>
        private double VerticalGap
        {
            get
            {
                if (!verticalGap.HasValue)
                    verticalGap = TextLayoutHelper.GetPaddingTop(Style);
                return verticalGap.Value;
            }
        }

        /// <summary>
        /// Taken from TextLayoutHelper.GetPaddingBottom and cached. It is the spacing between
        /// columns in LayoutColumns and LayoutItems.
        /// </summary>
        private double HorizontalGap
        {
            get
            {
                if (!horizontalGap.HasValue)
                    horizontalGap = TextLayoutHelper.GetPaddingBottom(Style);
                return horizontalGap.Value;
            }
        }

        /// <summary>
        /// An unset Style.Direction counts as Horizontal, which fills rows first. Any other value
        /// makes LayoutItems fill columns first.
        /// </summary>
        private CellTypeDirection Direction
        {
            get
            {
                if (!Style.Direction.HasValue)
                    return CellTypeDirection.Horizontal;
                return (CellTypeDirection)Style.Direction.Value;
            }
        }


        /// <summary>
        /// Colour parsed from CheckedBackColor; null or empty gives FromString(""). AddText uses it
        /// to fill the highlight behind a checked entry when Format is true.
        /// </summary>
        internal ThemeColor2 LeadingText
        {
            get
            {
                if (string.IsNullOrEmpty(Style.CheckedBackColor))
                    return ThemeColor2.FromString("");
                return ThemeColor2.FromString(Style.CheckedBackColor);
            }
        }

        /// <summary>
        /// Colour parsed from CheckedForeColor, with the same empty fallback. AddText uses it as
        /// the text colour of a checked entry when Format is true.
        /// </summary>
        internal ThemeColor2 TrailingText
        {
            get
            {
                if (string.IsNullOrEmpty(Style.CheckedForeColor))
                    return ThemeColor2.FromString("");
                return ThemeColor2.FromString(Style.CheckedForeColor);
            }
        }

        /// <summary>
        /// A null field means the inset has not been computed yet. It is computed once from Style
        /// and the bool Format, then shared by every item.
        /// </summary>
        Thickness TextInset
        {
            get
            {
                if (textInset == null)
                    textInset = TextLayoutHelper.GetTextInset(Style, Format);
                return textInset;
            }
        }

        /// <summary>
        /// Returns an empty list instead of null, so CreateItems can always enumerate. An empty
        /// list then makes LayoutItems return null and leaves only the background.
        /// </summary>
        IReadOnlyList<ListEntry> GetListEntries()
        {
            if (Style.Items != null)
                return Style.Items;
            IReadOnlyList<ListEntry> list = new System.Collections.Generic.List<ListEntry>();
            return list;
        }

        /// <summary>
        /// Returns the cached working format: a Clone of base.Format, or Book.Context.GetStyle(0)
        /// when the cell has no format. Note that base.Format here is different from this class's
        /// bool Format property.
        /// </summary>
        internal CellFormat Mode
        {
            get
            {
                if (format != null)
                    return format;
                if (base.Format != null)
                    format = base.Format.Clone();
                else
                    format = Book.Context.GetStyle(0);
                return format;
            }
        }

        /// <summary>
        /// Marker size measured from Mode.Font and the Style, then cached. Every item receives this
        /// same value as its LabelBounds.
        /// </summary>
        internal MeasuredSize FormatText
        {
            get
            {
                if (labelSize.Width != 0 || labelSize.Height != 0)
                    return labelSize;
                var fontSize = CreateFontMetrics(Mode.Font);
                labelSize = TextLayoutHelper.GetLeadingSize(Style, fontSize, Format);
                return labelSize;
            }
        }

        /// <summary>
        /// True when CellTypeKind is "13". In that mode the marker-to-text gap is 0, padding is 1,
        /// text is centred in its slot, checked entries get a highlight, and no marker is drawn.
        /// </summary>
        public bool Format
        {
            get
            {
                return Style.CellTypeKind == "13";
            }
        }

        /// <summary>
        /// True when CellTypeKind is "12". This kind draws checkbox markers and uses horizontal
        /// padding 0.3.
        /// </summary>
        public bool RightInset
        {
            get
            {
                return Style.CellTypeKind == "12";
            }
        }

        /// <summary>
        /// True when CellTypeKind is "11". This kind draws circle markers and uses horizontal
        /// padding 0.15.
        /// </summary>
        public bool BottomInset
        {
            get
            {
                return Style.CellTypeKind == "11";
            }
        }

        protected override void RenderCellShapes()
        {
            // The background node is added to result before the items, so the items draw above it.
            DeferredTransform result = new DeferredTransform();
            RectF cellRect;
            HorizontalAlignment horizontal;
            VerticalAlignment vertical;

            BuildBackground(result, out cellRect, out horizontal, out vertical);

            DeferredTransform items = LayoutItems(cellRect, horizontal, vertical);
            if (items != null)
            {
                result.Children.Add(items);
            }
            Content = result;
        }

        /// <summary>
        /// Alignment defaults to General and Bottom with indent 0, unless Mode.Alignment is set;
        /// General then becomes Left. The bounds shrink through ApplyConditionalFormats and
        /// OffsetByMargins only when Border is non-null, and that is also the only case in which
        /// the background node is added.
        /// </summary>
        private void BuildBackground(DeferredTransform target, out RectF bounds, out HorizontalAlignment horizontal, out VerticalAlignment vertical)
        {
            bounds = CellBounds;
            var background = new DeferredTransform();
            horizontal = HorizontalAlignment.General;
            vertical = VerticalAlignment.Bottom;
            int indent = 0;
            if (Mode.Alignment != null)
            {
                horizontal = Mode.Alignment.Horizontal;
                vertical = Mode.Alignment.Vertical;
                indent = Mode.Alignment.Indent;
            }
            if (horizontal == HorizontalAlignment.General)
            {
                horizontal = HorizontalAlignment.Left;
            }

            // The background gets the full cell rectangle before any narrowing, so it covers the
            // whole cell.
            background.Bounds = bounds;
            if (Border != null)
            {
                bounds = ApplyConditionalFormats(background, bounds, this);
                bounds = OffsetByMargins(bounds);
                target.Children.Add(background);
            }
            // With an indent, the bounds are adjusted again using the font metrics, so the indent
            // is measured in the cell's font.
            if (indent > 0)
            {
                bounds = AdjustBoundsForAlignment(bounds, this.CreateFontMetrics(Mode.Font), horizontal, vertical, 0, indent, false);
            }
        }

        /// <summary>
        /// Every item is given the first item's height, and LayoutColumns returns the column
        /// widths, ItemsPerColumn and the group's total Width and Height. Example for Horizontal
        /// with 5 items, columns 40 and 30 wide, HorizontalGap 4, VerticalGap 2 and height 12: item
        /// 0 goes at (1,1), item 1 at (45,1), then the row wraps to y=15 for items 2 and 3, and
        /// item 4 lands at (1,29).
        /// </summary>
        private DeferredTransform LayoutItems(RectF bounds, HorizontalAlignment horizontal, VerticalAlignment vertical)
        {
            var items = CreateItems();
            if (items.Count == 0) return null;
            var widthList = new List<double>();

            foreach (var item in items)
            {
                widthList.Add(item.TotalWidth);
            }
            double itemHeight = items[0].TotalHeight;
            LayoutResult layout = TextLayoutHelper.LayoutColumns(this.Style, widthList, itemHeight, bounds.Width, bounds.Height, this.HorizontalGap, this.VerticalGap);


            DeferredTransform result = new DeferredTransform();
            // Positions start at 1, not 0, inside the group, before the group itself is
            // translated.
            double x = 1, y = 1;
            if (Direction == CellTypeDirection.Horizontal)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    // The column index cycles through i modulo the column count. When it reaches
                    // the last column, x resets and y moves down one row.
                    int v = i % layout.ColumnWidths.Count;
                    double span = layout.ColumnWidths[v];
                    item.Bounds = new RectF(x, y, span, item.TotalHeight);
                    result.Children.Add(item.BuildElements());
                    x += span + this.HorizontalGap;
                    if (v == layout.ColumnWidths.Count - 1)
                    {
                        x = 1;
                        y += item.TotalHeight + this.VerticalGap;
                    }
                }
            }
            else
            {
                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    // With ItemsPerColumn 3, items 0 to 2 use column 0 and items 3 to 5 use column
                    // 1. After every third item, x moves right by that column's width plus
                    // HorizontalGap and y goes back to 1.
                    int v = i / layout.ItemsPerColumn;
                    double span = layout.ColumnWidths[v];
                    item.Bounds = new RectF(x, y, span, item.TotalHeight);
                    result.Children.Add(item.BuildElements());
                    y += item.TotalHeight + this.VerticalGap;
                    if (i % layout.ItemsPerColumn == layout.ItemsPerColumn - 1)
                    {
                        x += span + this.HorizontalGap;
                        y = 1;
                    }
                }
            }
            double offsetX, offsetY;
            // Translate moves the whole group to its aligned origin. Its Bounds is stored in
            // untranslated coordinates, that is, the cell rectangle shifted back by the same
            // offset.
            GetOrigin(out offsetX, out offsetY, layout.Width, layout.Height, bounds, horizontal, vertical);
            result.Translate(offsetX, offsetY);
            result.Bounds = new RectF(bounds.X - offsetX, bounds.Y - offsetY, bounds.Width, bounds.Height);
            return result;
        }

        /// <summary>
        /// Each entry's text is measured in Mode.Font; a null entry or null data gives null text.
        /// LabelBounds (FormatText) and Metrics (TextInset) are the same shared values for every
        /// item.
        /// </summary>
        private List<CellLabelLayout> CreateItems()
        {
            var items = new List<CellLabelLayout>();
            foreach (var item in GetListEntries())
            {
                items.Add(new CellLabelLayout
                {
                    ValueBounds = TextMeasurer.Measure(item?.Data?.Text, Mode.Font, null, false, 0),
                    LabelBounds = FormatText,
                    Metrics = TextInset,
                    Text = item?.Data?.Text,
                    Source = item,
                    Owner = this
                });
            }
            return items;
        }

        /// <summary>
        /// Left puts the group at X plus padding. Right puts it at X + Width - width - padding -
        /// EdgeOffset. Any other alignment centres it and ignores padding. Example: bounds X 0 and
        /// Width 100, group width 60, padding 1, Right alignment: offsetX = 100 - 60 - 1 - 1.5 =
        /// 37.5. The vertical offset follows the same pattern with Top and Bottom.
        /// </summary>
        private void GetOrigin(out double offsetX, out double offsetY, double width, double height, RectF bounds, HorizontalAlignment horizontal, VerticalAlignment vertical)
        {
            var verticalPadding = this.GetVerticalPadding();
            var horizontalPadding = this.GetHorizontalPadding();
            if (horizontal == HorizontalAlignment.Left)
            {
                offsetX = bounds.X + horizontalPadding;
            }
            else if (horizontal == HorizontalAlignment.Right)
            {
                offsetX = bounds.X + bounds.Width - width - horizontalPadding - CellContentLayout.EdgeOffset;
            }
            else
            {
                offsetX = bounds.X + (bounds.Width - width) / 2;
            }

            if (vertical == VerticalAlignment.Top)
            {
                offsetY = bounds.Y + verticalPadding;
            }
            else if (vertical == VerticalAlignment.Bottom)
            {
                offsetY = bounds.Y + bounds.Height - height - verticalPadding - CellContentLayout.EdgeOffset;
            }
            else
            {
                offsetY = bounds.Y + (bounds.Height - height) / 2;
            }

            // When the group is taller than the cell, the computed offset can be negative. In that
            // case it falls back to bounds.Y.
            if (offsetY < 0)
                offsetY = bounds.Y;

        }

        /// <summary>
        /// The kinds are mutually exclusive, because each property compares CellTypeKind with a
        /// different string. A cell of none of these kinds gets 0.
        /// </summary>
        private double GetHorizontalPadding()
        {
            if (RightInset)
                return 0.3;
            if (BottomInset)
                return 0.15;
            if (Format)
                return 1;
            return 0;
        }

        /// <summary>
        /// Vertical padding scales with the font: it is the height of one measured space times a
        /// factor. A space 15 high gives 2.25 for RightInset and 1.5 for BottomInset.
        /// </summary>
        private double GetVerticalPadding()
        {
            if (RightInset)
                return TextMeasurer.Measure(" ", Mode.Font, null, false, 0).Height * 0.15;
            if (BottomInset)
                return TextMeasurer.Measure(" ", Mode.Font, null, false, 0).Height * 0.1;
            if (Format)
                return 1;
            return 0;
        }
    }

    /// <summary>
    /// One entry laid out as a marker (LabelBounds) and a text (ValueBounds) inside Metrics insets.
    /// LayoutItems must set Bounds before it calls BuildElements.
    /// </summary>
    internal class CellLabelLayout
    {
        private Thickness metrics;
        private MeasuredSize labelBounds;
        private MeasuredSize valueBounds;
        private string text;
        private RectF bounds;
        private CellContentLayout owner;
        private ListEntry source;

        /// <summary>
        /// Example: marker 12 wide, Gap 4, text 30 wide, left and right insets of 2 each: 12 + 4 +
        /// 30 + 2 + 2 = 50.
        /// </summary>
        public double TotalWidth
        {
            get
            {
                return LabelBounds.Width + Gap + ValueBounds.Width + Metrics.Left + Metrics.Right;
            }
        }

        /// <summary>
        /// The height is the taller of the marker and the text, plus the top and bottom insets.
        /// </summary>
        public double TotalHeight
        {
            get
            {
                return Math.Max(LabelBounds.Height, ValueBounds.Height) + Metrics.Top + Metrics.Bottom;
            }
        }

        public Thickness Metrics
        {
            get { return metrics; }
            set { metrics = value; }
        }

        /// <summary>
        /// 0 when Owner.Format is true, because that mode draws no marker; otherwise 4.
        /// </summary>
        double Gap
        {
            get
            {
                if (Owner.Format)
                    return 0;
                return 4;
            }
        }

        public MeasuredSize LabelBounds
        {
            get { return labelBounds; }
            set { labelBounds = value; }
        }

        public MeasuredSize ValueBounds
        {
            get { return valueBounds; }
            set { valueBounds = value; }
        }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        public RectF Bounds
        {
            get { return bounds; }
            set { bounds = value; }
        }

        public CellContentLayout Owner
        {
            get { return owner; }
            set { owner = value; }
        }

        public ListEntry Source
        {
            get { return source; }
            internal set { source = value; }
        }

        /// <summary>
        /// The checked state comes from the base CellValue, the cell's data, while Owner.CellValue
        /// here is the text alignment. For Left, the text sits at the left inset and the marker is
        /// right-aligned within Bounds. Otherwise the marker comes first and the text starts after
        /// the marker width, Gap and left inset.
        /// </summary>
        public DeferredTransform BuildElements()
        {
            var result = new DeferredTransform();
            var isChecked = IsSelected(((CellContentBase)Owner).CellValue, Source);
            if (Owner.CellValue == CellTypeTextAlign.Left)
            {
                var textRect = new RectF(Bounds.X + Metrics.Left, Bounds.Y + Metrics.Top, ValueBounds.Width, ValueBounds.Height);
                AddText(textRect, result, isChecked);

                var markerRect = new RectF(Bounds.X + Bounds.Width - LabelBounds.Width, Bounds.Y, LabelBounds.Width, LabelBounds.Height);
                AddMarker(markerRect, result, isChecked);
            }
            else
            {
                var markerRect = new RectF(Bounds.X, Bounds.Y, LabelBounds.Width, LabelBounds.Height);
                AddMarker(markerRect, result, isChecked);
                var textRect = new RectF(markerRect.X + markerRect.Width + Gap + Metrics.Left, Bounds.Y + Metrics.Top, ValueBounds.Width, ValueBounds.Height);
                if (Owner.Format)
                {
                    // The text is centred only along the axes where the inset-reduced slot is
                    // larger than the text. Example: Bounds width 60, insets 2 and 2, text 30
                    // wide: offsetX = (56 - 30) / 2 = 13.
                    double offsetX = 0, offsetY = 0;
                    if (Bounds.Width - (Metrics.Left + Metrics.Right) > ValueBounds.Width)
                        offsetX = ((Bounds.Width - (Metrics.Left + Metrics.Right)) - ValueBounds.Width) / 2;
                    if (Bounds.Height - (Metrics.Top + Metrics.Bottom) > ValueBounds.Height)
                        offsetY = ((Bounds.Height - (Metrics.Top + Metrics.Bottom)) - ValueBounds.Height) / 2;
                    textRect.Offset(offsetX, offsetY);
                }

                AddText(textRect, result, isChecked);
            }
            return result;
        }

        /// <summary>
        /// The text colour comes from Mode's font, passed through ApplyBlackAndWhite. In Format
        /// mode, a checked entry takes the TrailingText colour and gets a highlight over its whole
        /// Bounds. The highlight is added first, so the text draws above it.
        /// </summary>
        private void AddText(RectF frame, DeferredTransform target, bool isChecked)
        {
            string value = Source?.Data?.Text;
            var textShape = new TextShape();
            textShape.Text = value;
            textShape.Frame = frame;
            textShape.Body = CellContentBase.CreateFontSettings(Owner.Mode.Font);
            textShape.FontSize = Owner.Mode.Font.Size;
            textShape.Color = Owner.ApplyBlackAndWhite(Owner.Book.Context.GetColor(Owner.Mode.Font.Color));


            if (Owner.Format & isChecked)
            {
                textShape.Color = Owner.Book.Context.GetColor(Owner.TrailingText);
                var highlight = new PathShape(Bounds, Owner.Book.Context.GetColor(Owner.LeadingText), default);
                target.Children.Add(highlight);
            }

            target.Children.Add(textShape);
        }

        /// <summary>
        /// RightInset draws a checkbox. The "modern" theme scales its strokes by font size / 11, so
        /// size 22 gives width 2; other themes draw a black 1.0 border plus a check mark when
        /// checked. BottomInset draws a circle, with a filled dot when checked. Any other kind adds
        /// no marker.
        /// </summary>
        private void AddMarker(RectF frame, DeferredTransform target, bool isChecked)
        {
            if (Owner.RightInset)
            {
                if (Owner.Style.Theme == "modern")
                {
                    var format = Owner.Mode;
                    var color = Owner.ApplyBlackAndWhite(Owner.Book.Context.GetColor(format.Font.Color));
                    double scale = format.Font.Size / 11;
                    double strokeWidth = 1 * scale;
                    double checkWidth = 1 * scale;
                    if (isChecked)
                    {
                        CheckBoxDrawer.DrawChecked(target, frame, color, checkWidth);
                    }
                    else
                    {
                        CheckBoxDrawer.DrawUnchecked(target, frame, color, strokeWidth, checkWidth);
                    }
                }
                else
                {
                    var border = new BorderCommand(frame, ColorValue.Black, 1.0);
                    target.Children.Add(border);
                    if (isChecked)
                    {
                        var checkMark = CellIconRenderer.CreateCheckMark(frame);
                        target.Children.Add(checkMark);
                    }
                }
            }

            else if (Owner.BottomInset)
            {
                var circle = new ShadowElement(frame, 1, ColorValue.Black);
                target.Children.Add(circle);
                if (isChecked)
                {
                    // The dot is half the frame width and is inset by a quarter of the width on
                    // both axes, so its size is based only on the frame width.
                    var dot = new ShadowElement(new RectF(frame.X + frame.Width / 4, frame.Y + frame.Width / 4, frame.Width / 2, frame.Width / 2), 1, ColorValue.Black, true);
                    target.Children.Add(dot);
                }
            }

        }

        /// <summary>
        /// Returns true if any comparison matches; it does not stop at the first match. A null
        /// value gives false. Array elements are compared as strings with Value.StringValue, or as
        /// JSON text with Value.ToString(). A scalar is compared as a string, through ToString, as
        /// JSON, and as JSON of its string form. Example: the int 3 serialises to "3" and so
        /// matches an entry whose Value.ToString() is "3".
        /// </summary>
        private static bool IsSelected(object value, ListEntry entry)
        {
            var result = false;
            if (value != null)
            {
                if (value is Array)
                {
                    foreach (var item in (object[])value)
                    {
                        if (item is string itemText)
                        {
                            if (itemText == entry?.Data?.Value?.StringValue)
                                result = true;
                        }
                        if (Newtonsoft.Json.JsonConvert.SerializeObject(item) == entry?.Data?.Value?.ToString())
                            result = true;
                    }
                }
                else
                {
                    if (value is string text)
                    {
                        if (text == entry?.Data?.Value?.ToString())
                            result = true;
                    }
                    if (entry?.Data?.Value?.ToString() == value.ToString())
                        result = true;
                    if (entry?.Data?.Value?.ToString() == Newtonsoft.Json.JsonConvert.SerializeObject(value))
                        result = true;
                    if (entry?.Data?.Value?.ToString() == Newtonsoft.Json.JsonConvert.SerializeObject(value.ToString()))
                        result = true;
                    if (value is ValueType)
                    {
                        if (object.Equals(entry?.ToString(), value.ToString()))
                            result = true;
                    }
                }
            }
            return result;
        }
    }

}
