/*
 * Draws one text line's glyph runs onto the bitmap in two passes over the same run array. The
 * first pass merges adjacent runs that share a line section, a baseline and an orientation into
 * strikethrough and underline spans. Each span's position and thickness are averaged by run
 * length. The second pass draws each run's glyphs, using the first of these that applies: a cached
 * glyph bitmap, a hinted outline built directly in device space, or a general filled outline. It
 * then strokes the outline with the run's pen, and finally draws the run's strikethrough and
 * underline from the span that covers it. The static helpers build the widened line paths: a tab
 * leader snapped to a dash grid, a plain segment, and a decoration segment trimmed to the ink of
 * the first and last glyphs.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using GrapeCity.Documents.Buffers;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Text;
using PointF = System.Drawing.PointF;
using RectangleF = System.Drawing.RectangleF;

namespace GrapeCity.Documents.Imaging
{
  public partial class BitmapRenderer
  {
    /// <summary>
    /// The two caller-supplied lists are cleared and refilled, so their contents after the call
    /// describe this line's decoration spans. Runs with zero or negative length are skipped in both
    /// passes. Both passes index runs the same way, so the StartIndex and EndIndex values recorded
    /// in the first pass match the runIndex values in the second.
    /// </summary>
    private void DrawGlyphRuns(TextLayout layout, float resolutionScale,
      TextLine line, float x, float y, RectangleF overhang,
      List<GcGraphics.DecorationSpan> strikethroughAndUnderlines,
      List<GcGraphics.DecorationSpan> doubleUnderlines)
    {
      // These glyph index and bitmap buffers are shared by every run drawn through the bitmap
      // cache. They are allocated lazily and only grow, so later runs reuse them.
      ushort[] glyphIndices = null;
      GlyphBitmap[] data = null;
      int dataLength = 0;
      // Factor passed to the glyph cache calls and multiplied into the hinted outline cache size:
      // 1 when aliased, 5 in high quality mode, 3 otherwise.
      int dataLength3 = 3;
      if (aliased)
        dataLength3 = 1;
      else if (highQualityMode)
        dataLength3 = 5;

      // Read only on the horizontal bitmap cache path, to look up flags for the first glyph's code
      // point.
      CodePointFlags[] codePointFlags = layout.CodePointFlags;

      // These hold the span that the next run may extend. Either one is reset to null whenever a
      // run does not carry that decoration, so spans never bridge a gap.
      GcGraphics.DecorationSpan currentStrikethrough = null;
      GcGraphics.DecorationSpan currentDoubleUnderline = null;

      strikethroughAndUnderlines.Clear();
      doubleUnderlines.Clear();
      // Line section and baseline of the last run that joined a span. A following run with a
      // different section, or a baseline that differs by 0.5 or more, starts new spans.
      LineSection currentLineSection = null;
      float currentBaseline = 0;
      bool layoutVertical = layout.RotateSidewaysCounterclockwise;
      // previousVertical is true when the previous run was drawn as a centred upright cluster.
      // isUnderlineVerticalCenter records whether the open underline span uses the centred
      // vertical position.
      bool previousVertical = false;
      bool isUnderlineVerticalCenter = false;
      // Copied to an array so both passes can index runs by position.
      GlyphRun[] glyphRuns = line.GlyphRuns.ToArray();
      for (int runIndex = 0; runIndex < glyphRuns.Length; runIndex++)
      {
        GlyphRun run = glyphRuns[runIndex];
        if (0.0f >= run.Length)
          continue;
        TextFormat runFormat = run.Format;
        // Upright cluster runs get their decoration geometry from the glyphs themselves in the
        // second pass, so each one always gets its own span.
        bool verticalCenter = runFormat.TextRunAsCluster && run.EmulatedUpright;
        // Runs that do not block glyphs, or are flagged not to render, close both open spans.
        if (runFormat.BlockGlyphs && !run.undocumentedDoNotRender)
        {
          Text.Font runFont = runFormat.Font;
          // Font units to device pixels for this run. The font's decoration metrics, which are in
          // font units, are multiplied by it.
          float emToSize = run.FontUnitsToSize * resolutionScale;
          if (!runFormat.Strikethrough)
          {
            currentStrikethrough = null;
          }
          else
          {
            // Horizontal runs and upright cluster runs use the font's strikethrough metric,
            // negated for a sideways counterclockwise layout in the horizontal case. Other
            // vertical runs put the strike on the vertical baseline offset instead.
            float strikethroughPosition;
            if (!run.Vertical)
            {
              strikethroughPosition = runFont.StrikethroughPosition * emToSize;
              if (layoutVertical)
                strikethroughPosition = -strikethroughPosition;
            }
            else if (verticalCenter)
            {
              strikethroughPosition = runFont.StrikethroughPosition * emToSize;
            }
            else
            {
              strikethroughPosition = run.VerticalBaselineOffset * resolutionScale;
            }
            float strikethroughThickness = runFont.StrikethroughThickness * emToSize;

            // A new span starts when there is no open span, the line section changes, the baseline
            // shifts by half a unit or more, or this run or the previous one is an upright
            // cluster. Otherwise the run extends the open span.
            if (currentStrikethrough == null ||
                run.LineSection != currentLineSection || Math.Abs(run.BaselineOffset - currentBaseline) >= 0.5f ||
                verticalCenter || previousVertical)
            {
              // Start and end index both point at this run. EndIndex grows as later runs merge in.
              currentStrikethrough = new GcGraphics.DecorationSpan
              {
                StartIndex = runIndex,
                EndIndex = runIndex,
                Position = strikethroughPosition,
                Thickness = strikethroughThickness,
                Length = run.Length
              };
              strikethroughAndUnderlines.Add(currentStrikethrough);
            }
            else
            {
              // The merged position and thickness are averages weighted by run length. Example: a
              // span of length 10 at position 2, joined by a run of length 30 at position 4,
              // becomes (2*10 + 4*30) / 40 = 3.5 with length 40.
              float currentLength = currentStrikethrough.Length;
              float run2Length = run.Length;
              float denom = 1.0f / (currentLength + run2Length);
              currentStrikethrough.Position = (currentStrikethrough.Position * currentLength + strikethroughPosition * run2Length) *
                                       denom;
              currentStrikethrough.Thickness = (currentStrikethrough.Thickness * currentLength + strikethroughThickness * run2Length) *
                                       denom;
              currentStrikethrough.Length = currentLength + run2Length;
              currentStrikethrough.EndIndex = runIndex;
            }
          }

          // The same span logic is applied to single and double underlines; which one it is only
          // matters when drawing.
          if (!runFormat.UnderlineOrDoubleUnderline)
          {
            currentDoubleUnderline = null;
          }
          else
          {
            float underlinePosition;
            bool isVerticalCenter = false;
            if (!run.Vertical)
            {
              underlinePosition = runFont.UnderlinePosition * emToSize;
              if (layoutVertical)
                underlinePosition = -underlinePosition;
            }
            else if (verticalCenter)
            {
              underlinePosition = runFont.UnderlinePosition * emToSize;
            }
            else
            {
              // For vertical runs that are not upright clusters, the underline sits half an em
              // from the baseline. Example: UnitsPerEm 1000 with emToSize 0.012 gives 6 pixels.
              // For an upright first glyph, the position is at least that glyph's centre. It is
              // then negated for a sideways layout and shifted by the vertical baseline offset.
              var firstGlyph = run.FirstGlyph;
              underlinePosition = (runFont.UnitsPerEm * emToSize) * 0.5f;
              if (firstGlyph.EmulatedUpright)
              {
                underlinePosition = Math.Max(underlinePosition,
                  (firstGlyph.XPlacement + firstGlyph.Width / 2) * emToSize);
              }

              if (layoutVertical)
                underlinePosition = -underlinePosition;
              underlinePosition += run.VerticalBaselineOffset * resolutionScale;
              isVerticalCenter = true;
            }

            float underlineThickness = runFont.UnderlineThickness * emToSize;

            // Besides the strikethrough conditions, an underline span also splits when the run
            // switches between the half-em centred position and the font's underline metric,
            // because those positions cannot be averaged meaningfully.
            if (currentDoubleUnderline == null ||
                run.LineSection != currentLineSection || Math.Abs(run.BaselineOffset - currentBaseline) >= 0.5f ||
                isUnderlineVerticalCenter != isVerticalCenter ||
                verticalCenter || previousVertical)
            {
              currentDoubleUnderline = new GcGraphics.DecorationSpan
              {
                StartIndex = runIndex,
                EndIndex = runIndex,
                Position = underlinePosition,
                Thickness = underlineThickness,
                Length = run.Length,
              };
              doubleUnderlines.Add(currentDoubleUnderline);

              // Only set when a span starts. A merged run always has the same mode, because a
              // change in mode would have started a new span.
              isUnderlineVerticalCenter = isVerticalCenter;
            }
            else
            {
              float currentLength = currentDoubleUnderline.Length;
              float run2Length = run.Length;
              float denom = 1.0f / (currentLength + run2Length);
              currentDoubleUnderline.Position = (currentDoubleUnderline.Position * currentLength + underlinePosition * run2Length) *
                                         denom;
              currentDoubleUnderline.Thickness =
                (currentDoubleUnderline.Thickness * currentLength + underlineThickness * run2Length) * denom;
              currentDoubleUnderline.Length = currentLength + run2Length;
              currentDoubleUnderline.EndIndex = runIndex;
            }
          }

          // Updated only for runs that block glyphs, so a skipped run does not reset the
          // comparison baseline.
          currentBaseline = run.BaselineOffset;
          currentLineSection = run.LineSection;
        }
        else
        {
          // A run that does not block glyphs, or is flagged not to render, breaks continuity for
          // both decorations.
          currentStrikethrough = null;
          currentDoubleUnderline = null;
        }

        // Set for every run, including non-blocking ones, so the run after an upright cluster
        // always starts fresh spans.
        previousVertical = verticalCenter;
      }

      // The second pass walks the span lists in step with the runs. Each cursor only moves
      // forward, because spans are stored in run order.
      int currentStrikethroughIndex = 0;
      int currentDoubleUnderlineIndex = 0;
      currentStrikethrough = strikethroughAndUnderlines.Count > 0 ? strikethroughAndUnderlines[0] : null;
      currentDoubleUnderline = doubleUnderlines.Count > 0 ? doubleUnderlines[0] : null;

      for (int runIndex = 0; runIndex < glyphRuns.Length; runIndex ++)
      {
        GlyphRun run = glyphRuns[runIndex];
        if (0.0f >= run.Length)
          continue;
        TextFormat runFormat = run.Format;
        Text.Font runFont = runFormat.Font;
        // Font tables are created per run and shared by every glyph, outline and decoration call
        // made for that run.
        FontTables runFontTables = runFont.CreateFontTables();

        Brush runBrush = runFormat.FillBrush;
        Pen runPen = runFormat.StrokePen;
        // A pen with zero alpha is treated as no pen.
        if (runPen != null)
        {
          if (runPen.Color.A == 0)
            runPen = null;
        }
        // Colours are kept as packed ARGB values, with 0 meaning "nothing to paint". A fore colour
        // with zero alpha is zeroed, so later checks only need to test for non-zero.
        uint solidColor = 0;
        uint argbColor = (uint) runFormat.ForeColor.ToArgb();
        bool hasRunColor = false;
        if ((argbColor & 0xFF000000) != 0)
        {
          hasRunColor = true;
        }
        else
          argbColor = 0;

        // Colour glyph layers are drawn only when a palette is set and the font has colour glyphs.
        // A solid brush, a hollow run or any other brush turns this off below.
        bool isColorFont = runFormat.Palette != null && runFont.IsColorFont;
        SolidBrush runBrushAsSolidBrush = runBrush as SolidBrush;
        // A solid brush is folded into solidColor and the brush reference is cleared. It is then
        // drawn like a plain colour, and solidColor takes precedence over the fore colour wherever
        // a fill colour is chosen.
        if (runBrushAsSolidBrush != null)
        {
          solidColor = (uint) runBrushAsSolidBrush.Color.ToArgb();
          if ((solidColor & 0xFF000000) != 0)
            hasRunColor = true;
          else
            solidColor = 0;
          isColorFont = false;
          runBrush = null;
        }

        // Hollow runs are only outlined. If there is no visible pen, a pen is made from the fore
        // colour. Its width comes from the format's stroke pen when one exists, otherwise from the
        // default line width, and the run is skipped entirely when the fore colour is transparent
        // as well.
        if (runFormat.Hollow)
        {
          isColorFont = false;
          if (runPen == null)
          {
            if (argbColor == 0)
            {
              // "no paint" color run, hollow, no pen, no line
              continue;
            }
            runPen = new Pen(runFormat.ForeColor,
              runFormat.StrokePen != null ? runFormat.StrokePen.Width : ContourFlags.GetDefaultLineWidth(runFormat, layout));
          }
        }
        else if (runBrush != null)
        {
          // A non-solid brush fills ordinary outlines, so colour glyph layers are not used for
          // this run.
          isColorFont = false;
        }
        else if (!hasRunColor && !isColorFont && runPen == null)
        {
          // "no paint" color run, not hollow, no pen
          continue;
        }

        // Glyphs are drawn only for runs that are neither inline objects nor tabs. The decoration
        // code below still runs for those runs.
        InlineObject runInlineObject = run.InlineObject;
        float runFontSize = run.FontUnitsToSize * resolutionScale;
        float runLength = run.Length * resolutionScale;
        // Device coordinates: drawX is across the line, from the line position plus baseline minus
        // the run's baseline offset. drawY is along the line, from the line's X plus the run
        // offset. Horizontal glyphs are rotated into this frame below.
        float drawX = (line.Position + line.Baseline - run.BaselineOffset) * resolutionScale + x;
        float drawY = (line.X + run.Offset) * resolutionScale + y;

        bool isVertical = run.Vertical;
        // Italic and bold are synthesized only when the font face does not already provide them.
        // Emboldening requires no pen, a font not flagged bold, and a weight class below 600.
        bool shouldItalicize = runFormat.FontItalic && !runFont.IsItalicOrOblique;
        bool shouldEmboldenForBlackFill = runPen == null && runFormat.FontBold && (!runFont.FontBold && runFont.WeightClass < 600);

        // Draw the characters in place
        bool isRtlRun = run.RightToLeft;
        if (runInlineObject == null && !run.IsTab)
        {
          if (!isVertical)
          {
            // A quarter turn of pi/2 radians maps glyph space onto the line axis. It is clockwise
            // or counterclockwise depending on the layout direction, and then translated to the
            // run origin.
            Matrix3x2 transformMatrix = Matrix3x2.CreateRotation(layoutVertical ? -1.5707964f : 1.5707964f);
            transformMatrix *= Matrix3x2.CreateTranslation(drawX, drawY);
            // Scale and skew are multiplied in front, so with System.Numerics row vectors they act
            // on the glyph outline before the rotation.
            if (runFormat.CharWidthFactorApplied)
              transformMatrix = Matrix3x2.CreateScale(runFormat.CharWidthFactor, 1f) * transformMatrix;
            // ItalicAngle is in degrees, and 0.017453292 converts it to radians for a skew along
            // the glyph's x axis.
            if (shouldItalicize)
              transformMatrix = Matrix3x2.CreateSkew(runFont.ItalicAngle * 0.017453292f, 0f) *
                                transformMatrix;
            Pen extraPen = null;
            if (shouldEmboldenForBlackFill)
            {
              // The emboldening stroke is 2% of the font size in pixels. Point sizes are converted
              // at 72 points per inch. Example: 12 pt at 96 dpi is 16 px, giving a 0.32 px pen.
              float fontSize = runFormat.FontSize * layout.FontScaleFactor;
              if (!runFormat.FontSizeInGraphicUnits)
                fontSize *= layout.Resolution / 72.0f;
              extraPen = new Pen(fontSize * 0.02f);
            }

            GraphicsPath path = null;
            // Hinting needs both the font and the format to allow it.
            bool useHintingData = runFont.EnableHinting && runFormat.EnableFontHinting;
            if (!runFormat.Hollow)
            {
              if (!isColorFont)
              {
                bool usedFastPath = false;
                if (useHintingData || runFormat.UseBitmapCache)
                {
                  // The full device matrix, including the renderer's base transform. Fast paths
                  // apply only to a solid colour with no brush, no synthetic bold and no pen.
                  Matrix3x2 fastPathMatrix = transformMatrix * baseTransform;
                  GlyphBitmapDrawer fastPathFunc = null;
                  GlyphMaskRasterizer fastPath2Func = null;
                  float fastPathScale = 0.0f;
                  int fastPathSize = 0;
                  // Fast drawers are chosen only for transforms with no shear and equal scale on
                  // both axes (within 0.02), or for an exact quarter turn. The sign of M11 or M12
                  // picks one of four drawers, and the scale is taken as a positive value. For any
                  // other transform fastPathSize stays 0 and the general path is used.
                  if (hasRunColor && runBrush == null && !shouldEmboldenForBlackFill && runPen == null)
                  {
                    if (Math.Abs(fastPathMatrix.M12) < 0.0001f && Math.Abs(fastPathMatrix.M21) < 0.0001f &&
                        Math.Abs(fastPathMatrix.M11 - fastPathMatrix.M22) < 0.02f)
                    {
                      if (fastPathMatrix.M11 > 0.0001f)
                      {
                        fastPathFunc = DrawGlyphRunHorizontal;
                        fastPath2Func = AddGlyphsAlongX;
                        fastPathScale = fastPathMatrix.M11;
                      }
                      else if (fastPathMatrix.M11 < -0.0001f)
                      {
                        fastPathFunc = DrawGlyphsHorizontal;
                        fastPath2Func = AddGlyphsAlongXReversed;
                        fastPathScale = -fastPathMatrix.M11;
                      }
                    }
                    else if (Math.Abs(fastPathMatrix.M11) < 0.0001f && Math.Abs(fastPathMatrix.M22) < 0.0001f &&
                             Math.Abs(fastPathMatrix.M12 + fastPathMatrix.M21) < 0.02f)
                    {
                      if (fastPathMatrix.M12 > 0.0001f)
                      {
                        fastPathFunc = DrawGlyphsVertical;
                        fastPath2Func = AddGlyphsAlongY;
                        fastPathScale = fastPathMatrix.M12;
                      }
                      else if (fastPathMatrix.M12 < -0.0001f)
                      {
                        fastPathFunc = DrawHorizontalGlyphs;
                        fastPath2Func = AddGlyphsAlongYReversed;
                        fastPathScale = -fastPathMatrix.M12;
                      }
                    }

                    // fastPathScale becomes pixels per font unit, and fastPathSize becomes the
                    // rounded pixel em size. Example: a matrix scale of 1 with runFontSize 0.01
                    // and UnitsPerEm 2048 gives round(20.48) = 20.
                    fastPathScale *= runFontSize;
                    fastPathSize = (int) (fastPathScale * runFont.UnitsPerEm + 0.5f);
                  }

                  if (fastPathSize != 0)
                  {
                    int codePointIndex = run.FirstGlyph.CodePointIndex;
                    // The bitmap cache is used only without a char width factor, when both format
                    // and font allow it, and when the em size is one the cache accepts.
                    if (!runFormat.CharWidthFactorApplied && runFormat.UseBitmapCache && runFont.UseBitmapCache &&
                        GlyphBitmapCache.IsCacheableSize(fastPathSize))
                    {
                      // A negative code point index passes. Otherwise the run is cached only if
                      // its first code point is not flagged Arabic.
                      if (codePointIndex < 0 ||
                          (codePointFlags[codePointIndex] & CodePointFlags.Arabic) == 0)
                      {
                        // The font's cache is created on first use. The shared surface factory
                        // delegate is assigned lazily into a static field, and later calls reuse
                        // it.
                        GlyphBitmapCache bitmapCache = runFont.BitmapCache as GlyphBitmapCache;
                        if (bitmapCache == null)
                          bitmapCache = runFont.GetOrCreateBitmapCache(DefaultSurfaceFactory.SurfaceFactoryB ??
                            (DefaultSurfaceFactory.SurfaceFactoryB = DefaultSurfaceFactory.Instance.CreateLargeSurface)) as GlyphBitmapCache;
                        if (bitmapCache != null)
                        {
                          int glyphCount = run.GlyphCount;
                          // Growth is at least one and a half times the old size. Example:
                          // capacity 10 and 12 glyphs gives max(12, 15) = 15. From 0 the first
                          // run's glyph count is used.
                          if (glyphCount > dataLength)
                          {
                            dataLength = Math.Max(glyphCount, dataLength / 2 * 3);
                            data = new GlyphBitmap[dataLength];
                            glyphIndices = new ushort[dataLength];
                          }

                          // Glyphs are a linked list; their indices are copied into the shared
                          // buffer in run order.
                          GlyphInfo glyph = run.FirstGlyph;
                          for (int i = 0; i < glyphCount; i++)
                          {
                            glyphIndices[i] = glyph.GlyphIndex;
                            glyph = glyph.NextGlyph;
                          }

                          // Fills data with one bitmap entry per glyph. The drawer then places
                          // them at the matrix translation with the chosen scale.
                          bitmapCache.GetDrawingData(runFontTables, fastPathSize, dataLength3, useHintingData,
                            runFormat.AllowFontSbits, glyphIndices, data, glyphCount);
                          fastPathFunc(data, run, solidColor != 0 ? solidColor : argbColor,
                            fastPathMatrix.M31, fastPathMatrix.M32, fastPathScale);
                          usedFastPath = true;
                        }
                      }
                    }

                    // When the bitmap cache was not used, hinted outlines are built directly in
                    // device space. The outline cache is acquired for this font and size, and a
                    // new one is made if none is available.
                    if (!usedFastPath && useHintingData)
                    {
                      var hintingDataValue =
                        GlyphOutlineCache.Acquire(runFont, fastPathSize * dataLength3);
                      // If creating or initializing the cache throws, the partly built cache is
                      // disposed and this run falls back to the general outline path.
                      if (hintingDataValue == null)
                      {
                        try
                        {
                          hintingDataValue =
                            new GlyphOutlineCache(runFontTables);
                          hintingDataValue.Initialize(fastPathSize * dataLength3);
                        }
                        catch (Exception)
                        {
                          if (hintingDataValue != null)
                            hintingDataValue.Dispose();
                          hintingDataValue = null;
                        }
                      }

                      if (hintingDataValue != null)
                      {
                        try
                        {
                          // An invalid cache is still released in the finally block, but it is not
                          // used. usedFastPath stays false, so the general path draws the run.
                          if (!hintingDataValue.IsInvalid)
                          {
                            // The outline already includes the full device matrix, so the path is
                            // built with an identity transform.
                            EnsureFontTables(runFontTables);
                            var fastPathData = fastPath2Func(run, hintingDataValue, runFontTables,
                              fastPathScale,
                              fastPathMatrix.M31, fastPathMatrix.M32, dataLength3);
                            path = fastPathData.ToPath(GrapeCity.Documents.Drawing.FillMode.Winding, Matrix3x2.Identity);
                            // baseTransform is set to identity while filling, so the base
                            // transform is not applied twice. The finally block restores it even
                            // if the fill throws.
                            Matrix3x2 gm = baseTransform;
                            baseTransform = Matrix3x2.Identity;
                            try
                            {
                              FillPath(path, solidColor != 0 ? solidColor : argbColor);
                            }
                            finally
                            {
                              baseTransform = gm;
                            }

                            usedFastPath = true;
                          }
                        }
                        finally
                        {
                          // Every acquired or newly created outline cache is released here,
                          // whether or not it was used.
                          hintingDataValue.Release(runFont);
                        }
                      }
                    }
                  }
                }

                // General path: the glyph outline is transformed by the run matrix and filled with
                // the solid colour or the brush. Brush fills use the overhang rectangle for the
                // brush bounds.
                if (!usedFastPath && (hasRunColor || runBrush != null))
                {
                  var runData = GetGlyphPath(
                    run, runFont, runFontTables, useHintingData, runFontSize);
                  path = runData.ToPath(GrapeCity.Documents.Drawing.FillMode.Winding, transformMatrix);
                  if (!shouldEmboldenForBlackFill)
                  {
                    if (runBrush == null)
                      FillPath(path, solidColor != 0 ? solidColor : argbColor);
                    else
                      FillPath(path, runBrush, overhang);
                  }
                  else
                  {
                    // Synthetic bold fills the union of the outline and its outline widened by the
                    // 2% pen.
                    Region pathRegion = new Region(path.Widen(extraPen), false);
                    pathRegion.CombineWithPath(path, RegionCombineMode.Union, false);
                    if (runBrush == null)
                      FillRegion(pathRegion, solidColor != 0 ? solidColor : argbColor);
                    else
                      FillRegion(pathRegion, runBrush, overhang);
                  }
                }
              }
              else if (!runFont.PostScript)
              {
                // Colour fonts draw each palette layer. TrueType and PostScript (CFF) outlines use
                // separate routines.
                FillColorLayerRun(run, runFontTables, runFontSize, argbColor, runFormat.Palette,
                  transformMatrix, extraPen);
              }
              else
              {
                FillCffColorLayerRun(run, runFontTables, runFontSize, argbColor, runFormat.Palette,
                  transformMatrix, extraPen);
              }
            }

            // The pen outline is drawn by filling the widened path in the pen colour. The outline
            // is built here if no fill step produced it, which happens for hollow runs, colour
            // fonts and fast-path draws.
            if (runPen != null)
            {
              if (path == null)
                path = GetGlyphPath(
                  run, runFont, runFontTables, useHintingData, runFontSize).ToPath(
                  GrapeCity.Documents.Drawing.FillMode.Winding, transformMatrix);
              Region pathRegion = new Region(path.Widen(runPen), false);
              FillRegion(pathRegion, runPen.Color);
            }

            // After drawing, the decoration start moves back by the run length whenever the
            // right-to-left flag differs from the layout direction. The range drawY to drawY +
            // runLength then covers the run.
            if (isRtlRun ^ layoutVertical)
              drawY -= runLength;
          }
          else
          {
            // Vertical runs are positioned by the vertical baseline offset. Rotated, non-upright
            // runs are shifted back by half an em so their glyphs straddle that baseline.
            float verticalBaselineOffset = run.VerticalBaselineOffset * resolutionScale;
            if (!run.EmulatedUpright)
              verticalBaselineOffset -= runFont.UnitsPerEm * runFontSize * 0.5f;
            Matrix3x2 transformMatrix = Matrix3x2.CreateTranslation(drawX + verticalBaselineOffset, drawY);
            // The char width factor stretches along glyph x for upright glyphs and along glyph y
            // for rotated ones.
            if (runFormat.CharWidthFactorApplied)
            {
              if (run.EmulatedUpright)
                transformMatrix = Matrix3x2.CreateScale(runFormat.CharWidthFactor, 1f) * transformMatrix;
              else
                transformMatrix = Matrix3x2.CreateScale(1f, runFormat.CharWidthFactor) * transformMatrix;
            }

            // The vertical italic skew is along y with the angle negated. It pivots on the point
            // that undoes the baseline offset.
            if (shouldItalicize)
              transformMatrix = Matrix3x2.CreateSkew(0f, -runFont.ItalicAngle * 0.017453292f,
                                  new Vector2(-verticalBaselineOffset, 0)) * transformMatrix;

            Pen extraPen = null;
            if (shouldEmboldenForBlackFill)
            {
              float fontSize = runFormat.FontSize * layout.FontScaleFactor;
              if (!runFormat.FontSizeInGraphicUnits)
                fontSize *= layout.Resolution / 72.0f;
              extraPen = new Pen(fontSize * 0.02f);
            }

            GraphicsPath path = null;
            bool useHintingData = runFont.EnableHinting && runFormat.EnableFontHinting;
            if (!runFormat.Hollow)
            {
              if (!isColorFont)
              {
                bool usedFastPath = false;
                if (useHintingData || runFormat.UseBitmapCache)
                {
                  // The fast paths mirror the horizontal branch with vertical drawers and outline
                  // builders. Here the bitmap cache has no Arabic check, uses a different surface
                  // factory, and its drawers also take the font tables.
                  Matrix3x2 fastPathMatrix = transformMatrix * baseTransform;
                  VerticalBitmapDrawer fastPathFunc = null;
                  VerticalOutlineBuilder fastPath2Func = null;
                  float fastPathScale = 0.0f;
                  int fastPathSize = 0;
                  if (hasRunColor && runBrush == null && !shouldEmboldenForBlackFill && runPen == null)
                  {
                    if (Math.Abs(fastPathMatrix.M12) < 0.0001f && Math.Abs(fastPathMatrix.M21) < 0.0001f &&
                        Math.Abs(fastPathMatrix.M11 - fastPathMatrix.M22) < 0.02f)
                    {
                      if (fastPathMatrix.M11 > 0.0001f)
                      {
                        fastPathFunc = DrawGlyphRunVertical;
                        fastPath2Func = AddGlyphsWithOffsets;
                        fastPathScale = fastPathMatrix.M11;
                      }
                      else if (fastPathMatrix.M11 < -0.0001f)
                      {
                        fastPathFunc = DrawGlyphsWithFontTables;
                        fastPath2Func = AddGlyphsWithOffsetsReversed;
                        fastPathScale = -fastPathMatrix.M11;
                      }
                    }
                    else if (Math.Abs(fastPathMatrix.M11) < 0.0001f && Math.Abs(fastPathMatrix.M22) < 0.0001f &&
                             Math.Abs(fastPathMatrix.M12 + fastPathMatrix.M21) < 0.02f)
                    {
                      if (fastPathMatrix.M12 > 0.0001f)
                      {
                        fastPathFunc = DrawVerticalRunUpward;
                        fastPath2Func = AddGlyphsVerticalOffsets;
                        fastPathScale = fastPathMatrix.M12;
                      }
                      else if (fastPathMatrix.M12 < -0.0001f)
                      {
                        fastPathFunc = DrawVerticalRunDownward;
                        fastPath2Func = AddGlyphsVerticalOffsetsReversed;
                        fastPathScale = -fastPathMatrix.M12;
                      }
                    }

                    fastPathScale *= runFontSize;
                    fastPathSize = (int) (fastPathScale * runFont.UnitsPerEm + 0.5f);
                  }

                  if (fastPathSize != 0)
                  {
                    if (!runFormat.CharWidthFactorApplied && runFormat.UseBitmapCache && runFont.UseBitmapCache &&
                        GlyphBitmapCache.IsCacheableSize(fastPathSize))
                    {
                      GlyphBitmapCache bitmapCache = runFont.BitmapCache as GlyphBitmapCache;
                      if (bitmapCache == null)
                        bitmapCache = runFont.GetOrCreateBitmapCache(DefaultSurfaceFactory.SurfaceFactoryC ??
                          (DefaultSurfaceFactory.SurfaceFactoryC = DefaultSurfaceFactory.Instance.CreateWideSurface)) as GlyphBitmapCache;
                      if (bitmapCache != null)
                      {
                        int glyphCount = run.GlyphCount;
                        if (glyphCount > dataLength)
                        {
                          dataLength = Math.Max(glyphCount, dataLength / 2 * 3);
                          data = new GlyphBitmap[dataLength];
                          glyphIndices = new ushort[dataLength];
                        }

                        GlyphInfo glyph = run.FirstGlyph;
                        for (int i = 0; i < glyphCount; i++)
                        {
                          glyphIndices[i] = glyph.GlyphIndex;
                          glyph = glyph.NextGlyph;
                        }

                        bitmapCache.GetDrawingData(runFontTables, fastPathSize, dataLength3, useHintingData,
                          runFormat.AllowFontSbits, glyphIndices, data, glyphCount);
                        fastPathFunc(data, run, runFontTables,
                          solidColor != 0 ? solidColor : argbColor,
                          fastPathMatrix.M31, fastPathMatrix.M32, fastPathScale);
                        usedFastPath = true;
                      }
                    }

                    if (!usedFastPath && useHintingData)
                    {
                      var hintingDataValue =
                        GlyphOutlineCache.Acquire(runFont, fastPathSize * dataLength3);
                      if (hintingDataValue == null)
                      {
                        try
                        {
                          hintingDataValue =
                            new GlyphOutlineCache(runFontTables);
                          hintingDataValue.Initialize(fastPathSize * dataLength3);
                        }
                        catch (Exception)
                        {
                          if (hintingDataValue != null)
                            hintingDataValue.Dispose();
                          hintingDataValue = null;
                        }
                      }

                      if (hintingDataValue != null)
                      {
                        try
                        {
                          if (!hintingDataValue.IsInvalid)
                          {
                            EnsureFontTables(runFontTables);
                            var fastPathData = fastPath2Func(run, hintingDataValue, runFontTables,
                              fastPathScale,
                              fastPathMatrix.M31, fastPathMatrix.M32, dataLength3);
                            path = fastPathData.ToPath(GrapeCity.Documents.Drawing.FillMode.Winding,
                              Matrix3x2.Identity);
                            Matrix3x2 gm = baseTransform;
                            baseTransform = Matrix3x2.Identity;
                            try
                            {
                              FillPath(path, solidColor != 0 ? solidColor : argbColor);
                            }
                            finally
                            {
                              baseTransform = gm;
                            }

                            usedFastPath = true;
                          }
                        }
                        finally
                        {
                          hintingDataValue.Release(runFont);
                        }
                      }
                    }
                  }
                }

                // Vertical runs take their general outline from GetCachedGlyphPath instead of
                // GetGlyphPath.
                if (!usedFastPath && (hasRunColor || runBrush != null))
                {
                  var runData = GetCachedGlyphPath(
                    run, runFont, runFontTables, useHintingData, runFontSize);
                  path = runData.ToPath(GrapeCity.Documents.Drawing.FillMode.Winding, transformMatrix);
                  if (!shouldEmboldenForBlackFill)
                  {
                    if (runBrush == null)
                      FillPath(path, (solidColor != 0 ? solidColor : argbColor));
                    else
                      FillPath(path, runBrush, overhang);
                  }
                  else
                  {
                    Region pathRegion = new Region(path.Widen(extraPen), false);
                    pathRegion.CombineWithPath(path, RegionCombineMode.Union, false);
                    if (runBrush == null)
                      FillRegion(pathRegion, (solidColor != 0 ? solidColor : argbColor));
                    else
                      FillRegion(pathRegion, runBrush, overhang);
                  }
                }
              }
              else if (!runFont.PostScript)
              {
                FillColorLayerVerticalRun(run, runFontTables, runFontSize,
                  (argbColor), runFormat.Palette, transformMatrix, extraPen);
              }
              else
              {
                FillCffColorLayerVerticalRun(run, runFontTables, runFontSize,
                  (argbColor), runFormat.Palette, transformMatrix, extraPen);
              }
            }

            // As in the horizontal branch, a pen reuses the filled outline or builds one, and
            // fills its widened outline in the pen colour.
            if (runPen != null)
            {
              if (path == null)
                path = GetCachedGlyphPath(
                  run, runFont, runFontTables, useHintingData,
                  runFontSize).ToPath(GrapeCity.Documents.Drawing.FillMode.Winding, transformMatrix);
              Region pathRegion = new Region(path.Widen(runPen), false);
              FillRegion(pathRegion, runPen.Color);
            }
          }
        }
        else
        {
          // Inline objects and tabs draw no glyphs, but horizontal ones still need the same start
          // adjustment so their decorations cover the run.
          if (!isVertical && isRtlRun ^ layoutVertical)
            drawY -= runLength;
        }

        #region Underline

        // Strikethrough and underline are drawn in the fore colour, and only when it is not
        // transparent. A solid brush colour alone does not enable them.
        if (argbColor != 0)
        {
          if (!run.undocumentedDoNotRender)
          {
            if (runFormat.Strikethrough)
            {
              // Advance to the span whose EndIndex reaches this run. Spans are in run order, so
              // the cursor never moves back.
              while (currentStrikethrough.EndIndex < runIndex)
              {
                currentStrikethrough = strikethroughAndUnderlines[++currentStrikethroughIndex];
              }

              GraphicsPath strikethrough;

              // Upright cluster runs take their strikethrough geometry from the font outline
              // routines at the span position. That geometry is positioned by the vertical
              // baseline offset and widened by the span thickness.
              if (runFormat.TextRunAsCluster && run.EmulatedUpright)
              {
                Matrix3x2 matrix = Matrix3x2.CreateTranslation(
                  run.VerticalBaselineOffset * resolutionScale + drawX, drawY);
                if (runFormat.CharWidthFactorApplied)
                  matrix = Matrix3x2.CreateScale(runFormat.CharWidthFactor, 1f) * matrix;
                PathBuilder geometry;
                if (!runFont.PostScript)
                {
                  geometry = GetTrueTypeStrikeThroughPath(run, runFontTables, runFontSize, currentStrikethrough.Position);
                }
                else
                {
                  geometry = GetCffStrikeThroughPath(run, runFontTables, runFontSize, currentStrikethrough.Position);
                }

                strikethrough =
                  geometry.ToPath(GrapeCity.Documents.Drawing.FillMode.Winding, matrix).Widen(
                    new Pen(currentStrikethrough.Thickness));
              }
              else
              {
                // The strike is a line along the run axis at the span offset. It is trimmed to
                // glyph ink when the run trims decorations, built per glyph when the run decorates
                // per glyph, and otherwise covers the full run length.
                float strikethroughOffset = currentStrikethrough.Position + drawX;
                float strikethroughThickness = currentStrikethrough.Thickness;
                float horY1 = drawY;
                float horY2 = drawY + runLength;

                if (run.TrimDecorations)
                  strikethrough = CreateDecorationLine(currentStrikethrough, runIndex, run,
                    !isVertical && (isRtlRun ^ layoutVertical),
                    strikethroughThickness, strikethroughOffset, horY1, horY2, runFontSize);
                else if (run.DecoratePerGlyph)
                  strikethrough = BuildVerticalTextPath(run, strikethroughThickness,
                    strikethroughOffset, horY1, horY2, runFontSize);
                else
                  strikethrough =
                    CreateLinePath(
                      new PointF(strikethroughOffset, horY1),
                      new PointF(strikethroughOffset, horY2),
                      strikethroughThickness);
              }
              // Every strikethrough branch produces a widened outline that is filled with the fore
              // colour.
              FillPath(strikethrough, argbColor);
            }

            if (runFormat.UnderlineOrDoubleUnderline)
            {
              // The underline cursor advances through its own span list in the same way as the
              // strikethrough cursor.
              while (currentDoubleUnderline.EndIndex < runIndex)
              {
                currentDoubleUnderline = doubleUnderlines[++currentDoubleUnderlineIndex];
              }

              GraphicsPath underline;

              // For upright clusters a single underline is one widened path at the span position.
              // A double underline is two paths, each half as thick.
              if (runFormat.TextRunAsCluster && run.EmulatedUpright)
              {
                Matrix3x2 matrix = Matrix3x2.CreateTranslation(
                  run.VerticalBaselineOffset * resolutionScale + drawX, drawY);
                if (runFormat.CharWidthFactorApplied)
                  matrix = Matrix3x2.CreateScale(runFormat.CharWidthFactor, 1f) * matrix;
                PathBuilder geometry;
                if (!runFormat.DoubleUnderline)
                {
                  if (!runFont.PostScript)
                  {
                    geometry = GetTrueTypeStrikeThroughPath(run, runFontTables, runFontSize, currentDoubleUnderline.Position);
                  }
                  else
                  {
                    geometry = GetCffStrikeThroughPath(run, runFontTables, runFontSize, currentDoubleUnderline.Position);
                  }

                  underline =
                    geometry.ToPath(GrapeCity.Documents.Drawing.FillMode.Winding, matrix).Widen(
                      new Pen(currentDoubleUnderline.Thickness));
                }
                else // double underline vertical
                {
                  // The double line offsets are symmetric about the span position. Example:
                  // thickness 2 gives half thickness 1, so the lines sit at position - 1.5 and
                  // position + 1.5.
                  float halfThickness = currentDoubleUnderline.Thickness * 0.5f;
                  float offset1 = currentDoubleUnderline.Position - halfThickness * 1.5f;
                  if (!runFont.PostScript)
                  {
                    geometry = GetTrueTypeStrikeThroughPath(run, runFontTables, runFontSize, offset1);
                  }
                  else
                  {
                    geometry = GetCffStrikeThroughPath(run, runFontTables, runFontSize, offset1);
                  }

                  underline =
                    geometry.ToPath(GrapeCity.Documents.Drawing.FillMode.Winding, matrix).Widen(
                      new Pen(halfThickness));
                  // The first of the two lines is filled here; the second is filled by the shared
                  // fill after the branch.
                  FillPath(underline, argbColor);
                  float offset2 = offset1 + halfThickness * 3.0f;
                  if (!runFont.PostScript)
                  {
                    geometry = GetTrueTypeStrikeThroughPath(run, runFontTables, runFontSize, offset2);
                  }
                  else
                  {
                    geometry = GetCffStrikeThroughPath(run, runFontTables, runFontSize, offset2);
                  }

                  underline =
                    geometry.ToPath(GrapeCity.Documents.Drawing.FillMode.Winding, matrix).Widen(
                      new Pen(halfThickness));
                }
              }
              else
              {
                float underlineOffset = currentDoubleUnderline.Position + drawX;
                float underlineThickness = currentDoubleUnderline.Thickness;
                float horY1 = drawY;
                float horY2 = drawY + runLength;

                // Same direction test that moved drawY earlier; it tells the trimming helper which
                // end of the run the ink starts at.
                bool inTopToBottom = !isVertical && (isRtlRun ^ layoutVertical);

                if (!runFormat.DoubleUnderline)
                {
                  if (run.TrimDecorations)
                    underline = CreateDecorationLine(currentDoubleUnderline, runIndex, run,
                      inTopToBottom, underlineThickness, underlineOffset, horY1, horY2, runFontSize);
                  else if (run.DecoratePerGlyph)
                    underline = BuildVerticalTextPath(run, underlineThickness, underlineOffset,
                      horY1, horY2, runFontSize);
                  else
                    underline = CreateLinePath(
                      new PointF(underlineOffset, horY1),
                      new PointF(underlineOffset, horY2),
                      underlineThickness);
                }
                else
                {
                  underlineThickness *= 0.5f;
                  float leftUnderline = underlineOffset - underlineThickness * 1.5f;
                  float rightUnderline = underlineOffset + underlineThickness * 1.5f;

                  if (run.TrimDecorations)
                  {
                    underline = CreateDecorationLine(currentDoubleUnderline, runIndex, run,
                      inTopToBottom, underlineThickness, leftUnderline, horY1, horY2, runFontSize);
                    FillPath(underline, argbColor);
                    underline = CreateDecorationLine(currentDoubleUnderline, runIndex, run,
                      inTopToBottom, underlineThickness, rightUnderline, horY1, horY2, runFontSize);
                  }
                  else if (run.DecoratePerGlyph)
                  {
                    underline = BuildVerticalTextPath(run, underlineThickness, leftUnderline,
                      horY1, horY2, runFontSize);
                    FillPath(underline, argbColor);
                    underline = BuildVerticalTextPath(run, underlineThickness, rightUnderline,
                      horY1, horY2, runFontSize);
                  }
                  else
                  {
                    underline = CreateLinePath(new PointF(leftUnderline, horY1),
                      new PointF(leftUnderline, horY2), underlineThickness);
                    FillPath(underline, argbColor);
                    underline = CreateLinePath(new PointF(rightUnderline, horY1),
                      new PointF(rightUnderline, horY2), underlineThickness);
                  }
                }
              }
              // Fills the single underline, or the second line of a double underline.
              FillPath(underline, argbColor);
            }
          }
        }
        #endregion Underline
      }
    }

    /// <summary>
    /// Builds a tab leader as one line at distance dy from lineY, snapped to a dash grid and
    /// widened by a pen that depends on the leader type. It returns null when the leader has no
    /// thickness or the trimmed span is too short. isVertical shifts the span back by its length.
    /// </summary>
    private static GraphicsPath CreateTabLeaderPath(Text.Font font, TabStopLeader leaderType,
      bool isVertical, float resolutionScale, float length, float startX, float lineY)
    {
      Pen pen;
      float leaderThickness;
      float dy;
      // Dot leaders use a round-capped sparse dash twice the underline thickness, raised by one
      // thickness. Hyphen leaders use a dense dash at the strikethrough metrics. Underline leaders
      // are solid at the underline metrics. Any other value gives round dots at strikethrough
      // height.
      switch (leaderType)
      {
        case TabStopLeader.Dot:
          leaderThickness = font.UnderlineThickness * resolutionScale;
          pen = new Pen(leaderThickness * 2.0f)
          {
            LineCap = PenLineCap.Round,
            DashPattern = SparsePattern
          };
          dy = lineY - leaderThickness;
          break;
        case TabStopLeader.Hyphen:
          leaderThickness = font.StrikethroughThickness * resolutionScale;
          pen = new Pen(leaderThickness)
          {
            DashPattern = DensePattern
          };
          dy = lineY - font.StrikethroughPosition * resolutionScale;
          break;
        case TabStopLeader.Underline:
          leaderThickness = font.UnderlineThickness * resolutionScale;
          pen = new Pen(leaderThickness);
          dy = lineY - font.UnderlinePosition * resolutionScale;
          break;
        default:
          leaderThickness = font.UnderlineThickness * resolutionScale;
          pen = new Pen(leaderThickness * 2.0f)
          {
            LineCap = PenLineCap.Round,
            DashPattern = SparsePattern
          };
          dy = lineY - font.StrikethroughPosition * resolutionScale - leaderThickness;
          break;
      }

      // A font with a zero decoration thickness yields no leader.
      if (leaderThickness == 0.0f)
        return null;

      // Each end is first pulled in by three thicknesses. The ends are then snapped to a grid of
      // five thicknesses measured from zero, so dashes in separate leaders line up.
      float interval = leaderThickness * 3.0f;
      float x0 = startX + interval;
      float x1 = startX + length - interval;
      interval = leaderThickness * 5.0f;
      if (isVertical)
      {
        x0 -= length;
        x1 -= length;
      }
      // For non-negative values, adding just under one interval before flooring rounds x0 up.
      // Example: thickness 1, startX 0, length 40 gives x0 = 3 → 5 and x1 = 37 → 35.
      if (x0 >= 0)
        x0 += interval * 0.999f;
      if (x1 < 0)
        x1 -= interval * 0.999f;
      x0 = (float) Math.Floor(x0 / interval) * interval;
      x1 = (float) Math.Floor(x1 / interval) * interval;
      // No leader is drawn when the snapped span is shorter than one thickness.
      if (x1 - x0 < leaderThickness)
        return null;

      LineFigure lineFigure = new LineFigure(new PointF(x0, dy))
      {
        Segments = new List<FigureSegment>(1) {new LineSegment(new PointF(x1, dy))}
      };

      return new GraphicsPath(GrapeCity.Documents.Drawing.FillMode.Winding, new IFigure[] {lineFigure}).
        Widen(pen);
    }

    /// <summary>
    /// Returns the filled outline of a straight segment widened to the given thickness, which the
    /// callers fill.
    /// </summary>
    private static GraphicsPath CreateLinePath(PointF point1, PointF point2, float thickness)
    {
      LineFigure lineFigure =
        new LineFigure(point1) {Segments = new List<FigureSegment>(1) {new LineSegment(point2)}};

      return new GraphicsPath(new IFigure[] {lineFigure}).Widen(new Pen(thickness));
    }

    /// <summary>
    /// Builds one decoration segment for a run, trimmed to ink at the span's ends. The span's first
    /// run loses its first glyph's leading placement. The span's last run ends at its last glyph's
    /// ink extent. The segment is built from (y1, offset) to (y2, offset).
    /// </summary>
    private static GraphicsPath CreateDecorationSegmentPath(GcGraphics.DecorationSpan underline, int runIndex, GlyphRun run,
      float thickness, float offset, float y1, float y2, float runFontSize)
    {
      TextFormat runFormat = run.Format;
      // Glyph metrics are in em units, so the char width factor scales the em size before they are
      // converted.
      if (runFormat.CharWidthFactorApplied)
      {
        runFontSize *= runFormat.CharWidthFactor;
      }

      bool rtl = run.RightToLeft;
      // At the span start, the leading edge moves inward by the first glyph's placement. For
      // left-to-right runs that edge is y1, and for right-to-left runs it is y2.
      if (runIndex == underline.StartIndex)
      {
        float glyphXPlacement = run.FirstGlyph.XPlacement * runFontSize;
        if (!rtl)
          y1 += glyphXPlacement;
        else
          y2 -= glyphXPlacement;
      }

      // At the span end, the advances of every glyph except the last are summed from the leading
      // edge. The trailing edge is then set to the last glyph's placement plus ink width. For a
      // run that both starts and ends the span, the sum starts from the already adjusted edge.
      if (runIndex == underline.EndIndex)
      {
        int i = 0;
        int glyphCount = run.GlyphCount - 1;
        GlyphInfo glyph = run.FirstGlyph;
        if (!rtl)
        {
          float startY1 = y1;
          for (; i < glyphCount; i++)
          {
            startY1 += glyph.GlyphAdvance * runFontSize;
            glyph = glyph.NextGlyph;
          }

          // Example: two glyphs in a left-to-right run with advance 0.5, placement 0.05 and ink
          // width 0.4, at em size 20, give y2 = y1 + 10 + 9.
          y2 = (glyph.XPlacement + glyph.InkWidth) * runFontSize + startY1;
        }
        else
        {
          float startY2 = y2;
          for (; i < glyphCount; i++)
          {
            startY2 -= glyph.GlyphAdvance * runFontSize;
            glyph = glyph.NextGlyph;
          }

          // The right-to-left case mirrors this, walking back from y2 and placing y1 at the last
          // glyph's ink extent.
          y1 = startY2 - runFontSize * (glyph.XPlacement + glyph.InkWidth);
        }
      }
      // The trimmed range is passed as the first coordinate and the offset as the second.
      return CreateLinePath(new PointF(y1, offset), new PointF(y2, offset), thickness);
    }
  }
}
