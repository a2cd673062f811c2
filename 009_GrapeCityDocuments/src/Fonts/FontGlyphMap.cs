namespace GrapeCity.Documents.Fonts
{
    /// <summary>
    /// How a character code of a PDF font is used in the document: the code, the Unicode code
    /// points it stands for, how often it occurs, and its width. Font matching (FontMatcher)
    /// weighs candidate fonts by these.
    /// </summary>
    internal sealed class FontGlyphMap
    {
        /// <summary>The character code.</summary>
        public uint a;

        /// <summary>The Unicode code points of the code (from ToUnicode or the encoding); null when unknown.</summary>
        public int[] b;

        /// <summary>The number of times the code occurs.</summary>
        public float c;

        /// <summary>The width of the glyph in text space units (the font's width / 1000); null when the font gives none.</summary>
        public float? d;

        public uint Code => a;

        public int[] CodePoints => b;

        public float Count => c;

        public float? Width => d;
    }
}
