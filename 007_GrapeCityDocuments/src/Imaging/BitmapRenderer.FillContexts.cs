using System;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Buffers;
using GrapeCity.Documents.Drawing;

namespace GrapeCity.Documents.Imaging
{
    /// <summary>
    /// What BitmapRenderer.FillClipRegion hands to each of its four bands: the target (e), the
    /// background (f), the mask (g), the updated-pixel bits (h), the region (i), aliased (j), high
    /// quality (k), the colour (fbc), the columns [fba, fbb) and the rows [faz, l) cut at m, n, o.
    /// a..d fill one band each.
    /// </summary>
    internal sealed class ClipFillContext
    {
        internal GcBitmap e;
        internal GcBitmap f;
        internal GrayscaleBitmap g;
        internal BilevelBitmap h;
        internal Region i;
        internal bool j;
        internal bool k;
        internal int l;
        internal int m;
        internal int n;
        internal int o;
        internal int faz;
        internal int fba;
        internal int fbb;
        internal uint fbc;

        internal void a() => Band(faz, m);
        internal void b() => Band(m, n);
        internal void c() => Band(n, o);
        internal void d() => Band(o, l);

        private void Band(int top, int bottom) =>
            BitmapRenderer.b(top, bottom, fba, fbb, fbc, e, f, g, h, i, j, k);
    }

    /// <summary>
    /// What BitmapRenderer.FillPath(path, colour) hands to each band: the colour (e), the winding
    /// rule (f), target (g), background (h), mask (i), updated bits (j), whether the background is
    /// used (k) and written (l), the most crossings a line has (m), the renderer (n), aliased (o),
    /// high quality (p), the device polygons (fbg), columns [fbe, fbf) and rows [fbd, q) cut at r, s, t.
    /// </summary>
    internal sealed class PathFillContext
    {
        internal uint e;
        internal bool f;
        internal GcBitmap g;
        internal GcBitmap h;
        internal GrayscaleBitmap i;
        internal BilevelBitmap j;
        internal bool k;
        internal bool l;
        internal int m;
        internal BitmapRenderer n;
        internal bool o;
        internal bool p;
        internal int q;
        internal int r;
        internal int s;
        internal int t;
        internal int fbd;
        internal int fbe;
        internal int fbf;
        internal PointF[][] fbg;

        internal void a() => Band(fbd, r);
        internal void b() => Band(r, s);
        internal void c() => Band(s, t);
        internal void d() => Band(t, q);

        private void Band(int top, int bottom) =>
            n.c(top, bottom, fbe, fbf, fbg, e, f, g, h, i, j, k, l, m, n.BlendMode, o, p);
    }

    /// <summary>
    /// What BitmapRenderer.FillPath(path, brush) hands to each band: the fill (e), device to user
    /// mapping (f), winding (g), most crossings (h), target (i), background (j), mask (k), updated
    /// bits (l), background used (m) and written (n), the renderer (o), aliased (p), high quality
    /// (q), the polygons (fbk), columns [fbi, fbj) and rows [fbh, r) cut at s, t, u.
    /// </summary>
    internal class BrushFillContext
    {
        internal FillSource e;
        internal Matrix3x2 f;
        internal bool g;
        internal int h;
        internal GcBitmap i;
        internal GcBitmap j;
        internal GrayscaleBitmap k;
        internal BilevelBitmap l;
        internal bool m;
        internal bool n;
        internal BitmapRenderer o;
        internal bool p;
        internal bool q;
        internal int r;
        internal int s;
        internal int t;
        internal int u;
        internal int fbh;
        internal int fbi;
        internal int fbj;
        internal PointF[][] fbk;

        internal void a() => Band(fbh, s);
        internal void b() => Band(s, t);
        internal void c() => Band(t, u);
        internal void d() => Band(u, r);

