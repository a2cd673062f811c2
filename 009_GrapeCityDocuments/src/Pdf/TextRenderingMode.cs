namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// How the glyphs of text are painted: the operand of the Tr operator (PDF 1.7, table 106),
    /// so each value is the number written in a content stream.
    /// </summary>
    public enum TextRenderingMode
    {
        /// <summary>Fill the glyphs.</summary>
        Fill = 0,
        /// <summary>Stroke the outlines of the glyphs.</summary>
        Stroke = 1,
        /// <summary>Fill, then stroke the glyphs.</summary>
        FillStroke = 2,
        /// <summary>Paint nothing (the text is there to be found, not seen).</summary>
        Invisible = 3,
        /// <summary>Fill the glyphs and add them to the clipping path.</summary>
        FillClip = 4,
        /// <summary>Stroke the glyphs and add them to the clipping path.</summary>
        StrokeClip = 5,
        /// <summary>Fill, stroke and add the glyphs to the clipping path.</summary>
        FillStrokeClip = 6,
        /// <summary>Add the glyphs to the clipping path only.</summary>
        Clip = 7,
    }
}
