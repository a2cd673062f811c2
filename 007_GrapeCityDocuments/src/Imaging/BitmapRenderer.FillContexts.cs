using System;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Buffers;
using GrapeCity.Documents.Drawing;

namespace GrapeCity.Documents.Imaging
{
    /// <summary>
    /// What BitmapRenderer.FillClipRegion hands to each of its four bands: the target, the
    /// background, the mask, the updated-pixel bits, the region, aliased, high quality, the colour,
    /// the columns [Left, Right) and the rows [Top, Bottom) cut at Split1, Split2, Split3.
    /// FillBand1..4 fill one band each.
    /// </summary>
    internal sealed class ClipFillContext
    {
        internal GcBitmap Target;
        internal GcBitmap Background;
        internal GrayscaleBitmap Mask;
        internal BilevelBitmap UpdatedPixels;
        internal Region Region;
        internal bool Aliased;
        internal bool HighQuality;
        internal int Bottom;
        internal int Split1;
        internal int Split2;
        internal int Split3;
        internal int Top;
        internal int Left;
        internal int Right;
        internal uint Color;

        internal void FillBand1() => Band(Top, Split1);
        internal void FillBand2() => Band(Split1, Split2);
        internal void FillBand3() => Band(Split2, Split3);
        internal void FillBand4() => Band(Split3, Bottom);

        private void Band(int top, int bottom) =>
            BitmapRenderer.FillClipRows(top, bottom, Left, Right, Color, Target, Background, Mask, UpdatedPixels, Region, Aliased, HighQuality);
    }

    /// <summary>
    /// What BitmapRenderer.FillPath(path, colour) hands to each band: the colour, the winding
    /// rule, target, background, mask, updated bits, whether the background is used and written,
    /// the most crossings a line has, the renderer, aliased, high quality, the device polygons,
    /// columns [Left, Right) and rows [Top, Bottom) cut at Split1, Split2, Split3.
    /// </summary>
    internal sealed class PathFillContext
    {
        internal uint Color;
        internal bool Winding;
        internal GcBitmap Target;
        internal GcBitmap Background;
        internal GrayscaleBitmap Mask;
        internal BilevelBitmap UpdatedPixels;
        internal bool UseBackground;
        internal bool ModifyBackground;
        internal int MaxIntersections;
        internal BitmapRenderer Renderer;
        internal bool Aliased;
        internal bool HighQuality;
        internal int Bottom;
        internal int Split1;
        internal int Split2;
        internal int Split3;
        internal int Top;
        internal int Left;
        internal int Right;
        internal PointF[][] Polygons;

        internal void FillBand1() => Band(Top, Split1);
        internal void FillBand2() => Band(Split1, Split2);
        internal void FillBand3() => Band(Split2, Split3);
        internal void FillBand4() => Band(Split3, Bottom);

        private void Band(int top, int bottom) =>
            Renderer.FillPathRows(top, bottom, Left, Right, Polygons, Color, Winding, Target, Background, Mask, UpdatedPixels, UseBackground, ModifyBackground, MaxIntersections, Renderer.BlendMode, Aliased, HighQuality);
    }

    /// <summary>
    /// What BitmapRenderer.FillPath(path, brush) hands to each band: the fill, device to user
    /// mapping, winding, most crossings, target, background, mask, updated bits, background used
    /// and written, the renderer, aliased, high quality, the polygons, columns [Left, Right) and
    /// rows [Top, Bottom) cut at Split1, Split2, Split3.
    /// </summary>
    internal class BrushFillContext
    {
        internal FillSource Fill;
        internal Matrix3x2 DeviceToUser;
        internal bool Winding;
        internal int MaxIntersections;
        internal GcBitmap Target;
        internal GcBitmap Background;
        internal GrayscaleBitmap Mask;
        internal BilevelBitmap UpdatedPixels;
        internal bool UseBackground;
        internal bool ModifyBackground;
        internal BitmapRenderer Renderer;
        internal bool Aliased;
        internal bool HighQuality;
        internal int Bottom;
        internal int Split1;
        internal int Split2;
        internal int Split3;
        internal int Top;
        internal int Left;
        internal int Right;
        internal PointF[][] Polygons;

        internal void FillBand1() => Band(Top, Split1);
        internal void FillBand2() => Band(Split1, Split2);
        internal void FillBand3() => Band(Split2, Split3);
        internal void FillBand4() => Band(Split3, Bottom);

        private void Band(int top, int bottom) =>
            Renderer.FillPathRowsFromSource(top, bottom, Left, Right, Polygons, Fill, DeviceToUser, Winding, MaxIntersections, Target, Background, Mask, UpdatedPixels, UseBackground, ModifyBackground, Renderer.BlendMode, Aliased, HighQuality);
    }

    /// <summary>
    /// BrushFillContext for FillPath(path, brush, brushBounds).
    /// </summary>
    internal sealed class BrushBoundsFillContext
    {
        internal FillSource Fill;
        internal Matrix3x2 DeviceToUser;
        internal bool Winding;
        internal int MaxIntersections;
        internal GcBitmap Target;
        internal GcBitmap Background;
        internal GrayscaleBitmap Mask;
        internal BilevelBitmap UpdatedPixels;
        internal bool UseBackground;
        internal bool ModifyBackground;
        internal BitmapRenderer Renderer;
        internal bool Aliased;
        internal bool HighQuality;
        internal int Bottom;
        internal int Split1;
        internal int Split2;
        internal int Split3;
        internal int Top;
        internal int Left;
        internal int Right;
        internal PointF[][] Polygons;

        internal void FillBand1() => Band(Top, Split1);
        internal void FillBand2() => Band(Split1, Split2);
        internal void FillBand3() => Band(Split2, Split3);
        internal void FillBand4() => Band(Split3, Bottom);

        private void Band(int top, int bottom) =>
            Renderer.FillPathRowsFromSource(top, bottom, Left, Right, Polygons, Fill, DeviceToUser, Winding, MaxIntersections, Target, Background, Mask, UpdatedPixels, UseBackground, ModifyBackground, Renderer.BlendMode, Aliased, HighQuality);
    }

    /// <summary>
    /// Keeps a renderer from being made over a disposed bitmap.
    /// </summary>
    internal static class BitmapLock
    {
        internal static void ThrowIfDisposed(bool disposed)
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
