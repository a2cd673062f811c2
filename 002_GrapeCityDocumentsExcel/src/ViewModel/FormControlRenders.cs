// The printed look of the form controls (PdfExporter.DrawControl, whose factory
// the first commit names clu, and SheetLayoutRenderer.RenderFormShape / its generic factory).
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Forms;

namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>The font a control's text is printed in: name, size, colour, bold, italic.</summary>
    internal sealed class ControlFont
    {
        public string Name = "Calibri";
        public double Size = 11d;
        public ColorValue Color = ColorValue.Black;
        public bool Bold;
        public bool Italic;

        public static ControlFont From(FontInfo2 font)
        {
            ControlFont result = new ControlFont();
            if (font != null)
            {
                if (!string.IsNullOrEmpty(font.ncu))
                {
                    result.Name = font.ncu;
                }
                if (font.r > 0d)
                {
                    result.Size = font.r;
                }
                result.Bold = font.h;
                result.Italic = font.i;
            }
            return result;
        }

        public static ControlFont From(FontStyle2 font)
        {
            ControlFont result = new ControlFont();
            if (font != null)
            {
                if (!string.IsNullOrEmpty(font.FontName))
                {
                    result.Name = font.FontName;
                }
                if (font.FontSize > 0d)
                {
                    result.Size = font.FontSize;
                }
                result.Color = ColorValue.FromRgb(font.FontColor.R, font.FontColor.G, font.FontColor.B);
                result.Bold = font.Bold;
                result.Italic = font.Italic;
            }
            return result;
        }
    }

    /// <summary>
    /// A form control as it prints, and the factory of them (Create; the first commit's clu.a):
    /// a check box, option button, drop-down, list box, button, label, group box, scroll bar or
    /// spinner in the box its shape has on the page (Bounds; the items are placed at its page
    /// position, so Build's content is drawn where the control is), in the workbook's normal
    /// style's font, of the pieces they share (boxes, texts, arrow buttons).
    /// </summary>
    internal abstract class ControlRenderFactory : ViewModelItem
    {
        public static ControlRenderFactory Create(IControl control, TextMeasurerBase measurer, RectD bounds, FontInfo2 font, PageSettings pageSettings)
        {
            return Create(control, bounds, ControlFont.From(font));
        }

        public static ControlRenderFactory Create(IControl control, TextMeasurerBase measurer, RectD bounds, FontStyle2 font, PageSettings pageSettings)
        {
            return Create(control, bounds, ControlFont.From(font));
        }

        private static ControlRenderFactory Create(IControl control, RectD bounds, ControlFont font)
        {
            switch (control?.FormControlType)
            {
                case FormControlType.CheckBox:
                    return new CheckBoxRender((ICheckBox)control, bounds, font);
                case FormControlType.OptionButton:
                    return new OptionButtonRender((IOptionButton)control, bounds, font);
                case FormControlType.DropDown:
                    return new DropDownRender((IDropDown)control, bounds, font);
                case FormControlType.ListBox:
                    return new ListBoxRender((IListBox)control, bounds, font);
                case FormControlType.Button:
                    return new ButtonRender(control as IContentControl, bounds, font);
                case FormControlType.Label:
                    return new LabelRender(control as IContentControl, bounds, font);
                case FormControlType.GroupBox:
                    return new GroupBoxRender(control as IContentControl, bounds, font);
                case FormControlType.ScrollBar:
                    IScrollBar scrollBar = (IScrollBar)control;
                    return new ScrollBarRender(scrollBar, bounds, font, scrollBar.Orientation == FormControlOrientation.Horizontal, true);
                case FormControlType.Spinner:
                    return new ScrollBarRender(control as IRangeBase, bounds, font, bounds.Width > bounds.Height, false);
                default:
                    return new LabelRender(null, bounds, font);
            }
        }

        /// <summary>The side of a check box's square and an option button's circle.</summary>
        protected const double MarkSize = 9.75d;

        protected static readonly ColorValue Frame = ColorValue.FromRgb(0x80, 0x80, 0x80);
        protected static readonly ColorValue Face = ColorValue.FromRgb(0xF0, 0xF0, 0xF0);
        protected static readonly ColorValue Arrow = ColorValue.FromRgb(0x60, 0x60, 0x60);
        protected static readonly ColorValue Highlight = ColorValue.FromRgb(0x00, 0x78, 0xD7);

        protected ControlRenderFactory(RectD bounds, ControlFont font)
        {
            this.Bounds = bounds;
            this.Font = font ?? new ControlFont();
            this.Width = bounds.Width;
            this.Height = bounds.Height;
        }

        /// <summary>The box of the control's shape on the page.</summary>
        public RectD Bounds { get; }

        protected ControlFont Font { get; }

        protected double LineHeight => this.Font.Size * 1.3d;

        protected sealed override void OnUpdate()
        {
            if (this.Bounds.Width <= 0d || this.Bounds.Height <= 0d)
            {
                this.ModelContent = null;
                return;
            }
            List<RichTextNode> items = new List<RichTextNode>();
            this.Compose(items, this.Bounds);
            this.ModelContent = items.Count > 0 ? PrintLayoutItems.Group(items) : null;
        }

        /// <summary>Adds the items of the control in its box.</summary>
        protected abstract void Compose(List<RichTextNode> items, RectD box);

        protected RichTextRun Text(string text, RectD box, HorizontalAlignment horizontal, VerticalAlignment vertical, ColorValue color)
        {
            RichTextRun run = new RichTextRun();
            run.Text = text ?? string.Empty;
            run.Font.Name = this.Font.Name;
            run.Font.Bold = this.Font.Bold;
            run.Font.Italic = this.Font.Italic;
            run.FontSize = this.Font.Size;
            run.Color = color;
            run.LayoutBox = box;
            run.Box = box;
            run.ItemClip = this.Bounds;
            run.HorizontalAlign = horizontal;
            run.VerticalAlign = vertical;
            run.Overflow = TextOverflowMode.Clip;
            return run;
        }

        /// <summary>The square of a check box or the circle of an option button: at the left, in the middle of the box's height.</summary>
        protected static RectD MarkBox(RectD box)
        {
            double size = Math.Min(MarkSize, box.Height);
            return new RectD(box.X + 3d, box.Y + (box.Height - size) / 2d, size, size);
        }

        /// <summary>The text of a check box or option button, right of its mark, in the middle of the box's height.</summary>
        protected void TextBesideMark(List<RichTextNode> items, RectD mark, RectD box, string text)
        {
            double left = mark.Right + 4d;
            items.Add(this.Text(text, new RectD(left, box.Y, Math.Max(0d, box.Right - left), box.Height), HorizontalAlignment.Left, VerticalAlignment.Center, this.Font.Color));
        }

        /// <summary>A filled box with an outline.</summary>
        protected void Box(List<RichTextNode> items, RectD box, ColorValue fill, ColorValue outline, double width)
        {
            items.Add(new RectangleShape(box, fill, this.Bounds));
            items.Add(new RectangleShape2(box, outline, width));
        }

        /// <summary>
        /// A button of a scroll bar, spinner or drop-down: its box outlined and a filled triangle
        /// pointing up, down, left or right in the middle of it.
        /// </summary>
        protected static void ArrowButton(List<RichTextNode> items, RectD box, char direction)
        {
            items.Add(new RectangleShape(box, Face, null));
            double size = Math.Max(1d, Math.Min(box.Width, box.Height) * 0.35d);
            double cx = box.X + box.Width / 2d;
            double cy = box.Y + box.Height / 2d;
            double h = size / 2d;
            Point2D[] points;
            switch (direction)
            {
                case 'U':
                    points = new[] { new Point2D(cx - size / 2d, cy + h / 2d), new Point2D(cx + size / 2d, cy + h / 2d), new Point2D(cx, cy - h / 2d) };
                    break;
                case 'L':
                    points = new[] { new Point2D(cx + h / 2d, cy - size / 2d), new Point2D(cx + h / 2d, cy + size / 2d), new Point2D(cx - h / 2d, cy) };
                    break;
                case 'R':
                    points = new[] { new Point2D(cx - h / 2d, cy - size / 2d), new Point2D(cx - h / 2d, cy + size / 2d), new Point2D(cx + h / 2d, cy) };
                    break;
                default:
                    points = new[] { new Point2D(cx - size / 2d, cy - h / 2d), new Point2D(cx + size / 2d, cy - h / 2d), new Point2D(cx, cy + h / 2d) };
                    break;
            }
            // The triangle item outlines its box (Box) too: that is the button's frame.
            TriangleShape triangle = new TriangleShape();
            triangle.Box = box;
            triangle.Points = points;
            triangle.Width = 0.75d;
            triangle.Color = Arrow;
            items.Add(triangle);
        }
    }

    /// <summary>A check box: its square at the left (a tick when checked, a grey square when mixed) and its text.</summary>
    internal sealed class CheckBoxRender : ControlRenderFactory
    {
        private readonly ICheckBox control;

        public CheckBoxRender(ICheckBox control, RectD bounds, TextMeasurerBase measurer, PageSettings pageSettings, FontStyle2 font)
            : this(control, bounds, ControlFont.From(font))
        {
        }

        internal CheckBoxRender(ICheckBox control, RectD bounds, ControlFont font)
            : base(bounds, font)
        {
            this.control = control;
        }

        protected override void Compose(List<RichTextNode> items, RectD box)
        {
            RectD mark = MarkBox(box);
            double size = mark.Width;
            this.Box(items, mark, ColorValue.White, ColorValue.Black, 0.75d);
            bool? state = this.control?.IsChecked;
            if (state == true)
            {
                PolylineShape tick = new PolylineShape();
                tick.Points = new[]
                {
                    new Point2D(mark.X + size * 0.2d, mark.Y + size * 0.5d),
                    new Point2D(mark.X + size * 0.42d, mark.Y + size * 0.75d),
                    new Point2D(mark.X + size * 0.8d, mark.Y + size * 0.25d),
                };
                tick.Box = mark;
                tick.Color = ColorValue.Black;
                items.Add(tick);
            }
            else if (state == null)
            {
                items.Add(new RectangleShape(new RectD(mark.X + size * 0.25d, mark.Y + size * 0.25d, size * 0.5d, size * 0.5d), ColorValue.FromRgb(0x80, 0x80, 0x80), this.Bounds));
            }
            this.TextBesideMark(items, mark, box, this.control?.Text);
        }
    }

    /// <summary>An option button: its circle at the left (a dot when checked) and its text.</summary>
    internal sealed class OptionButtonRender : ControlRenderFactory
    {
        private readonly IOptionButton control;

        public OptionButtonRender(IOptionButton control, RectD bounds, TextMeasurerBase measurer, PageSettings pageSettings, FontStyle2 font)
            : this(control, bounds, ControlFont.From(font))
        {
        }

        internal OptionButtonRender(IOptionButton control, RectD bounds, ControlFont font)
            : base(bounds, font)
        {
            this.control = control;
        }

        protected override void Compose(List<RichTextNode> items, RectD box)
        {
            RectD mark = MarkBox(box);
            double size = mark.Width;
            EllipseShape face = new EllipseShape();
            face.Box = mark;
            face.Outlined = true;
            face.Color = ColorValue.White;
            items.Add(face);
            EllipseShape ring = new EllipseShape();
            ring.Box = mark;
            ring.Width = 0.75d;
            ring.Color = ColorValue.Black;
            items.Add(ring);
            if (this.control != null && this.control.IsChecked)
            {
                EllipseShape dot = new EllipseShape();
                dot.Box = new RectD(mark.X + size * 0.3d, mark.Y + size * 0.3d, size * 0.4d, size * 0.4d);
                dot.Outlined = true;
                dot.Color = ColorValue.Black;
                items.Add(dot);
            }
            this.TextBesideMark(items, mark, box, this.control?.Text);
        }
    }

    /// <summary>A drop-down: a white box with the selected item's text and the arrow button at the right.</summary>
    internal sealed class DropDownRender : ControlRenderFactory
    {
        private readonly IDropDown control;

        public DropDownRender(IDropDown control, RectD bounds, TextMeasurerBase measurer, PageSettings pageSettings, FontStyle2 font)
            : this(control, bounds, ControlFont.From(font))
        {
        }

        internal DropDownRender(IDropDown control, RectD bounds, ControlFont font)
            : base(bounds, font)
        {
            this.control = control;
        }

        protected override void Compose(List<RichTextNode> items, RectD box)
        {
            this.Box(items, box, ColorValue.White, Frame, 0.75d);
            double buttonWidth = Math.Min(box.Width, Math.Min(box.Height, 12.75d));
            RectD button = new RectD(box.Right - buttonWidth, box.Y, buttonWidth, box.Height);
            ArrowButton(items, button, 'D');
            string text = this.control?.SelectedItem?.Value;
            if (!string.IsNullOrEmpty(text))
            {
                items.Add(this.Text(text, new RectD(box.X + 2d, box.Y, Math.Max(0d, button.X - box.X - 4d), box.Height), HorizontalAlignment.Left, VerticalAlignment.Center, this.Font.Color));
            }
        }
    }

    /// <summary>
    /// A list box: a white box with its items one line each from the top, the selected ones
    /// highlighted; the items below the box's bottom are left out.
    /// </summary>
    internal sealed class ListBoxRender : ControlRenderFactory
    {
        private readonly IListBox control;

        public ListBoxRender(IListBox control, RectD bounds, TextMeasurerBase measurer, PageSettings pageSettings, FontStyle2 font)
            : this(control, bounds, ControlFont.From(font))
        {
        }

        internal ListBoxRender(IListBox control, RectD bounds, ControlFont font)
            : base(bounds, font)
        {
            this.control = control;
        }

        protected override void Compose(List<RichTextNode> items, RectD box)
        {
            this.Box(items, box, ColorValue.White, Frame, 0.75d);
            IList<ListBoxItem> list = this.control?.Items;
            if (list == null)
            {
                return;
            }
            ICollection<ListBoxItem> selected = this.control.SelectedItems;
            int selectedIndex = this.control.SelectedIndex;
            double y = box.Y + 1d;
            for (int index = 0; index < list.Count; index++)
            {
                if (y + this.LineHeight > box.Bottom)
                {
                    break;
                }
                ListBoxItem item = list[index];
                bool isSelected = index == selectedIndex || (selected != null && item != null && selected.Contains(item));
                RectD line = new RectD(box.X + 1d, y, Math.Max(0d, box.Width - 2d), this.LineHeight);
                if (isSelected)
                {
                    items.Add(new RectangleShape(line, Highlight, this.Bounds));
                }
                items.Add(this.Text(item?.Value, new RectD(line.X + 2d, line.Y, Math.Max(0d, line.Width - 4d), line.Height), HorizontalAlignment.Left, VerticalAlignment.Center, isSelected ? ColorValue.White : this.Font.Color));
                y += this.LineHeight;
            }
        }
    }

    /// <summary>A button: a grey face with a frame and its text in the middle.</summary>
    internal sealed class ButtonRender : ControlRenderFactory
    {
        private readonly IContentControl control;

        internal ButtonRender(IContentControl control, RectD bounds, ControlFont font)
            : base(bounds, font)
        {
            this.control = control;
        }

        protected override void Compose(List<RichTextNode> items, RectD box)
        {
            this.Box(items, box, Face, Frame, 0.75d);
            items.Add(this.Text(this.control?.Text, new RectD(box.X + 2d, box.Y, Math.Max(0d, box.Width - 4d), box.Height), HorizontalAlignment.Center, VerticalAlignment.Center, this.Font.Color));
        }
    }

    /// <summary>A label: its text at the top left of its box.</summary>
    internal sealed class LabelRender : ControlRenderFactory
    {
        private readonly IContentControl control;

        internal LabelRender(IContentControl control, RectD bounds, ControlFont font)
            : base(bounds, font)
        {
            this.control = control;
        }

        protected override void Compose(List<RichTextNode> items, RectD box)
        {
            string text = this.control?.Text;
            if (!string.IsNullOrEmpty(text))
            {
                items.Add(this.Text(text, box, HorizontalAlignment.Left, VerticalAlignment.Top, this.Font.Color));
            }
        }
    }

    /// <summary>A group box: a frame half a line below its top with the caption over the frame's top edge.</summary>
    internal sealed class GroupBoxRender : ControlRenderFactory
    {
        private readonly IContentControl control;

        internal GroupBoxRender(IContentControl control, RectD bounds, ControlFont font)
            : base(bounds, font)
        {
            this.control = control;
        }

        protected override void Compose(List<RichTextNode> items, RectD box)
        {
            double top = box.Y + Math.Min(box.Height, this.LineHeight / 2d);
            items.Add(new RectangleShape2(new RectD(box.X, top, box.Width, Math.Max(0d, box.Bottom - top)), Frame, 0.75d));
            string text = this.control?.Text;
            if (!string.IsNullOrEmpty(text))
            {
                RectD caption = new RectD(box.X + 6d, box.Y, Math.Max(0d, box.Width - 12d), Math.Min(box.Height, this.LineHeight));
                // The caption's own background breaks the frame's top edge behind it.
                double width = Math.Min(caption.Width, text.Length * this.Font.Size * 0.55d + 4d);
                items.Add(new RectangleShape(new RectD(caption.X - 2d, caption.Y, width, caption.Height), ColorValue.White, this.Bounds));
                items.Add(this.Text(text, caption, HorizontalAlignment.Left, VerticalAlignment.Center, this.Font.Color));
            }
        }
    }

    /// <summary>
    /// A scroll bar or spinner: an arrow button at each end (up and down, or left and right) and,
    /// for a scroll bar, the track between them with the thumb at the value's place from Min to Max.
    /// </summary>
    internal sealed class ScrollBarRender : ControlRenderFactory
    {
        private readonly IRangeBase control;
        private readonly bool horizontal;
        private readonly bool hasTrack;

        internal ScrollBarRender(IRangeBase control, RectD bounds, ControlFont font, bool horizontal, bool hasTrack)
            : base(bounds, font)
        {
            this.control = control;
            this.horizontal = horizontal;
            this.hasTrack = hasTrack;
        }

        protected override void Compose(List<RichTextNode> items, RectD box)
        {
            double along = this.horizontal ? box.Width : box.Height;
            double across = this.horizontal ? box.Height : box.Width;
            double button = this.hasTrack ? Math.Min(across, along / 2d) : along / 2d;
            RectD first = this.horizontal ? new RectD(box.X, box.Y, button, box.Height) : new RectD(box.X, box.Y, box.Width, button);
            RectD last = this.horizontal ? new RectD(box.Right - button, box.Y, button, box.Height) : new RectD(box.X, box.Bottom - button, box.Width, button);
            if (this.hasTrack)
            {
                items.Add(new RectangleShape(box, ColorValue.FromRgb(0xE8, 0xE8, 0xE8), this.Bounds));
                items.Add(new RectangleShape2(box, Frame, 0.75d));
                double track = along - 2d * button;
                int min = this.control != null ? this.control.Min : 0;
                int max = this.control != null ? this.control.Max : 100;
                int value = this.control != null ? this.control.Value : min;
                double thumb = Math.Min(track, Math.Max(across, 6d));
                if (track > 0d && thumb > 0d)
                {
                    double share = max > min ? Math.Max(0d, Math.Min(1d, (value - min) / (double)(max - min))) : 0d;
                    double start = button + (track - thumb) * share;
                    RectD thumbBox = this.horizontal
                        ? new RectD(box.X + start, box.Y + 1d, thumb, Math.Max(0d, box.Height - 2d))
                        : new RectD(box.X + 1d, box.Y + start, Math.Max(0d, box.Width - 2d), thumb);
                    this.Box(items, thumbBox, ColorValue.FromRgb(0xC0, 0xC0, 0xC0), Frame, 0.5d);
                }
            }
            ArrowButton(items, first, this.horizontal ? 'L' : 'U');
            ArrowButton(items, last, this.horizontal ? 'R' : 'D');
        }
    }
}
