using System.Drawing;
using GrapeCity.Documents.Svg;

namespace GrapeCity.Documents.Drawing
{
    public abstract partial class GcGraphics
    {
        /// <summary>Draws an SVG document fitted into the rectangle, with the given opacity.</summary>
        public void DrawSvg(GcSvgDocument svgDocument, RectangleF bounds, float opacity = 1f)
        {
            SvgRenderer.Draw(this, svgDocument, bounds, opacity);
        }

        /// <summary>Draws an SVG document at its own size with its top left corner at the point.</summary>
        public void DrawSvg(GcSvgDocument svgDocument, PointF location, float opacity = 1f)
        {
            var size = SvgRenderer.GetSize(this, svgDocument);
            SvgRenderer.Draw(this, svgDocument, new RectangleF(location, size), opacity);
        }
    }
}
