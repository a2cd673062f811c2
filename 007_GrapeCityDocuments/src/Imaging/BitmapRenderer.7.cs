/*
 * Turns shaped glyph runs into vector paths for the bitmap renderer: per-glyph decoration strokes
 * widened into filled outlines, and glyph outlines built from TrueType glyf contours. With
 * emulateBold set, CreateGlyphPath and CreateGlyphPathWithOffsets first try an emboldened route.
 * That route takes a GlyphContours object from a per-font cache keyed by a size value, loads
 * missing font tables and hands the object to an Add*Outlines* walker. Each walker follows the
 * run's linked glyph list and moves a pen by each advance. Glyphs with an empty Segments array go
 * to a builder that reads font units directly, such as BuildSimpleContourPath; the rest go through
 * FillGlyphPoints and then a scaled, flipped, transposed or rotated contour builder. When the
 * emboldened route yields no path, the plain CFF or glyf path builders are used, and every contour
 * builder applies the TrueType rule that two consecutive off-curve points imply an on-curve
 * midpoint.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Jpeg2000;

namespace GrapeCity.Documents.Imaging
{
    public partial class BitmapRenderer
    {
        /// <summary>
        /// Builds one short horizontal segment per glyph at height y, running from the glyph's
        /// placement offset to that point plus its width. All segments are then widened with a pen
        /// of lineWidth, so the result is a fillable outline. Each segment is a separate figure, so
        /// where a glyph's advance exceeds its width the stroke has a gap. Example, left to right
        /// with scale 0.01 and x0 = 10: a glyph with XPlacement 0, width 500 and advance 600 gives
        /// a segment from 10 to 15, and the next glyph starts at 16.
        /// </summary>
        private static GraphicsPath BuildHorizontalStrokePath(GlyphRun glyphRun, float lineWidth, float y, float x0, float x1, float scale)
        {
            var font = glyphRun.Format;
            // When the format has EmbeddedBold, scale is multiplied by CharWidthFactor, so every
            // placement, width and advance below grows by that factor.
            if (font.EmbeddedBold)
                scale *= font.CharWidthFactor;
            List<IFigure> lines = new List<IFigure>();
            var n = 0;
            var glyphCount = glyphRun.GlyphCount;
            var glyph = glyphRun.FirstGlyph;
            // Left-to-right runs start at x0 and move right; x1 is read only by the right-to-left
            // branch.
            if (!glyphRun.RightToLeft)
            {
                var x = x0;
                for (; n < glyphCount; n++)
                {
                    // xPlacement is where the glyph's segment starts and gx adds the scaled width;
                    // the pen x moves by the advance independently of both.
                    var xPlacement = (glyph.XPlacement * scale) + x;
                    var gx = (glyph.GlyphWidth * scale) + xPlacement;
                    x += glyph.GlyphAdvance * scale;
                    lines.Add(new LineFigure(new PointF(xPlacement, y))
                    {
                        Segments = new List<IPathSource>(1)
                          {
                            new LineSegment(new PointF(gx, y))
                          }
                    });
                    glyph = glyph.NextGlyph;
                }
            }
            else
            {
                // Right-to-left runs start at the right edge x1 and walk left, so placement is
                // subtracted and each segment runs from its left end gx to xPlacement.
                var x = x1;
                for (; n < glyphCount; n++)
                {
                    var xPlacement = x - (glyph.XPlacement * scale);
                    var gx =
                      xPlacement - (glyph.GlyphWidth * scale);
                    x -= glyph.GlyphAdvance * scale;
                    lines.Add(new LineFigure(new PointF(gx, y))
                    {
                        Segments = new List<IPathSource>(1)
              { new LineSegment(new PointF(xPlacement, y)) }
                    });
                    glyph = glyph.NextGlyph;
                }
            }
            // Widening turns each zero-thickness segment into a band lineWidth thick centered on
            // y.
            return new GraphicsPath(lines.ToArray())
              .Widen(new Pen(lineWidth));
        }

        /// <summary>
        /// Returns a vertical line at x from y0 to y1, trimmed at the ends of a decoration span.
        /// The run at span.FirstIndex moves its start by the first glyph's placement. The run at
        /// span.LastIndex ends at the extent of its last glyph's placement plus width rather than
        /// at the full advance. Runs between the two keep the y0 and y1 they were given.
        /// </summary>
        private static GraphicsPath BuildDecorationLine(GcGraphics.DecorationSpan span, int runIndex,
          GlyphRun glyphRun, bool verticalBaseline, float lineWidth, float x,
          float y0, float y1, float scale)
        {
            var font = glyphRun.Format;
            if (font.EmbeddedBold)
                scale *= font.CharWidthFactor;
            // This runs before the last-run step, so when one run is both first and last, the end
            // is measured from the already shifted start.
            if (runIndex == span.FirstIndex)
            {
                var xPlacement =
                    glyphRun.FirstGlyph.XPlacement * scale;
                // When verticalBaseline is false the line grows from y0 downward and the offset
                // moves y0; when it is true the line grows from y1 upward and the offset moves y1
                // instead.
                if (!verticalBaseline)
                    y0 += xPlacement;
                else
                    y1 -= xPlacement;
            }
            if (runIndex == span.LastIndex)
            {
                var n = 0;
                // Only the advances of all glyphs but the last are summed; the last glyph adds its
                // placement plus width. Example with scale 0.01, y0 = 0 and three glyphs of
                // advance 600, the last with XPlacement 0 and width 500: the loop reaches 12, and
                // y1 becomes 12 + 5 = 17, not 18.
                var glyphCount = glyphRun.GlyphCount - 1;
                var glyph = glyphRun.FirstGlyph;
                if (!verticalBaseline)
                {
                    var y = y0;
                    for (; n < glyphCount; n++)
                    {
                        y += glyph.GlyphAdvance * scale;
                        glyph = glyph.NextGlyph;
                    }
                    y1 = ((glyph.XPlacement + glyph.GlyphWidth) * scale)
                      + y;
                }
                else
                {
                    var y = y1;
                    for (; n < glyphCount; n++)
                    {
                        y -= glyph.GlyphAdvance * scale;
                        glyph = glyph.NextGlyph;
                    }
                    // Mirror of the case above: the walk starts at y1 and moves up, and y0 is set
                    // to the far end of the last glyph's placement plus width.
                    y0 = y - (scale *
                      (glyph.XPlacement + glyph.GlyphWidth));
                }
            }
            // CreateLinePath receives the possibly trimmed ends and the stroke width.
            return CreateLinePath(
              new PointF(x, y0), new PointF(x, y1), lineWidth);
        }

        /// <summary>
        /// Vertical counterpart of BuildHorizontalStrokePath: one segment per glyph at fixed x,
        /// from y0 plus the glyph's YPlacement down by its width, with the pen advancing by
        /// GlyphAdvance. lineWidthFactor plays the role of the scale, and the segments are widened
        /// with a pen of lineWidth.
        /// </summary>
        private static GraphicsPath BuildVerticalStrokePath(GlyphRun glyphRun,
          float lineWidth, float x, float y0, float y, float lineWidthFactor)
        {
            var font = glyphRun.Format;
            // CharWidthFactor is applied only when the run is embedded-bold and not
            // EmulatedUpright; upright runs keep lineWidthFactor unchanged.
            if (font.EmbeddedBold && !glyphRun.EmulatedUpright)
                lineWidthFactor *= font.CharWidthFactor;

            List<IFigure> lines = new List<IFigure>();
            var n = 0;
            var glyphCount = glyphRun.GlyphCount;
            var glyph = glyphRun.FirstGlyph;
            var y00 = y0;
            for (; n < glyphCount; n++)
            {
                var yPlacement = glyph.YPlacement * lineWidthFactor + y00;
                var gy = glyph.GlyphWidth * lineWidthFactor + yPlacement;
                // The pen y00 moves by the full advance even though the segment covers only the
                // width, leaving gaps between glyphs whose advance exceeds their width.
                y00 += glyph.GlyphAdvance * lineWidthFactor;
                lines.Add(new LineFigure(new PointF(x, yPlacement))
                {
                    Segments = new List<IPathSource>(1)
            { new LineSegment(new PointF(x, gy)) }
                });
                glyph = glyph.NextGlyph;
            }
            return new GraphicsPath(lines.ToArray())
              .Widen(new Pen(lineWidth));
        }

        /// <summary>
        /// Ensures the tables the emboldened outline code reads are loaded: glyf outlines,
        /// horizontal metrics, vertical metrics and the horizontal header. The checks cascade from
        /// glyf, so each branch loads the first missing table together with those after it.
        /// </summary>
        internal static void LoadRequiredTables(FontTables ft)
        {
            if (ft._glyfTable == null)
                ft.LoadTables(TableTag.GlyfDraw, TableTag.hmtx,
                  TableTag.vmtx, TableTag.hhea);
            else if (ft._hmtxTable == null)
                ft.LoadTables(TableTag.hmtx,
                  TableTag.vmtx, TableTag.hhea);
            else if (ft._vmtxTable == null)
            {
                // vmtx is loaded only for fonts that have vertical metrics; otherwise it stays
                // null, and FillGlyphPoints then reads ascender and descender from the typographic
                // values or from hhea, which is why hhea is loaded here in that case.
                if (ft.Font.HasVerticalMetrics)
                    ft.LoadTables(TableTag.vmtx);
                else if (ft._hheaTable == null)
                    ft.LoadTables(TableTag.hhea);
            }
        }

        /// <summary>
        /// Returns the outline path for a horizontal run. With emulateBold it tries an emboldened
        /// GlyphContours and builds through AddGlyphOutlinesAscending with a rounding factor of 10.
        /// Without it, or when that route yields nothing, it falls back to the CFF builder for
        /// PostScript fonts and to the glyf builder otherwise.
        /// </summary>
        private static PathBuilder CreateGlyphPath(GlyphRun glyphRun,
          Text.Font font_, FontTables ft, bool emulateBold, float size)
        {
            PathBuilder pathv = null;
            if (emulateBold)
            {
                // Cache key and bold amount come from the em size times ten, rounded: with size =
                // 12 / 2048 and UnitsPerEm 2048 the em is 12 output units and normalized becomes
                // 120.
                var normalized = (int)(size * font_.UnitsPerEm * 10 + 0.5f);

                GlyphContours glyph =
                  GlyphContours.FromCache(font_, normalized);
                // On a cache miss a new GlyphContours is created and emboldened. Any exception
                // disposes the partial object and leaves glyph null, so the method uses the
                // non-bold fallback.
                if (glyph == null)
                {
                    try
                    {
                        glyph = new GlyphContours(ft);
                        glyph.MakeBold(normalized);
                    }
                    catch (Exception)
                    {
                        glyph?.Dispose();
                        glyph = null;
                    }
                }
                if (glyph != null)
                {
                    try
                    {
                        // An invalid contour object produces no path, leaving pathv null so the
                        // fallback below runs; the tables are loaded only when they will be used.
                        if (!glyph.IsInvalid)
                        {
                            LoadRequiredTables(ft);

                            pathv = AddGlyphOutlinesAscending(
                              glyphRun, glyph, ft, size, 0, 0, 10);
                        }
                    }
                    finally
                    {
                        // The object goes back to the cache in every case, including when it is
                        // invalid or building throws, so a later call at the same size can reuse
                        // it.
                        glyph.ReturnToCache(font_);
                    }
                }
            }
            // pathv is null when emulateBold is false, when creation failed, or when the contours
            // were invalid.
            return pathv ?? (font_.PostScript
              ? BuildCffPath(glyphRun, ft, size)
              : BuildGlyfPath(glyphRun, ft, size));
        }

        /// <summary>
        /// Lays glyph outlines along a horizontal baseline starting at pen (x, y), in output units
        /// where s converts font units. Each glyph's origin is computed before the pen moves, and Y
        /// placement is subtracted because output y grows downward. The rounding factor is passed
        /// through to BuildScaledContourPath.
        /// </summary>
        private static PathBuilder AddGlyphOutlinesAscending(GlyphRun glyphRun,
          GlyphContours outlineGlyph, FontTables ft, float s, float x,
          float y, int lineRoundFactor)
        {
            var glyphCount = glyphRun.GlyphCount;
            PathBuilder path = new PathBuilder(glyphCount << 1, false);
            var glyf = ft._glyfTable;
            var glyph = glyphRun.FirstGlyph;
            var rightToLeft = glyphRun.RightToLeft;
            for (var i = 0; i < glyphCount; i++)
            {
                var x0 = x;
                var offset = s * glyph.XPlacement;
                // Left to right: the glyph sits at the current pen and the pen then moves right by
                // the advance.
                if (!rightToLeft)
                    x += s * glyph.GlyphAdvance;
                else
                {
                    // Right to left: the pen moves left by the advance, and the glyph's left edge
                    // goes one glyph width left of the old pen. The placement is negated, so a
                    // positive XPlacement shifts the glyph left.
                    x -= s * glyph.GlyphAdvance;
                    x0 -= s * glyph.GlyphWidth;
                    offset = -offset;
                }
                var glyphIndex = glyph.GlyphIndex;
                var g = glyf.Glyphs[glyphIndex];
                // Empty glyph slots and glyphs with no contours add nothing, but the pen has
                // already moved, so spacing is kept.
                if (g != null)
                {
                    var edges = g.GetContours();
                    if (edges.Length != 0)
                    {
                        // Glyphs with an empty Segments array are built straight from their
                        // font-unit coordinates. The rest first have their points copied, scaled
                        // and emboldened into outlineGlyph, which is then traced.
                        if (g.Segments.Length == 0)
                            BuildSimpleContourPath(g, path, edges, s, x0 + offset,
                                y - (s * glyph.YPlacement));
                        else
                        {
                            FillGlyphPoints(g, ft, glyphIndex, outlineGlyph,
                              edges);
                            BuildScaledContourPath(outlineGlyph, path, edges, x0 + offset,
                              y - (s * glyph.YPlacement), lineRoundFactor);
                        }
                    }
                }
                glyph = glyph.NextGlyph;
            }
            return path;
        }

        /// <summary>
        /// Same walk as AddGlyphOutlinesAscending with every horizontal direction reversed:
        /// left-to-right pens move left and right-to-left pens move right. Placement is subtracted,
        /// Y placement is added, and glyphs go through the FlippedX builders.
        /// </summary>
        private static PathBuilder AddGlyphOutlinesDescending(GlyphRun glyphRun,
          GlyphContours outlineGlyph, FontTables ft, float s, float x, float y,
          int lineRoundFactor)
        {
            var glyphCount = glyphRun.GlyphCount;
            PathBuilder path = new PathBuilder(glyphCount << 1, false);
            var glyf = ft._glyfTable;
            var glyph = glyphRun.FirstGlyph;
            var rightToLeft = glyphRun.RightToLeft;
            for (var i = 0; i < glyphCount; i++)
            {
                var x0 = x;
                var offset = s * glyph.XPlacement;
                if (!rightToLeft) x -= s * glyph.GlyphAdvance;
                else
                {
                    x += s * glyph.GlyphAdvance;
                    x0 += s * glyph.GlyphWidth;
                    offset = -offset;
                }

                var glyphIndex = glyph.GlyphIndex;
                var g = glyf.Glyphs[glyphIndex];
                if (g != null)
                {
                    var edges = g.GetContours();
                    if (edges.Length != 0)
                    {
                        if (g.Segments.Length == 0)
                            AddGlyfFlippedX(g, path, edges, s, x0 - offset,
                                y + (s * glyph.YPlacement));
                        else
                        {
                            FillGlyphPoints(g, ft, glyphIndex, outlineGlyph,
                              edges);
                            AddContourFlippedX(outlineGlyph, path, edges, x0 - offset,
                              y + (s * glyph.YPlacement), lineRoundFactor);
                        }
                    }
                }
                glyph = glyph.NextGlyph;
            }
            return path;
        }

        /// <summary>
        /// Variant that moves the pen along y instead of x: advances change y, XPlacement shifts
        /// along y and YPlacement along x, and glyphs go through the Transposed builders.
        /// </summary>
        private static PathBuilder AddVerticalGlyphOutlinesAscending(GlyphRun glyphRun,
          GlyphContours outlineGlyph, FontTables ft, float s, float x, float y,
          int lineRoundFactor)
        {
            var glyphCount = glyphRun.GlyphCount;
            PathBuilder path = new PathBuilder(glyphCount << 1, false);
            var glyf = ft._glyfTable;
            var glyph = glyphRun.FirstGlyph;
            var rightToLeft = glyphRun.RightToLeft;
            for (var i = 0; i < glyphCount; i++)
            {
                var y0 = y;
                var offset = s * glyph.XPlacement;
                if (!rightToLeft)
                    y += s * glyph.GlyphAdvance;
                else
                {
                    y -= s * glyph.GlyphAdvance;
                    y0 -= s * glyph.GlyphWidth;
                    offset = -offset;
                }
                var glyphIndex = glyph.GlyphIndex;
                var g = glyf.Glyphs[glyphIndex];
                if (g != null)
                {
                    var edges = g.GetContours();
                    if (edges.Length != 0)
                    {
                        if (g.Segments.Length == 0)
                            AddGlyfTransposed(g, path, edges, s, x + s * glyph.YPlacement,
                                y0 + offset);
                        else
                        {
                            FillGlyphPoints(g, ft, glyphIndex, outlineGlyph,
                              edges);
                            AddContourTransposed(outlineGlyph, path, edges,
                              x + s * glyph.YPlacement, y0 + offset, lineRoundFactor);
                        }
                    }
                }
                glyph = glyph.NextGlyph;
            }
            return path;
        }

        /// <summary>
        /// Reverse of the vertical-ascending walk: left-to-right runs move the pen up, placements
        /// are negated, and glyphs go through the Rotated builders.
        /// </summary>
        private static PathBuilder AddVerticalGlyphOutlinesDescending(GlyphRun glyphRun,
          GlyphContours outlineGlyph, FontTables ft, float s, float x, float y,
          int lineRoundFactor)
        {
            var glyphCount = glyphRun.GlyphCount;
            PathBuilder path = new PathBuilder(glyphCount << 1, false);
            var glyf = ft._glyfTable;
            var glyph = glyphRun.FirstGlyph;
            var rightToLeft = glyphRun.RightToLeft;
            for (var i = 0; i < glyphCount; i++)
            {
                var y0 = y;
                var offset = s * glyph.XPlacement;
                if (!rightToLeft)
                    y -= s * glyph.GlyphAdvance;
                else
                {
                    y += s * glyph.GlyphAdvance;
                    y0 += s * glyph.GlyphWidth;
                    offset = -offset;
                }
                var glyphIndex = glyph.GlyphIndex;
                var g = glyf.Glyphs[glyphIndex];
                if (g != null)
                {
                    var edges = g.GetContours();
                    if (edges.Length != 0)
                    {
                        if (g.Segments.Length == 0)
                            AddGlyfRotated(g, path, edges, s,
                                x - (s * glyph.YPlacement), y0 - offset);
                        else
                        {
                            FillGlyphPoints(g, ft, glyphIndex, outlineGlyph,
                              edges);
                            AddContourRotated(outlineGlyph, path, edges,
                              x - (s * glyph.YPlacement), y0 - offset, lineRoundFactor);
                        }
                    }
                }
                glyph = glyph.NextGlyph;
            }
            return path;
        }

        /// <summary>
        /// Counterpart of CreateGlyphPath for vertical runs: same cache, bold and fallback steps.
        /// The emboldened route uses AddGlyphOutlinesWithOffsets, and the fallback uses the
        /// vertical CFF or glyf builders.
        /// </summary>
        private static PathBuilder CreateGlyphPathWithOffsets(GlyphRun glyphRun,
          Text.Font font_, FontTables ft, bool emulateBold, float size)
        {
            PathBuilder pathv = null;
            if (emulateBold)
            {
                // Same cache key as in CreateGlyphPath, so horizontal and vertical paths at one
                // size share one emboldened GlyphContours.
                var normalized = (int)(size * font_.UnitsPerEm * 10 + 0.5f);
                GlyphContours glyph =
                  GlyphContours.FromCache(font_, normalized);
                if (glyph == null)
                {
                    try
                    {
                        glyph = new GlyphContours(ft);
                        glyph.MakeBold(normalized);
                    }
                    catch (Exception)
                    {
                        glyph?.Dispose();
                        glyph = null;
                    }
                }
                if (glyph != null)
                {
                    try
                    {
                        if (!glyph.IsInvalid)
                        {
                            LoadRequiredTables(ft);
                            pathv = AddGlyphOutlinesWithOffsets(
                              glyphRun, glyph, ft, size, 0, 0, 10);
                        }
                    }
                    finally
                    {
                        glyph.ReturnToCache(font_);
                    }
                }
            }
            // PostScript fonts take the CFF vertical builder, others the glyf vertical builder.
            return pathv ?? (font_.PostScript
              ? BuildCffVerticalPath(glyphRun, ft, size)
              : BuildGlyfVerticalPath(glyphRun, ft, size));
        }

        /// <summary>
        /// Stacks glyphs top to bottom from pen (x, y), and y then grows by each advance. When vmtx
        /// is present, each glyph's top lies below y by its top side bearing. Glyphs flagged
        /// EmulatedUpright are shifted left by half their width.
        /// </summary>
        private static PathBuilder AddGlyphOutlinesWithOffsets(GlyphRun glyphRun,
          GlyphContours outlineGlyph, FontTables ft, float s, float x,
          float y, int lineRoundFactor)
        {
            var glyphCount = glyphRun.GlyphCount;
            PathBuilder path = new PathBuilder(glyphCount << 1, false);
            var glyf = ft._glyfTable;
            var vmtx = ft._vmtxTable;
            var upright = 0;
            var ascender = ft.Font.VerticalAscender;
            var glyph = glyphRun.FirstGlyph;
            for (int gi = 0; gi < glyphCount; gi++)
            {
                // Integer division in font units: a width of 1001 gives an upright shift of -500.
                if ((glyph.Flags & GlyphFlags.EmulatedUpright) != 0)
                    upright = -glyph.GlyphWidthUnits / 2;
                else
                    upright = 0;
                var glyphIndex = glyph.GlyphIndex;
                var g = glyf.Glyphs[glyphIndex];
                if (g != null)
                {
                    var edges = g.GetContours();
                    if (edges.Length != 0)
                    {
                        // With vmtx the per-glyph vertical origin is YMax plus the top side
                        // bearing; without it the font-wide VerticalAscender is used for every
                        // glyph. Example with s = 0.01, YPlacement 0, YMax 700 and bearing 100:
                        // ascender is 800, and the glyph's top point lands at y + 8 - 7 = y + 1,
                        // one bearing below the pen.
                        if (vmtx != null)
                            ascender = g.YMax + vmtx.GetTopSideBearing(glyphIndex);

                        // Placement and the upright shift are added in font units before scaling
                        // by s.
                        if (g.Segments.Length == 0)
                            BuildSimpleContourPath(g, path, edges, s,
                                x + ((glyph.XPlacement + upright) * s),
                                y + ((glyph.YPlacement + ascender) * s));
                        else
                        {
                            FillGlyphPoints(g, ft, glyphIndex, outlineGlyph,
                              edges);
                            BuildScaledContourPath(outlineGlyph, path, edges,
                              x + ((glyph.XPlacement + upright) * s),
                              y + ((glyph.YPlacement + ascender) * s),
                              lineRoundFactor);
                        }
                    }
                }
                // The pen moves even for glyphs that drew nothing.
                y += s * glyph.GlyphAdvance;
                glyph = glyph.NextGlyph;
            }
            return path;
        }

        /// <summary>
        /// Bottom-to-top mirror of AddGlyphOutlinesWithOffsets: offsets are subtracted, the pen
        /// moves up by each advance, and glyphs go through the FlippedX builders.
        /// </summary>
        private static PathBuilder AddGlyphOutlinesWithOffsetsDescending(GlyphRun glyphRun,
          GlyphContours outlineGlyph, FontTables ft, float s, float x,
          float y, int lineRoundFactor)
        {
            var glyphCount = glyphRun.GlyphCount;
            PathBuilder path = new PathBuilder(glyphCount << 1, false);
            var glyf = ft._glyfTable;
            var vmtx = ft._vmtxTable;
            var upright = 0;
            var ascender = ft.Font.VerticalAscender;
            var glyph = glyphRun.FirstGlyph;
            for (int gi = 0; gi < glyphCount; gi++)
            {
                if ((glyph.Flags & GlyphFlags.EmulatedUpright) != 0)
                    upright = -glyph.GlyphWidthUnits / 2;
                else
                    upright = 0;
                var glyphIndex = glyph.GlyphIndex;
                var g = glyf.Glyphs[glyphIndex];
                if (g != null)
                {
                    var edges = g.GetContours();
                    if (edges.Length != 0)
                    {
                        if (vmtx != null)
                            ascender = g.YMax + vmtx.GetTopSideBearing(glyphIndex);

                        if (g.Segments.Length == 0)
                            AddGlyfFlippedX(g, path, edges, s,
                                x - ((glyph.XPlacement + upright) * s),
                                y - ((glyph.YPlacement + ascender) * s));
                        else
                        {
                            FillGlyphPoints(g, ft, glyphIndex, outlineGlyph,
                              edges);
                            AddContourFlippedX(outlineGlyph, path, edges,
                              x - ((glyph.XPlacement + upright) * s),
                              y - ((glyph.YPlacement + ascender) * s),
                              lineRoundFactor);
                        }
                    }
                }
                y -= s * glyph.GlyphAdvance;
                glyph = glyph.NextGlyph;
            }
            return path;
        }

        /// <summary>
        /// Variant with axes swapped: the vertical origin offset moves x left, and XPlacement and
        /// the upright shift move along y. The pen moves left by each advance, and glyphs go
        /// through the Transposed builders.
        /// </summary>
        private static PathBuilder AddVerticalGlyphOutlinesWithOffsetsAscending(GlyphRun glyphRun,
          GlyphContours outlineGlyph, FontTables ft, float s, float x,
          float y, int lineRoundFactor)
        {
            var glyphCount = glyphRun.GlyphCount;
            PathBuilder path = new PathBuilder(glyphCount << 1, false);
            var glyf = ft._glyfTable;
            var vmtx = ft._vmtxTable;
            var upright = 0;
            var ascender = ft.Font.VerticalAscender;
            var glyph = glyphRun.FirstGlyph;
            for (int gi = 0; gi < glyphCount; gi++)
            {
                if ((glyph.Flags & GlyphFlags.EmulatedUpright) != 0)
                    upright = -glyph.GlyphWidthUnits / 2;
                else
                    upright = 0;
                var glyphIndex = glyph.GlyphIndex;
                var g = glyf.Glyphs[glyphIndex];
                if (g != null)
                {
                    var edges = g.GetContours();
                    if (edges.Length != 0)
                    {
                        if (vmtx != null)
                            ascender = g.YMax + vmtx.GetTopSideBearing(glyphIndex);

                        if (g.Segments.Length == 0)
                            AddGlyfTransposed(g, path, edges, s,
                                x - ((glyph.YPlacement + ascender) * s),
                                y + ((glyph.XPlacement + upright) * s));
                        else
                        {
                            FillGlyphPoints(g, ft, glyphIndex, outlineGlyph,
                              edges);
                            AddContourTransposed(outlineGlyph, path, edges,
                              x - ((glyph.YPlacement + ascender) * s),
                              y + ((glyph.XPlacement + upright) * s),
                              lineRoundFactor);
                        }
                    }
                }
                x -= s * glyph.GlyphAdvance;
                glyph = glyph.NextGlyph;
            }
            return path;
        }

        /// <summary>
        /// Opposite of the previous walk: the origin offset moves x right and offsets are
        /// subtracted from y. The pen moves right by each advance, and glyphs go through the
        /// Rotated builders.
        /// </summary>
        private static PathBuilder AddVerticalGlyphOutlinesWithOffsetsDescending(GlyphRun glyphRun,
          GlyphContours outlineGlyph, FontTables ft, float s, float x,
          float y, int lineRoundFactor)
        {
            var glyphCount = glyphRun.GlyphCount;
            PathBuilder path = new PathBuilder(glyphCount << 1, false);
            var glyf = ft._glyfTable;
            var vmtx = ft._vmtxTable;
            var upright = 0;
            var ascender = ft.Font.VerticalAscender;
            var glyph = glyphRun.FirstGlyph;
            for (int gi = 0; gi < glyphCount; gi++)
            {
                if ((glyph.Flags & GlyphFlags.EmulatedUpright) != 0)
                    upright = -glyph.GlyphWidthUnits / 2;
                else
                    upright = 0;
                var glyphIndex = glyph.GlyphIndex;
                var g = glyf.Glyphs[glyphIndex];
                if (g != null)
                {
                    var edges = g.GetContours();
                    if (edges.Length != 0)
                    {
                        if (vmtx != null)
                            ascender = g.YMax + vmtx.GetTopSideBearing(glyphIndex);

                        if (g.Segments.Length == 0)
                            AddGlyfRotated(g, path, edges, s,
                                x + ((glyph.YPlacement + ascender) * s),
                                y - ((glyph.XPlacement + upright) * s));
                        else
                        {
                            FillGlyphPoints(g, ft, glyphIndex, outlineGlyph,
                              edges);
                            AddContourRotated(outlineGlyph, path, edges,
                              x + ((glyph.YPlacement + ascender) * s),
                              y - ((glyph.XPlacement + upright) * s),
                              lineRoundFactor);
                        }
                    }
                }
                x += s * glyph.GlyphAdvance;
                glyph = glyph.NextGlyph;
            }
            return path;
        }

        /// <summary>
        /// Loads one glyph into outlineGlyph: copies its point flags and writes every contour point
        /// scaled by outlineGlyph.Scale and rounded. It then appends four metric points after the
        /// outline and emboldens the result in place. Callers then trace outlineGlyph.Points with
        /// the same edges. The four extra points hold, in order, the horizontal origin x, the
        /// origin plus advance width, the top y and the bottom y.
        /// </summary>
        internal unsafe static void FillGlyphPoints(
          GlyfTable.GlyfGlyph glyph, FontTables ft,
          int glyphIndex, GlyphContours outlineGlyph,
          GlyfTable.ContourRange[] edges)
        {
            GlyphMetricsTable hmtx = ft._hmtxTable;
            VerticalMetricsTable vmtx = ft._vmtxTable;
            var ascender = 0;
            var descender = 0;
            // Without vertical metrics, top and bottom come from the font: typographic values when
            // UseTypoMetrics is set, with the descender's sign flipped, otherwise hhea. These are
            // only used at the end when vmtx is null.
            if (vmtx == null)
            {
                Text.Font truetype = ft.Font;
                if (truetype.UseTypoMetrics)
                {
                    ascender = truetype.HorizontalAscender;
                    descender = -truetype.HorizontalDescender;
                }
                else
                {
                    ascender = ft._hheaTable.ascender;
                    descender = ft._hheaTable.descender;
                }
            }
            // The flag word count covers the outline points plus the four metric points written
            // below.
            var numofcrds = PixelBlender.GetFlagWordCount(glyph.PointCount + 4);

            // Flags are copied raw through pinned pointers, so outlineGlyph.Flags must have room
            // for numofcrds words.
            fixed (uint* src = glyph.Flags, dst = outlineGlyph.Flags)
            {
                PixelBlender.CopyFlags(src, dst, numofcrds);
            }

            var points2 = outlineGlyph.Points;
            float emUnitsToPixels = outlineGlyph.Scale;
            // For a simple outline every contour range in edges is copied point by point. A glyph
            // that is neither simple nor composite gets no contour points here.
            if (glyph is GlyfTable.SimpleGlyphOutline)
            {
                for (var i = 0; i < edges.Length; i++)
                {
                    var edg = edges[i];
                    for (var j = edg.End + 1, x = edg.Start; x < j; x++)
                    {
                        points2[x] = new PointF(
                          PixelBlender.Round(glyph.GetX(x) * emUnitsToPixels), PixelBlender.Round(
                            glyph.GetY(x) * emUnitsToPixels));
                    }
                }
            }
            else
            {
                GlyfTable.CompositeGlyphOutline composite =
                  glyph as GlyfTable.CompositeGlyphOutline;
                // For a composite, edges holds the contours of all components in order, so
                // edgesIdx advances by each component's contour count. The points are read through
                // the composite's own GetX and GetY.
                if (composite != null)
                {
                    var components = composite.Components;
                    GlyfTable.GlyfGlyph[] glyphs = ft._glyfTable.Glyphs;
                    var edgesIdx = 0;

                    for (var i = 0; i < components.Count; i++)
                    {
                        var glyphIdx = components[i].GlyphIndex;
                        GlyfTable.GlyfGlyph glyphTmp = glyphs[glyphIdx];
                        if (glyphTmp != null)
                        {
                            var diu = glyphTmp.ContourEnds.Length;
                            for (var j = 0; j < diu; j++)
                            {
                                GlyfTable.ContourRange ue =
                                  edges[j + edgesIdx];
                                for (var ceh = ue.End + 1, dix = ue.Start; dix < ceh; dix++)
                                {
                                    points2[dix] = new PointF(
                                      PixelBlender.Round(glyph.GetX(dix) *
                                      emUnitsToPixels), PixelBlender.Round(
                                        glyph.GetY(dix) * emUnitsToPixels));
                                }
                            }
                            edgesIdx += diu;
                        }
                    }
                }
            }

            var adv1 = glyph.PointCount;
            // Horizontal origin in font units is XMin minus the left side bearing, and the advance
            // width is added to it for the right metric point. Example: XMin 50, bearing 50 and
            // advance 600 give 0 and 600.
            var adv0 = glyph.XMin - hmtx.GetLeftSideBearing(glyphIndex);
            var advw = adv0 + hmtx.GetAdvanceWidth(glyphIndex);
            int hsb1, hsb2;
            // With vmtx, top is YMax plus the top side bearing and bottom is top minus the advance
            // height; e.g. YMax 700, bearing 100 and advance height 1000 give 800 and -200.
            if (vmtx != null)
            {
                hsb1 = glyph.YMax + vmtx.GetTopSideBearing(glyphIndex);
                hsb2 = hsb1 - vmtx.GetAdvanceHeight(glyphIndex);
            }
            else
            {
                hsb1 = ascender;
                hsb2 = descender;
            }

            // Stored at indexes PointCount through PointCount + 3, directly after the outline
            // points, scaled and rounded like them.
            points2[adv1] = new PointF(
              PixelBlender.Round(emUnitsToPixels * adv0), 0);
            points2[adv1 + 1] = new PointF(
              PixelBlender.Round(emUnitsToPixels * advw), 0);
            points2[adv1 + 2] = new PointF(0, PixelBlender.Round(emUnitsToPixels * hsb1));
            points2[adv1 + 3] = new PointF(0, PixelBlender.Round(emUnitsToPixels * hsb2));
            // Emboldening runs only after every point, including the four metric points, has been
            // filled.
            outlineGlyph.Embolden(glyph, 0, false, false);
        }


        /// <summary>
        /// Traces each contour range of glyph.Points into path without offset or scale, negating Y
        /// to turn y-up coordinates into y-down ones. Example contour [A off, B on, C off, D off]:
        /// the start is the midpoint M of A and D. A then curves to B and B is skipped, and C
        /// curves to the midpoint of C and D. D, being last, curves back to M before the figure
        /// closes.
        /// </summary>
        internal static void BuildContourPath(GlyphContours glyph,
          PathBuilder path, GlyfTable.ContourRange[] edges)
        {
            uint[] as_ = glyph.Flags;
            PointF[] points = glyph.Points;
            for (var i = 0; i < edges.Length; i++)
            {
                var edg = edges[i];
                var firstOnCurve = edg.Start;
                var firstPt = edg.End;
                float startX, startY;
                // The start is the first point if on-curve, else the last point if on-curve, else
                // the midpoint of the two. A point used as the start is excluded from the loop so
                // it is not drawn twice.
                if (PixelBlender.IsOnCurve(as_, firstOnCurve))
                {
                    var fp = points[firstOnCurve];
                    startX = fp.X;
                    startY = -fp.Y;
                    firstOnCurve++;
                }
                else if (PixelBlender.IsOnCurve(as_, firstPt))
                {
                    var fp = points[firstPt];
                    startX = fp.X;
                    startY = -fp.Y;
                    firstPt--;
                }
                else
                {
                    var fp = points[firstOnCurve];
                    var pts = points[firstPt];
                    startX = (fp.X + pts.X) * 0.5f;
                    startY = (fp.Y + pts.Y) * -0.5f;
                }
                path.BeginFigure(startX, startY);

                for (var ds = firstOnCurve; ds <= firstPt; ds++)
                {
                    var p = points[ds];
                    var x = p.X;
                    var y = -p.Y;

                    if (PixelBlender.IsOnCurve(as_, ds))
                        path.AddLine(x, y);
                    else
                    {
                        // An off-curve point followed by an on-curve point is the control for a
                        // curve ending there, and that end point is consumed. When another
                        // off-curve point follows, the curve ends at their implied midpoint, which
                        // becomes the current point for the next curve.
                        if (ds < firstPt)
                        {
                            var next = points[ds + 1];
                            var nextX = next.X;
                            var nextY = -next.Y;

                            if (PixelBlender.IsOnCurve(as_, ds + 1))
                            {
                                path.AddQuadraticBezier(new PointF(x, y),
                                  new PointF(nextX, nextY));
                                ds++;
                            }
                            else
                            {
                                path.AddQuadraticBezier(new PointF(x, y), new
                                  PointF(
                                  (x + nextX) / 2f, (y + nextY) / 2f));
                            }
                        }
                        else
                        {
                            // A trailing off-curve point closes the contour with a curve back to
                            // the start point.
                            path.AddQuadraticBezier(new PointF(x, y), new PointF(
                              startX, startY));
                        }
                    }
                }

                path.EndFigure(true);
            }
        }

        /// <summary>
        /// Like BuildContourPath, but shifts points by (left, top) and uses s as a rounding factor,
        /// not a scale. left and top are multiplied by s and rounded half away from zero, and every
        /// coordinate is then divided by s. With s = 10, left = 3.14 becomes 31, and a point with X
        /// 5 lands at (31 + 5) / 10 = 3.6.
        /// </summary>
        internal static void BuildScaledContourPath(GlyphContours glyph,
          PathBuilder path, GlyfTable.ContourRange[] edges, float left,
          float top, float s)
        {
            left *= s;
            left = (int)(left >= 0 ? left + 0.5f : left - 0.5f);
            top *= s;
            top = (int)(top >= 0 ? top + 0.5f : top - 0.5f);
            // From here s holds the reciprocal, so each multiply by s divides by the rounding
            // factor.
            s = 1 / s;
            uint[] as_ = glyph.Flags;
            PointF[] points = glyph.Points;
            for (var i = 0; i < edges.Length; i++)
            {
                var edg = edges[i];
                var firstOnCurve = edg.Start;
                var firstPt = edg.End;
                float startX, startY;
                if (PixelBlender.IsOnCurve(as_, firstOnCurve))
                {
                    var fp = points[firstOnCurve];
                    startX = left + fp.X;
                    startY = top - fp.Y;
                    firstOnCurve++;
                }
                else if (PixelBlender.IsOnCurve(as_, firstPt))
                {
                    var fp = points[firstPt];
                    startX = left + fp.X;
                    startY = top - fp.Y;
                    firstPt--;
                }
                else
                {
                    var fp = points[firstOnCurve];
                    var pts = points[firstPt];
                    startX = left + ((fp.X + pts.X) * 0.5f);
                    startY = top - ((fp.Y + pts.Y) * 0.5f);
                }
                // The start point gets the same division as the loop points so the closing curve
                // meets it.
                startX *= s;
                startY *= s;
                path.BeginFigure(startX, startY);
                // Same on-curve, off-curve and implied-midpoint rules as BuildContourPath, applied
                // to shifted and divided coordinates.
                for (var ceg = firstOnCurve; ceg <= firstPt; ceg++)
                {
                    var p = points[ceg];
                    var x = (left + p.X) * s;
                    var y = (top - p.Y) * s;
                    if (PixelBlender.IsOnCurve(as_, ceg))
                    {
                        path.AddLine(x, y);
                    }
                    else
                    {
                        if (ceg < firstPt)
                        {
                            var next = points[ceg + 1];
                            var nextX = (left + next.X) * s;
                            var nextY = (top - next.Y) * s;
                            if (PixelBlender.IsOnCurve(as_, ceg + 1))
                            {
                                path.AddQuadraticBezier(new PointF(x, y),
                                  new PointF(
                                  nextX, nextY));
                                ceg++;
                            }
                            else
                            {
                                path.AddQuadraticBezier(new PointF(x, y),
                                  new PointF(
                                  (x + nextX) / 2f, (y + nextY) / 2f));
                            }
                        }
                        else
                        {
                            path.AddQuadraticBezier(new PointF(x, y),
                              new PointF(
                              startX, startY));
                        }
                    }
                }
                path.EndFigure(true);
            }
        }

        /// <summary>
        /// Traces contours straight from a glyph's font-unit coordinates: each point maps to x +
        /// GetX * s and y - GetY * s. The subtraction flips the y-up font axis into the downward
        /// output axis. Start point and curve rules match BuildContourPath. Example with s = 0.01
        /// and origin (10, 20): a point at (500, 700) lands at (15, 13).
        /// </summary>
        internal static void BuildSimpleContourPath(
          GlyfTable.GlyfGlyph glyf, PathBuilder path,
          GlyfTable.ContourRange[] edges, float s, float x, float y)
        {
            uint[] as_ = glyf.Flags;
            for (var i = 0; i < edges.Length; i++)
            {
                var edg = edges[i];
                var firstOnCurve = edg.Start;
                var firstPt = edg.End;
                float startX, startY;
                if (PixelBlender.IsOnCurve(as_, firstOnCurve))
                {
                    startX = x + (glyf.GetX(firstOnCurve) * s);
                    startY = y - (glyf.GetY(firstOnCurve) * s);
                    firstOnCurve++;
                }
                else if (PixelBlender.IsOnCurve(as_, firstPt))
                {
                    startX = x + (glyf.GetX(firstPt) * s);
                    startY = y - (glyf.GetY(firstPt) * s);
                    firstPt--;
                }
                else
                {
                    // Neither end is on-curve, so the start is the implied midpoint of the first
                    // and last points.
                    startX = x + (glyf.GetX(firstOnCurve) +
                      glyf.GetX(firstPt)) * s / 2f;
                    startY = y - (glyf.GetY(firstOnCurve) +
                      glyf.GetY(firstPt)) * s / 2f;
                }
                path.BeginFigure(startX, startY);

                for (var ell = firstOnCurve; ell <= firstPt; ell++)
                {
                    var x1 = x + (glyf.GetX(ell) * s);
                    var y1 = y - (glyf.GetY(ell) * s);
                    if (PixelBlender.IsOnCurve(as_, ell))
                    {
                        path.AddLine(x1, y1);
                    }
                    else
                    {
                        // An off-curve point before the end either curves to the next on-curve
                        // point, which is then skipped, or to the midpoint between itself and the
                        // next off-curve point.
                        if (ell < firstPt)
                        {
                            var nextX = x + (glyf.GetX(ell + 1) * s);
                            var nextY = y - (glyf.GetY(ell + 1) * s);

                            if (PixelBlender.IsOnCurve(as_, ell + 1))
                            {
                                path.AddQuadraticBezier(new PointF(x1, y1),
                                  new PointF(
                                  nextX, nextY));
                                ell++;
                            }
                            else
                            {
                                path.AddQuadraticBezier(new PointF(x1, y1),
                                  new PointF(
                                  (x1 + nextX) / 2f, (y1 + nextY) / 2f));
                            }
                        }
                        else
                        {
                            // The last point is off-curve, so the curve closes back onto the
                            // figure's start.
                            path.AddQuadraticBezier(new PointF(x1, y1),
                              new PointF(
                              startX, startY));
                        }
                    }
                }
                path.EndFigure(true);
            }
        }
    }
}
