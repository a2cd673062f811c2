/*
 * Draws one laid-out text line onto the bitmap in two passes over its glyph runs. The first pass
 * groups consecutive decorated runs that share a line section and baseline offset into strikeout
 * and underline spans, averaging each span's position and thickness by run length. The second pass
 * picks each run's colour, brush and pen, then draws one of three things: a tab leader, glyphs
 * through a bitmap cache or hinted outline cache, or a plain outline path. It then strokes
 * outlines with the pen and draws the decorations, stepping through the spans built by the first
 * pass. The glyph buffers grow as needed and are reused for every run of the line, and
 * `baseTransform` is briefly reset while hinted outlines, already in device space, are filled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Buffers;
using static GrapeCity.Documents.Drawing.GcGraphics;

namespace GrapeCity.Documents.Imaging
{
    /// <summary>
    /// Renders images into bitmaps.
    /// </summary>
    public partial class BitmapRenderer
    {
        /// <summary>
        /// Layout coordinates are multiplied by `lScaleFactor0` and then offset by `x` and `y`.
        /// `boundRect` is passed on to brush fills. The two lists serve as scratch space: they are
        /// cleared here and refilled with spans for this line only.
        /// </summary>
        private void RenderGlyphRuns(
            TextLayout layout0, float lScaleFactor0,
            TextLine curLine, float x, float y, RectangleF boundRect,
            List<DecorationSpan> strikeouts, List<DecorationSpan> underlines)
        {
            // These buffers are allocated only when the bitmap cache path needs them. They are
            // grown and then reused across the runs of this line, with `GRCount` holding their
            // current capacity.
            ushort[] glyphIDs = null!;
            GlyphBitmap[] grs = null!;
            int GRCount = 0;
            // This mode is 3 by default, 1 when aliased and 5 in high-quality mode. It is passed
            // to the glyph cache and outline builder, and it multiplies the em size used to look
            // up the outline cache.
            int aaModeFT = 3;
            if (aliased)
                aaModeFT = 1;
            else if (highQualityMode)
                aaModeFT = 5;

            // These flags are indexed by a run's first code point index, so that Arabic runs can
            // be kept out of the bitmap cache.
            var cpFlags = layout0.CodePointFlags;

            DecorationSpan cur = null!, cur2 = null!;
            // Span `StartIndex`/`EndIndex` values are run indexes within this line, so spans left
            // from an earlier line must not remain.
            strikeouts.Clear();
            underlines.Clear();

            {
                // These hold the line section and baseline offset of the last decorated run, and
                // they decide whether the next run extends the open span.
                LineSection? lastls = null;
                float lastPos = 0;
                var glyphRuns = curLine.GlyphRuns;
                for (int i = 0; i < glyphRuns.Count; i++)
                {
                    var gr = glyphRuns[i];
                    // Empty runs are skipped without closing the open spans, so a span can bridge
                    // an empty run.
                    if (gr.Length <= 0)
                        continue;
                    var fmt = gr.Format;
                    // Line breaks and undecorated runs close both open spans through the else
                    // branch. A run with only one decoration closes the other span.
                    if (fmt.HasTextDecoration && !gr.IsLineBreak)
                    {
                        var font = fmt.Font;
                        // `f0` converts font design units into scaled output units, so span
                        // positions and thicknesses are already scaled.
                        var f0 = gr.FontUnitsToSize * lScaleFactor0;
                        if (!fmt.Strikethrough)
                            cur = null!;
                        else
                        {
                            // A new span starts when none is open, when the line section changes,
                            // or when the baseline offset moves by 0.5 or more, for example at a
                            // superscript.
                            if (cur == null || !object.ReferenceEquals(gr.LineSection, lastls)
                                || Math.Abs(gr.BaselineOffset - lastPos) >= 0.5f)
                            {
                                cur = new DecorationSpan()
                                {
                                    StartIndex = i,
                                    EndIndex = i,
                                    Position = font.StrikethroughPosition * f0,
                                    Thickness = font.StrikethroughThickness * f0,
                                    Length = gr.Length
                                };
                                strikeouts.Add(cur);
                            }
                            else
                            {
                                // The new run is merged with a length-weighted average. For
                                // example, a span of length 30 at position 10 plus a run of length
                                // 10 at position 14 gives (10*30 + 14*10) / 40 = 11.
                                var p = cur.Length;
                                var len = gr.Length;
                                var t = 1.0f / (p + len);
                                cur.Position = (cur.Position * p + font.StrikethroughPosition * f0 * len) * t;
                                cur.Thickness = (cur.Thickness * p + font.StrikethroughThickness * f0 * len) * t;
                                cur.Length = p + len;
                                cur.EndIndex = i;
                            }
                        }

                        // Underline and double underline share one list and follow the same start
                        // and merge rules as strikeouts.
                        if (!fmt.UnderlineOrDoubleUnderline)
                            cur2 = null!;
                        else
                        {
                            if (cur2 == null || !object.ReferenceEquals(gr.LineSection, lastls)
                                || Math.Abs(gr.BaselineOffset - lastPos) >= 0.5f)
                            {
                                cur2 = new DecorationSpan()
                                {
                                    StartIndex = i,
                                    EndIndex = i,
                                    Position = font.UnderlinePosition * f0,
                                    Thickness = font.UnderlineThickness * f0,
                                    Length = gr.Length
                                };
                                underlines.Add(cur2);
                            }
                            else
                            {
                                var p = cur2.Length;
                                var len = gr.Length;
                                var t = 1.0f / (p + len);
                                cur2.Position = (cur2.Position * p + font.UnderlinePosition * f0 * len) * t;
                                cur2.Thickness = (cur2.Thickness * p + font.UnderlineThickness * f0 * len) * t;
                                cur2.Length = p + len;
                                cur2.EndIndex = i;
                            }
                        }

                        // Only decorated runs update the comparison state. An undecorated run in
                        // between already closed the spans.
                        lastPos = gr.BaselineOffset;
                        lastls = gr.LineSection;
                    }
                    else
                    {
                        cur = null!;
                        cur2 = null!;
                    }
                }

            }

            // The spans were created in run order, so the second pass only moves these indexes
            // forward.
            int strikeoutIndex = 0;
            int underlineIndex = 0;
            cur = strikeouts.Count > 0 ? strikeouts[0] : null!;
            cur2 = underlines.Count > 0 ? underlines[0] : null!;

            var glyphRuns2 = curLine.GlyphRuns;
            for (int i = 0; i < glyphRuns2.Count; i++)
            {
                var gr = glyphRuns2[i];
                if (gr.Length <= 0)
                    continue;
                var fmt = gr.Format;
                var font = fmt.Font;
                // Font tables are created per run and passed to the caches and path builders
                // below.
                FontTables tables = font.CreateFontTables();

                //brush
                var brush = fmt.FillBrush;
                var pen = fmt.StrokePen;
                // A fully transparent pen counts as no pen.
                if (pen != null)
                {
                    if (pen.Color.A == 0)
                        pen = null;
                }

                //solid brush
                uint solidColor = 0;
                // A fore colour with zero alpha is stored as 0. Later code treats 0 as "nothing to
                // draw" for tab leaders and decorations.
                uint foreColor = (uint)fmt.ForeColor.ToArgb();
                var useSolidColor = false;
                if ((foreColor & 0xff000000) != 0)
                    useSolidColor = true;
                else
                    foreColor = 0;

                // Colour-layer (palette) drawing is possible only when the format has a palette
                // and the font is a colour font.
                bool palette = fmt.Palette != null && font.IsColorFont;

                // A solid brush becomes a packed colour and `brush` is set to null, so the colour
                // paths handle it. A nonzero `solidColor` wins over `foreColor` wherever both are
                // used. A transparent solid brush leaves `useSolidColor` as set by the fore
                // colour.
                if (brush is SolidBrush solid)
                {
                    solidColor = (uint)solid.Color.ToArgb();
                    if ((solidColor & 0xff000000) != 0)
                        useSolidColor = true;
                    else
                        solidColor = 0;

                    palette = false;
                    brush = null;
                }

                // Hollow text draws only a stroke. With no pen, one is made from the fore colour
                // and the stroke or default width. If the fore colour is transparent, or (in the
                // final else-if) nothing at all is paintable, the run is skipped, including its
                // decorations.
                if (fmt.Hollow)
                {
                    palette = false;
                    if (pen == null)
                    {
                        if (foreColor == 0)
                            continue;
                        pen = new Pen(
                            fmt.ForeColor,
                            fmt.StrokePen?.Width ?? ContourFlags.GetDefaultLineWidth(fmt, layout0));
                    }
                }
                else if (brush != null)
                {
                    palette = false;
                }
                else if (!useSolidColor && !palette && pen == null)
                    continue;

                var inlineObj = gr.InlineObject;

                // The run's x offset is relative to the line's X. Both are scaled, and then `x` is
                // added.
                float runLength = gr.Length * lScaleFactor0;
                float fontUnitsToSize = gr.FontUnitsToSize * lScaleFactor0;
                float grOfsX = (curLine.X + gr.Offset) * lScaleFactor0 + x;
                // A positive baseline offset raises the run. For example, with line position 100,
                // baseline 12, offset 3, scale 2 and y 5, the result is (100 + 12 - 3) * 2 + 5 =
                // 223.
                float baselineY = (curLine.Position + curLine.Baseline - gr.BaselineOffset) * lScaleFactor0 + y;

                // Slant is synthesized only when italic is requested and the font is not itself
                // italic or oblique.
                bool oblique = fmt.FontItalic && !font.IsItalicOrOblique;
                // Bold is synthesized by widening the outline, and only when there is no stroke
                // pen.
                bool emboldenOutlines =
                    pen == null
                    && fmt.FontBold && font.FontBold == false
                    && font.WeightClass < 600;  // do not use when font is really heavy

                bool isRightToLeft = gr.RightToLeft;

                // A tab run draws nothing but its leader, and only with a visible fore colour.
                if (gr.IsTab)
                {
                    var lead = gr.TabStopLeader;
                    if (lead != TabStopLeader.None)
                    {
                        if (foreColor != 0)
                        {
                            var path = CreateTabLeaderPath(font, lead,
                                isRightToLeft, fontUnitsToSize, runLength, grOfsX, baselineY);
                            if (path != null)
                                FillPath(path, foreColor);
                        }
                    }
                }
                else if (inlineObj == null)
                {
                    // Under row-vector multiplication, the skew is applied to glyph coordinates
                    // first, then the full-width scale, then the translation.
                    Matrix3x2 drawMatrix = Matrix3x2.CreateTranslation(grOfsX, baselineY);
                    if (fmt.ForceFullWidthChars)
                    {
                        drawMatrix = Matrix3x2.CreateScale(fmt.CharWidthFactor, 1) * drawMatrix;
                    }
                    if (oblique)
                    {
                        // `ItalicAngle` is in degrees and is converted to radians for the skew.
                        drawMatrix = Matrix3x2.CreateSkew(font.ItalicAngle * (float)(Math.PI / 180), 0) * drawMatrix;
                    }

                    Pen? p = null;
                    if (emboldenOutlines)
                    {
                        // The embolden pen is 2% of the font size in output units, converting
                        // points by resolution / 72 when needed. For example, 12 pt at 96 dpi with
                        // scale factor 1 gives 16, so the pen width is 0.32.
                        float ts = fmt.FontSize * (layout0.FontScaleFactor);
                        if (!fmt.FontSizeInGraphicUnits)
                            ts *= layout0.Resolution / 72;
                        p = new Pen(ts * (2.0f / 100));
                    }

                    GraphicsPath resultPath = null!;
                    bool done = false;

                    // Hinting is used only when both the font and the format allow it.
                    bool fontHinting = font.EnableHinting && fmt.EnableFontHinting;

                    if (!fmt.Hollow)
                    {
                        if (!palette)
                        {
                            done = false;

                            // The cached fast paths are tried only when hinting or the bitmap
                            // cache is requested.
                            if (fontHinting
                                || fmt.UseBitmapCache
                            )
                            {
                                // `sm` maps glyph space all the way to device pixels, including
                                // the surface's base transform.
                                Matrix3x2 sm = drawMatrix * baseTransform;
                                GlyphBitmapDrawer? rgglyph = null;
                                GlyphMaskRasterizer? rgrotate = null;
                                float grFactor = 0;
                                int emSizeGR = 0;

                                // The fast paths handle only plain solid-colour glyphs: no brush,
                                // no synthetic bold and no stroke.
                                if (useSolidColor && brush == null && !emboldenOutlines && pen == null)
                                {
                                    // The transform is classified as axis-aligned with equal
                                    // scales (within 0.02), where the sign of M11 picks the normal
                                    // or mirrored drawer, or as a quarter-turn rotation (M11 and
                                    // M22 near 0, M12 ≈ -M21). Any other transform leaves
                                    // `grFactor` at 0.
                                    if (Math.Abs(sm.M12) < 0.0001f && Math.Abs(sm.M21) < 0.0001f &&
                                        Math.Abs(sm.M11 - sm.M22) < 0.02f)
                                    {
                                        if (sm.M11 > 0.0001f)
                                        {
                                            rgglyph = DrawGlyphRunHorizontal;
                                            rgrotate = AddGlyphsAlongX;
                                            grFactor = sm.M11;
                                        }
                                        else if (sm.M11 < -0.0001f)
                                        {
                                            rgglyph = DrawGlyphsHorizontal;
                                            rgrotate = AddGlyphsAlongXReversed;
                                            grFactor = -sm.M11;
                                        }
                                    }
                                    else if (Math.Abs(sm.M11) < 0.0001f && Math.Abs(sm.M22) < 0.0001f &&
                                             Math.Abs(sm.M12 + sm.M21) < 0.02f)
                                    {
                                        if (sm.M12 > 0.0001f)
                                        {
                                            rgglyph = DrawGlyphsVertical;
                                            rgrotate = AddGlyphsAlongY;
                                            grFactor = sm.M12;
                                        }
                                        else if (sm.M12 < -0.0001f)
                                        {
                                            rgglyph = DrawHorizontalGlyphs;
                                            rgrotate = AddGlyphsAlongYReversed;
                                            grFactor = -sm.M12;
                                        }
                                    }

                                    // `grFactor` becomes device pixels per font unit, and the em
                                    // size is rounded to whole pixels. For example, 1.5 * 0.01 =
                                    // 0.015, and with 1000 units per em that gives 15.
                                    grFactor *= fontUnitsToSize;
                                    emSizeGR = (int)(grFactor * font.UnitsPerEm + 0.5f);
                                }

                                // The em size is nonzero only when an orientation matched and the
                                // em rounds to at least one pixel. Otherwise the run falls through
                                // to the generic outline path.
                                if (emSizeGR != 0)
                                {
                                    // GR cache 
                                    int startGlyph = gr.FirstGlyph.CodePointIndex;
                                    if (!fmt.ForceFullWidthChars && fmt.UseBitmapCache &&
                                        font.UseBitmapCache && GlyphBitmapCache.IsSupportedSize(emSizeGR))
                                    {
                                        // A run whose first code point is Arabic is kept out of
                                        // the bitmap cache. A negative start index is allowed
                                        // through.
                                        if (startGlyph < 0 || (cpFlags[startGlyph] & CodePointFlags.Arabic) == 0)
                                        {
                                            // The bitmap cache lives on the font and is created
                                            // lazily on first use.
                                            var grCache = font.BitmapCache as GlyphBitmapCache;
                                            if (grCache == null)
                                                grCache = font.GetOrCreateBitmapCache(() => new GlyphBitmapCache()) as GlyphBitmapCache;
                                            if (grCache != null)
                                            {
                                                int glen = gr.GlyphCount;
                                                // The buffers grow to at least the glyph count, or
                                                // 1.5 times the old capacity. For example, capacity
                                                // 8 and 10 glyphs gives max(10, 12) = 12. The first
                                                // growth gives exactly `glen`, because 0 / 2 * 3 is
                                                // 0.
                                                if (glen > GRCount)
                                                {
                                                    GRCount = Math.Max(glen, GRCount / 2 * 3);
                                                    grs = new GlyphBitmap[GRCount];
                                                    glyphIDs = new ushort[GRCount];
                                                }

                                                var g = gr.FirstGlyph;
                                                for (int gi = 0; gi < glen; gi++)
                                                {
                                                    // Glyph indexes are gathered by walking the linked
                                                    // `NextGlyph` chain and narrowed to `ushort`.
                                                    glyphIDs[gi] = (ushort)g.GlyphIndex;
                                                    g = g.NextGlyph;
                                                }

                                                grCache.LoadGlyphs(tables, emSizeGR, aaModeFT, fontHinting,
                                                    fmt.AllowFontSbits,
                                                    glyphIDs, grs,
                                                    glen);

                                                // Only the first `glen` entries of `grs` belong to
                                                // this run. The translation from `sm` is passed
                                                // separately from the uniform scale.
                                                rgglyph!(
                                                    grs!, // length is guaranteed to be bigger than glen
                                                    gr, solidColor != 0 ? solidColor : foreColor,
                                                    sm.M31, sm.M32, grFactor);

                                                done = true;
                                            }
                                        }
                                    }

                                    // When the bitmap cache did not draw, hinted glyphs are
                                    // rasterized from an outline cache keyed by font and em size
                                    // times the anti-aliasing mode.
                                    if (!done && fontHinting)
                                    {
                                        // convert to gr
                                        var gc = GlyphOutlineCache.Get(font, emSizeGR * aaModeFT);
                                        // On a cache miss a new outline cache is built. If
                                        // building it throws, it is cleared and dropped, and the
                                        // run falls back to the generic path.
                                        if (gc == null)
                                        {
                                            try
                                            {
                                                gc = new GlyphOutlineCache(tables);
                                                gc.ComputeGlyphInfo(emSizeGR * aaModeFT);
                                            }
                                            catch (Exception)
                                            {
                                                gc?.Clear();
                                                gc = null;
                                            }
                                        }

                                        if (gc != null)
                                        {
                                            try
                                            {
                                                // PostScript outlines are not handled here, so
                                                // `done` stays false and the generic path draws
                                                // them.
                                                if (!gc.IsPostScript)
                                                {
                                                    EnsureFontTables(tables);

                                                    // The path is built directly in device coordinates.
                                                    // The base transform is therefore set to identity
                                                    // for the fill and restored in `finally`, even if
                                                    // the fill throws.
                                                    resultPath = rgrotate!(gr,
                                                            gc, tables, grFactor, sm.M31, sm.M32,
                                                            aaModeFT)
                                                        .ToPath(FillMode.Winding, Matrix3x2.Identity);

                                                    var prevSurfaceTr = baseTransform;
                                                    baseTransform = Matrix3x2.Identity;

                                                    try
                                                    {
                                                        FillPath(resultPath, solidColor != 0 ? solidColor : foreColor);
                                                    }
                                                    finally
                                                    {
                                                        baseTransform = prevSurfaceTr;
                                                    }

                                                    done = true;
                                                }
                                            }
                                            finally
                                            {
                                                // The cache is released even when building or
                                                // filling the path throws.
                                                gc.Release(font);
                                            }
                                        }
                                    }
                                }
                            }

                            // This is the generic fallback. It needs a colour or a brush, and a
                            // run that has only a pen is drawn by the stroke step below.
                            if (!done && (useSolidColor || brush != null))
                            {
                                resultPath = GetGlyphPath(gr, font, tables, fontHinting, fontUnitsToSize)
                                    .ToPath(FillMode.Winding, drawMatrix);

                                // When `p` is set, the glyph is thickened by filling the union of
                                // its widened outline and the outline itself.
                                if (p == null)
                                {
                                    if (brush == null)
                                    {
                                        FillPath(resultPath,
                                            solidColor != 0 ? solidColor : foreColor);
                                    }
                                    else
                                    {
                                        FillPath(resultPath, brush, boundRect);
                                    }
                                }
                                else
                                {
                                    var region = new Region(resultPath.Widen(p), false);
                                    region.CombineWithPath(resultPath, RegionCombineMode.Union, false);
                                    if (brush == null)
                                    {
                                        FillRegion(region, solidColor != 0 ? solidColor : foreColor);
                                    }
                                    else
                                    {
                                        FillRegion(region, brush, boundRect);
                                    }
                                }
                            }
                        }
                        else // use palette
                        {
                            // Colour-layer glyphs use separate renderers for PostScript and other
                            // outlines, with the fore colour and optional embolden pen.
                            if (!font.PostScript)
                                FillColorLayerRun(gr, tables, fontUnitsToSize,
                                    foreColor, fmt.Palette!, drawMatrix, p);
                            else
                                FillCffColorLayerRun(gr, tables, fontUnitsToSize,
                                    foreColor, fmt.Palette!, drawMatrix, p);
                        }
                    }

                    // The fast paths require `pen == null`, so any path reused here was built in
                    // `drawMatrix` space.
                    if (pen != null)
                    {
                        if (resultPath == null)
                            resultPath = GetGlyphPath(gr, font, tables, fontHinting, fontUnitsToSize)
                                .ToPath(FillMode.Winding, drawMatrix);
                        // The stroke is drawn by filling the region of the outline widened by the
                        // pen, in the pen's colour.
                        var region = new Region(resultPath.Widen(pen), false);
                        FillRegion(region, pen.Color);
                    }
                }

                // Decorations are drawn in the fore colour, not the brush colour, and never for
                // line breaks.
                if (foreColor == 0 || gr.IsLineBreak)
                    continue;

                // A right-to-left run's offset is moved left by the run length so that `x0..x1`
                // covers the run.
                if (isRightToLeft)
                    grOfsX -= runLength;

                if (fmt.Strikethrough)
                {
                    // The loop advances to the span whose index range reaches this run, and spans
                    // are visited in order.
                    while (cur.EndIndex < i)
                        cur = strikeouts[++strikeoutIndex];

                    // The span position is subtracted, so a positive position puts the line above
                    // the baseline.
                    float y0 = baselineY - cur.Position;
                    float st = cur.Thickness;

                    float x0 = grOfsX, x1 = (grOfsX + runLength);

                    GraphicsPath path;
                    // The shape depends on the run: vertical glyphs get a segment path, vertical
                    // runs get a horizontal text path, and other runs get a straight line.
                    if (gr.IsVertical)
                    {
                        path = CreateDecorationSegmentPath(cur, i, gr, st, y0, x0, x1, fontUnitsToSize);
                    }
                    else if (gr.IsVerticalRun)
                    {
                        path = BuildHorizontalTextPath(gr, st, y0, x0, x1, fontUnitsToSize);
                    }
                    else
                        path = CreateLinePath(new PointF(x0, y0), new PointF(x1, y0), st);

                    FillPath(path, foreColor);
                }

                if (fmt.UnderlineOrDoubleUnderline)
                {
                    while (cur2.EndIndex < i)
                        cur2 = underlines[++underlineIndex];

                    float y0 = baselineY - cur2.Position;
                    float st = cur2.Thickness;

                    float x0 = grOfsX, x1 = (grOfsX + runLength);

                    GraphicsPath path;

                    if (!fmt.DoubleUnderline)
                    {
                        if (gr.IsVertical)
                        {
                            path = CreateDecorationSegmentPath(cur2, i, gr, st, y0, x0, x1, fontUnitsToSize);
                        }
                        else if (gr.IsVerticalRun)
                        {
                            path = BuildHorizontalTextPath(gr, st, y0, x0, x1, fontUnitsToSize);
                        }
                        else
                            path = CreateLinePath(new PointF(x0, y0), new PointF(x1, y0), st);
                    }
                    else
                    {
                        // Each line of a double underline takes half the thickness T, centred
                        // 0.75T above and below `y0`, which leaves a gap of T. For example, T = 2
                        // puts the lines at `y0 - 2..-1` and `y0 + 1..2`.
                        st *= 0.5f;
                        float p0 = y0 - st * 1.5f;
                        float p1 = y0 + st * 1.5f;
                        if (gr.IsVertical)
                        {
                            path = CreateDecorationSegmentPath(cur2, i, gr, st, p0, x0, x1, fontUnitsToSize);
                            FillPath(path, foreColor);
                            path = CreateDecorationSegmentPath(cur2, i, gr, st, p1, x0, x1, fontUnitsToSize);
                        }
                        else if (gr.IsVerticalRun)
                        {
                            path = BuildHorizontalTextPath(gr, st, p0, x0, x1, fontUnitsToSize);
                            FillPath(path, foreColor);
                            path = BuildHorizontalTextPath(gr, st, p1, x0, x1, fontUnitsToSize);
                        }
                        else
                        {
                            path = CreateLinePath(new PointF(x0, p0), (new PointF(x1, p0)), st);
                            FillPath(path, foreColor);
                            path = CreateLinePath(new PointF(x0, p1), (new PointF(x1, p1)), st);
                        }
                    }

                    // This draws the single underline, or the second line of a double underline.
                    FillPath(path, foreColor);
                }
            }
        }
    }
}
