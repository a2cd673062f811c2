/*
 * Base for fonts drawn through a single Type1 font dictionary. It keeps the ToUnicode code state,
 * the Type1 font and the added glyph entries, while subclasses supply the encoding table and fill
 * these fields. ApplyFontDescriptor settles widths for codes 32 to 255 and embeds the standard
 * font program, and vertical text is rejected.
 */
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Text;
using System;

namespace GrapeCity.Documents.Fonts
{
  internal abstract class PdfFontBase : FontBase
  {
    private protected FontBase.CMapState cmapTable;
    protected FontType1 type1Font;
    protected FontBase.GlyphDictionary glyphEntries = new FontBase.GlyphDictionary();

    protected abstract GlyphEncodingTable GetEncodingTable();

    protected PdfFontBase(FontHandler handler)
      : base(handler)
    {
      this.cmapTable = new FontBase.CMapState();
    }

    public override Font GetFont() => (Font) this.type1Font;

    public override bool OwnsFont(Font font) => this.type1Font == font;

    public override void ApplyFontDescriptor()
    {
      FontEmbedMode embedMode = this.Handler.ResolvedEmbedMode;
      // Widths are recomputed when f() is true or the mode is NoEmbedding or EmbedFullFont; codes
      // below 32 are left untouched.
      if (this.Handler.f() || embedMode == FontEmbedMode.NoEmbedding || embedMode == FontEmbedMode.EmbedFullFont)
      {
        GlyphEncodingTable encodingTable = this.GetEncodingTable();
        for (uint code = 32; code <= (uint) byte.MaxValue; ++code)
        {
          string glyphName = encodingTable.GlyphNames[(int) code];
          float width;
          if (!this.type1Font.TryGetWidth(code, out width))
            width = 0f;
          ushort glyphIndex;
          // A code whose glyph was not added through AddGlyph takes its width from the font
          // tables, scaled to 1000 units per em and rounded: 1139 units at 2048 per em give 556.
          // Unmapped codes keep the Type1 font's existing width, or 0.
          if (glyphName != ".notdef" && this.Tables.TryGetGlyphIndex(glyphName, out glyphIndex) && this.GetGlyph(glyphIndex, false) == null)
          {
            short glyphWidth = (short) this.Tables.GetGlyphWidth((int) glyphIndex);
            width = (float) (short) (1000f / this.MachineFont.UnitsPerEm * glyphWidth + 0.5f);
          }
          this.type1Font.TryAdjustWidth(code, width);
        }
      }
      if (this.Handler.ResolvedEmbedMode == FontEmbedMode.NoEmbedding)
        return;
      // Embedding expects the handler font's Tag to be a StandardFont. Its Type1 program data and
      // three segment lengths are written as the font file.
      GrapeCity.Documents.Pdf.StandardFonts.FontProgram metrics = ((GrapeCity.Documents.Pdf.StandardFonts.StandardFont) this.Handler.Font.Tag).Program;
      EmbeddedFontFile fontFile = new EmbeddedFontFile(new FontDataSource(metrics.Data));
      ((ContentStreamSet) fontFile).Kind = PdfName.Std.Type1;
      fontFile.Length1 = new int?(metrics.Length1);
      fontFile.Length2 = new int?(metrics.Length2);
      fontFile.Length3 = new int?(metrics.Length3);
      this.type1Font.Descriptor.FontProgram = fontFile;
    }

    public override GlyphEntry GetGlyph(ushort glyphId, bool vertical)
    {
      if (vertical)
        throw new Exception("Standard PDF font [" + this.type1Font.BaseFont + "] can not be used to render vertical text.");
      GlyphEntry entry;
      this.glyphEntries.TryGetValue(glyphId, out entry);
      return entry;
    }
  }
}
