/*
 * Draws the glyph runs of one text line onto the bitmap, together with their strikethrough and
 * underline decorations, and builds the widened line paths used for decorations and tab leaders.
 * DrawTextLineRuns works in two passes over the runs: the first groups neighbouring decorated runs
 * into DecorationSpan entries whose offset and thickness are length-weighted averages, and the
 * second draws each run's glyphs and then the span segment covering that run. Glyphs go through
 * the first route that applies: the per-font bitmap glyph cache, hinted contours filled in device
 * space, plain outline paths, or color layers. The renderer's transform field is briefly replaced
 * with identity during hinted fills, and the aliased and slowAntialiasing fields pick the hinting
 * mode. CreateLinePath turns a two-point segment into a fillable path and is shared by the
 * decoration code, CreateDecorationPath and the tab leader builder.
 */
using System;
using System.Numerics;
using GrapeCity.Documents.Drawing;

namespace GrapeCity.Documents.Imaging
{
    public partial class BitmapRenderer
    {
        /// <summary>
        /// Positions are laid out sideways: a run's baseline position (line.Position plus its
        /// BaselineOffset, times scale, plus positionOrigin) becomes X, and its offset along the
        /// line (run.Offset times scale, plus offsetOrigin) becomes Y, with horizontal-text glyphs
        /// rotated by a quarter turn to match. strikeSpans and underlineSpans belong to the caller;
        /// they are cleared and refilled here, and the second pass reads them back in run order.
        /// </summary>
        private void DrawTextLineRuns(GrapeCity.Documents.Text.TextLayout layout, float scale, GrapeCity.Documents.Text.TextLine line, float positionOrigin, float offsetOrigin, System.Drawing.RectangleF bounds, System.Collections.Generic.List<GrapeCity.Documents.Drawing.GcGraphics.DecorationSpan> strikeSpans, System.Collections.Generic.List<GrapeCity.Documents.Drawing.GcGraphics.DecorationSpan> underlineSpans)
        {
            // Scratch buffers for the bitmap cache path, shared by every run of the line. They are
            // reallocated together only when a run holds more glyphs than bufferSize, so their
            // contents never outlive one run.
            Jpeg2000.GlyphMask[] glyphMasks = null;
            ushort[] glyphIndices = null;
            GrapeCity.Documents.Text.CodePointFlags[] codePointFlags = layout.CodePointFlags;
            int bufferSize = 0;
            // The hinting mode is 1 when aliased, 5 for slow antialiasing and 3 otherwise. It is
            // passed unchanged to the bitmap cache and also multiplied by pixelEm to form the
            // contour cache key.
            int hintingMode = 3;
            if (aliased)
            {
                hintingMode = 1;
            }
            else if (slowAntialiasing)
            {
                hintingMode = 5;
            }

            // The currently open span for each decoration kind; a later run may extend it. Null
            // means the next decorated run must start a new span.
            Drawing.GcGraphics.DecorationSpan strikeSpan = null;
            Drawing.GcGraphics.DecorationSpan underlineSpan = null;
            strikeSpans.Clear();
            underlineSpans.Clear();
            // The previous decorated run's line section and baseline offset. A change of section,
            // or a baseline shift of 0.5 layout units or more, ends the open spans.
            GrapeCity.Documents.Text.LineSection lastSection = null;
            float lastBaselineOffset = 0.0f;
            bool counterclockwise = layout.RotateSidewaysCounterclockwise;
            // True when the previous positive-length run was an upright cluster. Such a cluster
            // never shares a span with either neighbour, so this flag and uprightCluster both
            // force a new span.
            bool prevCluster = false;
            // Tracks whether the open underline span was placed with the vertical-run formula, so
            // a switch between the two placements starts a new span.
            bool prevVerticalUnderline = false;
            GrapeCity.Documents.Text.GlyphRun[] runs = line.GlyphRuns;
            for (int runIndex = 0; runIndex < runs.Length; runIndex++)
            {
                GrapeCity.Documents.Text.GlyphRun run = runs[runIndex];
                // Empty runs are skipped the same way in both passes. As a result every span
                // covers only runs of positive length, and the averaging divisor below can never
                // be zero.
                if (0.0f >= run.Length)
                {
                    continue;
                }

                GrapeCity.Documents.Text.TextFormat format = run.Format;
                bool uprightCluster = format.TextRunAsCluster && run.EmulatedUpright;
                if (format.HasDecorations && !run.NoDecorations)
                {
                    GrapeCity.Documents.Text.Font font = format.Font;
                    // fontScale converts font design units into device units for this run, for
                    // example 0.012 for a design size giving 12 pixels per 1000-unit em.
                    float fontScale = run.FontUnitsToSize * scale;
                    if (!format.Strikethrough)
                    {
                        // A run without strikethrough closes the strike span, so strikethrough
                        // never bridges an unstruck run.
                        strikeSpan = null;
                    }
                    else
                    {
                        float strikeOffset;
                        // Horizontal runs take the font's strikethrough position, mirrored when
                        // the text is rotated counterclockwise. Upright clusters keep the
                        // unmirrored font position. Other vertical runs strike through at their
                        // own vertical baseline offset.
                        if (!run.Vertical)
                        {
                            strikeOffset = font.StrikethroughPosition * fontScale;
                            if (counterclockwise)
                            {
                                strikeOffset = -strikeOffset;
                            }
                        }
                        else if (uprightCluster)
                        {
                            strikeOffset = font.StrikethroughPosition * fontScale;
                        }
                        else
                        {
                            strikeOffset = run.VerticalBaselineOffset * scale;
                        }

                        float strikeThickness = font.StrikethroughThickness * fontScale;
                        // A new span starts whenever there is no open span, the line section
                        // changes, the baseline moves by half a unit or more, or an upright
                        // cluster sits on either side of the boundary.
                        if (strikeSpan == null || run.LineSection != lastSection || Math.Abs(run.BaselineOffset - lastBaselineOffset) >= 0.5f || uprightCluster || prevCluster)
                        {
                            strikeSpan = new Drawing.GcGraphics.DecorationSpan
                            {
                                FirstRun = runIndex,
                                LastRun = runIndex,
                                Offset = strikeOffset,
                                Thickness = strikeThickness,
                                Length = run.Length
                            };
                            strikeSpans.Add(strikeSpan);
                        }
                        else
                        {
                            // Merging keeps a length-weighted average. For example, a span of
                            // length 30 at offset 4 extended by a run of length 10 at offset 8
                            // gives (4*30 + 8*10)/40 = 5. Thickness is averaged the same way, so
                            // one straight line can cover runs of mixed font sizes.
                            float spanLength = strikeSpan.Length;
                            float runLength = run.Length;
                            float inverseLength = 1f / (spanLength + runLength);
                            strikeSpan.Offset = (strikeSpan.Offset * spanLength + strikeOffset * runLength) * inverseLength;
                            strikeSpan.Thickness = (strikeSpan.Thickness * spanLength + strikeThickness * runLength) * inverseLength;
                            strikeSpan.Length = spanLength + runLength;
                            strikeSpan.LastRun = runIndex;
                        }
                    }

                    if (!format.UnderlineOrDoubleUnderline)
                    {
                        // A run without underline closes the underline span.
                        underlineSpan = null;
                    }
                    else
                    {
                        float underlineOffset;
                        bool verticalUnderline = false;
                        if (!run.Vertical)
                        {
                            underlineOffset = font.UnderlinePosition * fontScale;
                            if (counterclockwise)
                            {
                                underlineOffset = -underlineOffset;
                            }
                        }
                        else if (uprightCluster)
                        {
                            underlineOffset = font.UnderlinePosition * fontScale;
                        }
                        else
                        {
                            // Sideways glyphs in vertical runs are underlined half an em from
                            // their centre line. When the first glyph is emulated upright, the
                            // distance grows to at least its XPlacement plus half its upright
                            // height. The result is mirrored for counterclockwise rotation and
                            // then shifted by the run's vertical baseline offset. Example: 1000
                            // units per em with fontScale 0.012 gives 6 before the shift.
                            GrapeCity.Documents.Text.GlyphInfo firstGlyph = run.FirstGlyph;
                            underlineOffset = font.UnitsPerEm * fontScale * 0.5f;
                            if (firstGlyph.EmulatedUpright)
                            {
                                underlineOffset = Math.Max(underlineOffset, (firstGlyph.XPlacement + firstGlyph.UprightHeight / 2) * fontScale);
                            }

                            if (counterclockwise)
                            {
                                underlineOffset = -underlineOffset;
                            }

                            underlineOffset += run.VerticalBaselineOffset * scale;
                            verticalUnderline = true;
                        }

                        float underlineThickness = font.UnderlineThickness * fontScale;
                        // Same break rules as for strikethrough, plus a break whenever the
                        // placement formula switches between vertical and horizontal. Only runs
                        // that start a span update prevVerticalUnderline.
                        if (underlineSpan == null || run.LineSection != lastSection || Math.Abs(run.BaselineOffset - lastBaselineOffset) >= 0.5f || prevVerticalUnderline != verticalUnderline || uprightCluster || prevCluster)
                        {
                            underlineSpan = new Drawing.GcGraphics.DecorationSpan
                            {
                                FirstRun = runIndex,
                                LastRun = runIndex,
                                Offset = underlineOffset,
                                Thickness = underlineThickness,
                                Length = run.Length
                            };
                            underlineSpans.Add(underlineSpan);
                            prevVerticalUnderline = verticalUnderline;
                        }
                        else
                        {
                            float spanLength = underlineSpan.Length;
                            float runLength = run.Length;
                            float inverseLength = 1f / (spanLength + runLength);
                            underlineSpan.Offset = (underlineSpan.Offset * spanLength + underlineOffset * runLength) * inverseLength;
                            underlineSpan.Thickness = (underlineSpan.Thickness * spanLength + underlineThickness * runLength) * inverseLength;
                            underlineSpan.Length = spanLength + runLength;
                            underlineSpan.LastRun = runIndex;
                        }
                    }

                    // Only decorated runs update these. An undecorated run in between still breaks
                    // both spans through the else branch below.
                    lastBaselineOffset = run.BaselineOffset;
                    lastSection = run.LineSection;
                }
                else
                {
                    // Any run without decorations, or marked NoDecorations, closes both open
                    // spans.
                    strikeSpan = null;
                    underlineSpan = null;
                }

                // Updated for every positive-length run, decorated or not, so an upright cluster
                // separates the spans on its two sides.
                prevCluster = uprightCluster;
            }

            // Second pass: the indices walk the span lists forward in step with runIndex. This
            // works because the first pass appended spans in run order.
            int strikeIndex = 0;
            int underlineIndex = 0;
            strikeSpan = strikeSpans.Count > 0 ? strikeSpans[0] : null;
            underlineSpan = underlineSpans.Count > 0 ? underlineSpans[0] : null;
            for (int runIndex = 0; runIndex < runs.Length; runIndex++)
            {
                GrapeCity.Documents.Text.GlyphRun run = runs[runIndex];
                if (0.0f >= run.Length)
                {
                    continue;
                }

                GrapeCity.Documents.Text.TextFormat format = run.Format;
                GrapeCity.Documents.Text.Font font = format.Font;
                // Font tables are created anew for each run and shared by every drawing route used
                // for it.
                GrapeCity.Documents.Text.FontTables tables = font.CreateFontTables();
                Brush fillBrush = format.FillBrush;
                Pen strokePen = format.StrokePen;
                if (strokePen != null)
                {
                    // A fully transparent stroke pen counts as no stroke at all.
                    if (strokePen.Color.A == 0)
                    {
                        strokePen = null;
                    }
                }

                uint brushColor = 0;
                // A fore color with zero alpha is reduced to 0, which the rest of the method reads
                // as "no fore color". This disables the foreColor fallback for fills and all
                // decorations, which are drawn only in the fore color.
                uint foreColor = (uint)format.ForeColor.ToArgb();
                bool hasSolidColor = false;
                if ((foreColor & 0xff000000) != 0)
                {
                    hasSolidColor = true;
                }
                else
                {
                    foreColor = 0;
                }

                // Color glyph layers are used only when the format has a palette and the font is a
                // color font. Any fill brush or a hollow format turns them off below.
                bool useColorLayers = format.Palette != null && font.IsColorFont;
                // A solid fill brush is turned into a packed ARGB color, which takes precedence
                // over foreColor in later fills whenever it is nonzero. fillBrush is then nulled
                // so it afterwards stands only for non-solid brushes.
                Drawing.SolidBrush solidBrush = fillBrush as Drawing.SolidBrush;
                if (solidBrush != null)
                {
                    brushColor = (uint)solidBrush.Color.ToArgb();
                    if ((brushColor & 0xff000000) != 0)
                    {
                        hasSolidColor = true;
                    }
                    else
                    {
                        brushColor = 0;
                    }

                    useColorLayers = false;
                    fillBrush = null;
                }

                // Hollow text is drawn only as an outline. With no usable pen, one is made from
                // the fore color. It keeps the width of a format pen that was dropped as
                // transparent, and otherwise takes the hollow pen width from PixelBlender.
                if (format.Hollow)
                {
                    useColorLayers = false;
                    if (strokePen == null)
                    {
                        if (foreColor == 0)
                        {
                            // Skipping the run here also skips its decorations, which the
                            // foreColor check would have suppressed anyway.
                            continue;
                        }

                        strokePen = new Pen(format.ForeColor, format.StrokePen != null ? format.StrokePen.Width : Jpeg2000.PixelBlender.GetHollowPenWidth(format, layout));
                    }
                }
                else if (fillBrush != null)
                {
                    useColorLayers = false;
                }
                else if (!hasSolidColor && !useColorLayers && strokePen == null)
                {
                    // Nothing visible remains: no color, no brush, no layers and no stroke.
                    // Because hasSolidColor is false, foreColor is 0, so no decorations are lost
                    // by skipping.
                    continue;
                }

                GrapeCity.Documents.Text.InlineObject inlineObject = run.InlineObject;
                float fontScale = run.FontUnitsToSize * scale;
                float runLength = run.Length * scale;
                // Both positions are converted from layout units to device units with scale, then
                // shifted by the caller's origins.
                float baselinePos = (line.Position + run.BaselineOffset) * scale + positionOrigin;
                float offsetPos = run.Offset * scale + offsetOrigin;
                bool vertical = run.Vertical;
                // Italic and bold are synthesized only when the chosen face lacks them. Bold is
                // also synthesized only when no stroke pen is in use and the weight class is below
                // 600.
                bool emulateItalic = format.FontItalic && !font.IsItalicFace;
                bool emulateBold = strokePen == null && format.FontBold && !font.FontBold && font.WeightClass < 600; // emulated bold
                bool rightToLeft = run.RightToLeft;
                // Inline objects and tabs draw no glyphs here, but horizontal ones still get the
                // right-to-left offset adjustment in the else-if branch below.
                if (inlineObject == null && !run.IsTab)
                {
                    if (!vertical)
                    {
                        // Horizontal text is turned a quarter turn, by minus pi/2 when
                        // counterclockwise and plus pi/2 otherwise, and moved to the run origin.
                        Matrix3x2 glyphTransform = Matrix3x2.CreateRotation(counterclockwise ? -1.5707964f : 1.5707964f);
                        glyphTransform *= Matrix3x2.CreateTranslation(baselinePos, offsetPos);
                        if (format.HasCharWidthFactor)
                        {
                            // Multiplied on the left so the width factor stretches glyph X in
                            // glyph space, before the rotation.
                            glyphTransform = Matrix3x2.CreateScale(format.CharWidthFactor, 1f) * glyphTransform;
                        }

                        if (emulateItalic)
                        {
                            // Shears glyph X by the font's italic angle, converted from degrees to
                            // radians with pi/180.
                            glyphTransform = Matrix3x2.CreateSkew(font.ItalicAngle * 0.017453292f, 0f) * glyphTransform;
                        }

                        Pen boldPen = null;
                        if (emulateBold)
                        {
                            // The bold pen is 2% of the font size in device units. The size is
                            // converted from points at Resolution/72 unless it is already in
                            // graphic units. Example: 12 pt at 96 dpi with scale factor 1 gives
                            // 16, so the pen width is 0.32.
                            float fontSize = format.FontSize * layout.FontScaleFactor;
                            if (!format.FontSizeInGraphicUnits)
                            {
                                fontSize *= layout.Resolution / 72f;
                            }

                            boldPen = new Pen(fontSize * 0.02f);
                        }

                        GraphicsPath path = null;
                        bool hinted = font.EnableHinting && format.EnableFontHinting;
                        if (!format.Hollow)
                        {
                            if (!useColorLayers)
                            {
                                bool filled = false;
                                // The two fast routes below, bitmap masks and hinted contours, are
                                // tried only when hinting or the bitmap cache is enabled.
                                if (hinted || format.UseBitmapCache)
                                {
                                    // Glyph space to device space, including the renderer's
                                    // current transform.
                                    Matrix3x2 deviceTransform = glyphTransform * transform;
                                    BitmapGlyphDrawer drawer = null;
                                    GlyphOutlineBuilder outlineBuilder = null;
                                    float pixelSize = 0f;
                                    int pixelEm = 0;
                                    // Fast routes need a plain solid fill with no synthetic bold
                                    // and no stroke. Otherwise pixelEm stays 0 and drawing falls
                                    // back to outline paths.
                                    if (hasSolidColor && fillBrush == null && !emulateBold && strokePen == null)
                                    {
                                        // The first case accepts an axis-aligned transform with
                                        // nearly equal X and Y scale, and the sign of M11 picks
                                        // the drawer. The second accepts a quarter-turn rotation
                                        // with M12 close to -M21, and the sign of M12 picks the
                                        // drawer. Any other transform leaves pixelSize at 0.
                                        if (Math.Abs(deviceTransform.M12) < 0.0001f && Math.Abs(deviceTransform.M21) < 0.0001f && Math.Abs(deviceTransform.M11 - deviceTransform.M22) < 0.02f)
                                        {
                                            if (deviceTransform.M11 > 0.0001f)
                                            {
                                                drawer = DrawGlyphRun;
                                                outlineBuilder = AddGlyphOutlinesAscending;
                                                pixelSize = deviceTransform.M11;
                                            }
                                            else if (deviceTransform.M11 < -0.0001f)
                                            {
                                                drawer = DrawGlyphRun2;
                                                outlineBuilder = AddGlyphOutlinesDescending;
                                                pixelSize = -deviceTransform.M11;
                                            }
                                        }
                                        else if (Math.Abs(deviceTransform.M11) < 0.0001f && Math.Abs(deviceTransform.M22) < 0.0001f && Math.Abs(deviceTransform.M12 + deviceTransform.M21) < 0.02f)
                                        {
                                            if (deviceTransform.M12 > 0.0001f)
                                            {
                                                drawer = DrawRotatedGlyphRun;
                                                outlineBuilder = AddVerticalGlyphOutlinesAscending;
                                                pixelSize = deviceTransform.M12;
                                            }
                                            else if (deviceTransform.M12 < -0.0001f)
                                            {
                                                drawer = DrawHorizontalGlyphRun;
                                                outlineBuilder = AddVerticalGlyphOutlinesDescending;
                                                pixelSize = -deviceTransform.M12;
                                            }
                                        }

                                        // pixelSize becomes device pixels per font unit, and
                                        // pixelEm is the em height in whole pixels. Example: M11 =
                                        // 1, fontScale 0.016 and 1000 units per em give 16.5,
                                        // which truncates to 16.
                                        pixelSize *= fontScale;
                                        pixelEm = (int)(pixelSize * font.UnitsPerEm + 0.5f);
                                    }

                                    if (pixelEm != 0)
                                    {
                                        int firstCodePoint = run.FirstGlyph.CodePointIndex;
                                        // The bitmap cache is used only without a width factor,
                                        // when both the format and the font allow it, and when
                                        // pixelEm is a size the cache holds.
                                        if (!format.HasCharWidthFactor && format.UseBitmapCache && font.UseBitmapCache && Jpeg2000.BitmapGlyphCache.IsCachedSize(pixelEm))
                                        {
                                            // Only the run's first code point is tested. A run
                                            // starting with an Arabic code point skips the bitmap
                                            // cache, while a negative index counts as non-Arabic.
                                            if (firstCodePoint < 0 || (codePointFlags[firstCodePoint] & GrapeCity.Documents.Text.CodePointFlags.Arabic) == 0)
                                            {
                                                Jpeg2000.BitmapGlyphCache cache = font.BitmapCache as Jpeg2000.BitmapGlyphCache;
                                                if (cache == null)
                                                {
                                                    // The cache is created lazily through the font's
                                                    // factory. The cast can still give null, which sends
                                                    // the run to the contour route.
                                                    cache = font.GetBitmapCache(() => new Jpeg2000.BitmapGlyphCache()) as Jpeg2000.BitmapGlyphCache;
                                                }

                                                if (cache != null)
                                                {
                                                    // Convert GlyphRun to array of GlyphIndex
                                                    int count = run.GlyphCount;
                                                    if (count > bufferSize)
                                                    {
                                                        // Growth example: an empty buffer and 5 glyphs give
                                                        // size 5; then 6 glyphs give max(6, 5/2*3 = 6) = 6;
                                                        // then 7 glyphs give max(7, 9) = 9. Old contents are
                                                        // not copied because each run refills the buffers.
                                                        bufferSize = Math.Max(count, bufferSize / 2 * 3);
                                                        glyphMasks = new Jpeg2000.GlyphMask[bufferSize];
                                                        glyphIndices = new ushort[bufferSize];
                                                    }

                                                    Text.GlyphInfo glyph = run.FirstGlyph;
                                                    // Glyphs form a linked list, so the run is walked
                                                    // through NextGlyph for exactly GlyphCount steps.
                                                    for (int glyphIndex = 0; glyphIndex < count; glyphIndex++)
                                                    {
                                                        glyphIndices[glyphIndex] = glyph.GlyphIndex;
                                                        glyph = glyph.NextGlyph;
                                                    }

                                                    cache.GetMasks(tables, pixelEm, hintingMode, hinted, format.AllowFontSbits, glyphIndices, glyphMasks, count);
                                                    // The drawer places the cached masks at the device
                                                    // translation (M31, M32). The solid brush color is
                                                    // used when set, else the fore color.
                                                    drawer(glyphMasks, run, brushColor != 0 ? brushColor : foreColor, deviceTransform.M31, deviceTransform.M32, pixelSize);
                                                    filled = true;
                                                }
                                            }
                                        }

                                        // Hinted fallback: glyph contours for this pixel size,
                                        // keyed by pixelEm times hintingMode.
                                        if (!filled && hinted)
                                        {
                                            Jpeg2000.GlyphContours contours = Jpeg2000.GlyphContours.GetCached(font, pixelEm * hintingMode);
                                            if (contours == null)
                                            {
                                                // If building or loading contours throws, the
                                                // partial object is released and the run falls
                                                // through to the outline route.
                                                try
                                                {
                                                    contours = new Jpeg2000.GlyphContours(tables);
                                                    contours.Load(pixelEm * hintingMode);
                                                }
                                                catch (Exception)
                                                {
                                                    contours?.Release();
                                                    contours = null;
                                                }
                                            }

                                            if (contours != null)
                                            {
                                                // ReturnToCache runs in a finally block, so the
                                                // contours go back to the font even when they are
                                                // empty or filling fails.
                                                try
                                                {
                                                    if (!contours.IsEmpty)
                                                    {
                                                        LoadRequiredTables(tables);
                                                        // The outline builder already produces device
                                                        // coordinates, so the path is made with the identity
                                                        // matrix.
                                                        path = outlineBuilder(run, contours, tables, pixelSize, deviceTransform.M31, deviceTransform.M32, hintingMode).ToPath(Drawing.FillMode.Winding, Matrix3x2.Identity);
                                                        // The renderer transform is set to identity while
                                                        // filling so it is not applied a second time, and it
                                                        // is restored in a finally block even if the fill
                                                        // throws.
                                                        Matrix3x2 savedTransform = transform;
                                                        transform = Matrix3x2.Identity;
                                                        try
                                                        {
                                                            FillPath(path, brushColor != 0 ? brushColor : foreColor);
                                                        }
                                                        finally
                                                        {
                                                            transform = savedTransform;
                                                        }

                                                        filled = true;
                                                    }
                                                }
                                                finally
                                                {
                                                    contours.ReturnToCache(font);
                                                }
                                            }
                                        }
                                    }
                                }

                                // Outline fallback in glyph space, transformed by glyphTransform
                                // and then by the renderer's transform during filling.
                                if (!filled && (hasSolidColor || fillBrush != null))
                                {
                                    path = CreateGlyphPath(run, font, tables, hinted, fontScale).ToPath(Drawing.FillMode.Winding, glyphTransform);
                                    if (!emulateBold)
                                    {
                                        if (fillBrush == null)
                                        {
                                            FillPath(path, brushColor != 0 ? brushColor : foreColor);
                                        }
                                        else
                                        {
                                            FillPath(path, fillBrush, bounds);
                                        }
                                    }
                                    else
                                    {
                                        // Synthetic bold widens the outline with the bold pen and
                                        // unions the result with the original outline, which
                                        // thickens every stroke.
                                        Region boldRegion = new Region(path.Widen(boldPen), false);
                                        boldRegion.CombineWithPath(path, RegionCombineMode.Union, false);
                                        if (fillBrush == null)
                                        {
                                            FillRegion(boldRegion, brushColor != 0 ? brushColor : foreColor);
                                        }
                                        else
                                        {
                                            FillRegion(boldRegion, fillBrush, bounds);
                                        }
                                    }
                                }
                            }
                            else if (!font.PostScript)
                            {
                                // Color layer drawing: non-PostScript fonts use DrawColorLayers,
                                // PostScript fonts use FillColorLayers.
                                DrawColorLayers(run, tables, fontScale, foreColor, format.Palette, glyphTransform, boldPen);
                            }
                            else
                            {
                                FillColorLayers(run, tables, fontScale, foreColor, format.Palette, glyphTransform, boldPen);
                            }
                        }

                        // Any stroke is drawn over the fill. A path reused from the fill always
                        // comes from the outline fallback in glyph space, because the device-space
                        // route requires strokePen to be null.
                        if (strokePen != null)
                        {
                            if (path == null)
                            {
                                path = CreateGlyphPath(run, font, tables, hinted, fontScale).ToPath(Drawing.FillMode.Winding, glyphTransform);
                            }

                            // The widened outline is filled as a region in the pen's color.
                            Region strokeRegion = new Region(path.Widen(strokePen), false);
                            FillRegion(strokeRegion, strokePen.Color);
                        }

                        // For runs that advance toward lower offsets, the origin moves to the low
                        // end so the decorations below always span offsetPos to offsetPos plus
                        // runLength. Example: offsetPos 100 with runLength 40 gives decorations
                        // from 60 to 100.
                        if (rightToLeft ^ counterclockwise)
                        {
                            offsetPos -= runLength;
                        }
                    }
                    else
                    {
                        // Vertical runs are not rotated. The baseline moves by the run's vertical
                        // baseline offset, and sideways glyphs are also pulled back by half an em
                        // to centre them. Example: 1000 units per em at fontScale 0.012 subtracts
                        // 6.
                        float verticalShift = run.VerticalBaselineOffset * scale;
                        if (!run.EmulatedUpright)
                        {
                            verticalShift -= font.UnitsPerEm * fontScale * 0.5f;
                        }

                        Matrix3x2 glyphTransform = Matrix3x2.CreateTranslation(baselinePos + verticalShift, offsetPos);
                        if (format.HasCharWidthFactor)
                        {
                            // The width factor stretches X for upright glyphs but Y for sideways
                            // ones, so it always acts along the glyph's own width.
                            if (run.EmulatedUpright)
                            {
                                glyphTransform = Matrix3x2.CreateScale(format.CharWidthFactor, 1f) * glyphTransform;
                            }
                            else
                            {
                                glyphTransform = Matrix3x2.CreateScale(1f, format.CharWidthFactor) * glyphTransform;
                            }
                        }

                        if (emulateItalic)
                        {
                            // Shears Y by the negated italic angle about the point
                            // (-verticalShift, 0), so the skew pivots on the run's own baseline
                            // rather than the shifted glyph origin.
                            glyphTransform = Matrix3x2.CreateSkew(0f, -font.ItalicAngle * 0.017453292f, new System.Numerics.Vector2(-verticalShift, 0f)) * glyphTransform;
                        }

                        Pen boldPen = null;
                        if (emulateBold)
                        {
                            float fontSize = format.FontSize * layout.FontScaleFactor;
                            if (!format.FontSizeInGraphicUnits)
                            {
                                fontSize *= layout.Resolution / 72f;
                            }

                            boldPen = new Pen(fontSize * 0.02f);
                        }

                        GraphicsPath path = null;
                        // From here the vertical branch mirrors the horizontal routes, with
                        // drawers and outline builders that honour per-glyph offsets.
                        bool hinted = font.EnableHinting && format.EnableFontHinting;
                        if (!format.Hollow)
                        {
                            if (!useColorLayers)
                            {
                                bool filled = false;
                                if (hinted || format.UseBitmapCache)
                                {
                                    Matrix3x2 deviceTransform = glyphTransform * transform;
                                    // These delegates also receive the font tables, unlike the
                                    // horizontal ones.
                                    GlyphStrokeCallback drawer = null;
                                    GlyphOutlineCallback outlineBuilder = null;
                                    float pixelSize = 0f;
                                    int pixelEm = 0;
                                    if (hasSolidColor && fillBrush == null && !emulateBold && strokePen == null)
                                    {
                                        if (Math.Abs(deviceTransform.M12) < 0.0001f && Math.Abs(deviceTransform.M21) < 0.0001f && Math.Abs(deviceTransform.M11 - deviceTransform.M22) < 0.02f)
                                        {
                                            if (deviceTransform.M11 > 0.0001f)
                                            {
                                                drawer = DrawGlyphRunVertical;
                                                outlineBuilder = AddGlyphOutlinesWithOffsets;
                                                pixelSize = deviceTransform.M11;
                                            }
                                            else if (deviceTransform.M11 < -0.0001f)
                                            {
                                                drawer = DrawVerticalGlyphRun2;
                                                outlineBuilder = AddGlyphOutlinesWithOffsetsDescending;
                                                pixelSize = -deviceTransform.M11;
                                            }
                                        }
                                        else if (Math.Abs(deviceTransform.M11) < 0.0001f && Math.Abs(deviceTransform.M22) < 0.0001f && Math.Abs(deviceTransform.M12 + deviceTransform.M21) < 0.02f)
                                        {
                                            if (deviceTransform.M12 > 0.0001f)
                                            {
                                                drawer = DrawVerticalGlyphs;
                                                outlineBuilder = AddVerticalGlyphOutlinesWithOffsetsAscending;
                                                pixelSize = deviceTransform.M12;
                                            }
                                            else if (deviceTransform.M12 < -0.0001f)
                                            {
                                                drawer = DrawVerticalGlyphRun;
                                                outlineBuilder = AddVerticalGlyphOutlinesWithOffsetsDescending;
                                                pixelSize = -deviceTransform.M12;
                                            }
                                        }

                                        pixelSize *= fontScale;
                                        pixelEm = (int)(pixelSize * font.UnitsPerEm + 0.5f);
                                    }

                                    if (pixelEm != 0)
                                    {
                                        // Unlike the horizontal branch, no Arabic code point test
                                        // is made before using the bitmap cache.
                                        if (!format.HasCharWidthFactor && format.UseBitmapCache && font.UseBitmapCache && Jpeg2000.BitmapGlyphCache.IsCachedSize(pixelEm))
                                        {
                                            Jpeg2000.BitmapGlyphCache cache = font.BitmapCache as Jpeg2000.BitmapGlyphCache;
                                            if (cache == null)
                                            {
                                                cache = font.GetBitmapCache(() => new Jpeg2000.BitmapGlyphCache()) as Jpeg2000.BitmapGlyphCache;
                                            }

                                            if (cache != null)
                                            {
                                                // Convert GlyphRun to array of GlyphIndex
                                                int count = run.GlyphCount;
                                                if (count > bufferSize)
                                                {
                                                    bufferSize = Math.Max(count, bufferSize / 2 * 3);
                                                    glyphMasks = new Jpeg2000.GlyphMask[bufferSize];
                                                    glyphIndices = new ushort[bufferSize];
                                                }

                                                Text.GlyphInfo glyph = run.FirstGlyph;
                                                for (int glyphIndex = 0; glyphIndex < count; glyphIndex++)
                                                {
                                                    glyphIndices[glyphIndex] = glyph.GlyphIndex;
                                                    glyph = glyph.NextGlyph;
                                                }

                                                cache.GetMasks(tables, pixelEm, hintingMode, hinted, format.AllowFontSbits, glyphIndices, glyphMasks, count);
                                                drawer(glyphMasks, run, tables, brushColor != 0 ? brushColor : foreColor, deviceTransform.M31, deviceTransform.M32, pixelSize);
                                                filled = true;
                                            }
                                        }

                                        if (!filled && hinted)
                                        {
                                            Jpeg2000.GlyphContours contours = Jpeg2000.GlyphContours.GetCached(font, pixelEm * hintingMode);
                                            if (contours == null)
                                            {
                                                try
                                                {
                                                    contours = new Jpeg2000.GlyphContours(tables);
                                                    contours.Load(pixelEm * hintingMode);
                                                }
                                                catch (Exception)
                                                {
                                                    contours?.Release();
                                                    contours = null;
                                                }
                                            }

                                            if (contours != null)
                                            {
                                                try
                                                {
                                                    if (!contours.IsEmpty)
                                                    {
                                                        LoadRequiredTables(tables);
                                                        path = outlineBuilder(run, contours, tables, pixelSize, deviceTransform.M31, deviceTransform.M32, hintingMode).ToPath(Drawing.FillMode.Winding, Matrix3x2.Identity);
                                                        Matrix3x2 savedTransform = transform;
                                                        transform = Matrix3x2.Identity;
                                                        try
                                                        {
                                                            FillPath(path, brushColor != 0 ? brushColor : foreColor);
                                                        }
                                                        finally
                                                        {
                                                            transform = savedTransform;
                                                        }

                                                        filled = true;
                                                    }
                                                }
                                                finally
                                                {
                                                    contours.ReturnToCache(font);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (!filled && (hasSolidColor || fillBrush != null))
                                {
                                    // The vertical outline fallback uses
                                    // CreateGlyphPathWithOffsets, and its result is reused by the
                                    // stroke step below.
                                    path = CreateGlyphPathWithOffsets(run, font, tables, hinted, fontScale).ToPath(Drawing.FillMode.Winding, glyphTransform);
                                    if (!emulateBold)
                                    {
                                        if (fillBrush == null)
                                        {
                                            FillPath(path, brushColor != 0 ? brushColor : foreColor);
                                        }
                                        else
                                        {
                                            FillPath(path, fillBrush, bounds);
                                        }
                                    }
                                    else
                                    {
                                        Region boldRegion = new Region(path.Widen(boldPen), false);
                                        boldRegion.CombineWithPath(path, RegionCombineMode.Union, false);
                                        if (fillBrush == null)
                                        {
                                            FillRegion(boldRegion, brushColor != 0 ? brushColor : foreColor);
                                        }
                                        else
                                        {
                                            FillRegion(boldRegion, fillBrush, bounds);
                                        }
                                    }
                                }
                            }
                            else if (!font.PostScript)
                            {
                                // Color layer drawing for vertical runs, again split on whether
                                // the font is PostScript.
                                DrawVerticalColorLayers(run, tables, fontScale, foreColor, format.Palette, glyphTransform, boldPen);
                            }
                            else
                            {
                                FillColorLayersWithOutlines(run, tables, fontScale, foreColor, format.Palette, glyphTransform, boldPen);
                            }
                        }

                        if (strokePen != null)
                        {
                            if (path == null)
                            {
                                path = CreateGlyphPathWithOffsets(run, font, tables, hinted, fontScale).ToPath(Drawing.FillMode.Winding, glyphTransform);
                            }

                            Region strokeRegion = new Region(path.Widen(strokePen), false);
                            FillRegion(strokeRegion, strokePen.Color);
                        }
                    }
                }
                else if (!vertical && (rightToLeft ^ counterclockwise))
                {
                    // Inline objects and tabs still need the offset flip so their decorations land
                    // on the same extent as glyph runs would.
                    offsetPos -= runLength;
                }

                // Decorations are drawn only in the fore color, even when a fill brush colored the
                // glyphs.
                if (foreColor != 0 && !run.NoDecorations)
                {
                    if (format.Strikethrough)
                    {
                        // Advances to the span that contains this run. This relies on the first
                        // pass having placed every struck run into a span.
                        while (strikeSpan.LastRun < runIndex)
                        {
                            strikeSpan = strikeSpans[++strikeIndex];
                        }

                        GraphicsPath strikePath;
                        // For an upright cluster, the line follows the glyph run at the span
                        // offset instead of running straight. The path builder depends on whether
                        // the font is PostScript, and the result is widened to the span thickness.
                        if (format.TextRunAsCluster && run.EmulatedUpright)
                        {
                            Matrix3x2 clusterTransform = Matrix3x2.CreateTranslation(run.VerticalBaselineOffset * scale + baselinePos, offsetPos);
                            if (format.HasCharWidthFactor)
                            {
                                clusterTransform = Matrix3x2.CreateScale(format.CharWidthFactor, 1f) * clusterTransform;
                            }

                            PathBuilder builder;
                            if (font.PostScript)
                            {
                                builder = CreateGlyphRunPath(run, tables, fontScale, strikeSpan.Offset);
                            }
                            else
                            {
                                builder = BuildUprightLinePath(run, tables, fontScale, strikeSpan.Offset);
                            }

                            strikePath = builder.ToPath(Drawing.FillMode.Winding, clusterTransform).Widen(new Pen(strikeSpan.Thickness));
                        }
                        else
                        {
                            // The line runs along the offset axis from start to end at the span's
                            // averaged offset from the baseline. The builder depends on whether
                            // the run has per-glyph offsets, upright glyphs, or neither.
                            float lineX = strikeSpan.Offset + baselinePos;
                            float thickness = strikeSpan.Thickness;
                            float start = offsetPos;
                            float end = offsetPos + runLength;
                            if (run.HasGlyphOffsets)
                            {
                                strikePath = BuildDecorationLine(strikeSpan, runIndex, run, !vertical && (rightToLeft ^ counterclockwise), thickness, lineX, start, end, fontScale);
                            }
                            else if (run.HasUprightGlyphs)
                            {
                                strikePath = BuildVerticalStrokePath(run, thickness, lineX, start, end, fontScale);
                            }
                            else
                            {
                                strikePath = CreateLinePath(new System.Drawing.PointF(lineX, start), new System.Drawing.PointF(lineX, end), thickness);
                            }
                        }

                        FillPath(strikePath, foreColor);
                    }

                    if (format.UnderlineOrDoubleUnderline)
                    {
                        while (underlineSpan.LastRun < runIndex)
                        {
                            underlineSpan = underlineSpans[++underlineIndex];
                        }

                        GraphicsPath underlinePath;
                        if (format.TextRunAsCluster && run.EmulatedUpright)
                        {
                            Matrix3x2 clusterTransform = Matrix3x2.CreateTranslation(run.VerticalBaselineOffset * scale + baselinePos, offsetPos);
                            if (format.HasCharWidthFactor)
                            {
                                clusterTransform = Matrix3x2.CreateScale(format.CharWidthFactor, 1f) * clusterTransform;
                            }

                            PathBuilder builder;
                            if (!format.DoubleUnderline)
                            {
                                if (font.PostScript)
                                {
                                    builder = CreateGlyphRunPath(run, tables, fontScale, underlineSpan.Offset);
                                }
                                else
                                {
                                    builder = BuildUprightLinePath(run, tables, fontScale, underlineSpan.Offset);
                                }

                                underlinePath = builder.ToPath(Drawing.FillMode.Winding, clusterTransform).Widen(new Pen(underlineSpan.Thickness));
                            }
                            else
                            {
                                float halfThickness = underlineSpan.Thickness * 0.5f;
                                float lineOffset = underlineSpan.Offset - halfThickness * 1.5f;
                                if (font.PostScript)
                                {
                                    builder = CreateGlyphRunPath(run, tables, fontScale, lineOffset);
                                }
                                else
                                {
                                    builder = BuildUprightLinePath(run, tables, fontScale, lineOffset);
                                }

                                underlinePath = builder.ToPath(Drawing.FillMode.Winding, clusterTransform).Widen(new Pen(halfThickness));
                                // The first of the two lines is filled here; the second is filled
                                // after the branch.
                                FillPath(underlinePath, foreColor);
                                lineOffset += halfThickness * 3f;
                                if (font.PostScript)
                                {
                                    builder = CreateGlyphRunPath(run, tables, fontScale, lineOffset);
                                }
                                else
                                {
                                    builder = BuildUprightLinePath(run, tables, fontScale, lineOffset);
                                }

                                underlinePath = builder.ToPath(Drawing.FillMode.Winding, clusterTransform).Widen(new Pen(halfThickness));
                            }
                        }
                        else
                        {
                            float lineX = underlineSpan.Offset + baselinePos;
                            float thickness = underlineSpan.Thickness;
                            float start = offsetPos;
                            float end = offsetPos + runLength;
                            // Same direction test that moved offsetPos earlier, passed on so the
                            // decoration builder knows which end of the run comes first.
                            bool reversed = !vertical && (rightToLeft ^ counterclockwise);
                            if (!format.DoubleUnderline)
                            {
                                if (run.HasGlyphOffsets)
                                {
                                    underlinePath = BuildDecorationLine(underlineSpan, runIndex, run, reversed, thickness, lineX, start, end, fontScale);
                                }
                                else if (run.HasUprightGlyphs)
                                {
                                    underlinePath = BuildVerticalStrokePath(run, thickness, lineX, start, end, fontScale);
                                }
                                else
                                {
                                    underlinePath = CreateLinePath(new System.Drawing.PointF(lineX, start), new System.Drawing.PointF(lineX, end), thickness);
                                }
                            }
                            else
                            {
                                // Same double-line geometry as the cluster case: half thickness
                                // each, centres 1.5 half-thicknesses either side of lineX.
                                thickness *= 0.5f;
                                float firstX = lineX - thickness * 1.5f;
                                float secondX = lineX + thickness * 1.5f;
                                if (run.HasGlyphOffsets)
                                {
                                    underlinePath = BuildDecorationLine(underlineSpan, runIndex, run, reversed, thickness, firstX, start, end, fontScale);
                                    FillPath(underlinePath, foreColor);
                                    underlinePath = BuildDecorationLine(underlineSpan, runIndex, run, reversed, thickness, secondX, start, end, fontScale);
                                }
                                else if (run.HasUprightGlyphs)
                                {
                                    underlinePath = BuildVerticalStrokePath(run, thickness, firstX, start, end, fontScale);
                                    FillPath(underlinePath, foreColor);
                                    underlinePath = BuildVerticalStrokePath(run, thickness, secondX, start, end, fontScale);
                                }
                                else
                                {
                                    underlinePath = CreateLinePath(new System.Drawing.PointF(firstX, start), new System.Drawing.PointF(firstX, end), thickness);
                                    FillPath(underlinePath, foreColor);
                                    underlinePath = CreateLinePath(new System.Drawing.PointF(secondX, start), new System.Drawing.PointF(secondX, end), thickness);
                                }
                            }
                        }

                        // Fills the single underline, or the second line of a double underline.
                        FillPath(underlinePath, foreColor);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a tab leader between start and start plus width at the given baseline, or returns
        /// null when the line would be invisible or too short for one dot. When reversed, the
        /// leader extends backward from start.
        /// </summary>
        private static GraphicsPath CreateTabLeaderPath(GrapeCity.Documents.Text.Font font, GrapeCity.Documents.Text.TabStopLeader leader, bool reversed, float scale, float width, float start, float baseline)
        {
            Pen pen;
            float thickness, lineY;
            switch (leader)
            {
                // Dot leaders use round-capped dashes twice the underline thickness, raised one
                // thickness above the baseline. Hyphen leaders use the strikethrough thickness and
                // position. Underline leaders are solid at the underline position. Any other value
                // draws dots at strikethrough height.
                case Text.TabStopLeader.Dot:
                    thickness = font.UnderlineThickness * scale;
                    pen = new Pen(thickness * 2f)
                    {
                        LineCap = Drawing.PenLineCap.Round,
                        DashPattern = dotLeaderDashPattern
                    };
                    lineY = baseline - thickness;
                    break;
                case Text.TabStopLeader.Hyphen:
                    thickness = font.StrikethroughThickness * scale;
                    pen = new Pen(thickness)
                    {
                        DashPattern = edgeSpans
                    };
                    lineY = baseline - font.StrikethroughPosition * scale;
                    break;
                case Text.TabStopLeader.Underline:
                    thickness = font.UnderlineThickness * scale;
                    pen = new Pen(thickness);
                    lineY = baseline - font.UnderlinePosition * scale;
                    break;
                default:
                    thickness = font.UnderlineThickness * scale;
                    pen = new Pen(thickness * 2f)
                    {
                        LineCap = Drawing.PenLineCap.Round,
                        DashPattern = dotLeaderDashPattern
                    };
                    lineY = baseline - font.StrikethroughPosition * scale - thickness;
                    break;
            }

            // A font reporting zero thickness gives no visible leader.
            if (thickness == 0f)
            {
                return null;
            }

            // Both ends are first inset by three thicknesses. They are then snapped to a grid of
            // five thicknesses measured from 0, so dots of different leaders line up.
            float step = thickness * 3;
            float startX = start + step;
            float endX = start + width - step;
            step = thickness * 5f;
            if (reversed)
            {
                startX -= width;
                endX -= width;
            }

            // Adding just under one step makes the floor below round a non-negative start up.
            // Example: thickness 1, start 10, width 50 gives startX 13, which becomes 17.995 and
            // then 15. endX 57 floors to 55, so the dots run from 15 to 55.
            if (startX >= 0f)
            {
                startX += step * 0.999f;
            }

            // Negative end coordinates, as in the reversed case, are pushed down by just under one
            // step before flooring.
            if (endX < 0f)
            {
                endX -= step * 0.999f;
            }

            startX = (float)Math.Floor(startX / step) * step;
            endX = (float)Math.Floor(endX / step) * step;
            // Less than one thickness between the snapped ends cannot hold a dot.
            if (endX - startX < thickness)
            {
                return null; // need at least 1 dot
            }

            // A single straight segment; any dashing and caps come from the pen when the path is
            // widened.
            Jpeg2000.LineFigure figure = new Jpeg2000.LineFigure(new System.Drawing.PointF(startX, lineY))
            {
                Segments = new System.Collections.Generic.List<Jpeg2000.IPathSource>(1)
                {
                    new Jpeg2000.LineSegment(new System.Drawing.PointF(endX, lineY))
                }
            };
            return new GraphicsPath(Drawing.FillMode.Winding, new IFigure[] { figure }).Widen(pen);
        }

        /// <summary>
        /// Widens the segment from start to end by a pen of the given width, so the filled shape is
        /// centred on the segment.
        /// </summary>
        private static GraphicsPath CreateLinePath(System.Drawing.PointF start, System.Drawing.PointF end, float width)
        {
            Jpeg2000.LineFigure figure = new Jpeg2000.LineFigure(start)
            {
                Segments = new System.Collections.Generic.List<Jpeg2000.IPathSource>(1)
                {
                    new Jpeg2000.LineSegment(end)
                }
            };
            return new GraphicsPath(new IFigure[] { figure }).Widen(new Pen(width));
        }

        /// <summary>
        /// Builds a straight decoration line at y from startX to endX, trimmed to the ink of the
        /// span's outer glyphs. Only the span's first and last runs are trimmed, so joins between
        /// runs stay continuous.
        /// </summary>
        private static GraphicsPath CreateDecorationPath(Drawing.GcGraphics.DecorationSpan span, int runIndex, GrapeCity.Documents.Text.GlyphRun run, float thickness, float y, float startX, float endX, float scale)
        {
            GrapeCity.Documents.Text.TextFormat format = run.Format;
            if (format.HasCharWidthFactor)
            {
                // Glyph metrics are scaled by the width factor too, matching how the glyphs were
                // stretched.
                scale *= format.CharWidthFactor;
            }

            bool rightToLeft = run.RightToLeft;
            // On the span's first run, the line starts at the first glyph's placement. That is the
            // start for left-to-right runs and the end for right-to-left runs.
            if (runIndex == span.FirstRun)
            {
                float placement = run.FirstGlyph.XPlacement * scale;
                if (!rightToLeft)
                {
                    startX += placement;
                }
                else
                {
                    endX -= placement;
                }
            }

            // On the last run, the advances of all glyphs but the last are summed to find the last
            // glyph's origin. The line then ends at its placement plus ink width. If the run is
            // also the first, the walk starts from the already shifted start.
            if (runIndex == span.LastRun)
            {
                int index = 0;
                int last = run.GlyphCount - 1;
                GrapeCity.Documents.Text.GlyphInfo glyph = run.FirstGlyph;
                if (!rightToLeft)
                {
                    float x = startX;
                    for (; index < last; index++)
                    {
                        x += glyph.GlyphAdvance * scale;
                        glyph = glyph.NextGlyph;
                    }

                    // Example: startX 0, scale 0.01, two leading advances of 500, and a last glyph
                    // with placement 20 and ink width 400 give x = 10 and endX = 4.2 + 10 = 14.2.
                    endX = (glyph.XPlacement + glyph.InkWidth) * scale + x;
                }
                else
                {
                    float x = endX;
                    for (; index < last; index++)
                    {
                        x -= glyph.GlyphAdvance * scale;
                        glyph = glyph.NextGlyph;
                    }

                    // Right-to-left mirror of the same walk: it steps back from endX and sets
                    // startX at the last glyph's ink edge.
                    startX = x - scale * (glyph.XPlacement + glyph.InkWidth);
                }
            }

            return CreateLinePath(new System.Drawing.PointF(startX, y), new System.Drawing.PointF(endX, y), thickness);
        }
    }
}
