using System;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Buffers
{
    /// <summary>
    /// The pixel and outline helpers of the glyph paths of BitmapRenderer: on-curve flag words of
    /// glyph outlines, point rounding, and the names its blits give the pixel painting of
    /// ContourFlags.Pixels (each version of the blits named them its own way).
    /// </summary>
    internal static unsafe partial class ContourFlags
    {
        /// <summary>True when point <paramref name="index"/> is on the curve: bit index of the flag words.</summary>
        internal static bool IsOnCurve(uint[] flags, int index) => (flags[index >> 5] & (1u << (index & 31))) != 0;

        /// <summary>The number of 32-bit flag words for <paramref name="pointCount"/> points.</summary>
        internal static int GetWordCount(int pointCount) => (pointCount + 31) >> 5;

        /// <summary>Copies <paramref name="count"/> 32-bit words.</summary>
        internal static void Copy(uint* source, uint* target, int count)
        {
            Buffer.MemoryCopy(source, target, (long)count * 4, (long)count * 4);
        }

        /// <summary>Rounds half away from zero to a whole number.</summary>
        internal static float Round(float value) => MathF.Round(value, MidpointRounding.AwayFromZero);

        /// <summary>
        /// The font size of a format in device units: points at 72 per inch unless the size is
        /// given in graphic units, times the layout's font scale.
        /// </summary>
        internal static float GetFontSizeInGraphicsUnits(TextFormat format, TextLayout layout)
        {
            float size = format.FontSize * layout.FontScaleFactor;
            if (!format.FontSizeInGraphicUnits)
                size *= layout.Resolution / 72f;
            return size;
        }

        /// <summary>The width of the outline of hollow text that has no pen: a twentieth of the font size.</summary>
        internal static float GetDefaultLineWidth(TextFormat format, TextLayout layout) => GetFontSizeInGraphicsUnits(format, layout) / 20f;

        internal static uint blend100out1(uint pixel, uint color) => BlendOpaque(pixel, color);
        internal static uint blend10out1(uint pixel, uint color, float coverage) => BlendOpaqueCoverage(pixel, color, coverage);
        internal static uint blend100t1(uint pixel, uint color) => Blend(pixel, color);
        internal static uint blend10t1(uint pixel, uint color, float coverage) => BlendCoverage(pixel, color, coverage);
        internal static uint GetBackgroundColor(uint pixel, bool opaque) => MakeOpaque(pixel, opaque);
        internal static uint Validate(uint color, byte mask) => ApplyGrayMask(color, mask);
    }
}
