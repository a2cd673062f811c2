/*
 * Builds the PDF CID font dictionary that composite fonts share. The constructor picks
 * CIDFontType0 when the machine font has a CFF table, and CIDFontType2 with an identity CID-to-GID
 * map otherwise. It then sets the base font name, the descriptor, CIDSystemInfo and the width
 * metrics that subclasses fill as glyphs are added. UpdateFontDescriptor runs later, once glyphs
 * are known: it refreshes the name, adds a CIDSet for PDF/A-1 and attaches the embedded font
 * program. MapToSid turns glyph ids into the values used as CIDs, and CustomCMapTable holds the
 * two-byte code to Unicode text pairs that are written as a ToUnicode CMap.
 */
using GrapeCity.Documents.ColorSpaces;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Text;
using GrapeCity.Documents.Pdf.Text.CMap;
using GrapeCity.Documents.Text;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace GrapeCity.Documents.Fonts
{
  internal abstract class CidFontBase : FontBase
  {
    /// <summary>
    /// The same CIDSystemInfo dictionary object (Adobe, Identity, supplement 0) is passed to the
    /// CID font of every instance.
    /// </summary>
    private static readonly PdfDict cidSystemInfo = new PdfDict(PdfName.Std.Registry, (IPdfObject) PdfString.Adobe, PdfName.Std.Ordering, (IPdfObject) PdfString.Identity, PdfName.Std.Supplement, (IPdfObject) PdfNumber.Std.V0);
    public CIDFont cidFont;
    /// <summary>
    /// Width metrics of cidFont, keyed by CID; subclasses record each added glyph's width here.
    /// </summary>
    public CIDFont.CidFontMetrics glyphWidths;
    /// <summary>
    /// Set only when the CFF data is CID-keyed. It stays null for TrueType outlines and for non-CID
    /// CFF, and MapToSid then passes glyph ids through unchanged.
    /// </summary>
    protected CffTable cffTable;

    public CffTable CffData => this.cffTable;

    public CidFontBase(FontHandler handler)
      : base(handler)
    {
      GrapeCity.Documents.Text.Font font = base.MachineFont;
      if (font.HasCffTable)
      {
        FontTables tables = font.CreateFontTables(new TableTag[] { TableTag.CFF });
        if (tables.CompactFontData != null && tables.CompactFontData.IsCIDFont)
          this.cffTable = tables.CompactFontData;
        // CFF outlines always give a CIDFontType0, even when cffTable stayed null.
        this.cidFont = (CIDFont) new CIDFontType0();
      }
      else
        this.cidFont = (CIDFont) new CIDFontType2()
        {
          // With the identity map, a CID equals the glyph id.
          CidToGidMap = CidGlyphMap.Identity
        };
      string baseFont = this.GetBaseFontName(true);
      this.cidFont.BaseFont = baseFont;
      this.cidFont.Descriptor = CidFontBase.CreateDescriptor(baseFont, font);
      ((IPdfDict) this.cidFont).Set(PdfName.Std.CIDSystemInfo, (IPdfObject) CidFontBase.cidSystemInfo);
      this.glyphWidths = this.cidFont.GetMetrics();
      this.cidFont.MadeByEmbedder = true;
    }

    /// <summary>
    /// Fills a descriptor from the machine font's PDF-space metrics. ItalicAngle is divided by ten
    /// and used only for italic fonts, so -120 becomes -12. StemV is a fixed 144 for bold and 72
    /// otherwise, not a measured stem width.
    /// </summary>
    protected static FontDescriptor CreateDescriptor(string fontName, GrapeCity.Documents.Text.Font font)
    {
      FontDescriptor fontDescriptor = new FontDescriptor();
      fontDescriptor.FontName = fontName;
      FontDescriptorFlags? flags = new FontDescriptorFlags?(FontBase.GetDescriptorFlags(font));
      fontDescriptor.Flags = flags;
      System.Drawing.RectangleF? bbox = new System.Drawing.RectangleF?(System.Drawing.RectangleF.FromLTRB((float) font.LeftBBoxPdf, (float) font.TopBBoxPdf, (float) font.RightBBoxPdf, (float) font.BottomBBoxPdf));
      fontDescriptor.FontBBox = bbox;
      float? italicAngle = new float?((float) (font.FontItalic ? font.ItalicAngle / 10f : 0f));
      fontDescriptor.ItalicAngle = italicAngle;
      float? ascent = new float?((float) font.AscentPdf);
      fontDescriptor.Ascent = ascent;
      float? descent = new float?((float) font.DescentPdf);
      fontDescriptor.Descent = descent;
      float? leading = new float?((float) font.ExternalLeadingPdf);
      fontDescriptor.Leading = leading;
      float? capHeight = new float?((float) font.CapHeightPdf);
      fontDescriptor.CapHeight = capHeight;
      float? xHeight = new float?((float) font.SmallXHeightPdf);
      fontDescriptor.XHeight = xHeight;
      float? stemV = new float?((float) (font.FontBold ? 144 : 72));
      fontDescriptor.StemV = stemV;
      return fontDescriptor;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected ushort MapToSid(ushort glyphId)
    {
      ushort sid;
      if (this.cffTable != null && this.cffTable.TryGetSID(glyphId, out sid))
        return sid;
      return glyphId;
    }

    /// <summary>
    /// Refreshes the base font name on both the CID font and the descriptor, then sets CIDSet and
    /// FontProgram from the glyphs gathered so far.
    /// </summary>
    public override void UpdateFontDescriptor()
    {
      FontDescriptor descriptor = this.cidFont.Descriptor;
      string baseFont = this.GetBaseFontName(true);
      this.cidFont.BaseFont = this.GetBaseFontName(true);
      descriptor.FontName = baseFont;
      PdfAConformanceLevel conformanceLevel = this.Document.ConformanceLevel;
      if (conformanceLevel == PdfAConformanceLevel.PdfA1a || conformanceLevel == PdfAConformanceLevel.PdfA1b)
      {
        // Highest used glyph id plus one, or -1 when no glyph was used, in which case no CIDSet is
        // written. For example, glyph ids 3 and 10 give 11 bits with bits 3 and 10 set.
        int glyphCount = this.Glyphs.Count <= 0 ? -1 : this.Glyphs.Max<GlyphInfo2, ushort>((Func<GlyphInfo2, ushort>) (glyph => glyph.GlyphId)) + 1;
        if (glyphCount > 0)
        {
          GlyphTable.GlyphTableBuilder builder = new GlyphTable.GlyphTableBuilder(glyphCount);
          foreach (GlyphInfo2 glyph in this.Glyphs)
            builder.SetBit(glyph.GlyphId, true);
          descriptor.CidSet = new GlyphTable(new FontDataSource(builder.Bits));
        }
      }
      // A ready font file stored in the handler font's Tag is reused as it is, and no writer is
      // chosen.
      if (this.Handler.Font.Tag is ContentStreamSet fontFile)
      {
        descriptor.FontProgram = fontFile;
        return;
      }
      // CFF outlines are embedded as CIDFontType0C and all others as TrueType data.
      PdfName subtype = base.MachineFont.HasCffTable ? PdfName.Std.CIDFontType0C : PdfName.Std.TrueType;
      // Both subset modes share the same writers; any mode not listed here, such as NoEmbedding,
      // leaves FontProgram as it was.
      switch (this.Handler.ResolvedEmbedMode)
      {
        case FontEmbedMode.EmbedFullFont:
          if (subtype == PdfName.Std.CIDFontType0C)
            descriptor.FontProgram = new FontBase.FontProgramSource(new FontBase.FullFontWriter(this), subtype);
          else
            descriptor.FontProgram = new FontBase.FontProgramSource(new FontBase.FullFontDataWriter(this), subtype);
          break;
        case FontEmbedMode.EmbedSubset:
        case FontEmbedMode.EmbedSubsetNoForms:
          if (subtype == PdfName.Std.CIDFontType0C)
            descriptor.FontProgram = new FontBase.FontProgramSource(new FontBase.SubsetFontWriter(this), subtype);
          else
            descriptor.FontProgram = new FontBase.FontProgramSource(new FontBase.SubsetFontDataWriter(this), subtype);
          break;
      }
    }

    /// <summary>
    /// ToUnicode table for the composite font. glyphNames maps each two-byte code to its text, and
    /// Save writes the table as a non-predefined Adobe-Identity-UCS CMap.
    /// </summary>
    protected class CustomCMapTable : CMapTable
    {
      public readonly Dictionary<uint, string> glyphNames = new Dictionary<uint, string>();

      public CustomCMapTable() => this.CMapNameEntry = PdfName.Std.AdobeIdentityUCS;

      internal override void CopyTable(int kind, CMapTable.CodeTable builder)
      {
        // Only kind 1 tables receive entries; other kinds stay empty.
        if (kind != 1)
          return;
        foreach (KeyValuePair<uint, string> keyValuePair in this.glyphNames)
          builder.TextByCode.Add(keyValuePair.Key, keyValuePair.Value);
      }

      internal override bool TryReadCode(PdfString bytes, ref int offset, out uint code)
      {
        // Codes are always two bytes, big-endian. With 5 bytes, offset 3 reads bytes 3 and 4,
        // while offset 4 fails because only one byte is left.
        if (offset >= bytes.Count - 1)
        {
          code = 0U;
          return false;
        }
        code = (uint) bytes.Bytes[offset] << 8;
        ++offset;
        code |= (uint) bytes.Bytes[offset];
        ++offset;
        return true;
      }

      internal override bool TryEncode(string text, out uint code, out int length)
      {
        // Reverse lookup by linear scan; if several codes share the text, the first one enumerated
        // wins. Unknown text fails with length 0.
        foreach (KeyValuePair<uint, string> keyValuePair in this.glyphNames)
        {
          if (keyValuePair.Value == text)
          {
            code = keyValuePair.Key;
            length = 2;
            return true;
          }
        }
        code = 0U;
        length = 0;
        return false;
      }

      internal override bool TryDecode(uint code, out string text) => this.glyphNames.TryGetValue(code, out text);

      /// <summary>
      /// These lookups always fail, because the table maps codes only to text.
      /// </summary>
      internal override bool TryGetCid(uint code, out uint cid)
      {
        cid = 0U;
        return false;
      }

      internal override bool TryGetCharCode(uint code, out uint cid, out int length)
      {
        cid = 0U;
        length = 0;
        return false;
      }

      internal override DictSyntaxType SyntaxType => DictSyntaxType.Pdf;

      internal override PdfDict Dict => FontBase.UcsSystemInfo;

      internal override string Registry => "Adobe";

      internal override string Ordering => "UCS";

      public override bool IsPredefined => false;

      public override bool Vertical => false;

      /// <summary>
      /// Writes the header, then codespace ranges built from the sorted codes, then one bfchar
      /// block in ascending code order with four hex digits per code, so code 0x41 is written as
      /// 0041. Entries with empty text are skipped, and with no codes neither block is written.
      /// </summary>
      public override void Save(Stream stream)
      {
        CMapStreamWriter writer = new CMapStreamWriter(stream);
        writer.WriteCMapBody(this.CMapNameEntry, this.Dict, this.SyntaxType, (IPdfObject) PdfNumber.Std.V2, (IPdfObject) null);
        List<uint> codes = this.glyphNames.Select<KeyValuePair<uint, string>, uint>((Func<KeyValuePair<uint, string>, uint>) (pair => pair.Key)).OrderBy<uint, uint>((Func<uint, uint>) (key => key)).ToList<uint>();
        List<CMapTable.CMapPair>[] ranges = new List<CMapTable.CMapPair>[4];
        ranges[1] = CMapTable.CMapPair.FromSortedCodes(codes);
        if (ranges[1].Count > 0)
          writer.WriteCodeMappings(ranges, ranges[1].Count);
        if (codes.Count > 0)
        {
          writer.WriteCountAndKeyword(MaskConstants.BeginBfChar, codes.Count);
          StringBuilder stringBuilder = new StringBuilder();
          List<KeyValuePair<uint, string>> list = this.glyphNames.ToList<KeyValuePair<uint, string>>();
          list.Sort((Comparison<KeyValuePair<uint, string>>) ((x, y) => (int) x.Key - (int) y.Key));
          foreach (KeyValuePair<uint, string> keyValuePair in list)
          {
            if (!string.IsNullOrEmpty(keyValuePair.Value))
              writer.WriteUnicodeMapping(keyValuePair.Key, "X4", keyValuePair.Value, stringBuilder);
          }
          writer.WriteKeyword(MaskConstants.EndBfChar);
        }
        writer.WriteEndCMap();
      }
    }
  }
}
