namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// The key of the document's cache of graphics-state dictionaries (EldeRaDocument.GetColorValue):
    /// fill and stroke alpha as bytes (null when not set) and the blend mode; equal keys share one ColorValue.
    /// </summary>
    internal readonly record struct ColorKey(byte? FillAlpha, byte? StrokeAlpha, PdfBlendMode? BlendMode);
}
