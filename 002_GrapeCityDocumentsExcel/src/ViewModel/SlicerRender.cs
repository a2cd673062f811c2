// The printed look of a slicer (PdfExporter.DrawSlicer, which the first commit
// names cnk, and SheetLayoutRenderer.DrawSlicer).
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// A slicer as it prints, in the box its shape has on the page (Bounds): a frame, the caption
    /// at the top when the slicer shows its header, and below it the items of its cache as buttons,
    /// NumberOfColumns to a row and RowHeight high, selected items filled, the others white. Items
    /// that do not fit the box are left out (the screen would scroll to them). The colours are those
    /// of the default slicer style (Light 1): the style's own elements are not read yet (ITableStyle
    /// offers only its name). The items are placed at the box's own page position.
    /// </summary>
    internal class SlicerRender : ViewModelItem
    {
        private const double Padding = 5d;
        private const double Gap = 3d;

        private static readonly ColorValue FrameColor = ColorValue.FromRgb(0xD9, 0xD9, 0xD9);
        private static readonly ColorValue SelectedFill = ColorValue.FromRgb(0xDD, 0xEB, 0xF7);
        private static readonly ColorValue SelectedBorder = ColorValue.FromRgb(0x9B, 0xC2, 0xE6);
        private static readonly ColorValue ItemFill = ColorValue.FromRgb(0xFF, 0xFF, 0xFF);
        private static readonly ColorValue ItemBorder = ColorValue.FromRgb(0xD9, 0xD9, 0xD9);
        private static readonly ColorValue ItemText = ColorValue.FromRgb(0x00, 0x00, 0x00);
        private static readonly ColorValue HeaderText = ColorValue.FromRgb(0x00, 0x00, 0x00);

        private readonly ISlicer slicer;
        private readonly string fontName;
        private readonly double fontSize;

        public SlicerRender(ISlicer slicer, RectD bounds, TextMeasurerBase measurer, PageSettings pageSettings, FontInfo2 font)
            : this(slicer, bounds, ControlFont.From(font))
        {
        }

        public SlicerRender(ISlicer slicer, RectD bounds, TextMeasurerBase measurer, PageSettings pageSettings, FontStyle2 font)
            : this(slicer, bounds, ControlFont.From(font))
        {
        }

        private SlicerRender(ISlicer slicer, RectD bounds, ControlFont font)
        {
            this.slicer = slicer;
            this.Bounds = bounds;
            this.fontName = font.Name;
            this.fontSize = font.Size;
            this.Width = bounds.Width;
            this.Height = bounds.Height;
        }

        /// <summary>The box of the slicer's shape on the page.</summary>
        public RectD Bounds { get; }

        protected override void OnUpdate()
        {
            RectD box = this.Bounds;
            if (this.slicer == null || box.Width <= 0d || box.Height <= 0d)
            {
                this.ModelContent = null;
                return;
            }

            List<RichTextNode> items = new List<RichTextNode>();
            RectD clip = box;
            items.Add(new RectangleShape(box, ItemFill, clip));
            items.Add(new RectangleShape2(box, FrameColor, 1d));

            double top = box.Top + Padding;
            double inner = Math.Max(0d, box.Width - 2d * Padding);
            if (this.slicer.DisplayHeader)
            {
                double headerHeight = this.fontSize * 1.6d;
                RectD headerBox = new RectD(box.Left + Padding, top, inner, headerHeight);
                items.Add(this.Text(this.slicer.Caption ?? string.Empty, headerBox, this.fontSize, true, HeaderText, clip));
                top += headerHeight + Gap;
            }

            ISlicerItems cacheItems = this.slicer.SlicerCache?.SlicerItems;
            int count = cacheItems != null ? cacheItems.Count : 0;
            int columns = Math.Max(1, this.slicer.NumberOfColumns);
            double rowHeight = this.slicer.RowHeight > 0d ? this.slicer.RowHeight : this.fontSize * 1.9d;
            double columnWidth = (inner - (columns - 1) * Gap) / columns;
            if (columnWidth > 0d)
            {
                double bottom = box.Bottom - Padding;
                for (int index = 0; index < count; index++)
                {
                    int row = index / columns;
                    int column = index % columns;
                    double y = top + row * (rowHeight + Gap);
                    if (y + rowHeight > bottom)
                    {
                        break;
                    }
                    ISlicerItem item = cacheItems[index];
                    bool selected = item != null && item.Selected;
                    RectD itemBox = new RectD(box.Left + Padding + column * (columnWidth + Gap), y, columnWidth, rowHeight);
                    items.Add(new RectangleShape(itemBox, selected ? SelectedFill : ItemFill, clip));
                    items.Add(new RectangleShape2(itemBox, selected ? SelectedBorder : ItemBorder, 0.75d));
                    RectD textBox = new RectD(itemBox.X + 4d, itemBox.Y, Math.Max(0d, itemBox.Width - 8d), itemBox.Height);
                    RichTextRun text = this.Text(item?.Value ?? string.Empty, textBox, this.fontSize, false, ItemText, itemBox);
                    text.VerticalAlign = VerticalAlignment.Center;
                    items.Add(text);
                }
            }

            this.ModelContent = PrintLayoutItems.Group(items);
        }

        private RichTextRun Text(string text, RectD box, double size, bool bold, ColorValue color, RectD clip)
        {
            RichTextRun run = new RichTextRun();
            run.Text = text;
            run.Font.Name = this.fontName;
            run.Font.Bold = bold;
            run.FontSize = size;
            run.Color = color;
            run.LayoutBox = box;
            run.Box = box;
            run.ItemClip = clip;
            run.HorizontalAlign = HorizontalAlignment.Left;
            run.VerticalAlign = VerticalAlignment.Top;
            // Text longer than its button ends in an ellipsis, as on the screen.
            run.Overflow = TextOverflowMode.CharacterEllipsis;
            return run;
        }
    }
}
