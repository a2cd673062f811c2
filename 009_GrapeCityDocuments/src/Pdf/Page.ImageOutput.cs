using System.Drawing;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Svg;

namespace GrapeCity.Documents.Pdf
{
    // What saving pages as images asks of a page besides drawing it (Page.Rendering.cs): the
    // bitmap graphics' settings and an SVG page's background.
    public partial class Page
    {
        /// <summary>
        /// Prepares a graphics for drawing pages: the interpolation of images (the bitmap
        /// renderer's too), when the graphics supports it. (The renderers keep no glyph bitmap
        /// cache or embedded bitmap glyphs to switch.)
        /// </summary>
        internal static void PrepareGraphics(GcGraphics graphics, bool useGlyphBitmapCache, bool useFontSbits, InterpolationMode interpolationMode)
        {
            if (!graphics.IsInterpolationModeSupported(interpolationMode))
                return;
            graphics.InterpolationMode = interpolationMode;
            if (graphics is GcBitmapGraphics bitmapGraphics)
                bitmapGraphics.Renderer.InterpolationMode = interpolationMode;
        }

        /// <summary>Puts a rectangle of the background color under the drawing of an SVG page (none for a transparent color).</summary>
        internal static void FillSvgBackground(GcSvgDocument svgDoc, Color backColor, float width, float height)
        {
            if (backColor.A == 0)
                return;
            var rect = new SvgRectElement
            {
                Width = new SvgLength(width, SvgLengthUnits.Number),
                Height = new SvgLength(height, SvgLengthUnits.Number),
                Fill = new SvgPaint(backColor),
            };
            svgDoc.RootSvg.Children.Insert(0, rect);
        }
    }
}
