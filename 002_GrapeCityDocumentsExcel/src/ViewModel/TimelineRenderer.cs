// The printed look of a timeline (PdfExporter.DrawTableSlicer and
// SheetLayoutRenderer.DrawTable make it for a sheet's timeline shapes).
using System;
using System.Collections.Generic;
using System.Globalization;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// A timeline as it prints, in the box its shape has on the page: a frame, the caption when
    /// the header shows (qo), the selection label (qp) and the time level (qq, from qs: years,
    /// quarters, months or days), the periods from the scroll position (qu, else the start of the
    /// current year) as columns with their labels and the bar under them, and the scroll bar (qr).
    /// The cache's filter is not in the model (DrawingObject keeps the field and its pivot table),
    /// so every period prints as taken, the look of a timeline with no filter ("All Periods").
    /// The colours are the default timeline style's; the style given (ITableStyle: its name) is
    /// kept for when its elements are read. The items are placed at the box's own page position.
    /// </summary>
    internal class TimelineRenderer : ViewModelItem
    {
        private const double Padding = 6d;
        private const double PeriodWidth = 37.5d;

        private static readonly ColorValue FrameColor = ColorValue.FromRgb(0xD9, 0xD9, 0xD9);
        private static readonly ColorValue BarColor = ColorValue.FromRgb(0x5B, 0x9B, 0xD5);
        private static readonly ColorValue LabelColor = ColorValue.FromRgb(0x59, 0x59, 0x59);
        private static readonly ColorValue ScrollColor = ColorValue.FromRgb(0xBF, 0xBF, 0xBF);

        private readonly IShape2 timeline;
        private readonly DrawingObject cache;
        private readonly ControlFont font;

        public TimelineRenderer(IShape2 timeline, DrawingObject cache, RectD bounds, TextMeasurerBase measurer, FontInfo2 font, ITableStyle style)
            : this(timeline, cache, bounds, ControlFont.From(font), style)
        {
        }

        public TimelineRenderer(IShape2 timeline, DrawingObject cache, RectD bounds, TextMeasurerBase measurer, FontStyle2 font, ITableStyle style)
            : this(timeline, cache, bounds, ControlFont.From(font), style)
        {
        }

        private TimelineRenderer(IShape2 timeline, DrawingObject cache, RectD bounds, ControlFont font, ITableStyle style)
        {
            this.timeline = timeline;
            this.cache = cache;
            this.font = font;
            this.Style = style;
            this.Bounds = bounds;
            this.Width = bounds.Width;
            this.Height = bounds.Height;
        }

        /// <summary>The box of the timeline's shape on the page.</summary>
        public RectD Bounds { get; }

        /// <summary>The timeline's style.</summary>
        public ITableStyle Style { get; }

        protected override void OnUpdate()
        {
            RectD box = this.Bounds;
            if (this.timeline == null || box.Width <= 0d || box.Height <= 0d)
            {
                this.ModelContent = null;
                return;
            }
            List<RichTextNode> items = new List<RichTextNode>();
            items.Add(new RectangleShape(box, ColorValue.White, box));
            items.Add(new RectangleShape2(box, FrameColor, 1d));

            double inner = Math.Max(0d, box.Width - 2d * Padding);
            double top = box.Y + Padding;
            double line = this.font.Size * 1.4d;
            if (this.timeline.qo)
            {
                string caption = this.timeline.qn ?? this.cache?.qf ?? string.Empty;
                items.Add(this.Text(caption, new RectD(box.X + Padding, top, inner, line), this.font.Size, true, HorizontalAlignment.Left, ColorValue.Black));
                top += line;
            }
            if (this.timeline.qp || this.timeline.qq)
            {
                double small = this.font.Size * 0.8d;
                RectD row = new RectD(box.X + Padding, top, inner, small * 1.4d);
                if (this.timeline.qp)
                {
                    items.Add(this.Text("All Periods", row, small, false, HorizontalAlignment.Left, LabelColor));
                }
                if (this.timeline.qq)
                {
                    items.Add(this.Text(LevelName(this.timeline.qs), row, small, false, HorizontalAlignment.Right, LabelColor));
                }
                top += row.Height + 2d;
            }

            double scrollHeight = this.timeline.qr ? 6d : 0d;
            double bottom = box.Bottom - Padding - scrollHeight - (scrollHeight > 0d ? 2d : 0d);
            double small2 = this.font.Size * 0.8d;
            double labelHeight = small2 * 1.4d;
            double barHeight = Math.Min(15d, Math.Max(0d, bottom - top - 2d * labelHeight));
            int count = (int)Math.Floor(inner / PeriodWidth);
            if (count > 0 && barHeight > 0d)
            {
                DateTime start = this.timeline.qu ?? new DateTime(DateTime.Today.Year, 1, 1);
                int level = this.timeline.qs;
                DateTime period = PeriodStart(start, level);
                string lastGroup = null;
                for (int index = 0; index < count; index++)
                {
                    double x = box.X + Padding + index * PeriodWidth;
                    string group = GroupLabel(period, level);
                    if (group != null && group != lastGroup)
                    {
                        items.Add(this.Text(group, new RectD(x, top, Math.Max(0d, box.Right - Padding - x), labelHeight), small2, false, HorizontalAlignment.Left, LabelColor));
                        lastGroup = group;
                    }
                    items.Add(this.Text(PeriodLabel(period, level), new RectD(x, top + labelHeight, PeriodWidth, labelHeight), small2, false, HorizontalAlignment.Center, LabelColor));
                    RectD bar = new RectD(x + 1d, top + 2d * labelHeight, PeriodWidth - 2d, barHeight);
                    items.Add(new RectangleShape(bar, BarColor, box));
                    period = NextPeriod(period, level);
                }
            }
            if (scrollHeight > 0d)
            {
                items.Add(new RectangleShape(new RectD(box.X + Padding, box.Bottom - Padding - scrollHeight, inner, scrollHeight), ScrollColor, box));
            }
            this.ModelContent = PrintLayoutItems.Group(items);
        }

        /// <summary>The name of a time level: 0 years, 1 quarters, 2 months (also the default), 3 days.</summary>
        internal static string LevelName(int level)
        {
            switch (level)
            {
                case 0: return "YEARS";
                case 1: return "QUARTERS";
                case 3: return "DAYS";
                default: return "MONTHS";
            }
        }

        /// <summary>The first day of the period of a level that holds a date.</summary>
        internal static DateTime PeriodStart(DateTime date, int level)
        {
            switch (level)
            {
                case 0: return new DateTime(date.Year, 1, 1);
                case 1: return new DateTime(date.Year, ((date.Month - 1) / 3) * 3 + 1, 1);
                case 3: return date.Date;
                default: return new DateTime(date.Year, date.Month, 1);
            }
        }

        /// <summary>The first day of the next period of a level.</summary>
        internal static DateTime NextPeriod(DateTime period, int level)
        {
            switch (level)
            {
                case 0: return period.AddYears(1);
                case 1: return period.AddMonths(3);
                case 3: return period.AddDays(1);
                default: return period.AddMonths(1);
            }
        }

        /// <summary>The label of a period's column: the year, Q1..Q4, the month's short name in capitals, or the day.</summary>
        internal static string PeriodLabel(DateTime period, int level)
        {
            switch (level)
            {
                case 0: return period.Year.ToString(CultureInfo.InvariantCulture);
                case 1: return "Q" + ((period.Month - 1) / 3 + 1).ToString(CultureInfo.InvariantCulture);
                case 3: return period.Day.ToString(CultureInfo.InvariantCulture);
                default: return CultureInfo.InvariantCulture.DateTimeFormat.GetAbbreviatedMonthName(period.Month).ToUpperInvariant();
            }
        }

        /// <summary>The label above the columns where a new group starts (the year for quarters and months, the month for days; none for years).</summary>
        internal static string GroupLabel(DateTime period, int level)
        {
            switch (level)
            {
                case 0: return null;
                case 3: return period.ToString("MMM yyyy", CultureInfo.InvariantCulture);
                default: return period.Year.ToString(CultureInfo.InvariantCulture);
            }
        }

        private RichTextRun Text(string text, RectD box, double size, bool bold, HorizontalAlignment horizontal, ColorValue color)
        {
            RichTextRun run = new RichTextRun();
            run.Text = text ?? string.Empty;
            run.Font.Name = this.font.Name;
            run.Font.Bold = bold;
            run.FontSize = size;
            run.Color = color;
            run.LayoutBox = box;
            run.Box = box;
            run.ItemClip = this.Bounds;
            run.HorizontalAlign = horizontal;
            run.VerticalAlign = VerticalAlignment.Center;
            run.Overflow = TextOverflowMode.Clip;
            return run;
        }
    }
}