        private void Band(int top, int bottom) =>
            o.d(top, bottom, fbi, fbj, fbk, e, f, g, h, i, j, k, l, m, n, o.BlendMode, p, q);
    }

    /// <summary>
    /// BrushFillContext for FillPath(path, brush, brushBounds), where the polygons are fbo and the
    /// columns [fbm, fbn) and rows [fbl, r).
    /// </summary>
    internal sealed class BrushBoundsFillContext
    {
        internal FillSource e;
        internal Matrix3x2 f;
        internal bool g;
        internal int h;
        internal GcBitmap i;
        internal GcBitmap j;
        internal GrayscaleBitmap k;
        internal BilevelBitmap l;
        internal bool m;
        internal bool n;
        internal BitmapRenderer o;
        internal bool p;
        internal bool q;
        internal int r;
        internal int s;
        internal int t;
        internal int u;
        internal int fbl;
        internal int fbm;
        internal int fbn;
        internal PointF[][] fbo;

        internal void a() => Band(fbl, s);
        internal void b() => Band(s, t);
        internal void c() => Band(t, u);
        internal void d() => Band(u, r);

        private void Band(int top, int bottom) =>
            o.d(top, bottom, fbm, fbn, fbo, e, f, g, h, i, j, k, l, m, n, o.BlendMode, p, q);
    }

    /// <summary>
    /// Keeps a renderer from being made over a disposed bitmap.
    /// </summary>
    internal static class BitmapLock
    {
        internal static void b(bool disposed)
        {
            if (disposed)
                throw new ObjectDisposedException(nameof(GcBitmap));
        }
    }

    /// <summary>
    /// Hands each thread the row buffers RegionPainter paints through (coverage and colours of one
    /// row), kept between calls so that a fill does not allocate them for every band.
    /// Reset drops the calling thread's buffers.
    /// </summary>
    internal sealed class DefaultSurfaceFactory
    {
        internal static readonly DefaultSurfaceFactory Instance = new DefaultSurfaceFactory();

        [ThreadStatic] private static float[] t_coverage;
        [ThreadStatic] private static uint[] t_colors;

        internal float[] Coverage(int width)
        {
            if (t_coverage == null || t_coverage.Length != width)
                t_coverage = new float[width];
            return t_coverage;
        }

        internal uint[] Colors(int width)
        {
            if (t_colors == null || t_colors.Length != width)
                t_colors = new uint[width];
            return t_colors;
        }

        public void Reset()
        {
            t_coverage = null;
            t_colors = null;
        }

        /// <summary>
        /// The makers of a font's glyph bitmap cache that the horizontal (B) and vertical (C) text
        /// paths hand to Font.GetOrCreateBitmapCache, made once.
        /// </summary>
        internal static Func<object> SurfaceFactoryB;

        internal static Func<object> SurfaceFactoryC;

        /// <summary>A new glyph bitmap cache for a font.</summary>
        internal object CreateLargeSurface() => new GlyphBitmapCache();

        internal object CreateWideSurface() => new GlyphBitmapCache();
    }

    /// <summary>
    /// Whether a brush paints anything: a colour, a stop, a hatch colour that is not fully
    /// transparent, or an image that is set and not fully transparent.
    /// </summary>
    internal static class BrushVisibility
    {
        extension(Brush brush)
        {
            internal bool Visible => brush switch
            {
                SolidBrush s => s.Color.A != 0,
                HatchBrush h => h.ForeColor.A != 0 || h.BackColor.A != 0,
                ImageBrush i => i.Image != null && i.Opacity > 0f,
                GradientBrush g => GradientVisible(g),
                _ => true,
            };
        }

        private static bool GradientVisible(GradientBrush g)
        {
            if (g.StartColor.A != 0 || g.EndColor.A != 0)
                return true;
            if (g.GradientStops != null)
                foreach (var stop in g.GradientStops)
                    if (stop != null && stop.Color.A != 0)
                        return true;
            return false;
        }
    }
}
