using System;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Layers;

namespace GrapeCity.Documents.Pdf.Renderer
{
    /// <summary>
    /// Draws the content of a page (its content streams with its resources) on a graphics, fitted
    /// into a rectangle of the graphics: the crop box, turned by the page's rotation, fills it.
    /// </summary>
    internal static class PageRenderer
    {
        /// <summary>
        /// Gets the matrix from the page's default user space (points, y up) to the rectangle of
        /// the graphics the shown page fills (y down).
        /// </summary>
        internal static Matrix3x2 GetPageMatrix(Page page, RectangleF bounds)
        {
            var size = page.GetRenderSize(72f, 72f);
            var m = page.GetUserToDeviceMatrix(72f, 72f, false);
            float sx = size.Width > 0 ? bounds.Width / size.Width : 1f;
            float sy = size.Height > 0 ? bounds.Height / size.Height : 1f;
            return m * Matrix3x2.CreateScale(sx, sy) * Matrix3x2.CreateTranslation(bounds.X, bounds.Y);
        }

        /// <summary>
        /// Draws the page's content into bounds (in the units of the graphics). With ignoreErrors,
        /// operators that fail are skipped; otherwise the first error is thrown. Layers hidden in
        /// viewState are left out; cache (may be null) keeps decoded images between pages.
        /// </summary>
        internal static void DrawContent(Page page, GcGraphics graphics, RectangleF bounds, ViewState viewState, RenderingCache cache, bool ignoreErrors, bool disableTransparency = false)
        {
            var stream = page.GetStream();
            if (stream == null)
                return;
            using (stream)
            {
                var matrix = GetPageMatrix(page, bounds);
                var options = ignoreErrors ? RenderOptions.Render : RenderOptions.Render | RenderOptions.Throw;
                var content = new ContentSource(page.Doc, stream, ignoreErrors);
                var renderer = new PdfGraphicsRenderer(content, matrix, page.InternalResources, graphics, cache, options, DeviceBounds(graphics, bounds), disableTransparency, viewState);
                renderer.RenderContent();
            }
        }

        /// <summary>The pixels the rectangle covers through the matrix of the graphics.</summary>
        internal static RectangleF DeviceBounds(GcGraphics graphics, RectangleF bounds)
        {
            var m = graphics.GetMatrix();
            var p0 = Vector2.Transform(new Vector2(bounds.Left, bounds.Top), m);
            var p1 = Vector2.Transform(new Vector2(bounds.Right, bounds.Top), m);
            var p2 = Vector2.Transform(new Vector2(bounds.Left, bounds.Bottom), m);
            var p3 = Vector2.Transform(new Vector2(bounds.Right, bounds.Bottom), m);
            float x0 = Math.Min(Math.Min(p0.X, p1.X), Math.Min(p2.X, p3.X));
            float y0 = Math.Min(Math.Min(p0.Y, p1.Y), Math.Min(p2.Y, p3.Y));
            float x1 = Math.Max(Math.Max(p0.X, p1.X), Math.Max(p2.X, p3.X));
            float y1 = Math.Max(Math.Max(p0.Y, p1.Y), Math.Max(p2.Y, p3.Y));
            return RectangleF.FromLTRB(x0, y0, x1, y1);
        }
    }
}
