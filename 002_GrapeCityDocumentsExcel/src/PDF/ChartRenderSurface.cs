using System;
using System.Drawing;
using GrapeCity.DataVisualization.Options;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Excel.PDF
{
    /// <summary>
    /// The charting engine's drawing surface over a page's graphics (the renderer has moved the
    /// graphics to the chart's box): each rectangle the engine draws is filled with its style's fill
    /// colour and outlined with its stroke colour, stroke width (1 when not given) and stroke opacity;
    /// colours are CSS text (#rrggbb, rgb(...), rgba(...), names). Nothing is drawn outside the
    /// chart's box.
    /// </summary>
    internal class ChartRenderSurface : GrapeCity.DataVisualization.Chart.IRender
    {
        private readonly GcGraphics graphics;
        private readonly RectD bounds;

        /// <summary>A surface for the chart in bounds; its texts take their fonts from the graphics' font collection.</summary>
        public ChartRenderSurface(GcGraphics graphics, IFontCollection fonts, RectD bounds)
        {
            this.graphics = graphics;
            this.bounds = bounds;
        }

        public void drawRect(double x, double y, double width, double height, IStyleOption style)
        {
            if (style == null || width <= 0d || height <= 0d)
            {
                return;
            }
            RectangleF rect = new RectangleF((float)x, (float)y, (float)width, (float)height);
            IClipRegion clip = this.graphics.CreateClipRegion(new RectangleF(0f, 0f, (float)this.bounds.Width, (float)this.bounds.Height));
            this.graphics.PushClip(clip);
            ColorValue fill = ToColor(style.fill);
            if (!fill.IsEmpty && fill.A > 0)
            {
                this.graphics.FillRectangle(rect, (Color)fill);
            }
            ColorValue stroke = ToColor(style.stroke);
            double strokeWidth = style.strokeWidth ?? 1d;
            if (!stroke.IsEmpty && strokeWidth > 0d)
            {
                double opacity = Math.Max(0d, Math.Min(1d, style.strokeOpacity ?? 1d));
                Color color = Color.FromArgb((int)Math.Round(stroke.A * opacity), stroke.R, stroke.G, stroke.B);
                this.graphics.DrawRectangle(rect, color, (float)strokeWidth);
            }
            this.graphics.PopClip(clip);
        }

        /// <summary>The colour of a plain colour option (none for another kind of option).</summary>
        private static ColorValue ToColor(IColorOption option)
        {
            ICssColorOption css = option as ICssColorOption;
            return css == null ? ColorValue.Empty : ColorValue.Parse(css.color);
        }
    }
}
