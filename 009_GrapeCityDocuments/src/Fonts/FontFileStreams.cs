using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Fonts
{
  /// <summary>
  /// A font program stream (FontFile, FontFile2 or FontFile3 of a font descriptor). d is the
  /// kind of program: Type1, TrueType, or a compact font (CIDFontType0C, Type1C, OpenType),
  /// which FontFile3 names in its Subtype.
  /// </summary>
  internal class ContentStreamSet : PdfDictWrapper
  {
    private PdfName kind;

    internal ContentStreamSet(IPdfDict stream) : base(stream)
    {
    }

    /// <summary>The kind of font program.</summary>
    public PdfName Kind
    {
      get => kind;
      set
      {
        kind = value;
        // Only FontFile3 programs carry their kind in the stream.
        m_PdfObject.Set(PdfName.Std.Subtype, IsCompact(value) ? value : null);
      }
    }

    private static bool IsCompact(PdfName kind) => kind != null && kind != PdfName.Std.Type1 && kind != PdfName.Std.TrueType;

    /// <summary>The font descriptor key the program stands under.</summary>
    public PdfName DescriptorKey => kind == PdfName.Std.Type1 ? PdfName.Std.FontFile : kind == PdfName.Std.TrueType ? PdfName.Std.FontFile2 : PdfName.Std.FontFile3;
  }

  /// <summary>
  /// A font program embedded from data in memory; Length1, Length2 and Length3 give those
  /// entries (the parts of a Type 1 program, or the length of a TrueType one).
  /// </summary>
  internal sealed class EmbeddedFontFile : ContentStreamSet
  {
    public EmbeddedFontFile(FontDataSource source) : base(source)
    {
    }

    public int? Length1
    {
      get => m_PdfObject.TryGetInt(PdfName.Std.Length1, out int v) ? v : (int?) null;
      set => m_PdfObject.Set(PdfName.Std.Length1, value.HasValue ? PdfNumber.GetOrCreate(value.Value) : null);
    }

    public int? Length2
    {
      get => m_PdfObject.TryGetInt(PdfName.Std.Length2, out int v) ? v : (int?) null;
      set => m_PdfObject.Set(PdfName.Std.Length2, value.HasValue ? PdfNumber.GetOrCreate(value.Value) : null);
    }

    public int? Length3
    {
      get => m_PdfObject.TryGetInt(PdfName.Std.Length3, out int v) ? v : (int?) null;
      set => m_PdfObject.Set(PdfName.Std.Length3, value.HasValue ? PdfNumber.GetOrCreate(value.Value) : null);
    }
  }

  /// <summary>
  /// A stream of one bit per glyph (the CIDSet of a font descriptor): the bit of a glyph id is
  /// set when the embedded program holds the glyph; the high bit of the first byte is glyph 0.
  /// </summary>
  internal sealed class GlyphTable : PdfDictWrapper
  {
    public GlyphTable(FontDataSource source) : base(source)
    {
    }

    internal sealed class GlyphTableBuilder
    {
      /// <summary>The bits, glyph 0 in the high bit of the first byte.</summary>
      public readonly byte[] Bits;

      public GlyphTableBuilder(int glyphCount)
      {
        Bits = new byte[(glyphCount + 7) / 8];
      }

      /// <summary>Sets or clears the bit of a glyph.</summary>
      public void SetBit(int glyphId, bool value)
      {
        int index = glyphId >> 3;
        if (index < 0 || index >= Bits.Length)
          return;
        byte mask = (byte) (0x80 >> (glyphId & 7));
        if (value)
          Bits[index] |= mask;
        else
          Bits[index] &= (byte) ~mask;
      }
    }
  }
}
