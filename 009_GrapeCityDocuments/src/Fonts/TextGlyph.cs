/*
 * Holds one glyph of a text line: its advance, its layout-space bounds and its glyph info. GetText
 * falls back to "?" when there is no glyph info or no Unicode, and Clone copies the three fields
 * into a new glyph so that sliced lines own their glyphs.
 */
using System.Runtime.CompilerServices;
using System.Drawing;
using GrapeCity.Documents.Pdf.Text;
using GrapeCity.Documents.Pdf;

namespace GrapeCity.Documents.Fonts
{
    internal class TextGlyph
    {
        public float Advance;
        public RectangleF Bounds;
        public GrapeCity.Documents.Pdf.Text.Font.GlyphInfo2 Glyph;

        internal string GetText() {
            if (this.Glyph != null && !string.IsNullOrEmpty(Glyph.Unicode)) {
                return this.Glyph.Unicode;
            }
            return "?";
        }

        public TextGlyph Clone()
        {
            return new TextGlyph()
            {
                Advance = this.Advance,
                Bounds = this.Bounds,
                Glyph = this.Glyph
            };
        }
    }
}
