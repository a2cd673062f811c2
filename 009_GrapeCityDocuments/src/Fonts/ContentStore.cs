using System.Collections.Generic;
using Font = GrapeCity.Documents.Text.Font;
using FontDescriptor = GrapeCity.Documents.Pdf.Text.FontDescriptor;
using FontStretch = GrapeCity.Documents.Pdf.Text.FontStretch;
using FontWeight = GrapeCity.Documents.Pdf.Text.FontWeight;

namespace GrapeCity.Documents.Fonts
{
    /// <summary>
    /// Picks the font to draw a PDF font with (a font that is not embedded, or is replaced):
    /// the document's ActiveContentStore, by default FontMatcher.Instance.
    /// </summary>
    internal abstract class ContentStore
    {
        /// <summary>
        /// The best of fonts for the family, weight, stretch and style, covering the characters
        /// of charUsage at the widths it gives; null when none fits.
        /// </summary>
        public abstract Font SelectBestFont(IList<Font> fonts, string familyName, FontWeight weight, FontStretch stretch, bool italic, Dictionary<uint, FontGlyphMap> charUsage, FontDescriptor descriptor);

        /// <summary>The font for a PDF font (see SelectBestFont).</summary>
        internal Font y(IList<Font> fonts, string familyName, FontWeight weight, FontStretch stretch, bool italic, Dictionary<uint, FontGlyphMap> charUsage, FontDescriptor descriptor)
            => SelectBestFont(fonts, familyName, weight, stretch, italic, charUsage, descriptor);
    }
}
