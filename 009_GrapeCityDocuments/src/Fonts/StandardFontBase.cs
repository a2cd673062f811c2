/*
 * Type1 fonts built from a StandardFont description. InitializeFont creates the descriptor, the
 * Type1 font, a ToUnicode map and an Encoding dictionary, and it must run before AddGlyph. Each
 * added glyph is placed at the byte code that the subclass's encoding table gives its glyph name,
 * and that code is written to Differences while the wrapper's own table still shows .notdef there.
 */
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;
using static GrapeCity.Documents.Pdf.StandardFonts;
using GrapeCity.Documents.Pdf.Text;
using GrapeCity.Documents.Pdf.Text.CMap;
using System;

namespace GrapeCity.Documents.Fonts
{
  internal abstract class StandardFontBase : PdfFontBase
  {
    private EncodingDictionaryWrapper encoding;

    protected StandardFontBase(FontHandler handler)
      : base(handler)
    {
    }

    protected void InitializeFont()
    {
      GrapeCity.Documents.Text.Font font = base.MachineFont;
      StandardFont fontInfo = (StandardFont) font.Tag;
      // The wrapper gets its own fresh table, separate from the subclass table that supplies codes
      // in AddGlyph.
      this.encoding = new EncodingDictionaryWrapper();
      this.encoding.SetTable(new GlyphEncodingTable());
      FontDescriptor descriptor = new FontDescriptor();
      descriptor.FontName = fontInfo.BaseFont;
      descriptor.Flags = new FontDescriptorFlags?(FontBase.GetDescriptorFlags(font));
      descriptor.FontBBox = new System.Nullable<System.Drawing.RectangleF>(System.Drawing.RectangleF.FromLTRB((float) font.LeftBBoxPdf, (float) font.TopBBoxPdf, (float) font.RightBBoxPdf, (float) font.BottomBBoxPdf));
      descriptor.ItalicAngle = new float?((float) (font.FontItalic ? font.ItalicAngle / 10f : 0f));
      descriptor.Ascent = new float?((float) font.AscentPdf);
      // Descent is stored as the negation of DescentPdf.
      descriptor.Descent = new float?((float) -font.DescentPdf);
      descriptor.Leading = new float?((float) font.ExternalLeadingPdf);
      descriptor.CapHeight = new float?((float) font.CapHeightPdf);
      descriptor.XHeight = new float?((float) font.SmallXHeightPdf);
      descriptor.StemV = new float?((float) (font.FontBold ? 144 : 72));
      this.type1Font = new FontType1();
      this.type1Font.BaseFont = fontInfo.BaseFont;
      this.type1Font.Descriptor = descriptor;
      // ToUnicode reads from cmapTable, which AddGlyph fills by code.
      this.type1Font.ToUnicodeMap = new CMapEncoding.DictCMap((CMapTable) this.cmapTable);
      this.type1Font.FontEncoding = this.encoding;
    }

    public override GlyphEntry AddGlyph(ushort glyphId, string text, bool vertical)
    {
      GlyphInfo2 glyph = this.CreateGlyphInfo(glyphId);
      GlyphEntry entry = new GlyphEntry();
      entry.Glyph = glyph;
      entry.PdfFont = (Font) this.type1Font;
      string glyphName = this.Tables.GetGlyphName((int) glyphId);
      byte code;
      // A glyph whose name has no code in the subclass's table throws an exception that names the
      // font family.
      if (!this.GetEncodingTable().CodeByName.TryGetValue(glyphName, out code))
        throw new Exception(string.Format(GrapeCity.Documents.Pdf.Localization.Strings.i, base.MachineFont.FontFamilyName));
      if (this.encoding.GetEncodingTable().GlyphNames[(int) code] == ".notdef")
        this.encoding.SetDifference(code, glyphName);
      // One-byte code with 0x01 in the top byte, so code 0x41 gives 0x01000041.
      entry.PackedCode = 16777216U /*0x01000000*/ | (uint) code;
      this.glyphEntries.Add(entry);
      if (!string.IsNullOrEmpty(text))
        this.cmapTable.Texts[(int) code] = text;
      this.type1Font.TryAdjustWidth(code, (float) glyph.Width);
      return entry;
    }
  }
}
