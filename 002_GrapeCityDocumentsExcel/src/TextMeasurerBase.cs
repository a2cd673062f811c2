namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Measures cell text for sizing rows and columns and for laying out printed pages: a text in
    /// a font by name, size and style, or a text in a cell's font with its options (rich text
    /// runs, wrapping width or rotation), for the screen or for paper (RenderTarget).
    /// SharedPdfTextMeasurer measures with PDF fonts; ViewModelRenderer measures as it draws.
    /// </summary>
    internal interface TextMeasurerBase
    {
        /// <summary>What the measures are for (screen or paper).</summary>
        RenderTarget Graphics { get; }

        /// <summary>The size of a line of text in the font (its height, and the width of a digit).</summary>
        SizeD MeasureText(string fontName, double fontSize, bool bold, bool italic);

        SizeD MeasureTextWithOptions(string text, FontInfo2 font, object textOptions = null, bool paperRendering = false, double angle = 0);
    }
}
