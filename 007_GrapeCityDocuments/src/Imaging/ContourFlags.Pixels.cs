using System;
using GrapeCity.Documents.Imaging;

namespace GrapeCity.Documents.Buffers
{
    /// <summary>
    /// Pixel helpers of the renderer: colours are straight 0xAARRGGBB, sources are painted over
    /// destinations by the normal (source-over) rule.
    /// </summary>
    internal static unsafe partial class ContourFlags
    {
        /// <summary>True when the colour's alpha is 255.</summary>
        internal static bool IsOpaque(uint color) => (color >> 24) == 255;

        /// <summary>True when the colour's alpha is not 0.</summary>
        internal static bool IsVisible(uint color) => (color >> 24) != 0;

        /// <summary>The pixel with alpha 255 when the target is opaque, else as it is.</summary>
        internal static uint MakeOpaque(uint pixel, bool opaque) => opaque ? pixel | 0xFF000000u : pixel;

        /// <summary>The colour with its alpha scaled by a transparency-mask value (0 to 255).</summary>
        internal static uint ApplyGrayMask(uint color, byte mask)
        {
            return (GcBitmap.Mul255(color >> 24, mask) << 24) | (color & 0xFFFFFFu);
        }

        /// <summary>The colour painted over the pixel.</summary>
        internal static uint Blend(uint pixel, uint color)
        {
            return GcBitmap.BlendOver(color, color >> 24, pixel);
        }

        /// <summary>The colour, its alpha scaled by coverage (0 to 1), painted over the pixel.</summary>
        internal static uint BlendCoverage(uint pixel, uint color, float coverage)
        {
            return GcBitmap.BlendOver(color, Scale(color >> 24, coverage), pixel);
        }

        /// <summary>The colour painted over a pixel of an opaque target (the result is opaque).</summary>
        internal static uint BlendOpaque(uint pixel, uint color)
        {
            return GcBitmap.BlendOver(color, color >> 24, pixel | 0xFF000000u) | 0xFF000000u;
        }

        /// <summary>As BlendOpaque, with the colour's alpha scaled by coverage (0 to 1).</summary>
        internal static uint BlendOpaqueCoverage(uint pixel, uint color, float coverage)
        {
            return GcBitmap.BlendOver(color, Scale(color >> 24, coverage), pixel | 0xFF000000u) | 0xFF000000u;
        }

        private static uint Scale(uint alpha, float k)
        {
            return (uint)Math.Clamp((int)(alpha * k + 0.5f), 0, 255);
        }
    }
}
