/*
 * Standard font whose glyph codes come from GlyphEncodingTable.Quinary. Create runs
 * InitializeFont, which AddGlyph needs, right after the protected constructor.
 */
using GrapeCity.Documents.Pdf;

namespace GrapeCity.Documents.Fonts
{
  internal class StandardNonSymbolFont : StandardFontBase
  {
    protected StandardNonSymbolFont(FontHandler handler)
      : base(handler)
    {
    }

    protected override GlyphEncodingTable GetEncodingTable() => GlyphEncodingTable.Quinary;

    public static StandardNonSymbolFont Create(FontHandler handler)
    {
      StandardNonSymbolFont font = new StandardNonSymbolFont(handler);
      font.InitializeFont();
      return font;
    }
  }
}
