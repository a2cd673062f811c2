using GrapeCity.Documents.Svg;

namespace GrapeCity.Documents.Fonts
{
  // The graphics of SaveAsSvg.
  internal static partial class GeneralHelpers
  {
    /// <summary>A graphics drawing an SVG page of the given size (in its units, 96 a inch).</summary>
    internal static GcSvgGraphics CreateSvgGraphics(float width, float height) => new GcSvgGraphics(width, height);
  }
}
