using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Text;
using GrapeCity.Documents.Pdf.Text.CMap;
using GrapeCity.Documents.Text;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace GrapeCity.Documents.Fonts
{
  /// <summary>
  /// A glyph of the font being embedded: its id, its advance in thousandths of an em (Width), and
  /// for vertical writing its vertical advance (VerticalAdvance, w1y), and the position vector (PositionX = vx, PositionY = vy).
  /// </summary>
  internal sealed class GlyphInfo2
  {
    public ushort GlyphId;
    public int Width;
    public float VerticalAdvance;
    public float PositionX;
    public float PositionY;
  }

  /// <summary>
  /// A glyph as it is shown with a PDF font: PackedCode holds the code length in its high byte and the
  /// code in the low bytes; Glyph is the glyph, PdfFont the PDF font the code belongs to.
  /// </summary>
  internal sealed class GlyphEntry
  {
    public uint PackedCode;
    public GlyphInfo2 Glyph;
    public GrapeCity.Documents.Pdf.Text.Font PdfFont;

    /// <summary>The code's length in bytes (1 or 2).</summary>
    public int CodeLength => (int) (this.PackedCode >> 24);

    /// <summary>The code.</summary>
    public uint Code => this.PackedCode & 0xFFFFFFU;

    /// <summary>Writes the code big-endian into buf from byteCount on, and moves byteCount past it.</summary>
    public void WriteCode(byte[] buf, ref int byteCount)
    {
      int length = this.CodeLength;
      uint code = this.Code;
      for (int i = length - 1; i >= 0; --i)
        buf[byteCount++] = (byte) (code >> (8 * i));
    }
  }

  /// <summary>
  /// The embedder of one font of the machine into a document: keeps the PDF font object it makes
  /// (GetFont), assigns PDF codes to the glyphs drawn (AddGlyph, GetGlyph), and fills the font
  /// descriptor, widths and font program before the document is written.
  /// </summary>
  internal abstract class FontBase
  {
    /// <summary>The CIDSystemInfo of ToUnicode CMaps: Adobe, UCS, 0.</summary>
    internal static readonly PdfDict UcsSystemInfo = new PdfDict(PdfName.Std.Registry, (IPdfObject) new PdfString("Adobe"), PdfName.Std.Ordering, (IPdfObject) new PdfString("UCS"), PdfName.Std.Supplement, (IPdfObject) PdfNumber.Std.V0);

    /// <summary>The handler of the font.</summary>
    internal readonly FontHandler Handler;

    /// <summary>The glyphs of the font used so far, by glyph id.</summary>
    internal readonly FontBase.GlyphCollection Glyphs = new FontBase.GlyphCollection();

    private FontTables tables;

    protected FontBase(FontHandler handler)
    {
      this.Handler = handler ?? throw new ArgumentNullException(nameof(handler));
    }

    /// <summary>The font of the machine.</summary>
    internal GrapeCity.Documents.Text.Font MachineFont => this.Handler.Font;

    /// <summary>The tables of the font (metrics, glyph names, character map).</summary>
    internal FontTables Tables
    {
      get
      {
        if (this.tables == null)
          this.tables = this.MachineFont.CreateFontTables(TableTag.hhea, TableTag.hmtx, TableTag.vhea, TableTag.vmtx, TableTag.post, TableTag.cmap, TableTag.CFF);
        return this.tables;
      }
    }

    /// <summary>The document the font is written into.</summary>
    internal EldeRaDocument Document => this.Handler.Document;

    public abstract GrapeCity.Documents.Pdf.Text.Font GetFont();

    public abstract bool OwnsFont(GrapeCity.Documents.Pdf.Text.Font font);

    public abstract GlyphEntry GetGlyph(ushort glyphId, bool vertical);

    public abstract GlyphEntry AddGlyph(ushort glyphId, string text, bool vertical);

    /// <summary>Sets the widths of the font object before it is written.</summary>
    public virtual void ApplyFontDescriptor()
    {
    }

    /// <summary>Sets the name and the font program of the descriptor before it is written.</summary>
    public virtual void UpdateFontDescriptor()
    {
    }

    /// <summary>Gets the entry of a glyph already given a code, or null.</summary>
    internal GlyphEntry ap(ushort glyphId, bool vertical) => this.GetGlyph(glyphId, vertical);

    /// <summary>Gives a glyph a code (text is what it shows, for ToUnicode).</summary>
    internal GlyphEntry aq(ushort glyphId, string text, bool vertical) => this.AddGlyph(glyphId, text, vertical);

    /// <summary>
    /// Builds the metrics of a glyph (in thousandths of an em) and adds it to the glyphs used.
    /// </summary>
    internal GlyphInfo2 CreateGlyphInfo(ushort glyphId)
    {
      GlyphInfo2 glyph;
      if (this.Glyphs.TryGetValue(glyphId, out glyph))
        return glyph;
      GrapeCity.Documents.Text.Font font = this.MachineFont;
      float scale = 1000f / font.UnitsPerEm;
      glyph = new GlyphInfo2();
      glyph.GlyphId = glyphId;
      glyph.Width = (int) Math.Round(this.Tables.GetGlyphWidth(glyphId) * scale);
      // Vertical metrics: the advance downward (negative w1y) and the position vector from the
      // horizontal origin to the vertical one (half the width, and the ascent or the glyph's
      // vertical origin when the font has one).
      float height = this.Tables.GetGlyphHeight(glyphId);
      glyph.VerticalAdvance = -(height > 0 ? height * scale : 1000f);
      glyph.PositionX = glyph.Width / 2f;
      short originY = this.Tables.GetGlyphVertOriginY(glyphId);
      glyph.PositionY = originY != 0 ? originY * scale : font.AscentPdf;
      this.Glyphs.Add(glyph);
      return glyph;
    }

    /// <summary>The ids of the glyphs used, with glyph 0 (.notdef), which a font program must keep.</summary>
    internal HashSet<ushort> UsedGlyphIds()
    {
      var ids = new HashSet<ushort> { 0 };
      foreach (GlyphInfo2 glyph in this.Glyphs)
        ids.Add(glyph.GlyphId);
      return ids;
    }

    /// <summary>
    /// The BaseFont name: the PostScript name (without spaces), after a six-letter subset tag
    /// when the font is embedded as a subset and withTag is true.
    /// </summary>
    internal string GetBaseFontName(bool withTag)
    {
      GrapeCity.Documents.Text.Font font = this.MachineFont;
      string name = font.PostScriptName;
      if (string.IsNullOrEmpty(name))
        name = font.FullFontName;
      if (string.IsNullOrEmpty(name))
        name = font.FontFamilyName ?? "Font";
      name = name.Replace(" ", string.Empty);
      FontEmbedMode mode = this.Handler.ResolvedEmbedMode;
      if (withTag && (mode == FontEmbedMode.EmbedSubset || mode == FontEmbedMode.EmbedSubsetNoForms) && !this.Handler.f())
        name = this.Handler.SubsetTag + "+" + name;
      return name;
    }

    /// <summary>The descriptor flags of a font.</summary>
    internal static FontDescriptorFlags GetDescriptorFlags(GrapeCity.Documents.Text.Font font)
    {
      FontDescriptorFlags flags = font.IsSymbolicFont ? FontDescriptorFlags.Symbolic : FontDescriptorFlags.Nonsymbolic;
      if (font.IsFixedPitch)
        flags |= FontDescriptorFlags.FixedPitch;
      if (font.IsSerifFont)
        flags |= FontDescriptorFlags.Serif;
      if (font.IsScriptFont)
        flags |= FontDescriptorFlags.Script;
      if (font.FontItalic)
        flags |= FontDescriptorFlags.Italic;
      return flags;
    }

    /// <summary>The glyphs used, by glyph id.</summary>
    internal sealed class GlyphCollection : IEnumerable<GlyphInfo2>
    {
      private readonly Dictionary<ushort, GlyphInfo2> glyphs = new Dictionary<ushort, GlyphInfo2>();

      public int Count => this.glyphs.Count;

      public bool TryGetValue(ushort glyphId, out GlyphInfo2 glyph) => this.glyphs.TryGetValue(glyphId, out glyph);

      public void Add(GlyphInfo2 glyph) => this.glyphs[glyph.GlyphId] = glyph;

      public IEnumerator<GlyphInfo2> GetEnumerator() => this.glyphs.Values.GetEnumerator();

      IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }

    /// <summary>The glyphs given codes in one PDF font, by glyph id.</summary>
    internal sealed class GlyphDictionary
    {
      private readonly Dictionary<ushort, GlyphEntry> entries = new Dictionary<ushort, GlyphEntry>();

      public int Count => this.entries.Count;

      public void Add(GlyphEntry entry) => this.entries[entry.Glyph.GlyphId] = entry;

      public bool TryGetValue(ushort glyphId, out GlyphEntry entry) => this.entries.TryGetValue(glyphId, out entry);
    }

    /// <summary>
    /// The ToUnicode CMap of a simple font: one-byte codes; Texts[code] = text sets a code's text.
    /// </summary>
    internal class CMapState : CMapTable
    {
      public readonly CodeTexts Texts;

      public CMapState()
      {
        this.CMapNameEntry = PdfName.Std.AdobeIdentityUCS;
        this.SystemInfoDict = FontBase.UcsSystemInfo;
        this.SystemInfoRegistry = "Adobe";
        this.SystemInfoOrdering = "UCS";
        this.CMapTypeEntry = new PdfNumber(2);
        this.Texts = new CodeTexts(this);
      }

      internal override DictSyntaxType SyntaxType => DictSyntaxType.Pdf;

      /// <summary>Sets the texts of one-byte codes.</summary>
      internal sealed class CodeTexts
      {
        private readonly CMapState owner;

        public CodeTexts(CMapState owner) => this.owner = owner;

        public string this[int code]
        {
          get => this.owner.Tables[0].TextByCode.TryGetValue((uint) code, out string text) ? text : null;
          set
          {
            if (string.IsNullOrEmpty(value))
              this.owner.Tables[0].TextByCode.Remove((uint) code);
            else
              this.owner.Tables[0].TextByCode[(uint) code] = value;
          }
        }
      }
    }

    /// <summary>A font program stream: the data the writer gives, of the kind subtype names.</summary>
    internal sealed class FontProgramSource : ContentStreamSet
    {
      public FontProgramSource(FontBase.FontProgramWriter writer, PdfName subtype)
        : base(new FontDataSource(writer))
      {
        this.Kind = subtype;
        // A TrueType program gives its length as Length1.
        if (subtype == PdfName.Std.TrueType)
          this.m_PdfObject.Set(PdfName.Std.Length1, new PdfNumber(writer.GetData().Length));
      }
    }

    /// <summary>Makes the data of a font program (whole or subset), once, when it is written.</summary>
    internal abstract class FontProgramWriter : StreamSource
    {
      protected readonly FontBase owner;
      private byte[] data;

      protected FontProgramWriter(FontBase owner) => this.owner = owner;

      public byte[] GetData() => this.data ?? (this.data = this.CreateData());

      protected abstract byte[] CreateData();

      public Stream OpenStream() => new MemoryStream(this.GetData(), false);
    }

    /// <summary>The whole compact font program (the font's CFF table).</summary>
    internal sealed class FullFontWriter : FontProgramWriter
    {
      public FullFontWriter(FontBase owner) : base(owner)
      {
      }

      protected override byte[] CreateData() => new FontWriter().WholeCffToArray(this.owner.MachineFont);
    }

    /// <summary>The whole TrueType program (a font of a collection written as a font file of its own).</summary>
    internal sealed class FullFontDataWriter : FontProgramWriter
    {
      public FullFontDataWriter(FontBase owner) : base(owner)
      {
      }

      protected override byte[] CreateData() => new FontWriter().WholeFontToArray(this.owner.MachineFont);
    }

    /// <summary>The compact font program of the glyphs used (glyph 0 always).</summary>
    internal sealed class SubsetFontWriter : FontProgramWriter
    {
      public SubsetFontWriter(FontBase owner) : base(owner)
      {
      }

      protected override byte[] CreateData() => new FontWriter().CffGlyphsToArray(this.owner.MachineFont, this.owner.UsedGlyphIds());
    }

    /// <summary>The TrueType program of the glyphs used (glyph 0 always), with the tables a PDF reader needs.</summary>
    internal sealed class SubsetFontDataWriter : FontProgramWriter
    {
      public SubsetFontDataWriter(FontBase owner) : base(owner)
      {
      }

      protected override byte[] CreateData() => new FontWriter().GlyphsToArray(this.owner.MachineFont, this.owner.UsedGlyphIds(), FontSubsetFlags.PdfRenderer);
    }
  }
}
