/*
 * Turns shaped glyph runs into vector geometry for the bitmap renderer: stroked segments and line
 * paths for text decorations, and filled outlines for the glyphs. GetGlyphPath and
 * GetCachedGlyphPath look up or build a GlyphOutlineCache for the font and a size key, call
 * EnsureFontTables, and pass the run to an AddGlyphs* walker. If there is no usable cache, they
 * fall back to CFF or TrueType run paths. Each walker moves a pen along the run and, for each
 * glyph, calls GetGlyphContours to fill the cache's shared point and flag buffers, then calls a
 * contour appender that reads those buffers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GrapeCity.Documents.Buffers;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Imaging
{
    public partial class BitmapRenderer
    {
        #region Decoration lines

        /// <summary>
        /// Builds one horizontal segment at height dy for each glyph, from the pen plus XPlacement
        /// to that point plus XAdvance, and widens the combined path by penWeight. Left-to-right
        /// runs walk rightward from dx, and right-to-left runs walk leftward from xEnd with the
        /// offsets mirrored.
        /// </summary>
        private static GraphicsPath BuildHorizontalTextPath(GlyphRun run, float penWeight, float dy, float dx, float xEnd, float glyphScale)
        {
            var fmt = run.Format;
            // In vertical mode, every placement and advance below is also multiplied by the
            // format's CharWidthFactor.
            if (fmt.VerticalMode) glyphScale *= fmt.CharWidthFactor;

            var _shapes = new List<IFigure>();
            int start = 0;
            int end = run.GlyphCount;

            var g = run.FirstGlyph;

            if (!run.RightToLeft)
            {
                var _dx = dx;
                for (; start < end; ++start)
                {
                    // The segment start includes the glyph's own placement, but the pen moves by
                    // GlyphAdvance, a separate field from XAdvance. Example with dx 10, glyphScale
                    // 2, XPlacement 1, XAdvance 5, GlyphAdvance 6: the segment spans 12 to 22 and
                    // the pen moves to 22.
                    var dxx = g.XPlacement * glyphScale + _dx;
                    var end_dx = g.XAdvance * glyphScale + dxx;
                    _dx += g.GlyphAdvance * glyphScale;

                    _shapes.Add(new LineFigure(new PointF(dxx, dy)) { Segments = new List<FigureSegment>(1) { new LineSegment(new PointF(end_dx, dy)) }, });
                    g = g.NextGlyph;
                }
            }
            else
            {
                // Right-to-left runs start at xEnd, which is where the logical first glyph sits.
                // Example with xEnd 100, glyphScale 2, XPlacement 1, XAdvance 5, GlyphAdvance 6:
                // the end is 98, the start is 88, and the pen moves to 88.
                var _dx = xEnd;
                for (; start < end; ++start)
                {
                    var end_dx = _dx - g.XPlacement * glyphScale;
                    var start_dx = end_dx - g.XAdvance * glyphScale;
                    _dx -= g.GlyphAdvance * glyphScale;

                    _shapes.Add(new LineFigure(new PointF(start_dx, dy)) { Segments = new List<FigureSegment>(1) { new LineSegment(new PointF(end_dx, dy)) }, });
                    g = g.NextGlyph;
                }
            }

            // All segments go into one path, and Widen with a pen of width penWeight turns the
            // zero-width lines into stroke geometry.
            return new GraphicsPath(_shapes.ToArray()).Widen(new Pen(penWeight));
        }

        /// <summary>
        /// Computes one decoration line for the run at position index in span and returns it as a
        /// line path of width lineWidth. Only the span's first run has its start moved by the first
        /// glyph's placement. Only the span's last run has its end recomputed from the last glyph's
        /// placement and XAdvance. Middle runs keep dx and xEnd as passed. Here weight is the
        /// multiplier applied to glyph metrics, not the line width.
        /// </summary>
        private static GraphicsPath CreateDecorationLine(GcGraphics.DecorationSpan span, int index, GlyphRun run, bool rightToLeft, float lineWidth, float baseline, float dx, float xEnd, float weight)
        {
            var fmt = run.Format;
            if (fmt.VerticalMode) weight *= fmt.CharWidthFactor;

            if (index == span.StartIndex)
            {
                // For left-to-right runs, w0 moves the start forward from dx. For right-to-left
                // runs, the logical first glyph sits at xEnd, so w0 moves xEnd back.
                float w0 = run.FirstGlyph.XPlacement * weight;
                if (!rightToLeft) dx += w0;
                else xEnd -= w0;
            }

            // If the run both starts and ends the span, this walk begins from the dx or xEnd
            // already shifted above.
            if (index == span.EndIndex)
            {
                int start = 0;
                int end = run.GlyphCount - 1;

                var g = run.FirstGlyph;

                if (!rightToLeft)
                {
                    // Adds the advances of every glyph except the last, then ends at the last
                    // glyph's placement plus XAdvance. Example with dx 0, weight 1, advances 5 and
                    // 5, last XPlacement 0, XAdvance 4: the pen reaches 5, so xEnd is 9 rather
                    // than the full advance of 10.
                    float _dx = dx;
                    for (; start < end; ++start)
                    {
                        _dx += g.GlyphAdvance * weight;
                        g = g.NextGlyph;
                    }
                    xEnd = (g.XPlacement + g.XAdvance) * weight + _dx;
                }
                else
                {
                    // This is the right-to-left mirror of the walk: the pen moves left from xEnd,
                    // and the last glyph's extent sets dx.
                    float _xEnd = xEnd;
                    for (; start < end; ++start)
                    {
                        _xEnd -= g.GlyphAdvance * weight;
                        g = g.NextGlyph;
                    }
                    dx = _xEnd - weight * (g.XPlacement + g.XAdvance);
                }
            }

            // Both points share the coordinate baseline and differ only in the second coordinate,
            // so the path runs between dx and xEnd along y.
            return CreateLinePath(new PointF(baseline, dx), new PointF(baseline, xEnd), lineWidth);
        }

        /// <summary>
        /// Vertical counterpart of BuildHorizontalTextPath: one segment per glyph at x = dx,
        /// starting at the pen plus YPlacement and running for XAdvance, with the pen moving by
        /// GlyphAdvance. Right-to-left runs are walked the same way as left-to-right ones.
        /// </summary>
        private static GraphicsPath BuildVerticalTextPath(GlyphRun run, float penWeight, float dx, float dy, float yEnd, float glyphScale)
        {
            var fmt = run.Format;
            // CharWidthFactor applies only to vertical-mode runs that are not emulated upright.
            if (fmt.VerticalMode && !run.EmulatedUpright) glyphScale *= fmt.CharWidthFactor;

            var _shapes = new List<IFigure>();
            int start = 0;
            int end = run.GlyphCount;

            var g = run.FirstGlyph;

            var _dy = dy;
            for (; start < end; ++start)
            {
                var dyy = g.YPlacement * glyphScale + _dy;
                var end_dy = g.XAdvance * glyphScale + dyy;
                // The pen moves even past glyphs whose segment has zero length, so later segments
                // stay aligned with their glyphs.
                _dy += g.GlyphAdvance * glyphScale;

                _shapes.Add(new LineFigure(new PointF(dx, dyy)) { Segments = new List<FigureSegment>(1) { new LineSegment(new PointF(dx, end_dy)) }, });
                g = g.NextGlyph;
            }

            return new GraphicsPath(_shapes.ToArray()).Widen(new Pen(penWeight));
        }

        #endregion

        #region Glyph paths

        /// <summary>
        /// Loads missing font tables in tiers and returns after the first tier it loads. Missing
        /// glyph draw data loads it together with hmtx, vmtx and hhea. Otherwise, missing
        /// horizontal metrics load the three metric tables. Otherwise, missing vertical metrics
        /// load vmtx only if the font has a vhea table, or else hhea if that header is absent.
        /// </summary>
        internal static void EnsureFontTables(FontTables tables)
        {
            if (tables.GlyfDrawData == null)
            {
                tables.LoadTables(new TableTag[] { TableTag.GlyfDraw, TableTag.hmtx, TableTag.vmtx, TableTag.hhea });
                return;
            }

            if (tables.HorizontalMetrics == null)
            {
                tables.LoadTables(new TableTag[] { TableTag.hmtx, TableTag.vmtx, TableTag.hhea });
                return;
            }

            if (tables.VerticalMetrics == null)
            {
                if (tables.Font.HasVheaTable)
                {
                    tables.LoadTables(new TableTag[] { TableTag.vmtx });
                    return;
                }

                if (tables.HorizontalHeader == null)
                {
                    tables.LoadTables(new TableTag[] { TableTag.hhea });
                }
            }
        }

        /// <summary>
        /// Produces the outline of a horizontal run with the pen starting at (0, 0). With
        /// textRenderingHint set, it tries the outline cache. It falls back to a CFF or TrueType
        /// run path, chosen by font.PostScript, when the hint is off, the cache cannot be built, or
        /// the cache reports Invalid.
        /// </summary>
        private static PathBuilder GetGlyphPath(
            GlyphRun run,
            Text.Font font,
            FontTables tables,
            bool textRenderingHint,
            float emSize)
        {
            PathBuilder path = null;
            if (textRenderingHint)
            {
                // Cache key is emSize times UnitsPerEm times ten, rounded by adding 0.5 and
                // truncating. Example: emSize 0.012 with UnitsPerEm 2048 gives 245.76 + 0.5,
                // truncated to 246. The same factor ten is passed as the precision argument below.
                int fse = (int)(emSize * font.UnitsPerEm * 10f + 0.5f);
                GlyphOutlineCache cache = GlyphOutlineCache.Get(font, fse);
                if (cache == null)
                {
                    // Any exception from the constructor or Initialize is swallowed. The partial
                    // cache is discarded and set to null, which sends the run to the fallback
                    // path.
                    try
                    {
                        cache = new GlyphOutlineCache(tables);
                        cache.Initialize(fse);
                    }
                    catch (Exception)
                    {
                        cache?.Discard();
                        cache = null;
                    }
                }
                if (cache != null)
                {
                    try
                    {
                        // An Invalid cache leaves path null, so the fallback below is used, but
                        // the cache is still released.
                        if (!cache.Invalid)
                        {
                            EnsureFontTables(tables);
                            path = AddGlyphsAlongX(run, cache, tables, emSize, 0f, 0f, 10);
                        }
                    }
                    finally
                    {
                        // Release runs in finally, so the cache is handed back to the font even if
                        // outline building throws.
                        cache.Release(font);
                    }
                }
            }
            if (path == null)
            {
                path = font.PostScript ? GetCffRunPath(run, tables, emSize) : GetTrueTypeRunPath(run, tables, emSize);
            }
            return path;
        }

        /// <summary>
        /// Walks the run horizontally from (x, y) and places each glyph's cached contours at the
        /// pen plus its placement. YPlacement is subtracted because path y grows downward. Example
        /// with emSize 2, x 0, XPlacement 1, XAdvance 5, GlyphAdvance 5: left-to-right places the
        /// glyph at 2 and moves the pen to 10. Right-to-left moves the pen to -10 and places the
        /// glyph at -10 - 2 = -12.
        /// </summary>
        private static PathBuilder AddGlyphsAlongX(GlyphRun run, GlyphOutlineCache cache, FontTables tables, float emSize, float x, float y, int precision)
        {
            int numGlyphs = run.GlyphCount;
            var retPath = new PathBuilder(numGlyphs << 1, false);
            GlyphInfo g = run.FirstGlyph;
            bool rightToLeft = run.RightToLeft;
            for (int i = 0; i < numGlyphs; i++)
            {
                float ox = x;
                float placement = emSize * g.XPlacement;
                if (!rightToLeft)
                {
                    // The pen moves before contours are fetched, so glyphs without an outline
                    // still take space.
                    x += emSize * g.GlyphAdvance;
                }
                else
                {
                    x -= emSize * g.GlyphAdvance;
                    // In right-to-left runs, the glyph origin is one XAdvance left of the old pen
                    // and the placement is mirrored.
                    ox -= emSize * g.XAdvance;
                    placement = -placement;
                }
                // GetGlyphContours overwrites the cache's shared points and flags, so they must be
                // appended before the next glyph is fetched.
                GlyfTable.ContourRange[] contours = GetGlyphContours(tables, g.GlyphIndex, cache);
                if (contours != null)
                    AddGlyphContours(cache, retPath, contours, ox + placement, y - emSize * g.YPlacement, precision);
                g = g.NextGlyph;
            }
            return retPath;
        }

        /// <summary>
        /// Same walk as AddGlyphsAlongX with every direction reversed: left-to-right pens move
        /// toward negative x, placement is subtracted, and YPlacement is added.
        /// AddMirroredGlyphContours negates both outline axes, so the result is AddGlyphsAlongX's
        /// layout turned 180 degrees about (x, y).
        /// </summary>
        private static PathBuilder AddGlyphsAlongXReversed(GlyphRun run, GlyphOutlineCache cache, FontTables tables, float emSize, float x, float y, int precision)
        {
            int numGlyphs = run.GlyphCount;
            var retPath = new PathBuilder(numGlyphs << 1, false);
            GlyphInfo g = run.FirstGlyph;
            bool rightToLeft = run.RightToLeft;
            for (int i = 0; i < numGlyphs; i++)
            {
                float ox = x;
                float placement = emSize * g.XPlacement;
                if (!rightToLeft)
                {
                    x -= emSize * g.GlyphAdvance;
                }
                else
                {
                    // In right-to-left runs, the pen moves toward positive x, and the glyph origin
                    // sits one XAdvance past the old pen.
                    x += emSize * g.GlyphAdvance;
                    ox += emSize * g.XAdvance;
                    placement = -placement;
                }
                GlyfTable.ContourRange[] contours = GetGlyphContours(tables, g.GlyphIndex, cache);
                if (contours != null)
                    AddMirroredGlyphContours(cache, retPath, contours, ox - placement, y + emSize * g.YPlacement, precision);
                g = g.NextGlyph;
            }
            return retPath;
        }

        /// <summary>
        /// Lays the run out along y: the pen advance and XPlacement act on y, and YPlacement shifts
        /// x. AddTransposedGlyphContours maps each outline point (X, Y) onto swapped axes.
        /// </summary>
        private static PathBuilder AddGlyphsAlongY(GlyphRun run, GlyphOutlineCache cache, FontTables tables, float emSize, float x, float y, int precision)
        {
            int numGlyphs = run.GlyphCount;
            var retPath = new PathBuilder(numGlyphs << 1, false);
            GlyphInfo g = run.FirstGlyph;
            bool rightToLeft = run.RightToLeft;
            for (int i = 0; i < numGlyphs; i++)
            {
                float oy = y;
                float placement = emSize * g.XPlacement;
                if (!rightToLeft)
                {
                    y += emSize * g.GlyphAdvance;
                }
                else
                {
                    y -= emSize * g.GlyphAdvance;
                    oy -= emSize * g.XAdvance;
                    placement = -placement;
                }
                GlyfTable.ContourRange[] contours = GetGlyphContours(tables, g.GlyphIndex, cache);
                if (contours != null)
                    AddTransposedGlyphContours(cache, retPath, contours, x + emSize * g.YPlacement, oy + placement, precision);
                g = g.NextGlyph;
            }
            return retPath;
        }

        /// <summary>
        /// Reverse of AddGlyphsAlongY: left-to-right pens move toward negative y, every placement
        /// sign is flipped, and each glyph's contours go to AddContoursScaled.
        /// </summary>
        private static PathBuilder AddGlyphsAlongYReversed(GlyphRun run, GlyphOutlineCache cache, FontTables tables, float emSize, float x, float y, int precision)
        {
            int numGlyphs = run.GlyphCount;
            var retPath = new PathBuilder(numGlyphs << 1, false);
            GlyphInfo g = run.FirstGlyph;
            bool rightToLeft = run.RightToLeft;
            for (int i = 0; i < numGlyphs; i++)
            {
                float oy = y;
                float placement = emSize * g.XPlacement;
                if (!rightToLeft)
                {
                    y -= emSize * g.GlyphAdvance;
                }
                else
                {
                    y += emSize * g.GlyphAdvance;
                    oy += emSize * g.XAdvance;
                    placement = -placement;
                }
                GlyfTable.ContourRange[] contours = GetGlyphContours(tables, g.GlyphIndex, cache);
                if (contours != null)
                    AddContoursScaled(cache, retPath, contours, x - emSize * g.YPlacement, oy - placement, precision);
                g = g.NextGlyph;
            }
            return retPath;
        }

        #endregion

        #region Vertical

        /// <summary>
        /// Vertical-layout counterpart of GetGlyphPath with the same cache lookup, exception
        /// handling, release and fallback rule. Glyphs are placed by AddGlyphsWithOffsets, and the
        /// fallbacks are the vertical CFF and TrueType run paths.
        /// </summary>
        private static PathBuilder GetCachedGlyphPath(
            GlyphRun run,
            Text.Font font,
            FontTables tables,
            bool textRenderingHint,
            float emSize)
        {
            PathBuilder path = null;
            if (textRenderingHint)
            {
                // Computes the same key as GetGlyphPath, so both methods ask GlyphOutlineCache.Get
                // with identical font and size arguments.
                int fse = (int)(emSize * font.UnitsPerEm * 10f + 0.5f);
                GlyphOutlineCache cache = GlyphOutlineCache.Get(font, fse);
                if (cache == null)
                {
                    try
                    {
                        cache = new GlyphOutlineCache(tables);
                        cache.Initialize(fse);
                    }
                    catch (Exception)
                    {
                        cache?.Discard();
                        cache = null;
                    }
                }
                if (cache != null)
                {
                    try
                    {
                        if (!cache.Invalid)
                        {
                            // EnsureFontTables runs before the walk, which reads VerticalMetrics,
                            // GlyfDrawData and, for instructed glyphs, HorizontalMetrics.
                            EnsureFontTables(tables);
                            path = AddGlyphsWithOffsets(run, cache, tables, emSize, 0f, 0f, 10);
                        }
                    }
                    finally
                    {
                        cache.Release(font);
                    }
                }
            }
            if (path == null)
            {
                path = font.PostScript ? GetCffVerticalRunPath(run, tables, emSize) : GetTrueTypeVerticalRunPath(run, tables, emSize);
            }
            return path;
        }

        /// <summary>
        /// Stacks glyphs downward from (x, y), moving the pen by GlyphAdvance after each one. Each
        /// glyph is shifted right by XPlacement, and emulated-upright glyphs are also shifted left
        /// by half their YAdvance. Each glyph drops by YPlacement plus its top origin, which is
        /// YMax plus top side bearing when vmtx is loaded, else the font's TypographicAscender.
        /// Example: emSize 0.01, YMax 700, top side bearing 100 place the glyph origin 8 units
        /// below the pen.
        /// </summary>
        private static PathBuilder AddGlyphsWithOffsets(GlyphRun run, GlyphOutlineCache cache, FontTables tables, float emSize, float x, float y, int precision)
        {
            int numGlyphs = run.GlyphCount;
            var retPath = new PathBuilder(numGlyphs << 1, false);
            GlyfTable glyf = tables.GlyfDrawData;
            VerticalMetricsTable vmtx = tables.VerticalMetrics;
            int offsetg = 0;
            int originY = tables.Font.TypographicAscender;
            GlyphInfo g = run.FirstGlyph;
            for (int i = 0; i < numGlyphs; i++)
            {
                int glyphIndex = g.GlyphIndex;
                GlyfTable.ContourRange[] contours = GetGlyphContours(tables, glyphIndex, cache);
                if (contours != null)
                {
                    if ((g.Flags & GlyphFlags.EmulatedUpright) != 0)
                    {
                        // Integer division truncates toward zero, so a YAdvance of 1001 gives an
                        // offset of -500.
                        offsetg = -g.YAdvance / 2;
                    }
                    else
                    {
                        offsetg = 0;
                    }
                    // Without vmtx, every glyph keeps the TypographicAscender origin set before
                    // the loop.
                    if (vmtx != null)
                    {
                        originY = glyf.Glyphs[glyphIndex].YMax + vmtx.GetTopSideBearing(glyphIndex);
                    }
                    // GetGlyphContours returned non-null, so the glyph entry exists and YMax above
                    // is safe to read.
                    AddGlyphContours(cache, retPath, contours, x + (g.XPlacement + offsetg) * emSize, y + (g.YPlacement + originY) * emSize, precision);
                }
                // The pen moves even when a glyph has no contours.
                y += emSize * g.GlyphAdvance;
                g = g.NextGlyph;
            }
            return retPath;
        }

        /// <summary>
        /// Mirror of AddGlyphsWithOffsets: the pen moves up, every offset is subtracted, and
        /// AddMirroredGlyphContours negates both outline axes. The column therefore comes out
        /// turned 180 degrees about (x, y).
        /// </summary>
        private static PathBuilder AddGlyphsWithOffsetsReversed(GlyphRun run, GlyphOutlineCache cache, FontTables tables, float emSize, float x, float y, int precision)
        {
            int numGlyphs = run.GlyphCount;
            var retPath = new PathBuilder(numGlyphs << 1, false);
            GlyfTable glyf = tables.GlyfDrawData;
            VerticalMetricsTable vmtx = tables.VerticalMetrics;
            int offsetg = 0;
            int originY = tables.Font.TypographicAscender;
            GlyphInfo g = run.FirstGlyph;
            for (int i = 0; i < numGlyphs; i++)
            {
                int glyphIndex = g.GlyphIndex;
                GlyfTable.ContourRange[] contours = GetGlyphContours(tables, glyphIndex, cache);
                if (contours != null)
                {
                    if ((g.Flags & GlyphFlags.EmulatedUpright) != 0)
                    {
                        offsetg = -g.YAdvance / 2;
                    }
                    else
                    {
                        offsetg = 0;
                    }
                    if (vmtx != null)
                    {
                        originY = glyf.Glyphs[glyphIndex].YMax + vmtx.GetTopSideBearing(glyphIndex);
                    }
                    AddMirroredGlyphContours(cache, retPath, contours, x - (g.XPlacement + offsetg) * emSize, y - (g.YPlacement + originY) * emSize, precision);
                }
                y -= emSize * g.GlyphAdvance;
                g = g.NextGlyph;
            }
            return retPath;
        }

        /// <summary>
        /// Puts the vertical layout on the x axis: the pen moves toward negative x, and the top
        /// origin plus YPlacement shift x left. XPlacement and the emulated-upright offset shift y,
        /// and AddTransposedGlyphContours swaps each outline point's axes.
        /// </summary>
        private static PathBuilder AddGlyphsVerticalOffsets(GlyphRun run, GlyphOutlineCache cache, FontTables tables, float emSize, float x, float y, int precision)
        {
            int numGlyphs = run.GlyphCount;
            var retPath = new PathBuilder(numGlyphs << 1, false);
            GlyfTable glyf = tables.GlyfDrawData;
            VerticalMetricsTable vmtx = tables.VerticalMetrics;
            int offsetg = 0;
            int originY = tables.Font.TypographicAscender;
            GlyphInfo g = run.FirstGlyph;
            for (int i = 0; i < numGlyphs; i++)
            {
                int glyphIndex = g.GlyphIndex;
                GlyfTable.ContourRange[] contours = GetGlyphContours(tables, glyphIndex, cache);
                if (contours != null)
                {
                    if ((g.Flags & GlyphFlags.EmulatedUpright) != 0)
                    {
                        offsetg = -g.YAdvance / 2;
                    }
                    else
                    {
                        offsetg = 0;
                    }
                    if (vmtx != null)
                    {
                        originY = glyf.Glyphs[glyphIndex].YMax + vmtx.GetTopSideBearing(glyphIndex);
                    }
                    AddTransposedGlyphContours(cache, retPath, contours, x - (g.YPlacement + originY) * emSize, y + (g.XPlacement + offsetg) * emSize, precision);
                }
                x -= emSize * g.GlyphAdvance;
                g = g.NextGlyph;
            }
            return retPath;
        }

        /// <summary>
        /// Counterpart of AddGlyphsVerticalOffsets with signs flipped: the pen moves toward
        /// positive x, and the top origin is added to x. XPlacement and the emulated-upright offset
        /// are subtracted from y, and each glyph's contours go to AddContoursScaled.
        /// </summary>
        private static PathBuilder AddGlyphsVerticalOffsetsReversed(GlyphRun run, GlyphOutlineCache cache, FontTables tables, float emSize, float x, float y, int precision)
        {
            int numGlyphs = run.GlyphCount;
            var retPath = new PathBuilder(numGlyphs << 1, false);
            GlyfTable glyf = tables.GlyfDrawData;
            VerticalMetricsTable vmtx = tables.VerticalMetrics;
            int offsetg = 0;
            int originY = tables.Font.TypographicAscender;
            GlyphInfo g = run.FirstGlyph;
            for (int i = 0; i < numGlyphs; i++)
            {
                int glyphIndex = g.GlyphIndex;
                GlyfTable.ContourRange[] contours = GetGlyphContours(tables, glyphIndex, cache);
                if (contours != null)
                {
                    if ((g.Flags & GlyphFlags.EmulatedUpright) != 0)
                    {
                        offsetg = -g.YAdvance / 2;
                    }
                    else
                    {
                        offsetg = 0;
                    }
                    if (vmtx != null)
                    {
                        originY = glyf.Glyphs[glyphIndex].YMax + vmtx.GetTopSideBearing(glyphIndex);
                    }
                    AddContoursScaled(cache, retPath, contours, x + (g.YPlacement + originY) * emSize, y - (g.XPlacement + offsetg) * emSize, precision);
                }
                x += emSize * g.GlyphAdvance;
                g = g.NextGlyph;
            }
            return retPath;
        }

        #endregion

        #region Contours

        /// <summary>
        /// Prepares one glyph for a contour appender and returns its contour ranges, or null when
        /// the glyph entry is null or has no contours. As a side effect, it overwrites
        /// cache.OnCurveFlags and cache.Points with this glyph's flags and its scaled, rounded
        /// points. Instructed glyphs also get four phantom points and are hinted. The result
        /// therefore stays valid only until the next call on the same cache.
        /// </summary>
        internal static unsafe GlyfTable.ContourRange[] GetGlyphContours(FontTables tables, int glyphIndex, GlyphOutlineCache cache)
        {
            GlyfTable glyf = tables.GlyfDrawData;
            // glyphIndex indexes the glyph table directly, so callers must pass an index inside
            // its range.
            GlyfTable.GlyfGlyph glyph = glyf.Glyphs[glyphIndex];
            if (glyph == null)
            {
                return null;
            }
            glyph.Load();
            GlyfTable.ContourRange[] contours = glyph.Contours;
            if (contours.Length == 0)
            {
                return null;
            }

            HorizontalMetricsTable hmtx = tables.HorizontalMetrics;
            VerticalMetricsTable vmtx = tables.VerticalMetrics;
            int ascender = 0;
            int descender = 0;
            // Without vertical metrics, the top and bottom phantom points come from the ascender
            // and descender. The HasTable18 branch negates HorizontalDescender, while the hhea
            // branch uses Descender as stored.
            if (vmtx == null)
            {
                Text.Font font = tables.Font;
                if (font.HasTable18)
                {
                    ascender = font.HorizontalAscender;
                    descender = -font.HorizontalDescender;
                }
                else
                {
                    ascender = tables.HorizontalHeader.Ascender;
                    descender = tables.HorizontalHeader.Descender;
                }
            }

            // The word count covers PointCount + 4 flags, so the flag copy also spans the slots of
            // the four phantom points written below.
            int wordCount = ContourFlags.GetWordCount(glyph.PointCount + 4);
            // fixed pins both arrays so ContourFlags.Copy can work on raw words. The cache's flag
            // buffer must hold at least wordCount words.
            fixed (uint* src = glyph.Flags, dst = cache.OnCurveFlags)
            {
                ContourFlags.Copy(src, dst, wordCount);
            }

            PointF[] points = cache.Points;
            float scale = cache.Scale;
            // Each point is multiplied by cache.Scale and rounded by ContourFlags.Round, then
            // stored at its own point index.
            if (glyph is GlyfTable.SimpleGlyphEntry)
            {
                for (int contr = 0; contr < contours.Length; contr++)
                {
                    GlyfTable.ContourRange range = contours[contr];
                    for (int p = range.Start, pend = range.End + 1; p < pend; p++)
                    {
                        points[p] = new PointF(ContourFlags.Round(glyph.GetX(p) * scale), ContourFlags.Round(glyph.GetY(p) * scale));
                    }
                }
            }
            else
            {
                // For a composite, the ranges are the composite's own contours, consumed component
                // by component. first counts the ranges already covered, and each component
                // contributes as many ranges as it has contours. Points are read through the
                // composite's GetX and GetY, and a null component is skipped without advancing
                // first.
                GlyfTable.CompositeGlyphEntry composite = glyph as GlyfTable.CompositeGlyphEntry;
                if (composite != null)
                {
                    List<GlyfTable.CompositeGlyphEntry.ComponentRef> components = composite.Components;
                    int first = 0;
                    for (int k = 0; k < components.Count; k++)
                    {
                        int componentIndex = components[k].GlyphIndex;
                        GlyfTable.GlyfGlyph component = glyf.Glyphs[componentIndex];
                        if (component != null)
                        {
                            int count = component.Contours.Length;
                            for (int contr = 0; contr < count; contr++)
                            {
                                GlyfTable.ContourRange range = contours[contr + first];
                                for (int p = range.Start, pend = range.End + 1; p < pend; p++)
                                {
                                    points[p] = new PointF(ContourFlags.Round(glyph.GetX(p) * scale), ContourFlags.Round(glyph.GetY(p) * scale));
                                }
                            }
                            first += count;
                        }
                    }
                }
            }

            // Only glyphs with instructions are hinted; other glyphs keep the scaled, rounded
            // points. The phantom points after the outline carry the left origin and advance on x,
            // and the top and bottom on y. Example: XMin 50, left side bearing 50, advance width
            // 600 give left 0 and right 600.
            if (glyph.Instructions.Length != 0)
            {
                int phantom = glyph.PointCount;
                // HorizontalMetrics is read without a null check, so it must already be loaded for
                // instructed glyphs.
                int left = glyph.XMin - hmtx.GetLeftSideBearing(glyphIndex);
                int right = left + hmtx.GetAdvanceWidth(glyphIndex);
                int top, bottom;
                if (vmtx != null)
                {
                    // bottom lies one advance height below top, which is YMax plus the top side
                    // bearing.
                    top = glyph.YMax + vmtx.GetTopSideBearing(glyphIndex);
                    bottom = top - vmtx.GetAdvanceHeight(glyphIndex);
                }
                else
                {
                    top = ascender;
                    bottom = descender;
                }
                points[phantom] = new PointF(ContourFlags.Round(scale * left), 0f);
                points[phantom + 1] = new PointF(ContourFlags.Round(scale * right), 0f);
                points[phantom + 2] = new PointF(0f, ContourFlags.Round(scale * top));
                points[phantom + 3] = new PointF(0f, ContourFlags.Round(scale * bottom));
                // Hint works in place on the points and flags just stored in the cache, including
                // the phantom points.
                cache.Hint(glyph, 0, false, false);
            }
            return contours;
        }

        /// <summary>
        /// Appends the cached contours with no offset or scaling and negates Y only, turning font
        /// y-up points into y-down path points. The walk is the same as in AddGlyphContours.
        /// </summary>
        internal static void AddContoursUnscaled(GlyphOutlineCache cache, PathBuilder path, GlyfTable.ContourRange[] contours)
        {
            uint[] mask = cache.OnCurveFlags;
            PointF[] points = cache.Points;
            for (int contr = 0; contr < contours.Length; ++contr)
            {
                GlyfTable.ContourRange range = contours[contr];
                int pstart = range.Start;
                int pend = range.End;

                float startpx, startpy;
                // The chosen start is consumed in every branch. An on-curve first point is skipped
                // in the walk, and an on-curve last point is dropped from the walk's end. When
                // neither is on the curve, the implied midpoint is used and every point is walked.
                if (ContourFlags.IsOnCurve(mask, pstart))
                {
                    // Start point is on
                    PointF start_pt = points[pstart];
                    startpx = start_pt.X;
                    startpy = -start_pt.Y;
                    ++pstart;
                }
                else if (ContourFlags.IsOnCurve(mask, pend))
                {
                    // start point is off, the end point is on
                    PointF last_pt = points[pend];
                    startpx = last_pt.X;
                    startpy = -last_pt.Y;
                    --pend;
                }
                else
                {
                    // start & end points are off, create one new point in the middle
                    PointF start_pt = points[pstart];
                    PointF last_pt = points[pend];
                    startpx = (start_pt.X + last_pt.X) * 0.5f;
                    startpy = (start_pt.Y + last_pt.Y) * -0.5f;
                }

                path.BeginFigure(startpx, startpy);
                // Quadratic walk: an on-curve point adds a line, and an off-curve point followed
                // by an on-curve point is a control point ending there, which consumes the next
                // point. Two off-curve points in a row imply an on-curve midpoint between them,
                // and an off-curve last point curves back to the start.
                for (int p = pstart; p <= pend; p++)
                {
                    PointF pt = points[p];
                    float px = pt.X;
                    float py = -pt.Y;
                    if (ContourFlags.IsOnCurve(mask, p))
                    {
                        path.AddLine(px, py);
                    }
                    else if (p < pend)
                    {
                        PointF next = points[p + 1];
                        float nx = next.X;
                        float ny = -next.Y;
                        if (ContourFlags.IsOnCurve(mask, p + 1))
                        {
                            path.AddQuadraticBezier(new PointF(px, py), new PointF(nx, ny));
                            p++;
                        }
                        else
                        {
                            path.AddQuadraticBezier(new PointF(px, py), new PointF((px + nx) / 2f, (py + ny) / 2f));
                        }
                    }
                    else
                    {
                        path.AddQuadraticBezier(new PointF(px, py), new PointF(startpx, startpy));
                    }
                }
                // EndFigure(true) closes each contour, so a walk that ends on an on-curve point
                // needs no explicit segment back to the start.
                path.EndFigure(true);
            }
        }

        /// <summary>
        /// Appends the cached contours moved to (dx, dy), divided by precision, with Y negated. The
        /// offset is first multiplied by precision and rounded half away from zero, so every glyph
        /// origin snaps to a 1/precision grid. Example with precision 10: dx 12.34 becomes 123, and
        /// a point X of 40 maps to (123 + 40) / 10 = 16.3. dx -0.26 becomes -3.
        /// </summary>
        internal static void AddGlyphContours(GlyphOutlineCache cache, PathBuilder path, GlyfTable.ContourRange[] contours, float dx, float dy, float precision)
        {
            dx *= precision;
            dx = (int)(dx >= 0f ? dx + 0.5f : dx - 0.5f);
            dy *= precision;
            dy = (int)(dy >= 0f ? dy + 0.5f : dy - 0.5f);
            // From here on, precision holds its reciprocal, so coordinates are multiplied by
            // 1/precision.
            precision = 1f / precision;
            uint[] mask = cache.OnCurveFlags;
            PointF[] points = cache.Points;
            for (int contr = 0; contr < contours.Length; ++contr)
            {
                GlyfTable.ContourRange range = contours[contr];
                int pstart = range.Start;
                int pend = range.End;

                float startpx, startpy;
                if (ContourFlags.IsOnCurve(mask, pstart))
                {
                    // Start point is on
                    PointF start_pt = points[pstart];
                    startpx = dx + start_pt.X;
                    startpy = dy - start_pt.Y;
                    ++pstart;
                }
                else if (ContourFlags.IsOnCurve(mask, pend))
                {
                    // start point is off, the end point is on
                    PointF last_pt = points[pend];
                    startpx = dx + last_pt.X;
                    startpy = dy - last_pt.Y;
                    --pend;
                }
                else
                {
                    // start & end points are off, create one new point in the middle
                    PointF start_pt = points[pstart];
                    PointF last_pt = points[pend];
                    startpx = dx + (start_pt.X + last_pt.X) * 0.5f;
                    startpy = dy - (start_pt.Y + last_pt.Y) * 0.5f;
                }
                // The start is scaled here so the closing curve at the end of the walk targets it
                // in the same units as every other point.
                startpx *= precision;
                startpy *= precision;

                path.BeginFigure(startpx, startpy);
                for (int p = pstart; p <= pend; p++)
                {
                    PointF pt = points[p];
                    float px = (dx + pt.X) * precision;
                    float py = (dy - pt.Y) * precision;
                    if (ContourFlags.IsOnCurve(mask, p))
                    {
                        path.AddLine(px, py);
                    }
                    else if (p < pend)
                    {
                        // The next point is scaled before the on-curve test, so an implied
                        // midpoint is computed in output units.
                        PointF next = points[p + 1];
                        float nx = (dx + next.X) * precision;
                        float ny = (dy - next.Y) * precision;
                        if (ContourFlags.IsOnCurve(mask, p + 1))
                        {
                            path.AddQuadraticBezier(new PointF(px, py), new PointF(nx, ny));
                            p++;
                        }
                        else
                        {
                            path.AddQuadraticBezier(new PointF(px, py), new PointF((px + nx) / 2f, (py + ny) / 2f));
                        }
                    }
                    else
                    {
                        // Only reached when the last walked point is off-curve; the curve closes
                        // onto the scaled start point.
                        path.AddQuadraticBezier(new PointF(px, py), new PointF(startpx, startpy));
                    }
                }
                path.EndFigure(true);
            }
        }

        /// <summary>
        /// Same walk, offset rounding and precision scaling as AddGlyphContours, but each point's X
        /// is subtracted from dx and its Y added to dy. The outline is therefore AddGlyphContours'
        /// result rotated 180 degrees about (dx, dy).
        /// </summary>
        internal static void AddMirroredGlyphContours(GlyphOutlineCache cache, PathBuilder path, GlyfTable.ContourRange[] contours, float dx, float dy, float precision)
        {
            dx *= precision;
            dx = (int)(dx >= 0f ? dx + 0.5f : dx - 0.5f);
            dy *= precision;
            dy = (int)(dy >= 0f ? dy + 0.5f : dy - 0.5f);
            precision = 1f / precision;
            uint[] mask = cache.OnCurveFlags;
            PointF[] points = cache.Points;
            for (int contr = 0; contr < contours.Length; ++contr)
            {
                GlyfTable.ContourRange range = contours[contr];
                int pstart = range.Start;
                int pend = range.End;

                float startpx, startpy;
                if (ContourFlags.IsOnCurve(mask, pstart))
                {
                    // Start point is on
                    PointF start_pt = points[pstart];
                    // The start point is mirrored the same way as the walked points, so the
                    // closing curve meets the figure's true start.
                    startpx = dx - start_pt.X;
                    startpy = dy + start_pt.Y;
                    ++pstart;
                }
                else if (ContourFlags.IsOnCurve(mask, pend))
                {
                    // start point is off, the end point is on
                    PointF last_pt = points[pend];
                    startpx = dx - last_pt.X;
                    startpy = dy + last_pt.Y;
                    --pend;
                }
                else
                {
                    // start & end points are off, create one new point in the middle
                    PointF start_pt = points[pstart];
                    PointF last_pt = points[pend];
                    startpx = dx - (start_pt.X + last_pt.X) * 0.5f;
                    startpy = dy + (start_pt.Y + last_pt.Y) * 0.5f;
                }
                startpx *= precision;
                startpy *= precision;

                path.BeginFigure(startpx, startpy);
                for (int p = pstart; p <= pend; p++)
                {
                    PointF pt = points[p];
                    float px = (dx - pt.X) * precision;
                    float py = (dy + pt.Y) * precision;
                    if (ContourFlags.IsOnCurve(mask, p))
                    {
                        path.AddLine(px, py);
                    }
                    else if (p < pend)
                    {
                        PointF next = points[p + 1];
                        float nx = (dx - next.X) * precision;
                        float ny = (dy + next.Y) * precision;
                        if (ContourFlags.IsOnCurve(mask, p + 1))
                        {
                            path.AddQuadraticBezier(new PointF(px, py), new PointF(nx, ny));
                            p++;
                        }
                        else
                        {
                            path.AddQuadraticBezier(new PointF(px, py), new PointF((px + nx) / 2f, (py + ny) / 2f));
                        }
                    }
                    else
                    {
                        path.AddQuadraticBezier(new PointF(px, py), new PointF(startpx, startpy));
                    }
                }
                path.EndFigure(true);
            }
        }

        /// <summary>
        /// Same walk, offset rounding and precision scaling as AddGlyphContours, but a font point
        /// (X, Y) maps to (dx + Y, dy + X) before scaling. The axes are swapped and neither is
        /// negated.
        /// </summary>
        internal static void AddTransposedGlyphContours(GlyphOutlineCache cache, PathBuilder path, GlyfTable.ContourRange[] contours, float dx, float dy, float precision)
        {
            dx *= precision;
            dx = (int)(dx >= 0f ? dx + 0.5f : dx - 0.5f);
            dy *= precision;
            dy = (int)(dy >= 0f ? dy + 0.5f : dy - 0.5f);
            precision = 1f / precision;
            uint[] mask = cache.OnCurveFlags;
            PointF[] points = cache.Points;
            for (int contr = 0; contr < contours.Length; ++contr)
            {
                GlyfTable.ContourRange range = contours[contr];
                int pstart = range.Start;
                int pend = range.End;

                float startpx, startpy;
                if (ContourFlags.IsOnCurve(mask, pstart))
                {
                    // Start point is on
                    PointF start_pt = points[pstart];
                    // The start point uses the swapped axes too, so the closing curve at the end
                    // lands on it.
                    startpx = dx + start_pt.Y;
                    startpy = dy + start_pt.X;
                    ++pstart;
                }
                else if (ContourFlags.IsOnCurve(mask, pend))
                {
                    // start point is off, the end point is on
                    PointF last_pt = points[pend];
                    startpx = dx + last_pt.Y;
                    startpy = dy + last_pt.X;
                    --pend;
                }
                else
                {
                    // start & end points are off, create one new point in the middle
                    PointF start_pt = points[pstart];
                    PointF last_pt = points[pend];
                    startpx = dx + (start_pt.Y + last_pt.Y) * 0.5f;
                    startpy = dy + (start_pt.X + last_pt.X) * 0.5f;
                }
                startpx *= precision;
                startpy *= precision;

                path.BeginFigure(startpx, startpy);
                for (int p = pstart; p <= pend; p++)
                {
                    PointF pt = points[p];
                    float px = (dx + pt.Y) * precision;
                    float py = (dy + pt.X) * precision;
                    if (ContourFlags.IsOnCurve(mask, p))
                    {
                        path.AddLine(px, py);
                    }
                    else if (p < pend)
                    {
                        PointF next = points[p + 1];
                        float nx = (dx + next.Y) * precision;
                        float ny = (dy + next.X) * precision;
                        if (ContourFlags.IsOnCurve(mask, p + 1))
                        {
                            path.AddQuadraticBezier(new PointF(px, py), new PointF(nx, ny));
                            p++;
                        }
                        else
                        {
                            path.AddQuadraticBezier(new PointF(px, py), new PointF((px + nx) / 2f, (py + ny) / 2f));
                        }
                    }
                    else
                    {
                        // An off-curve last point curves back to the transposed start, matching
                        // the other appenders' closing rule.
                        path.AddQuadraticBezier(new PointF(px, py), new PointF(startpx, startpy));
                    }
                }
                path.EndFigure(true);
            }
        }

        #endregion
    }
}
