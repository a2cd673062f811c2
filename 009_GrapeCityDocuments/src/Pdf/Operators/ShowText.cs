/*
 * Wraps the PDF text-showing operators (Tj, ', " and TJ) around a glyph run and the graphics
 * context captured with them. ShowTextBase does the shared work: it describes the font state,
 * measures the displacement of a span of glyphs, computes bounds, and compares two operators glyph
 * by glyph. The subclasses differ only in their operands. They hold a single PdfString, two
 * spacing numbers plus a string, or a positioning array, and they decide how those operands are
 * written and turned into a PdfArray.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;
using System.Text;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Fonts;
using Font = GrapeCity.Documents.Pdf.Text.Font;

namespace GrapeCity.Documents.Pdf.Operators
{
  /// <summary>
  /// Base class for Show Text operator
  /// </summary>
  public abstract class ShowTextBase : OperatorBase, IVisualOperator
  {
    /// <summary>
    /// Gets or sets the glyph run of the shown text.
    /// </summary>
    internal Font.TextLayout2 GlyphRun;

    /// <summary>
    /// Graphics context read by DescribeState, MeasureSpan and GetGlyphBounds; when it is null,
    /// MeasureSpan returns zeros and GetGlyphBounds returns null.
    /// </summary>
    internal ContentProcessor.GraphicsContext TextState;

    internal ShowTextBase(Font.TextLayout2 tb, ContentProcessor.GraphicsContext ep)
    {
      GlyphRun = tb;
      TextState = ep;
    }

    /// <summary>
    /// String operators wrap their single string in a new one-element array, while TJ returns its
    /// stored operand array itself.
    /// </summary>
    internal abstract PdfArray ToPdfArray();

    /// <summary>
    /// Builds one line of the form FontResourceName=[..] Size=[..] PdfObject=[..] Renderer=[..].
    /// Any missing context, font, size or renderer is printed as "null" rather than throwing.
    /// </summary>
    internal string DescribeState()
    {
      var sb = new StringBuilder();

      PdfName fr = null;
      float? fs = null;
      Font pdfFont = null;

      if (TextState != null)
      {
        fr = TextState.FontName;
        fs = TextState.bn;
        pdfFont = TextState.bl;
      }

      Font.FontRenderer renderer = null;
      if (GlyphRun != null && GlyphRun.Renderer != null)
      {
        renderer = GlyphRun.Renderer;
      }

      sb.Append("FontResourceName=[");
      if (fr == null)
        sb.Append("null");
      else sb.Append(fr.ToString());
      sb.Append("]");

      sb.Append(" Size=[");
      if (fs != null)
        sb.Append(fs);
      else sb.Append("null");
      sb.Append("]");

      sb.Append(" PdfObject=[");
      if (pdfFont != null)
      {
        // An empty BaseFont prints as "BaseFont EMPTY", so it can be told apart from a missing
        // font object, which prints "null".
        sb.Append(string.IsNullOrEmpty(pdfFont.BaseFont) ? "BaseFont EMPTY" : pdfFont.BaseFont.ToString());
        sb.Append(" ");
        sb.Append(pdfFont.ObjID);
      }
      else sb.Append("null");
      sb.Append("]");

      sb.Append(" Renderer=[");
      // The renderer comes from the glyph run and may be null even when the font is set.
      if (renderer != null)
      {
        sb.Append(renderer.GetDescription());
      }
      else sb.Append("null");
      sb.Append("]");

      return sb.ToString();
    }

    /// <summary>
    /// Sums Advance over glyphs i through i+u-1, counting those glyphs and the ones flagged
    /// IsWordSpace, then hands the totals to the context. For example, i=2 and u=3 with advances
    /// 500, 250 and 500, one of them a word space, gives cn=1250, ch=3 and ug=1.
    /// </summary>
    internal void MeasureSpan(int i, int u, out float fy, out float fz)
    {
      fy = 0;
      fz = 0;

      // A null or empty run, or a null graphics state, leaves both outputs at 0. Otherwise i and u
      // must fall inside the run: u glyphs starting at glyph i.
      if (GlyphRun == null || (GlyphRun.Count <= 0) || TextState == null)
        return;

      int ch = 0;
      int ug = 0;
      int count = i + u;
      float cn = 0;
      for (int iq = i; iq < count; iq++)
      {
        var tj = GlyphRun[iq];
        cn += tj.Advance;
        if (tj.Glyph != null && tj.Glyph.IsWordSpace)
          ug++;
        ch++;
      }

      // Only one output is set: vertical layouts fill fz through VerticalDisplacement, and all
      // other runs fill fy through HorizontalDisplacement; the other output stays 0.
      if (IsType3Font())
      {
        fz = TextState.VerticalDisplacement(cn, ch, ug);
      }
      else
      {
        fy = TextState.HorizontalDisplacement(cn, ch, ug);
      }
    }

    /// <summary>
    /// Returns true only when the glyph run is a Font.VerticalLayout.
    /// </summary>
    internal bool IsType3Font()
    {
      if (GlyphRun is Font.VerticalLayout)
        return true;
      return false;
    }

    /// <inheritdoc />
    public RectangleF? GetBounds()
    {
      // Flattens the quadrilateral to a rectangle with ToRect; a null run yields null.
      GetBoundsEx(out var bounds);
      if (bounds != null) return bounds.Value.ToRect();
      return null;
    }

    /// <summary>
    /// Gets the bounding quadrilateral of the shown text.
    /// </summary>
    /// <param name="bounds">The bounding quadrilateral, or <see langword="null"/> if there is no text.</param>
    public void GetBoundsEx(out Quadrilateral? bounds)
    {
      if (GlyphRun == null)
      {
        bounds = null;
        return;
      }

      bounds = GlyphRun.GetQuad();
    }

    /// <inheritdoc />
    public override bool IsSame(OperatorBase other)
    {
      if (!base.IsSame(other))
        return false;

      // Two null runs count as the same. Otherwise the runs need equal counts, and at each
      // position either both glyphs have the same Code, or both glyphs are null with advances
      // equal under FloatComparer. Advances of non-null glyphs are not compared.
      if (other is ShowTextBase stb)
      {
        if (GlyphRun == null && stb.GlyphRun == null)
          return true;
        if (GlyphRun != null && stb.GlyphRun != null)
        {
          if (GlyphRun.Count != stb.GlyphRun.Count)
            return false;
          for (int i = 0; i < GlyphRun.Count; i++)
          {
            var t1 = GlyphRun[i];
            var t2 = stb.GlyphRun[i];
            if (t1.Glyph != null && t2.Glyph != null)
            {
              if (t1.Glyph.Code != t2.Glyph.Code)
                return false;
            }
            else if (t1.Glyph == null && t2.Glyph == null)
            {
              if (!FloatComparer.AreEqual(t1.Advance, t2.Advance))
              {
                return false;
              }
            }
            else
            {
              return false;
            }
          }
          return true;
        }
      }

      return false;
    }

    /// <inheritdoc />
    public string GetText()
    {
      return GlyphRun?.GetText();
    }

    /// <summary>
    /// Holds one rectangle per glyph, in coordinates rotated by minus Rotation; Box spans the whole
    /// run.
    /// </summary>
    internal class GlyphRunBounds : List<RectangleF>
    {
      public float Rotation = 0;
      public RectangleF Box;

      public GlyphRunBounds()
      {
      }
    }

    /// <summary>
    /// Returns null for a missing run or context, the Clip rendering mode, a matrix DMatrix cannot
    /// decompose, or a zero scale on either axis.
    /// </summary>
    internal GlyphRunBounds GetGlyphBounds()
    {
      Font.TextLayout2 layout = GlyphRun;

      if (layout == null)
      {
        return null;
      }

      if (TextState == null || TextState.bs == TextRenderingMode.Clip)
      {
        return null;
      }

      System.Numerics.Matrix3x2 matrix = GlyphRun.Matrix;
      
      if (!DMatrix.TryCreate(matrix, out var dm))
      {
        return null;
      }

      if (dm.ScaleX == 0 || dm.ScaleY == 0)
      {
        return null;
      }

      // Absolute values keep glyph heights positive under mirrored matrices.
      float scaleX = Math.Abs(dm.ScaleX);
      float scaleY = Math.Abs(dm.ScaleY);

      bool t3 = layout is Font.VerticalLayout;
      float angle = dm.Rotation;

      // Brings a negative angle into the range 0 to 2π; for example, -π/2 becomes 3π/2.
      if (angle < 0)
        angle = (float)Math.PI * 2 + angle;

      // Vertical layouts add a quarter turn plus SkewX, and the sum is wrapped back below 2π.
      if (t3)
      {
        angle += ((float)Math.PI / 2) + dm.SkewX;
        if (angle > Math.PI * 2)
          angle -= (float)Math.PI * 2;
      }

      // Rotating by minus the text angle makes the run horizontal, so glyph widths become plain
      // differences in X.
      Matrix3x2 im = Matrix3x2.CreateRotation(-angle);

      // Top and bottom start at the float extremes, so the first glyph sets both.
      float top = float.MaxValue;
      float bottom = float.MinValue;

      var originTransformed = matrix.Transform(0, 0);
      var originRotated = im.Transform(originTransformed);
      float left = originRotated.X;
      float currentWidth = 0;

      var rv = new GlyphRunBounds();
      rv.Rotation = angle;
      rv.Box.X = originRotated.X;
      float[] widths = new float[layout.Count];

      for (int i = 0; i < layout.Count; i++)
      {
        var iar = layout[i];
        RectangleF runBboxUnits;
        if (iar.Glyph == null)
          runBboxUnits = RectangleF.Empty;
        else
          runBboxUnits = iar.Glyph.GlyphBounds;

        PointF runTransformed;
        float runY, runHeight;
        if (t3)
        {
          // In a vertical layout the advance runs along text-space y, so the glyph's end point is
          // transformed from (0, advance).
          runTransformed = im.Transform(matrix.Transform(0, iar.Advance + currentWidth));
          if (iar.Glyph == null)
          {
            runY = originRotated.Y;
          }
          else
          {
            // Y comes from the glyph's Bearing minus the right edge of its box, scaled by scaleX, since
            // the box lies on its side in this branch.
            runY = originRotated.Y + ((iar.Glyph.Bearing - runBboxUnits.Right) * scaleX);
          }
          runHeight = runBboxUnits.Width * scaleX;
        }
        else
        {
          // The glyph's end point lies at this glyph's Advance plus the width accumulated from
          // earlier glyphs.
          runTransformed = im.Transform(matrix.Transform(iar.Advance + currentWidth, 0));

          runY = originRotated.Y - (runBboxUnits.Top * scaleY);
          runHeight = runBboxUnits.Height * scaleY;
        }

        // Offset is added only to the running total, so it shifts the following glyphs but not
        // this glyph's end point.
        currentWidth += iar.Advance + iar.Offset;
        // Each width is the rotated X distance from the previous end point, starting at the
        // origin.
        widths[i] = runTransformed.X - left;
        left = runTransformed.X;

        top = Math.Min(top, runY);
        bottom = Math.Max(bottom, runY + runHeight);
      }

      // An empty run yields a box of zero height at the rotated origin.
      if (layout.Count == 0)
      {
        top = originRotated.Y;
        bottom = originRotated.Y;
      }

      rv.Box.Width = left - rv.Box.X;
      var totalHeight = bottom - top;
      // Pads the box by 10% of its height on both sides. For example, top 100 and bottom 112 give
      // a height of 12 and padding of 1.2, so Box.Y is 98.8 and Height is 14.4.
      var yPadding = totalHeight * 0.1f;
      rv.Box.Y = top - yPadding;
      rv.Box.Height = totalHeight + (yPadding * 2);

      // Lays the per-glyph rectangles back to back from Box.X, each sharing the box's Y and
      // Height.
      currentWidth = rv.Box.X;
      for (int i = 0; i < widths.Length; i++)
      {
        var wd = widths[i];
        rv.Add(new RectangleF(currentWidth, rv.Box.Y, wd, rv.Box.Height));
        currentWidth += wd;
      }

      return rv;
    }
  }

  /// <summary>
  /// Base class for Show Text with PdfString operands
  /// </summary>
  public abstract class ShowTextPdfString : ShowTextBase
  {
    /// <summary>
    /// Gets or sets show text string.
    /// </summary>
    public PdfString Text;

    internal ShowTextPdfString(Font.TextLayout2 tb, ContentProcessor.GraphicsContext ep, PdfString text) : base(tb, ep)
    {
      Text = text;
    }

    internal override PdfArray ToPdfArray()
    {
      return new PdfArray { Text };
    }

    internal override void WriteOperands(ContentWriter wr)
    {
      wr.WriteString(Text);
    }
  }

  /// <summary>
  /// Show Text operator
  /// </summary>
  public class ShowText : ShowTextPdfString
  {
    internal ShowText(Font.TextLayout2 tb, ContentProcessor.GraphicsContext ep, PdfString text) : base(tb, ep, text)
    {
    }

    /// <inheritdoc />
    public override string Name { get { return "Tj"; } }

    /// <inheritdoc />
    public override string Desc
    {
      get { return "Show text [" + (GlyphRun == null ? string.Empty : GlyphRun.GetText()) + "] [" + DescribeState() + "]"; }
    }
  }

  /// <summary>
  /// Show Text1 operator
  /// </summary>
  public class ShowText1 : ShowTextPdfString
  {
    internal ShowText1(Font.TextLayout2 tb, ContentProcessor.GraphicsContext ep, PdfString text) : base(tb, ep, text)
    {
    }

    /// <inheritdoc />
    public override string Name { get { return @"'"; } }

    /// <inheritdoc />
    public override string Desc
    {
      get { return "Move to the next line and show text [" + (GlyphRun == null ? string.Empty : GlyphRun.GetText()) + "] [" + DescribeState() + "]"; }
    }
  }

  /// <summary>
  /// Show Text2 operator
  /// </summary>
  public class ShowText2 : ShowTextPdfString
  {
    /// <summary>
    /// Written before the string in this order by WriteOperands, and compared exactly in IsSame.
    /// </summary>
    internal float WordSpacing = default;
    internal float CharSpacing = default;

    internal ShowText2(float wordSpace, float charSpace, Font.TextLayout2 tb, ContentProcessor.GraphicsContext ep, PdfString text) : base(tb, ep, text)
    {
      this.WordSpacing = wordSpace;
      this.CharSpacing = charSpace;
    }

    /// <inheritdoc />
    public override string Name { get { return "\""; } }

    /// <inheritdoc />
    public override string Desc
    {
      get { return "Move to the next line and show text [" + (GlyphRun == null ? string.Empty : GlyphRun.GetText()) + "] [" + DescribeState() + "]"; }
    }

    internal override void WriteOperands(ContentWriter wr)
    {
      wr.WriteFloat(WordSpacing);
      wr.WriteFloat(CharSpacing);
      wr.WriteString(Text);
    }

    /// <inheritdoc />
    public override bool IsSame(OperatorBase other)
    {
      // Adds exact float equality of both spacings to the glyph-by-glyph comparison done by the
      // base class.
      if (base.IsSame(other))
        if (other is ShowText2 st2)
          if (WordSpacing == st2.WordSpacing && CharSpacing == st2.CharSpacing)
            return true;
      return false;
    }
  }

  /// <summary>
  /// Show Text with Glyph Positioning operator
  /// </summary>
  public class ShowTextGlyphPositioning : ShowTextBase
  {
    /// <summary>
    /// Text and with Glyph Positioning
    /// </summary>
    public PdfArray Text;

    internal ShowTextGlyphPositioning(Font.TextLayout2 tb, ContentProcessor.GraphicsContext ep, PdfArray text) : base(tb, ep)
    {
      Text = text;
    }

    /// <summary>
    /// Returns the stored array, not a copy, so edits to the result change Text.
    /// </summary>
    internal override PdfArray ToPdfArray()
    {
      return Text;
    }

    /// <inheritdoc />
    public override string Name { get { return "TJ"; } }

    /// <inheritdoc />
    public override string Desc
    {
      get { return "Show text with glyph positioning [" + (GlyphRun == null ? string.Empty : GlyphRun.GetText()) + "] [" + DescribeState() + "]"; }
    }

    internal override void WriteOperands(ContentWriter wr)
    {
      wr.Write(Text);
    }
  }
}
