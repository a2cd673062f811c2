using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Pdf.Annotations;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>Drawing helpers of annotations and fields on a graphics.</summary>
    internal static class GcGraphicsExt
    {
        /// <summary>Makes a new, empty path for the graphics (to be filled, stroked or clipped with on it).</summary>
        internal static IPath CreatePathEx(GcGraphics g) => g.CreatePath();

        /// <summary>
        /// Draws an annotation border inside a rectangle, under the matrix m (applied before the
        /// graphics' transform): the pen lies half its width inside the rectangle, so a border never
        /// spills out of it. Nothing is drawn for a border of no width or no color; an underline
        /// border draws the bottom edge only.
        /// </summary>
        internal static void DrawBorder(this GcGraphics g, RectangleF rect, Matrix3x2 m, Border border)
        {
            if (g == null || border == null || border.NoBorder(null))
                return;
            float w = border.Width;
            var pen = new Pen(border.Color, w);
            if (border.Style == BorderStyle.Dashed)
                pen.DashPattern = border.DashPattern != null && border.DashPattern.Length > 0 ? border.DashPattern : new[] { 3f };
            var saved = g.Transform;
            try
            {
                g.Transform = m * saved;
                var r = new RectangleF(rect.X + w / 2, rect.Y + w / 2, rect.Width - w, rect.Height - w);
                if (border.Style == BorderStyle.Underline)
                    g.DrawLine(new PointF(rect.Left, rect.Bottom - w / 2), new PointF(rect.Right, rect.Bottom - w / 2), pen);
                else if (r.Width > 0 && r.Height > 0)
                    g.DrawRectangle(r, pen);
            }
            finally
            {
                g.Transform = saved;
            }
        }
    }

    /// <summary>Rectangles between PDF space and page space.</summary>
    internal static class RectHelper
    {
        /// <summary>
        /// Maps a rectangle in the page's PDF space (y up from the bottom of the media box) to page
        /// space (y down from its top), as graphics of the page draw.
        /// </summary>
        internal static RectangleF BoundRect(Page page, RectangleF pdfRect)
        {
            if (page == null)
                return pdfRect;
            var box = page.MediaBox;
            return new RectangleF(pdfRect.X - box.X, box.Y + box.Height - pdfRect.Bottom, pdfRect.Width, pdfRect.Height);
        }
    }
}
