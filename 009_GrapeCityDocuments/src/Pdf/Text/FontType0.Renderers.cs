using System;
using System.Drawing;
using System.IO;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Pdf.Text
{
  public partial class FontType0
  {
    /// <summary>
    /// The renderer of the font: its embedded program when it has one (TrueType or OpenType
    /// outlines through a font, bare CFF through its table), else the font of the machine that
    /// best matches it (or Helvetica), drawn by Unicode.
    /// </summary>
    private protected override FontRenderer CreateRenderer(EldeRaDocument doc)
    {
      bool vertical = this.IsVertical;
      var descriptor = DescendantFont?.Descriptor;
      byte[] program = descriptor != null && descriptor.HasFontProgram ? descriptor.ReadProgram() : null;
      if (program != null && program.Length > 4)
      {
        GrapeCity.Documents.Text.Font font = null;
        try
        {
          font = GrapeCity.Documents.Text.Font.FromArray(program);
        }
        catch (Exception)
        {
          font = null;
        }
        if (font != null)
        {
          FontTables tables = font.CreateFontTables(TableTag.GlyfDraw, TableTag.CFF, TableTag.hhea, TableTag.hmtx, TableTag.vhea, TableTag.vmtx);
          if (vertical)
            return new EmbeddedTrueTypeVerticalRenderer(this, font, tables);
          return new EmbeddedTrueTypeHorizontalRenderer(this, font, tables);
        }
        CffTable cff = FontType0.ReadCff(program);
        if (cff != null)
        {
          if (vertical)
            return new EmbeddedCffVerticalRenderer(this, cff);
          return new EmbeddedCffHorizontalRenderer(this, cff);
        }
      }
      GrapeCity.Documents.Text.Font fallback = doc == null ? null : ResolveNativeFont(doc, false, true);
      return new FallbackGlyphRenderer(this, fallback ?? StandardFonts.Helvetica);
    }

    /// <summary>A bare CFF font program (FontFile3 of Subtype CIDFontType0C), or null when it is not one.</summary>
    private static unsafe CffTable ReadCff(byte[] data)
    {
      // A CFF starts with its header: major version 1, then the header size.
      if (data[0] != 1 || data[2] < 4)
        return null;
      try
      {
        fixed (byte* p = data)
          return new CffTable(p);
      }
      catch (Exception)
      {
        return null;
      }
    }

    private protected partial class FallbackGlyphRenderer
    {
      public FallbackGlyphRenderer(Font owner, GrapeCity.Documents.Text.Font font)
        : base(owner)
      {
        this.SourceFont = font;
        this.fontTables = font.CreateFontTables(TableTag.cmap, TableTag.GlyfDraw, TableTag.hhea, TableTag.hmtx, TableTag.vhea, TableTag.vmtx);
      }
    }

    private protected abstract partial class EmbeddedTrueTypeRendererBase
    {
      protected EmbeddedTrueTypeRendererBase(Font owner, GrapeCity.Documents.Text.Font font, FontTables tables)
        : base(owner)
      {
        this.SourceFont = font;
        this.fontTables = tables;
      }
    }
  }
}
