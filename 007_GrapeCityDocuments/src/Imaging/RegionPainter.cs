using System;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Buffers;
using GrapeCity.Documents.Drawing;

namespace GrapeCity.Documents.Imaging
{
    /// <summary>
    /// Paints a region into a bitmap row by row: the anti-aliased coverage of each pixel (from
    /// Region.AddCoverage), the colour of a solid colour or a fill source, an optional
    /// transparency mask, and the blend mode. Pixels painted can be marked in a bilevel bitmap.
    /// This is the work the renderer's region and path fills hand their rows to.
    /// </summary>
    internal static class RegionPainter
    {
        /// <summary>
        /// Paints rows [top, bottom) and columns [left, right) of target where region (already
        /// mapped by a()) covers them. source null paints color; else source gives the colours
        /// (device pixels mapped to user space by deviceToUser). subRows is the number of sample
        /// lines per row (3 or 5 give the renderer's two qualities).
        /// </summary>
        public static unsafe void Paint(GcBitmap target, Region region, int top, int bottom, int left, int right,
            uint color, FillSource source, Matrix3x2 deviceToUser, BlendMode blendMode, bool aliased, int subRows,
            GrayscaleBitmap mask, BilevelBitmap updated, GcBitmap background = null, bool modifyBackground = false)
        {
            if (background == target)
                background = null;
            if (target.Premultiplied && !target.Opaque)
                throw new InvalidOperationException("Translucent bitmaps must not be premultiplied.");
            top = Math.Max(top, 0);
            left = Math.Max(left, 0);
            bottom = Math.Min(bottom, target.PixelHeight);
            right = Math.Min(right, target.PixelWidth);
            if (left >= right || top >= bottom)
                return;
            int width = right - left;
            var coverage = DefaultSurfaceFactory.Instance.Coverage(width);
            var colors = source != null ? DefaultSurfaceFactory.Instance.Colors(width) : null;
            var blend = blendMode == BlendMode.Normal ? null : ContourFlags.GetBlendFunction(blendMode);
            bool opaque = target.Opaque;
            for (int y = top; y < bottom; y++)
            {
                Array.Clear(coverage);
                region.AddCoverage(y, left, coverage, subRows, aliased);
                source?.GetRow(left, y, width, deviceToUser, colors);
                uint* row = target.Pixels + (long)y * target.PixelWidth;
                uint* back = background != null ? background.Pixels + (long)y * background.PixelWidth : null;
                byte* bits = updated != null && y < updated.PixelHeight ? updated.GetRowPointer(y) : null;
                for (int i = 0; i < width; i++)
                {
                    float c = Math.Min(coverage[i], 1f);
                    if (c <= 0f)
                        continue;
                    int x = left + i;
                    uint col = colors != null ? colors[i] : color;
                    if (mask != null)
                        col = x < mask.PixelWidth && y < mask.PixelHeight ? ContourFlags.ApplyGrayMask(col, mask.Pixels[(long)y * mask.PixelWidth + x]) : col & 0xFFFFFFu;
                    if (!ContourFlags.IsVisible(col))
                        continue;
                    bool marked = bits != null && x < updated.PixelWidth && (bits[x >> 3] & (0x80 >> (x & 7))) != 0;
                    uint dst = back != null && !marked ? back[x] : row[x];
                    if (blend != null)
                        row[x] = ContourFlags.Compose(dst, col, blend, c, opaque);
                    else if (opaque)
                        row[x] = c >= 1f ? ContourFlags.BlendOpaque(dst, col) : ContourFlags.BlendOpaqueCoverage(dst, col, c);
                    else
                        row[x] = c >= 1f ? ContourFlags.Blend(dst, col) : ContourFlags.BlendCoverage(dst, col, c);
                    if (back != null && modifyBackground)
                        back[x] = row[x];
                    if (bits != null && x < updated.PixelWidth)
                        updated.SetBit(bits, x);
                }
            }
        }
    }
}

namespace GrapeCity.Documents.Buffers
{
    internal static unsafe partial class ContourFlags
    {
        /// <summary>
        /// Paints color (its alpha scaled by coverage) over pixel by a blend function: where the
        /// backdrop is, the blended colour shows in proportion to the backdrop's alpha; then the
        /// result is composited source-over (the W3C compositing formula).
        /// </summary>
        internal static uint Compose(uint pixel, uint color, BlendFunction blend, float coverage, bool opaque)
        {
            if (opaque)
                pixel |= 0xFF000000u;
            SplitColor(color, out float sa, out float s1, out float s2, out float s3);
            SplitColor(pixel, out float da, out float d1, out float d2, out float d3);
            sa *= coverage;
            float o1 = s1, o2 = s2, o3 = s3;
            blend(ref s1, ref s2, ref s3, d1, d2, d3);
            float dw = (1f - sa) * da;
            float r = ((s1 - o1) * da + o1) * sa + d1 * dw;
            float g = ((s2 - o2) * da + o2) * sa + d2 * dw;
            float b = ((s3 - o3) * da + o3) * sa + d3 * dw;
            float a = sa + dw;
            if (a <= 0f)
                return opaque ? 0xFF000000u : 0u;
            uint A(float v) => (uint)(Math.Clamp(v, 0f, 1f) * 255f + 0.5f);
            uint result = (A(a) << 24) | (A(r / a) << 16) | (A(g / a) << 8) | A(b / a);
            return opaque ? result | 0xFF000000u : result;
        }
    }
}
