using System;
using System.Collections.Generic;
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
        /// Draws a rectangle: filled with fillColor (when it shows), then outlined with
        /// borderColor at borderWidth (when the width is above 0 and the colour shows).
        /// </summary>
        internal static void DrawRect(GcGraphics g, RectangleF rect, Color borderColor, float borderWidth, Color fillColor)
        {
            if (fillColor.A > 0)
                g.FillRectangle(rect, fillColor);
            if (borderColor.A > 0 && borderWidth > 0)
                g.DrawRectangle(rect, new Pen(borderColor, borderWidth));
        }

        /// <summary>
        /// Draws a closed polygon of the points moved by (dx, dy): filled with fill, outlined with
        /// stroke at the width and dash pattern (in user units; none for a solid line). A cloudy
        /// border effect draws each edge as arcs bulging out of the polygon by the effect's
        /// intensity.
        /// </summary>
        internal static void DrawPolygon(GcGraphics g, IReadOnlyList<PointF> points, float dx, float dy, Color stroke, Color fill, float width, float[] dash, BorderEffect effect)
        {
            if (points == null || points.Count < 2)
                return;
            var path = g.CreatePath();
            var start = new PointF(points[0].X + dx, points[0].Y + dy);
            path.BeginFigure(start);
            float bulge = effect != null && effect.Style == BorderEffectStyle.Cloudy ? BorderEffect.CloudyBulgePerIntensity * effect.Intensity : 0f;
            // The outward side of the edges: the polygon's orientation from its signed area.
            float area = 0;
            for (int i = 0; i < points.Count; i++)
            {
                var p = points[i];
                var q = points[(i + 1) % points.Count];
                area += p.X * q.Y - q.X * p.Y;
            }
            float side = area >= 0 ? -1f : 1f;
            for (int i = 0; i < points.Count; i++)
            {
                var a = new PointF(points[i].X + dx, points[i].Y + dy);
                var b = new PointF(points[(i + 1) % points.Count].X + dx, points[(i + 1) % points.Count].Y + dy);
                if (bulge > 0)
                    AddCloudyEdge(path, a, b, bulge, side);
                else
                    path.AddLine(b);
            }
            path.EndFigure(FigureEnd.Closed);
            path.Close();
            if (fill.A > 0)
                g.FillPath(path, fill);
            if (stroke.A > 0 && width > 0)
            {
                var pen = new Pen(stroke, width);
                // PDF dash lengths are in user units; the pen takes them in line widths.
                if (dash != null && dash.Length > 0)
                    pen.DashPattern = Array.ConvertAll(dash, d => d / width);
                g.DrawPath(path, pen);
            }
        }

        /// <summary>Adds an edge as half circles of about the bulge's radius, on the given side of the edge.</summary>
        private static void AddCloudyEdge(IPath path, PointF a, PointF b, float bulge, float side)
        {
            float ex = b.X - a.X, ey = b.Y - a.Y;
            float length = (float)Math.Sqrt(ex * ex + ey * ey);
            if (length <= 0)
                return;
            int n = Math.Max(1, (int)Math.Round(length / (2 * bulge)));
            float ux = ex / length, uy = ey / length;
            float nx = -uy * side, ny = ux * side;
            float r = length / (2 * n);
            const float k = 0.5523f;
            for (int i = 0; i < n; i++)
            {
                var p0 = new PointF(a.X + ux * 2 * r * i, a.Y + uy * 2 * r * i);
                var top = new PointF(p0.X + ux * r + nx * r, p0.Y + uy * r + ny * r);
                var p1 = new PointF(p0.X + ux * 2 * r, p0.Y + uy * 2 * r);
                path.AddBezier(new PointF(p0.X + nx * r * k, p0.Y + ny * r * k), new PointF(top.X - ux * r * k, top.Y - uy * r * k), top);
                path.AddBezier(new PointF(top.X + ux * r * k, top.Y + uy * r * k), new PointF(p1.X + nx * r * k, p1.Y + ny * r * k), p1);
            }
        }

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
