/*
 * Renders one line of laid-out text into the bitmap in two passes over its glyph runs. The first
 * pass rebuilds the caller-supplied strikethrough and underline span lists, merging neighbouring
 * decorated runs that share a line section and baseline into one span whose position and thickness
 * are length-weighted averages. The second pass draws each run: it settles the fill colour, brush,
 * stroke pen and colour-font mode, then renders glyphs through a bitmap glyph cache, hinted
 * outlines built in device space, or a plain glyph path. It also fills tab leaders and finally
 * draws decorations by walking the span lists in step with the run index. The glyph buffers are
 * reused across runs, and the renderer's transform is briefly swapped for hinted outlines.
 */
using System;
using System.Drawing;
using System.Numerics;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Jpeg2000;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Imaging
{
  public partial class BitmapRenderer
  {
    void DrawTextLine(TextLayout layout, float unitScale, TextLine line,
      float offsetX, float offsetY, RectangleF _clipRect,
      List<GcGraphics.DecorationSpan> strikeSpans, List<GcGraphics.DecorationSpan> underlineSpans)
    {
      GlyphMask[] glyphMasks = null;
      ushort[] glyphIndices = null;
      var codePointFlags = layout.CodePointFlags;
      int glyphBufferSize = 0;

      // The hint factor is 3 by default, 1 when aliased and 5 with slow antialiasing; it is passed
      // to the glyph cache and multiplied into the size requested for glyph contours.
      int outlineTextHint = 3;
      if (aliased)
        outlineTextHint = 1;
      else if (slowAntialiasing)
        outlineTextHint = 5;

      // These hold the span that the next decorated run may extend; they are reset to null
      // whenever a run breaks the chain.
      GcGraphics.DecorationSpan currSU = null, currhSU = null;
      strikeSpans.Clear();
      underlineSpans.Clear();
      LineSection prevLineSec = null;
      float prevBaselineOffset = 0;

      var runs = line.GlyphRuns;
      for (int i = 0; i < runs.Length; i++)
      {
        var run = runs[i];
        if (run.Length <= 0)
          continue;

        var tf = run.Format;
        // Runs failing this test break any open decoration chain and get no span, so a later
        // decorated run starts a fresh one.
        if (!tf.aa || run.p)
        {
          currSU = null;
          currhSU = null;
          continue;
        }

        var ft = tf.Font;
        var fto = run.FontUnitsToSize * unitScale;

        if (tf.Strikethrough)
        {
          // A new span starts when there is none open, when the run lies in a different line
          // section, or when its baseline differs from the previous run's by half a unit or more.
          if (currSU == null || run.LineSection != prevLineSec ||
              Math.Abs(run.BaselineOffset - prevBaselineOffset) >= 0.5f)
          {
            currSU = new GcGraphics.DecorationSpan()
            {
              a = i,
              b = i,
              c = ft.StrikethroughPosition * fto,
              d = ft.StrikethroughThickness * fto,
              e = run.Length,
            };
            strikeSpans.Add(currSU);
          }
          else
          {
            // add it to the previous, merging them
            var prevLen = currSU.e;
            var newLen = run.Length;
            // The merged position and thickness are length-weighted averages: a span of length 10
            // at position 2 joined by a run of length 30 at position 4 becomes (2*10 + 4*30)/40 =
            // 3.5 over length 40.
            var r = 1f / (prevLen + newLen);
            currSU.c = (currSU.c * prevLen + ft.StrikethroughPosition * fto * newLen) * r;
            currSU.d = (currSU.d * prevLen + ft.StrikethroughThickness * fto * newLen) * r;
            currSU.e = prevLen + newLen;
            // Field b records the last run index the span covers; the drawing pass relies on it to
            // find each run's span.
            currSU.b = i;
          }
        }
        else
          currSU = null;

        if (tf.UnderlineOrDoubleUnderline)
        {
          if (currhSU == null || run.LineSection != prevLineSec ||
              Math.Abs(run.BaselineOffset - prevBaselineOffset) >= 0.5f)
          {
            currhSU = new GcGraphics.DecorationSpan()
            {
              a = i,
              b = i,
              c = ft.UnderlinePosition * fto,
              d = ft.UnderlineThickness * fto,
              e = run.Length
            };
            underlineSpans.Add(currhSU);
          }
          else
          {
            var prevLen = currhSU.e;
            var newLen = run.Length;
            var r = 1f / (prevLen + newLen);
            currhSU.c = (currhSU.c * prevLen + ft.UnderlinePosition * fto * newLen) * r;
            currhSU.d = (currhSU.d * prevLen + ft.UnderlineThickness * fto * newLen) * r;
            currhSU.e = prevLen + newLen;
            currhSU.b = i;
          }
        }
        else
          currhSU = null;

        // Stored only for runs that reach this point, so skipped runs do not affect the baseline
        // and section comparison.
        prevBaselineOffset = run.BaselineOffset;
        prevLineSec = run.LineSection;
      }

      int suInd = 0;
      int hsuInd = 0;
      // The span cursors start at the first entries and only move forward, matching the run order
      // in which spans were added.
      currSU = strikeSpans.Count > 0 ? strikeSpans[0] : null;
      currhSU = underlineSpans.Count > 0 ? underlineSpans[0] : null;

      for (int i = 0; i < runs.Length; i++)
      {
        var run = runs[i];
        if (run.Length <= 0)
          continue;

        var tf = run.Format;
        var ft = tf.Font;
        FontTables ftables = ft.CreateFontTables();

        Brush fillBrush = tf.FillBrush;
        Pen strokePen = tf.StrokePen;
        if (strokePen != null && strokePen.Color.A == 0)
          strokePen = null;

        uint fillColorInt = 0;
        uint foreColorInt = (uint)tf.ForeColor.ToArgb();
        bool drawFore = false;
        // A zero alpha byte makes the colour invisible, so it is zeroed to mean "no fore colour"
        // throughout the rest of the loop.
        if ((foreColorInt & 0xFF000000u) != 0)
        {
          // At least some part of the text is drawn in fore color
          drawFore = true;
        }
        else
          foreColorInt = 0;

        bool fontColor = tf.Palette != null && ft.IsColorFont;

        // A solid brush is reduced to a packed colour and its brush is dropped, so later code
        // takes the fast colour paths instead of brush filling.
        var sb = fillBrush as SolidBrush;
        if (sb != null)
        {
          fillColorInt = (uint)sb.Color.ToArgb();
          if ((fillColorInt & 0xFF000000u) != 0)
          {
            drawFore = true;
          }
          else
            fillColorInt = 0;

          fontColor = false; // don't render the color font when drawing with a solid brush
          fillBrush = null;
        }

        if (tf.Hollow)
        {
          fontColor = false;

          // Hollow text with no visible stroke is skipped; otherwise a pen in the fore colour is
          // made, using the format's stroke width if one exists and PixelBlender.fd otherwise.
          if (strokePen == null)
          {
            // Only fore color can be used here
            if (foreColorInt == 0)
              continue;

            //instead of Hollow, we just pass ForeColor to the renderer
            strokePen = new Pen(tf.ForeColor, tf.StrokePen != null ? tf.StrokePen.Width : PixelBlender.fd(tf, layout));
          }
        }
        else if (fillBrush != null)
          fontColor = false;
        else
        {
          // Nothing visible would be drawn, so the run is skipped entirely, including its
          // decorations.
          if (!drawFore && !fontColor && strokePen == null)
          {
            continue; // nothing to fill and stroke with
          }
        }

        var inlineObj = run.InlineObject;

        float width = run.Length * unitScale;
        float fontToSize = run.FontUnitsToSize * unitScale;
        float gx = run.Offset * unitScale + offsetX;
        float gy = (line.Position + run.BaselineOffset) * unitScale + offsetY;

        // Italic and bold are synthesised only when the font itself does not provide them; faux
        // bold also requires no stroke pen and a weight class below 600.
        bool fauxItalic = tf.FontItalic && !ft.cg;
        bool fauxBold = strokePen == null && tf.FontBold && !ft.FontBold && ft.WeightClass < 600;
        bool rtl = run.RightToLeft;

        if (run.IsTab)
        {
          var tabStop = run.TabStopLeader;
          if (tabStop != TabStopLeader.None)
          {
            if (foreColorInt != 0)
            {
              var tabPath = CreateTabLeaderPath(ft, tabStop, rtl, fontToSize, width, gx, gy);
              if (tabPath != null)
                FillPath(tabPath, foreColorInt);
            }
          }
        }
        else
        {
          if (inlineObj == null)
          {
            var mp = Matrix3x2.CreateTranslation(gx, gy);
            if (tf.ad)
              mp = Matrix3x2.CreateScale(tf.CharWidthFactor, 1) * mp;
            if (fauxItalic)
              mp = Matrix3x2.CreateSkew(ft.ItalicAngle * 0.017453292f, 0) * mp;

            Pen fauxPen = null;
            if (fauxBold)
            {
              // Convert FontSize to canvas units
              float cfs = tf.FontSize * layout.FontScaleFactor;
              // The pen widens glyphs by 2 percent of the font size in canvas units: 12 points at
              // resolution 96 gives 12*96/72 = 16, so the pen width is 0.32.
              if (!tf.FontSizeInGraphicUnits) cfs *= layout.Resolution / 72;
              fauxPen = new Pen(cfs * 0.02f);
            }

            GraphicsPath glyphPath = null;

            bool hintedText = ft.EnableHinting && tf.EnableFontHinting;
            if (!tf.Hollow)
            {
              if (!fontColor)
              {
                var cacheRendered = false;

                if (hintedText || tf.UseBitmapCache)
                {
                  Matrix3x2 txm = mp * transform;
                  BitmapGlyphDrawer rt = null;
                  GlyphOutlineBuilder rtc = null;
                  float scale = 0;
                  int dim = 0;
                  // The cached and hinted routes need a plain opaque colour with no brush, faux
                  // bold or stroke, and a transform that is only a uniform scale, a half turn or a
                  // quarter turn.
                  if (drawFore && fillBrush == null && !fauxBold && strokePen == null)
                  {
                    // No skew and equal diagonal means a uniform scale; a negative diagonal means
                    // both axes are flipped, which needs the second drawer and descending outline
                    // builder.
                    if (Math.Abs(txm.M12) < 0.0001f && Math.Abs(txm.M21) < 0.0001f && Math.Abs(txm.M11 - txm.M22) < 0.02f)
                    {
                      if (txm.M11 > 0.0001f)
                      {
                        rt = DrawGlyphRun;
                        rtc = AddGlyphOutlinesAscending;
                        scale = txm.M11;
                      }
                      else if (txm.M11 < -0.0001f)
                      {
                        rt = DrawGlyphRun2;
                        rtc = AddGlyphOutlinesDescending;
                        scale = -txm.M11;
                      }
                    }
                    else if (Math.Abs(txm.M11) < 0.0001f && Math.Abs(txm.M22) < 0.0001f && Math.Abs(txm.M12 + txm.M21) < 0.02f)
                    {
                      if (txm.M12 > 0.0001f)
                      {
                        rt = DrawRotatedGlyphRun;
                        rtc = AddVerticalGlyphOutlinesAscending;
                        scale = txm.M12;
                      }
                      else if (txm.M12 < -0.0001f)
                      {
                        rt = DrawHorizontalGlyphRun;
                        rtc = AddVerticalGlyphOutlinesDescending;
                        scale = -txm.M12;
                      }
                    }
                    scale *= fontToSize;
                    // dim is the em size in device pixels: scale 1, fontToSize 0.012 and 1000
                    // units per em give dim 12. If neither transform case matched, scale stays 0
                    // and dim is 0, so this whole route is skipped.
                    dim = (int)(scale * ft.UnitsPerEm + 0.5f);
                  }
                  if (dim != 0)
                  {
                    // use dim to determine glyph bit map size
                    int codePointIndex = run.FirstGlyph.CodePointIndex;
                    if (!tf.ad && tf.UseBitmapCache && ft.UseBitmapCache && BitmapGlyphCache.a(dim))
                    {
                      // Runs starting on a code point flagged Arabic are kept out of the bitmap
                      // cache.
                      if (codePointIndex < 0 || (codePointFlags[codePointIndex] & CodePointFlags.Arabic) == 0)
                      {
                        var glyphCache = ft.cx as BitmapGlyphCache;
                        if (glyphCache == null)
                          glyphCache = ft.h(() => new BitmapGlyphCache()) as BitmapGlyphCache;

                        if (glyphCache != null)
                        {
                          int glyphCount = run.GlyphCount;
                          if (glyphCount > glyphBufferSize)
                          {
                            // The buffers grow to at least 1.5 times their old size to limit
                            // reallocation: size 10 needing 12 grows to max(12, 15) = 15.
                            glyphBufferSize = Math.Max(glyphCount, glyphBufferSize / 2 * 3);
                            glyphMasks = new GlyphMask[glyphBufferSize];
                            glyphIndices = new ushort[glyphBufferSize];
                          }

                          var glyph = run.FirstGlyph;
                          for (int k = 0; k < glyphCount; k++)
                          {
                            glyphIndices[k] = glyph.GlyphIndex;
                            glyph = glyph.NextGlyph;
                          }

                          glyphCache.b(ftables, dim, outlineTextHint, hintedText, tf.AllowFontSbits, glyphIndices, glyphMasks, glyphCount);
                          rt(glyphMasks, run, fillColorInt != 0 ? fillColorInt : foreColorInt, txm.M31, txm.M32, scale);
                          cacheRendered = true;
                        }
                      }
                    }

                    if (!cacheRendered && hintedText)
                    {
                      // Contours are looked up first and built only on a miss; a failure while
                      // building releases the partial object and falls through to the plain path
                      // route.
                      var outlineMatx = GlyphContours.a(ft, dim * outlineTextHint);
                      if (outlineMatx == null)
                      {
                        try
                        {
                          outlineMatx = new GlyphContours(ftables);
                          outlineMatx.d(dim * outlineTextHint);
                        }
                        catch (Exception)
                        {
                          outlineMatx?.c();
                          outlineMatx = null;
                          // ignore
                        }
                      }

                      if (outlineMatx != null)
                      {
                        try
                        {
                          if (!outlineMatx.cm_)
                          {
                            LoadRequiredTables(ftables);
                            var outlineBitmap = rtc(run, outlineMatx, ftables, scale, txm.M31, txm.M32, outlineTextHint);
                            // The outline is produced already in device coordinates, so the
                            // renderer's transform is set to identity for the fill and restored in
                            // the finally block even if filling throws.
                            glyphPath = outlineBitmap.ToPath(FillMode.Winding, Matrix3x2.Identity);

                            // no transform here
                            var oldInv = transform;
                            transform = Matrix3x2.Identity;
                            try
                            {
                              FillPath(glyphPath, fillColorInt != 0 ? fillColorInt : foreColorInt);
                            }
                            finally
                            {
                              transform = oldInv;
                            }

                            cacheRendered = true;
                          }
                        }
                        finally
                        {
                          outlineMatx.b(ft);
                        }
                      }
                    }
                  }
                }

                // This is the fallback whenever neither cached nor hinted rendering drew the run;
                // it also serves brush fills and faux bold.
                if (!cacheRendered && (drawFore || fillBrush != null))
                {
                  glyphPath = CreateGlyphPath(run, ft, ftables, hintedText, fontToSize)
                    .ToPath(FillMode.Winding, mp);

                  if (!fauxBold)
                  {
                    if (fillBrush == null)
                      FillPath(glyphPath, fillColorInt != 0 ? fillColorInt : foreColorInt);
                    else
                      FillPath(glyphPath, fillBrush, _clipRect);
                  }
                  else
                  {
                    // Faux bold fills the union of the glyph shape and its outline widened by the
                    // faux pen.
                    Region r = new Region(glyphPath.Widen(fauxPen), false);
                    r.CombineWithPath(glyphPath, RegionCombineMode.Union, false);
                    if (fillBrush == null)
                      FillRegion(r, fillColorInt != 0 ? fillColorInt : foreColorInt);
                    else
                      FillRegion(r, fillBrush, _clipRect);
                  }
                }
              }
              else if (!ft.PostScript)
                DrawColorLayers(run, ftables, fontToSize, foreColorInt, tf.Palette, mp, fauxPen);
              else
                FillColorLayers(run, ftables, fontToSize, foreColorInt, tf.Palette, mp, fauxPen);
            }

            if (strokePen != null)
            {
              // The glyph path may be absent when fill was skipped for hollow text or colour
              // layers, so it is built here for the stroke.
              if (glyphPath == null)
                glyphPath = CreateGlyphPath(run, ft, ftables, hintedText, fontToSize)
                  .ToPath(FillMode.Winding, mp);

              var r = new Region(glyphPath.Widen(strokePen), false);
              FillRegion(r, strokePen.Color);
            }
          }
        }

        if (foreColorInt != 0 && !run.p)
        {
          if (rtl)
          {
            // For right-to-left runs the decoration range is shifted left by the run width, so it
            // spans gx - width to gx.
            gx -= width;
          }

          //strikethroughs and underlines
          if (tf.Strikethrough)
          {
            // Advances to the span whose last run index is at or after this run; spans are ordered
            // by run index.
            while (currSU.b < i)
              currSU = strikeSpans[++suInd];
            // The span position is subtracted from the baseline y to place the line.
            var y = gy - currSU.c;
            var th = currSU.d;
            var x1 = gx;
            var x2 = gx + width;
            GraphicsPath p;
            if (run.q)
              p = CreateDecorationPath(currSU, i, run, th, y, x1, x2, fontToSize);
            else if (run.r)
              p = BuildHorizontalStrokePath(run, th, y, x1, x2, fontToSize);
            else
              p = CreateLinePath(new PointF(x1, y), new PointF(x2, y), th);
            FillPath(p, foreColorInt);
          }

          if (tf.UnderlineOrDoubleUnderline)
          {
            while (currhSU.b < i)
              currhSU = underlineSpans[++hsuInd];
            var y = gy - currhSU.c;
            var th = currhSU.d;
            var x1 = gx;
            var x2 = gx + width;
            GraphicsPath p;
            if (!tf.DoubleUnderline)
            {
              if (run.q)
                p = CreateDecorationPath(currhSU, i, run, th, y, x1, x2, fontToSize);
              else if (run.r)
                p = BuildHorizontalStrokePath(run, th, y, x1, x2, fontToSize);
              else
                p = CreateLinePath(new PointF(x1, y), new PointF(x2, y), th);
            }
            else
            {
              // Double underline uses two lines of half thickness centred 1.5 half-thicknesses
              // either side: thickness 2 becomes two lines of 1 at y-1.5 and y+1.5, leaving a gap
              // of 2 between them.
              th *= 0.5f;
              var y1 = y - th * 1.5f;
              var y2 = y + th * 1.5f;
              if (run.q)
              {
                p = CreateDecorationPath(currhSU, i, run, th, y1, x1, x2, fontToSize);
                FillPath(p, foreColorInt);
                p = CreateDecorationPath(currhSU, i, run, th, y2, x1, x2, fontToSize);
              }
              else if (run.r)
              {
                p = BuildHorizontalStrokePath(run, th, y1, x1, x2, fontToSize);
                FillPath(p, foreColorInt);
                p = BuildHorizontalStrokePath(run, th, y2, x1, x2, fontToSize);
              }
              else
              {
                p = CreateLinePath(new PointF(x1, y1), new PointF(x2, y1), th);
                FillPath(p, foreColorInt);
                p = CreateLinePath(new PointF(x1, y2), new PointF(x2, y2), th);
              }
            }
            // Fills the single underline, or the second line of a double underline after the first
            // was filled above.
            FillPath(p, foreColorInt);
          }
        } //underlines and strikethroughs
      }
    }
  }
}
