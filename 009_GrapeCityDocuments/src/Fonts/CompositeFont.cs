/*
 * Composite Type0 font built on CidFontBase. Horizontal and vertical text each get their own Type0
 * font, with Identity-H or Identity-V encoding, and both wrap the same CID font and share one
 * ToUnicode map. AddGlyph creates the Type0 font for its direction on first use, records the
 * glyph's width under its CID and stores its text for ToUnicode. GetGlyph looks up entries
 * separately for each direction.
 */
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Text;
using GrapeCity.Documents.Pdf.Text.CMap;

namespace GrapeCity.Documents.Fonts
{
  internal class CompositeFont : CidFontBase
  {
    private CompositeFont.CompositeFontState horizontalState;
    private CompositeFont.CompositeFontState verticalState;
    private CidFontBase.CustomCMapTable toUnicodeTable;
    private CMapEncoding.DictCMap toUnicodeMap;

    public CompositeFont(FontHandler handler)
      : base(handler)
    {
      this.horizontalState = new CompositeFont.CompositeFontState();
      this.verticalState = new CompositeFont.CompositeFontState();
    }

    private FontType0 CreateType0Font(bool vertical)
    {
      // The ToUnicode table is created with the first Type0 font of either direction and reused by
      // the other, so both directions decode text the same way.
      if (this.toUnicodeMap == null)
      {
        this.toUnicodeTable = new CidFontBase.CustomCMapTable();
        this.toUnicodeMap = new CMapEncoding.DictCMap((CMapTable) this.toUnicodeTable);
      }
      FontType0 font = new FontType0()
      {
        BaseFont = this.cidFont.BaseFont,
        EncodingObject = vertical ? (CMapEncoding) CMapEncoding.IdentityV : (CMapEncoding) CMapEncoding.IdentityH,
        DescendantFont = this.cidFont
      };
      ((Font) font).ToUnicodeMap = this.toUnicodeMap;
      return font;
    }

    /// <summary>
    /// Returns only the horizontal font, creating it on first call.
    /// </summary>
    public override Font GetFont()
    {
      if (this.horizontalState.type0Font == null)
        this.horizontalState.type0Font = this.CreateType0Font(false);
      return (Font) this.horizontalState.type0Font;
    }

    public override bool OwnsFont(Font font)
    {
      return this.horizontalState != null && this.horizontalState.type0Font == font || this.verticalState != null && this.verticalState.type0Font == font;
    }

    public override GlyphEntry GetGlyph(ushort glyphId, bool vertical)
    {
      GlyphEntry entry;
      (vertical ? this.verticalState : this.horizontalState).glyphEntries.TryGetValue(glyphId, out entry);
      return entry;
    }

    public override GlyphEntry AddGlyph(ushort glyphId, string text, bool vertical)
    {
      GlyphInfo2 glyph;
      if (!this.Glyphs.TryGetValue(glyphId, out glyph))
        glyph = this.CreateGlyphInfo(glyphId);
      CompositeFont.CompositeFontState state = vertical ? this.verticalState : this.horizontalState;
      if (state.type0Font == null)
        state.type0Font = this.CreateType0Font(vertical);
      GlyphEntry entry = new GlyphEntry();
      // With Identity encodings the CID is also the two-byte code, so a CID of 0x41 gives
      // PackedCode 0x02000041.
      ushort cid = this.MapToSid(glyph.GlyphId);
      entry.PackedCode = 33554432U /*0x02000000*/ | (uint) cid;
      entry.Glyph = glyph;
      entry.PdfFont = (Font) state.type0Font;
      state.glyphEntries.Add(entry);
      // Widths live on the single CID font, so both directions share them; vertical metrics are
      // added only when the glyph is used vertically.
      this.glyphWidths.Widths[(uint) cid] = (float) glyph.Width;
      if (vertical)
        this.glyphWidths.VerticalMetrics[(uint) cid] = new CIDFont.GlyphWidthInfo(glyph.VerticalAdvance, glyph.PositionX, glyph.PositionY);
      // This runs after the state's Type0 font exists, which guarantees that toUnicodeTable is not
      // null. Empty text leaves any earlier mapping for this CID unchanged.
      if (!string.IsNullOrEmpty(text))
        this.toUnicodeTable.glyphNames[(uint) cid] = text;
      return entry;
    }

    private class CompositeFontState
    {
      public FontType0 type0Font;
      public readonly FontBase.GlyphDictionary glyphEntries = new FontBase.GlyphDictionary();
    }
  }
}
