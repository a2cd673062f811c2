/*
 * Standard font whose glyph codes come from GlyphEncodingTable.Senary. Create runs InitializeFont,
 * which AddGlyph needs, right after the protected constructor.
 */
using GrapeCity.Documents.Pdf;

namespace GrapeCity.Documents.Fonts
{
  internal class StandardSymbolFont : StandardFontBase
  {
    protected StandardSymbolFont(FontHandler handler)
      : base(handler)
    {
    }

    protected override GlyphEncodingTable GetEncodingTable() => GlyphEncodingTable.Senary;

    public static StandardSymbolFont Create(FontHandler handler)
    {
      StandardSymbolFont font = new StandardSymbolFont(handler);
      font.InitializeFont();
      return font;
    }
  }
}
