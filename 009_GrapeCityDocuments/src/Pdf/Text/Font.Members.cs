using System.Collections.Generic;
using System.Drawing;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Pdf.Text
{
  public abstract partial class Font
  {
    /// <summary>Gets or sets the embedded font program (of the font's descriptor).</summary>
    internal abstract ContentStreamSet UnderlyingFontData { get; set; }

    /// <summary>The embedded font program (the same as <see cref="UnderlyingFontData"/>).</summary>
    internal ContentStreamSet f
    {
      get => UnderlyingFontData;
      set => UnderlyingFontData = value;
    }

    /// <summary>Lays out the glyphs of a text array (the same as <see cref="Layout"/>).</summary>
    internal TextLayout2 k(ContentProcessor rd, PdfArray args, bool incTextLength) => Layout(rd, args, incTextLength);

    internal abstract partial class FontRenderer
    {
      /// <summary>The glyphs read so far, by PDF code (the same as <see cref="Glyphs"/>).</summary>
      public Dictionary<uint, GlyphInfo2> k => Glyphs;

      /// <summary>
      /// The bounds of all the glyphs of a TrueType glyph table, in ems (the rectangle's Y is its
      /// top, y growing upward as in font space); empty for a font without outlines.
      /// </summary>
      protected static RectangleF GetGlyphTableBounds(GlyfTable glyf, int unitsPerEm)
      {
        if (glyf == null)
          return RectangleF.Empty;
        float left = float.MaxValue, right = float.MinValue, bottom = float.MaxValue, top = float.MinValue;
        bool hasGlyphs = false;
        foreach (var g in glyf.Glyphs)
        {
          if (g == null)
            continue;
          hasGlyphs = true;
          left = System.Math.Min(left, g.XMin);
          right = System.Math.Max(right, g.XMax);
          bottom = System.Math.Min(bottom, g.YMin);
          top = System.Math.Max(top, g.YMax);
        }
        if (!hasGlyphs)
          return RectangleF.Empty;
        float scale = 1f / unitsPerEm;
        return new RectangleF(left * scale, top * scale, (right - left) * scale, (top - bottom) * scale);
      }

      /// <summary>
      /// The bounds of a glyph of a TrueType glyph table, in ems, stretched horizontally by
      /// scaleX; empty for a glyph without outline.
      /// </summary>
      protected static RectangleF GetGlyphBounds(GlyfTable glyf, ushort glyphId, int unitsPerEm, float scaleX)
      {
        if (glyf == null || glyphId >= glyf.Glyphs.Length || glyf.Glyphs[glyphId] == null)
          return RectangleF.Empty;
        var g = glyf.Glyphs[glyphId];
        float scale = 1f / unitsPerEm;
        return new RectangleF(g.XMin * scale * scaleX, g.YMax * scale, (g.XMax - g.XMin) * scale * scaleX, (g.YMax - g.YMin) * scale);
      }
    }
  }

}
