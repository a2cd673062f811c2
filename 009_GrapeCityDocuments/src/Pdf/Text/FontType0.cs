/*
 * Represents a composite PDF font dictionary (Subtype Type0) whose character codes are decoded
 * through a CMap encoding and whose widths, metrics and glyph data come from one descendant CID
 * font. The Encoding and DescendantFonts entries are read lazily on first access and cached; bits
 * in the shared m_PdfFlags field record that the read happened, even when it produced null.
 * Mapping between codes, CIDs and Unicode tries the ToUnicode map first, then a predefined UCS2
 * CMap named from a registry and ordering. Nested renderer classes turn a text-showing array into
 * glyph ids, advances and offsets for horizontal or vertical writing, drawing with a substitute
 * font, embedded TrueType tables or an embedded CFF table.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Graphics;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Text.CMap;
using GrapeCity.Documents.Pdf.Wrappers;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Pdf.Text
{
  public partial class FontType0 : Font
  {
    /// <summary>
    /// Bits in m_PdfFlags marking that Encoding (4) and DescendantFont (8) have been read; c_flgMax
    /// hides the base constant and is set to the highest bit used here.
    /// </summary>
    private protected const int c_flgEncodingParsed = 4;
    private protected const int c_flgDescendantFontParsed = 8;
    private protected new const int c_flgMax = 8;

    /// <summary>
    /// Cached encoding, meaningful only once EncodingParsed is set; null is a valid cached result
    /// meaning no usable Encoding entry.
    /// </summary>
    private CMapEncoding m_Encoding;

    /// <summary>
    /// Cached first entry of DescendantFonts, meaningful only once DescendantFontParsed is set.
    /// </summary>
    private CIDFont m_DescendantFont;

    internal FontType0(IPdfDict obj)
      : base(obj)
    {
    }

    /// <summary>
    /// Creates a fresh dictionary holding only Type and Subtype; the encoding and descendant font
    /// must be assigned through their setters before the font can map or measure codes.
    /// </summary>
    internal FontType0()
      : this(new PdfDictObject())
    {
      m_PdfObject.Set(PdfName.Std.Type, PdfName.Std.Font);
      m_PdfObject.Set(PdfName.Std.Subtype, PdfName.Std.Type0);
    }

    /// <summary>
    /// An absent encoding or an unmapped code both yield CID 0, so callers cannot tell a failed
    /// lookup from a real CID 0.
    /// </summary>
    private uint GetCid(uint code)
    {
      CMapEncoding encoding = EncodingObject;
      return encoding != null && encoding.TryGetCid(code, out uint cid) ? cid : 0U;
    }

    /// <summary>
    /// Lookup order: the ToUnicode map keyed by the raw code, then a UCS2 CMap keyed by the CID.
    /// For the second step the UCS2 table name is taken from the encoding's own registry and
    /// ordering, or from the descendant font when the encoding cannot supply them.
    /// </summary>
    private bool TryMapToUnicode(uint code, uint cid, out string unicode)
    {
      if (ToUnicodeMap != null && ToUnicodeMap.TryGetText(code, out unicode))
        return true;
      CMapTable cmapTable1 = EncodingObject?.GetCMapTable();
      // No table, a non-predefined table or an Identity-H/V table gives no usable registry and
      // ordering, so the descendant font's metrics are used to pick the UCS2 table instead.
      if (cmapTable1 == null || !cmapTable1.IsPredefined || (cmapTable1.CMapNameEntry == PdfName.Std.IdentityH || cmapTable1.CMapNameEntry == PdfName.Std.IdentityV))
      {
        CIDFont descendantFont = DescendantFont;
        if (descendantFont == null)
        {
          unicode = (string) null;
          return false;
        }
        CIDFont.CidFontMetrics metrics = descendantFont.GetMetrics();
        // Only the four registry-ordering pairs listed below have a UCS2 table looked up; e.g. an
        // ordering of Japan1 makes the name "<registry>-Japan1-UCS2", decoded by CID. Any other
        // pair returns false.
        string str = metrics.Registry + "-" + metrics.Ordering;
        if (str == "Adobe-GB1" || str == "Adobe-CNS1" || (str == "Adobe-Japan1" || str == "Adobe-Korea1"))
        {
          CMapTable cmapTable2 = CMapTable.CreateNamed(new PdfName(str + "-UCS2"));
          if (cmapTable2 != null && cmapTable2.TryDecode(cid, out unicode))
            return true;
        }
        unicode = (string) null;
        return false;
      }
      // A predefined CMap lacking either Registry or Ordering cannot name a UCS2 table, so mapping
      // fails here.
      if (String.IsNullOrEmpty(cmapTable1.Registry) || String.IsNullOrEmpty(cmapTable1.Ordering))
      {
        unicode = (string) null;
        return false;
      }
      // The name is built as "{Registry}-{Ordering}-UCS2" from the encoding table, and the CID
      // (not the raw code) is what gets decoded.
      CMapTable cmapTable = CMapTable.CreateNamed(new PdfName(string.Format("{0}-{1}-UCS2", cmapTable1.Registry, cmapTable1.Ordering)));
      if (cmapTable != null && cmapTable.TryDecode(cid, out unicode))
        return true;
      unicode = (string) null;
      return false;
    }

    /// <summary>
    /// Returns a new instance with no dictionary attached.
    /// </summary>
    private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data)
    {
      return (PdfWrapperBase) new FontType0((IPdfDict) null);
    }

    /// <summary>
    /// Width is left in thousandths of text space as stored in the metrics; a CID missing from the
    /// widths map falls back to DefaultWidth. False is returned only when there is no descendant
    /// font.
    /// </summary>
    internal override bool TryGetWidth(uint code, out float width)
    {
      CIDFont descendantFont = this.DescendantFont;
      if (descendantFont == null)
      {
        width = 0.0f;
        return false;
      }
      uint cid = this.GetCid(code);
      CIDFont.CidFontMetrics metrics = descendantFont.GetMetrics();
      if (!metrics.Widths.TryGetValue(cid, out width))
        width = metrics.DefaultWidth;
      return true;
    }

    /// <summary>
    /// The encoding decides how many bytes form one code; codeLength is the distance the offset
    /// moved, e.g. offset going from 4 to 6 gives a two-byte code.
    /// </summary>
    internal override bool TryReadCode(PdfString str, ref int offset, out uint code, out int codeLength)
    {
      CMapEncoding encoding = EncodingObject;
      if (encoding == null)
      {
        code = 0U;
        codeLength = 0;
        return false;
      }
      int start = offset;
      bool flag = encoding.TryReadCode(str, ref offset, out code);
      codeLength = offset - start;
      return flag;
    }

    /// <summary>
    /// True only when a descendant font exists and reports that it carries its own program.
    /// </summary>
    internal override bool IsStandardFontCandidate()
    {
      CIDFont descendantFont = this.DescendantFont;
      return descendantFont != null && descendantFont.HasOwnProgram();
    }

    private bool EncodingParsed
    {
      get => BitFlags.HasAny(m_PdfFlags, FontType0.c_flgEncodingParsed);
      set => BitFlags.SetBits(ref m_PdfFlags, FontType0.c_flgEncodingParsed, value);
    }

    /// <summary>
    /// The flag is set before the read, so a missing or unreadable entry is not parsed again on
    /// each access; the getter never retries once it has run.
    /// </summary>
    internal CMapEncoding EncodingObject
    {
      get
      {
        if (!EncodingParsed)
        {
          EncodingParsed = true;
          m_Encoding = PdfObjectHelper.Get<CMapEncoding, IPdfObject>(m_PdfObject, PdfName.Std.Encoding, null, CMapEncoding.Create);
        }
        return m_Encoding;
      }
      // Updates both the cache and the dictionary so later reads through the getter skip parsing
      // and stay consistent with what gets written out.
      set
      {
        EncodingParsed = true;
        m_Encoding = value;
        m_PdfObject.Set(PdfName.Std.Encoding, (IPdfObject) value);
      }
    }

    /// <summary>
    /// Writing direction comes entirely from the encoding; without one the font is treated as
    /// horizontal.
    /// </summary>
    internal override bool IsVertical => EncodingObject != null && EncodingObject.IsVertical;

    /// <summary>
    /// Font program data lives on the descendant font, not on this dictionary.
    /// </summary>
    internal override ContentStreamSet UnderlyingFontData
    {
      get => DescendantFont?.FontProgram;
      set
      {
        CIDFont descendantFont = DescendantFont;
        // Clearing with no descendant font is a no-op, but assigning data with no descendant font
        // throws, since there is nowhere to store it.
        if (value == null)
        {
          if (descendantFont == null)
            return;
          descendantFont.FontProgram = (ContentStreamSet) null;
        }
        else
        {
          if (descendantFont == null)
            throw new InvalidOperationException();
          descendantFont.FontProgram = value;
        }
      }
    }

    private bool DescendantFontParsed
    {
      get => BitFlags.HasAny(m_PdfFlags, FontType0.c_flgDescendantFontParsed);
      set => BitFlags.SetBits(ref m_PdfFlags, FontType0.c_flgDescendantFontParsed, value);
    }

    /// <summary>
    /// Only element 0 of the DescendantFonts array is read; any further elements are ignored.
    /// </summary>
    public CIDFont DescendantFont
    {
      get
      {
        if (!DescendantFontParsed)
        {
          DescendantFontParsed = true;
          IPdfArray arr;
          if (m_PdfObject.TryGet(PdfName.Std.DescendantFonts, out arr, true))
            m_DescendantFont = PdfObjectHelper.GetItem<CIDFont, IPdfDict>(arr, 0, null, CIDFont.Create);
          else
            m_DescendantFont = (CIDFont) null;
        }
        return m_DescendantFont;
      }
      internal set
      {
        DescendantFontParsed = true;
        m_DescendantFont = value;
        // Null removes the whole DescendantFonts entry; otherwise an existing array is reused and
        // its first element replaced, or the font is appended when the array is empty.
        if (value == null)
        {
          m_PdfObject.Remove(PdfName.Std.DescendantFonts);
        }
        else
        {
          IPdfArray obj;
          if (!m_PdfObject.TryGet(PdfName.Std.DescendantFonts, out obj, true))
          {
            obj = (IPdfArray) new PdfArray();
            m_PdfObject.Set(PdfName.Std.DescendantFonts, (IPdfObject) obj);
          }
          if (obj.Count() >= 1)
            obj.Set(0, value);
          else
            obj.Add(value);
        }
      }
    }

    /// <summary>
    /// Null when there is no encoding.
    /// </summary>
    public CMapTable EncodingTable => EncodingObject?.GetCMapTable();

    public override bool IsEmbedded => DescendantFont != null && DescendantFont.IsEmbedded;

    /// <summary>
    /// Does nothing unless font program data is present and a descendant font exists. After the
    /// program is removed, this font's BaseFont is copied from the descendant so both name the same
    /// font.
    /// </summary>
    public override void RemoveEmbeddedData(EldeRaDocument doc)
    {
      if (UnderlyingFontData == null)
        return;
      CIDFont descendantFont = DescendantFont;
      if (descendantFont == null)
        return;
      descendantFont.RemoveFontProgram(doc, this);
      BaseFont = descendantFont.BaseFont;
    }

    public override GrapeCity.Documents.Text.Font CreateNativeFont()
    {
      return DescendantFont?.GetNativeFont();
    }

    public override FontDescriptor GetFontDescriptor()
    {
      return DescendantFont?.Descriptor;
    }

    /// <summary>
    /// Converts the code to a CID first, so the UCS2 fallback inside TryMapToUnicode receives a CID
    /// rather than the raw code.
    /// </summary>
    public override bool TryGetUnicode(uint pdfCode, out string unicode)
    {
      return this.TryMapToUnicode(pdfCode, this.GetCid(pdfCode), out unicode);
    }

    /// <summary>
    /// Reverse of TryMapToUnicode with the same lookup order and table-name rules; the value the
    /// UCS2 table yields is returned as the PDF code. Every failure path sets pdfCode and
    /// pdfCodeLength to zero.
    /// </summary>
    public override bool TryGetPdfCode(string unicode, out uint pdfCode, out int pdfCodeLength)
    {
      CMapEncoding toUnicodeMap = ToUnicodeMap;
      if (toUnicodeMap != null && toUnicodeMap.TryGetCode(unicode, out pdfCode, out pdfCodeLength))
        return true;
      CMapTable cmapTable1 = EncodingObject?.GetCMapTable();
      if (cmapTable1 == null || !cmapTable1.IsPredefined || (cmapTable1.CMapNameEntry == PdfName.Std.IdentityH || cmapTable1.CMapNameEntry == PdfName.Std.IdentityV))
      {
        CIDFont descendantFont = DescendantFont;
        if (descendantFont == null)
        {
          pdfCode = 0U;
          pdfCodeLength = 0;
          return false;
        }
        CIDFont.CidFontMetrics metrics = descendantFont.GetMetrics();
        string str = metrics.Registry + "-" + metrics.Ordering;
        if (str == "Adobe-GB1" || str == "Adobe-CNS1" || (str == "Adobe-Japan1" || str == "Adobe-Korea1"))
        {
          CMapTable cmapTable2 = CMapTable.CreateNamed(new PdfName(str + "-UCS2"));
          if (cmapTable2 != null && cmapTable2.TryEncode(unicode, out pdfCode, out pdfCodeLength))
            return true;
        }
        pdfCode = 0U;
        pdfCodeLength = 0;
        return false;
      }
      if (String.IsNullOrEmpty(cmapTable1.Registry) || String.IsNullOrEmpty(cmapTable1.Ordering))
      {
        pdfCode = 0U;
        pdfCodeLength = 0;
        return false;
      }
      CMapTable cmapTable = CMapTable.CreateNamed(new PdfName(string.Format("{0}-{1}-UCS2", cmapTable1.Registry, cmapTable1.Ordering)));
      if (cmapTable != null && cmapTable.TryEncode(unicode, out pdfCode, out pdfCodeLength))
        return true;
      pdfCode = 0U;
      pdfCodeLength = 0;
      return false;
    }

    /// <summary>
    /// Shared base for all Type0 renderers: builds per-code glyph records from the owning font and
    /// lays out text-showing arrays into the glyphIds, advances, offsets, heights and unicodes
    /// buffers.
    /// </summary>
    private protected abstract class GlyphRendererBase : Font.FontRenderer
    {
      public GlyphRendererBase(Font owner)
        : base(owner)
      {
      }

      /// <summary>
      /// GlyphIndex holds the CID. Widths and vertical metrics stored in thousandths are divided by
      /// 1000, e.g. a width of 500 becomes 0.5. A CID with no vertical entry uses the default W1y
      /// and Vy with a fixed Vx of 500 (0.5 after scaling).
      /// </summary>
      protected override Font.GlyphInfo2 CreateGlyph(uint code, int codeLength)
      {
        FontType0 fontType0 = (FontType0) this.Owner;
        Font.GlyphInfo2 glyph = new Font.GlyphInfo2();
        glyph.Code = code;
        glyph.GlyphIndex = fontType0.GetCid(code);
        CIDFont descendantFont = fontType0.DescendantFont;
        if (descendantFont != null)
        {
          CIDFont.CidFontMetrics metrics = descendantFont.GetMetrics();
          if (!metrics.Widths.TryGetValue(glyph.GlyphIndex, out glyph.Width))
            glyph.Width = metrics.DefaultWidth / 1000f;
          else
            glyph.Width /= 1000f;
          CIDFont.GlyphWidthInfo widthInfo;
          if (!metrics.VerticalMetrics.TryGetValue(glyph.GlyphIndex, out widthInfo))
            widthInfo = new CIDFont.GlyphWidthInfo(metrics.DefaultVertical.W1y, 500f, metrics.DefaultVertical.Vy);
          glyph.Height = widthInfo.W1y / 1000f;
          glyph.Bearing = widthInfo.Vx / 1000f;
          glyph.Ascent = widthInfo.Vy / 1000f;
        }
        // A glyph counts as a word space only when it came from a one-byte code and its text is
        // exactly one U+0020 character; a multi-byte code for a space gets no word spacing.
        if (fontType0.TryMapToUnicode(code, glyph.GlyphIndex, out glyph.Unicode))
          glyph.IsWordSpace = codeLength == 1 && !string.IsNullOrEmpty(glyph.Unicode) && glyph.Unicode.Length == 1 && (int) glyph.Unicode[0] == 32;
        else
          glyph.Unicode = (string) null;
        return glyph;
      }

      /// <summary>
      /// Vertical layout: each advance is the negated glyph height plus negated character spacing,
      /// with word spacing added for word-space glyphs; offsets and heights carry each glyph's
      /// bearing and ascent. Spacing values are divided by bn here and the total is multiplied by
      /// bn again when moving the text position.
      /// </summary>
      protected void LayoutVerticalGlyphs(PdfGraphicsRenderer renderer, PdfArray array)
      {
        float bn = renderer.d.bn;
        float num1 = (float) -renderer.d.CharSpacing / bn;
        float num2 = (float) renderer.d.WordSpacing / bn;
        int position;
        // Adjustments before the first string are applied by the renderer, which returns the array
        // position where glyph reading starts.
        renderer.ApplyVerticalAdjustments(array, out position);
        // Buffers are sized to the total code count up front because the loop writes by index
        // without further growth checks.
        int count = Font.FontRenderer.CountCodes(array, position);
        this.EnsureCapacity(count);
        int index = 0;
        float num3 = 0.0f;
        for (; position < array.Count; ++position)
        {
          PdfString str;
          if (((IPdfArray) array).TryGet<PdfString>(position, out str, false))
          {
            int offset = 0;
            Font.GlyphInfo2 glyph;
            while (this.Owner.TryReadGlyph(str, ref offset, out glyph))
            {
              this.glyphIds[index] = glyph.CharIndex;
              float num4 = -glyph.Height + num1;
              if (glyph.IsWordSpace)
                num4 += num2;
              this.advances[index] = num4;
              this.unicodes[index] = glyph.Unicode;
              this.offsets[index] = glyph.Bearing;
              this.heights[index] = glyph.Ascent;
              num3 += num4;
              ++index;
            }
          }
          else
          {
            float adjustment;
            // A number in the array adjusts the advance of the glyph just written, here by adding
            // adjustment/1000, e.g. 250 adds 0.25; the running total is updated so the final text
            // move matches.
            if (((IPdfArray) array).TryGetFloat(position, out adjustment, true))
            {
              float num4 = adjustment / 1000f;
              this.advances[index - 1] += num4;
              num3 += num4;
            }
          }
        }
        // Invisible text is not drawn, but the text position is still moved by the full advance.
        if (renderer.d.bs != TextRenderingMode.Invisible)
          renderer.DrawGlyph(this, index);
        renderer.MoveTextY(-num3 * bn);
      }

      /// <summary>
      /// Horizontal layout: advance equals glyph width plus character spacing, plus word spacing
      /// for word-space glyphs; e.g. width 0.5, CharSpacing 1 and bn 10 give 0.6.
      /// </summary>
      protected void LayoutHorizontalGlyphs(PdfGraphicsRenderer renderer, PdfArray array)
      {
        float bn = renderer.d.bn;
        float num1 = renderer.d.CharSpacing / bn;
        float num2 = (float) renderer.d.WordSpacing / bn;
        int position;
        renderer.ApplyHorizontalAdjustments(array, out position);
        int count = Font.FontRenderer.CountCodes(array, position);
        this.EnsureCapacity(count);
        int index = 0;
        float num3 = 0.0f;
        for (; position < array.Count; ++position)
        {
          PdfString str;
          if (((IPdfArray) array).TryGet<PdfString>(position, out str, false))
          {
            int offset = 0;
            Font.GlyphInfo2 glyph;
            while (this.Owner.TryReadGlyph(str, ref offset, out glyph))
            {
              this.glyphIds[index] = glyph.CharIndex;
              float num4 = glyph.Width + num1;
              if (glyph.IsWordSpace)
                num4 += num2;
              this.advances[index] = num4;
              this.unicodes[index] = glyph.Unicode;
              num3 += num4;
              ++index;
            }
          }
          else
          {
            float adjustment;
            if (((IPdfArray) array).TryGetFloat(position, out adjustment, true))
            {
              // Numbers are subtracted here, opposite to vertical layout: an adjustment of 100
              // shrinks the previous advance by 0.1.
              float num4 = -adjustment / 1000f;
              this.advances[index - 1] += num4;
              num3 += num4;
            }
          }
        }
        if (renderer.d.bs != TextRenderingMode.Invisible)
          renderer.DrawGlyph(this, index);
        // The total advance is scaled back by bn and by horizontal scaling as a percentage, e.g.
        // total 2.0, bn 10 and scaling 100 move the text position by 20.
        renderer.MoveTextX(num3 * bn * renderer.d.HorizontalScaling / 100f);
      }
    }

    private protected partial class FallbackGlyphRenderer : FontType0.GlyphRendererBase
    {
      /// <summary>
      /// Substitute font used to draw glyphs; glyph ids in the buffers index into its tables, not
      /// into the PDF font's CIDs.
      /// </summary>
      public readonly GrapeCity.Documents.Text.Font SourceFont;
      private FontTables fontTables;

      protected override RectangleF ComputeBounds()
      {
        return Font.FontRenderer.GetGlyphTableBounds(this.fontTables.GlyfDrawData, this.SourceFont.UnitsPerEm);
      }

      /// <summary>
      /// Chooses a glyph in the substitute font. Without Unicode, the raw code is used as a glyph
      /// index if the glyf table has that glyph, otherwise the space glyph. With exactly one code
      /// point the font's character map is used, and a tab with no glyph maps to space; text of
      /// several code points gets glyph 0.
      /// </summary>
      protected override Font.GlyphInfo2 CreateGlyph(uint code, int codeLength)
      {
        Font.GlyphInfo2 glyph = base.CreateGlyph(code, codeLength);
        if (string.IsNullOrEmpty(glyph.Unicode))
        {
          if (this.fontTables.GlyfDrawData != null && (long) code < (long) this.fontTables.GlyfDrawData.Glyphs.Length && this.fontTables.GlyfDrawData.Glyphs[(int) code] != null)
            glyph.CharIndex = (ushort) code;
          else
            glyph.CharIndex = this.fontTables.MapChar(32);
        }
        else
        {
          int[] codePoints = BitFlags.ToCodePoints(glyph.Unicode);
          if (codePoints != null && codePoints.Length == 1)
          {
            glyph.CharIndex = this.fontTables.MapChar(codePoints[0]);
            if (codePoints[0] == 9 && (int) glyph.CharIndex == 0)
              glyph.CharIndex = this.fontTables.MapChar(32);
          }
          else
            glyph.CharIndex = (ushort) 0;
        }
        // Scale and Rise are the substitute glyph's width and height in em units, e.g. a width of
        // 1024 in a 2048-unit font gives 0.5.
        glyph.Scale = (float) this.fontTables.GetGlyphWidth((int) glyph.CharIndex) / (float) this.SourceFont.UnitsPerEm;
        glyph.Rise = (float) this.fontTables.GetGlyphHeight((int) glyph.CharIndex) / (float) this.SourceFont.UnitsPerEm;
        // Bounds are stretched by the ratio of the PDF width to the substitute glyph width, so the
        // drawn glyph fits the advance the PDF specifies.
        glyph.GlyphBounds = Font.FontRenderer.GetGlyphBounds(this.fontTables.GlyfDrawData, glyph.CharIndex, this.SourceFont.UnitsPerEm, glyph.Width / glyph.Scale);
        return glyph;
      }

      public override string GetDescription()
      {
        return "FontType0.FallbackFontRender. FontFamilyName=[" + this.SourceFont.FontFamilyName + "] " + (this.Owner.IsVertical ? "V" : "H");
      }

      /// <summary>
      /// Vertical drawing also needs offsets and heights; horizontal drawing only needs ids,
      /// advances and text.
      /// </summary>
      public override void Draw(GcGraphics graphics, int count, Color color, Matrix3x2 transform)
      {
        if (this.Owner.IsVertical)
          graphics.DrawVertGlyphs(this.SourceFont, this.glyphIds, this.advances, this.offsets, this.heights, this.unicodes, count, color, transform);
        else
          graphics.DrawGlyphs(this.SourceFont, this.glyphIds, this.advances, this.unicodes, count, color, transform);
      }

      public override void DrawPath(IPath path, int count)
      {
        if (this.Owner.IsVertical)
          GlyphsRenderer.BuildVertGlyphsPath(path, this.SourceFont, this.glyphIds, this.advances, this.offsets, this.heights, count);
        else
          GlyphsRenderer.BuildGlyphsPath(path, this.SourceFont, this.glyphIds, this.advances, count);
      }

      public override void ApplyPositioning(PdfGraphicsRenderer renderer, PdfArray array)
      {
        if (this.Owner.IsVertical)
          this.LayoutVerticalGlyphs(renderer, array);
        else
          this.LayoutHorizontalGlyphs(renderer, array);
      }

      /// <summary>
      /// Always true for this renderer, whichever writing direction the owner uses.
      /// </summary>
      public override bool UsesVerticalMetrics => true;
    }

    private protected abstract partial class EmbeddedTrueTypeRendererBase : FontType0.GlyphRendererBase
    {
      /// <summary>
      /// Font built from the embedded data; its UnitsPerEm scales widths, heights and bounds.
      /// </summary>
      public readonly GrapeCity.Documents.Text.Font SourceFont;
      protected FontTables fontTables;

      /// <summary>
      /// Bounds come from glyf outlines when present, else from CFF data, else an empty rectangle.
      /// </summary>
      protected override RectangleF ComputeBounds()
      {
        if (this.fontTables.GlyfDrawData != null)
          return Font.FontRenderer.GetGlyphTableBounds(this.fontTables.GlyfDrawData, this.SourceFont.UnitsPerEm);
        return this.fontTables.CompactFontData != null ? Font.FontRenderer.GetCffBounds(this.fontTables.CompactFontData) : RectangleF.Empty;
      }

      /// <summary>
      /// For a CIDFontType2 descendant with a CidToGidMap, the CID goes through that map; in all
      /// other cases the CID is used as the glyph id directly.
      /// </summary>
      protected ushort GetGlyphId(Font.GlyphInfo2 glyph)
      {
        if (!(((FontType0) this.Owner).DescendantFont is CIDFontType2 descendantFont))
          return (ushort) glyph.GlyphIndex;
        CidGlyphMap glyphMap = descendantFont.CidToGidMap;
        return glyphMap != null ? glyphMap.GetGlyphId(glyph.GlyphIndex) : (ushort) glyph.GlyphIndex;
      }

      /// <summary>
      /// Glyph bounds use a width factor of 1 because glyphs here come from the embedded font
      /// itself and need no stretching.
      /// </summary>
      protected override Font.GlyphInfo2 CreateGlyph(uint code, int codeLength)
      {
        Font.GlyphInfo2 glyph = base.CreateGlyph(code, codeLength);
        glyph.CharIndex = this.GetGlyphId(glyph);
        glyph.Scale = (float) this.fontTables.GetGlyphWidth((int) glyph.CharIndex) / (float) this.SourceFont.UnitsPerEm;
        glyph.Rise = (float) this.fontTables.GetGlyphHeight((int) glyph.CharIndex) / (float) this.SourceFont.UnitsPerEm;
        if (this.fontTables.GlyfDrawData != null)
          glyph.GlyphBounds = Font.FontRenderer.GetGlyphBounds(this.fontTables.GlyfDrawData, glyph.CharIndex, this.SourceFont.UnitsPerEm, 1f);
        else
          glyph.GlyphBounds = this.fontTables.CompactFontData == null ? RectangleF.Empty : Font.FontRenderer.GetCffGlyphBounds(this.fontTables.CompactFontData, glyph.CharIndex);
        return glyph;
      }

      /// <summary>
      /// Ascent and descent are in thousandths and divided by 1000, while average width is in font
      /// units and divided by UnitsPerEm, so all three end up in em units.
      /// </summary>
      public override void GetMetrics(out float ascent, out float descent, out float avgWidth)
      {
        ascent = (float) this.SourceFont.AscentPdf / 1000f;
        descent = (float) this.SourceFont.DescentPdf / 1000f;
        avgWidth = (float) this.SourceFont.AvgCharWidth / (float) this.SourceFont.UnitsPerEm;
      }
    }

    /// <summary>
    /// Vertical-writing variant that always uses the vertical drawing, path and layout routines.
    /// </summary>
    private protected class EmbeddedTrueTypeVerticalRenderer : FontType0.EmbeddedTrueTypeRendererBase
    {
      public EmbeddedTrueTypeVerticalRenderer(Font owner, GrapeCity.Documents.Text.Font font, FontTables tables)
        : base(owner, font, tables)
      {
      }

      public override string GetDescription() => "FontType0.EmbeddedTrueTypeFontRendererV. FontFamilyName=[" + this.SourceFont.FontFamilyName + "] V";

      public override void Draw(GcGraphics graphics, int count, Color color, Matrix3x2 transform) => graphics.DrawVertGlyphs(this.SourceFont, this.glyphIds, this.advances, this.offsets, this.heights, this.unicodes, count, color, transform);

      public override void DrawPath(IPath path, int count) => GlyphsRenderer.BuildVertGlyphsPath(path, this.SourceFont, this.glyphIds, this.advances, this.offsets, this.heights, count);

      public override void ApplyPositioning(PdfGraphicsRenderer renderer, PdfArray array) => this.LayoutVerticalGlyphs(renderer, array);
    }

    /// <summary>
    /// Horizontal-writing variant that always uses the horizontal drawing, path and layout
    /// routines.
    /// </summary>
    private protected class EmbeddedTrueTypeHorizontalRenderer : FontType0.EmbeddedTrueTypeRendererBase
    {
      public EmbeddedTrueTypeHorizontalRenderer(Font owner, GrapeCity.Documents.Text.Font font, FontTables tables)
        : base(owner, font, tables)
      {
      }

      public override string GetDescription() => "FontType0.EmbeddedTrueTypeFontRendererH. FontFamilyName=[" + this.SourceFont.FontFamilyName + "] H";

      public override void Draw(GcGraphics graphics, int count, Color color, Matrix3x2 transform) => graphics.DrawGlyphs(this.SourceFont, this.glyphIds, this.advances, this.unicodes, count, color, transform);

      public override void DrawPath(IPath path, int count) => GlyphsRenderer.BuildGlyphsPath(path, this.SourceFont, this.glyphIds, this.advances, count);

      public override void ApplyPositioning(PdfGraphicsRenderer renderer, PdfArray array) => this.LayoutHorizontalGlyphs(renderer, array);
    }

    /// <summary>
    /// Base for renderers that draw directly from an embedded CFF table rather than from a font
    /// object.
    /// </summary>
    private protected abstract class EmbeddedCffRendererBase : FontType0.GlyphRendererBase
    {
      public readonly CffTable cffTable;

      public EmbeddedCffRendererBase(Font owner, CffTable table)
        : base(owner)
      {
        this.cffTable = table;
      }

      protected override RectangleF ComputeBounds() => Font.FontRenderer.GetCffBounds(this.cffTable);

      /// <summary>
      /// A CID-keyed CFF table maps the CID to a glyph id through TryGetGID, whose out value is
      /// returned without checking the result; otherwise the CID is used as the glyph id.
      /// </summary>
      protected ushort GetGlyphId(Font.GlyphInfo2 glyph)
      {
        if (this.cffTable.IsCIDFont)
        {
          ushort gid;
          this.cffTable.TryGetGID((ushort) glyph.GlyphIndex, out gid);
          return gid;
        }
        return (ushort) glyph.GlyphIndex;
      }

      protected override Font.GlyphInfo2 CreateGlyph(uint code, int codeLength)
      {
        Font.GlyphInfo2 glyph = base.CreateGlyph(code, codeLength);
        glyph.CharIndex = this.GetGlyphId(glyph);
        // Scale and Rise are set to zero rather than derived from font tables as the TrueType
        // renderers do.
        glyph.Scale = 0.0f;
        glyph.Rise = 0.0f;
        glyph.GlyphBounds = Font.FontRenderer.GetCffGlyphBounds(this.cffTable, glyph.CharIndex);
        return glyph;
      }
    }

    /// <summary>
    /// Vertical CFF variant; draws and builds paths from the CFF table with per-glyph offsets and
    /// heights.
    /// </summary>
    private protected class EmbeddedCffVerticalRenderer : FontType0.EmbeddedCffRendererBase
    {
      public EmbeddedCffVerticalRenderer(Font owner, CffTable table)
        : base(owner, table)
      {
      }

      public override string GetDescription() => "FontType0.EmbeddedCffTableRendererV. FontName=[" + this.cffTable.FontName + "] V";

      public override void Draw(GcGraphics graphics, int count, Color color, Matrix3x2 transform) => graphics.DrawVertGlyphs(this.cffTable, this.glyphIds, this.advances, this.offsets, this.heights, this.unicodes, count, color, transform);

      public override void DrawPath(IPath path, int count) => GlyphsRenderer.BuildVertGlyphsPath(path, this.cffTable, this.glyphIds, this.advances, this.offsets, this.heights, count);

      public override void ApplyPositioning(PdfGraphicsRenderer renderer, PdfArray array) => this.LayoutVerticalGlyphs(renderer, array);
    }

    /// <summary>
    /// Horizontal CFF variant; draws and builds paths from the CFF table using advances only.
    /// </summary>
    private protected class EmbeddedCffHorizontalRenderer : FontType0.EmbeddedCffRendererBase
    {
      public EmbeddedCffHorizontalRenderer(Font owner, CffTable table)
        : base(owner, table)
      {
      }

      public override string GetDescription() => "FontType0.EmbeddedCffTableRendererH. FontName=[" + this.cffTable.FontName + "] H";

      public override void Draw(GcGraphics graphics, int count, Color color, Matrix3x2 transform) => graphics.DrawGlyphs(this.cffTable, this.glyphIds, this.advances, this.unicodes, count, color, transform);

      public override void DrawPath(IPath path, int count) => GlyphsRenderer.BuildGlyphsPath(path, this.cffTable, this.glyphIds, this.advances, count);

      public override void ApplyPositioning(PdfGraphicsRenderer renderer, PdfArray array) => this.LayoutHorizontalGlyphs(renderer, array);
    }
  }
}
