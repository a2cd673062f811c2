/*
 * Rasterizes text into the target bitmap. DrawTextLayout checks the target and backdrop bitmaps,
 * fills the run backgrounds of every visible line, and then passes each line to the horizontal or
 * vertical line drawer. The per-glyph drawers (DrawHorizontalGlyphRun, DrawVerticalGlyphRun and
 * DrawVerticalGlyphs) multiply font-unit placements and advances by emSize to get pixel positions,
 * and hand each non-empty GlyphMask on. FillGlyphMask turns a mask sampled at Denominator
 * subsamples per pixel into per-pixel coverage counts, using UnpackBilevelMask or PackBilevelMask.
 * It then clips the result and writes the color into the target, following the renderer's backdrop
 * bitmap, bilevel mask, grayscale mask, clip region and blend mode fields.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging.Localization;
using GrapeCity.Documents.Jpeg2000;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Imaging
{
    public partial class BitmapRenderer
    {
        /// <summary>
        /// Walks a vertical run and passes each non-empty mask to BlitRotatedGlyph. gt[i] must be
        /// the mask of the i-th glyph in the run's linked GlyphInfo chain, so gt needs at least
        /// GlyphCount entries. The pen coordinate rx drops by each glyph's advance, and the
        /// cross-axis offset comes from per-glyph vertical metrics when the vmtx table can be
        /// loaded.
        /// </summary>
        private void DrawVerticalGlyphs(GlyphMask[] gt, GlyphRun glyphRun, FontTables t, uint color, float rx, float ry, float emSize)
        {
            // The vmtx table is loaded on demand. When the font has none, every glyph uses the
            // font-wide top side bearing computed below.
            VerticalMetricsTable hmtx = t.vmtx;
            if (hmtx == null && t.Font.HasVmtx)
            {
                t.LoadTables(new TableTag[] { TableTag.vmtx });
                hmtx = t.vmtx;
            }

            GlyphInfo gi = glyphRun.FirstGlyph;

            // Font-wide fallback offset in pixels. It is used only when no per-glyph vertical
            // metrics are available.
            float extraAdvance = emSize * t.Font.vmtxTopSideBearing;

            for (int i = 0; i < glyphRun.GlyphCount; ++i)
            {
                GlyphMask g = gt[i];

                // Empty masks draw nothing, but the pen still advances at the bottom of the loop,
                // so blank glyphs keep their space.
                if (g.IsNonEmpty)
                {
                    // synthesize bold, compensating for reduced advance width
                    float dx = 0f;
                    // Only glyphs flagged EmulatedUpright get this shift. For example, emSize 20
                    // and EmulatedBoldSize 0.04 give dx = -0.4 pixels.
                    if ((gi.Flags & GlyphFlags.EmulatedUpright) != 0)
                    {
                        // subtracting the half size of synthesized bold
                        dx = -emSize * gi.EmulatedBoldSize / 2;
                    }

                    float dy = extraAdvance;
                    if (hmtx != null)
                    {
                        // Per-glyph offset: the vmtx bearing scaled to pixels, plus the mask's own
                        // DtX origin converted from subsamples to pixels. For example, DtX 6 with
                        // Denominator 4 adds 1.5.
                        dy = emSize * hmtx.GetLeftSideBearing(gi.GlyphIndex);
                        dy += (float)g.DtX / g.Denominator;
                    }
                    // antialiasing
                    if (g.AntialiasColor)
                    {
                        dx += 0.5f;
                        dy += 0.5f;
                    }
                    // The placements are applied transposed: Y placement plus dy is subtracted
                    // from rx, and X placement plus dx is added to ry.
                    BlitRotatedGlyph(g, color, rx - (emSize * gi.YPlacement + dy), ry + (emSize * gi.XPlacement + dx));
                }

                // The advance is applied after drawing, and also for empty masks, so the next
                // glyph starts where this one's advance ends.
                rx -= emSize * gi.GlyphAdvance;
                gi = gi.NextGlyph;
            }
        }

        /// <summary>
        /// Blends one glyph mask into the target, with rx the mask's left edge and ry its bottom
        /// edge; the mask extends Height subsamples toward smaller rows. The mask has Denominator
        /// subsamples per pixel on each axis. Each destination pixel receives the count of set
        /// subsamples falling inside it, from 0 up to Denominator squared, and the count divided by
        /// that maximum becomes the opacity.
        /// </summary>
        internal unsafe void FillGlyphMask(GlyphMask g, uint color, float rx, float ry)
        {
            int den = g.Denominator;
            // Position in subsamples, shifted by the mask origin, then rounded to the nearest
            // subsample. Halves round away from zero because the int cast truncates toward zero.
            rx = rx * den - g.DtX;
            int sx0 = rx >= 0 ? (int)(rx + 0.5f) : (int)(rx - 0.5f);
            // x0 becomes the number of mask subsamples in the first destination column. With den 4
            // and sx0 5, column 1 covers subsamples 4-7, so x0 is 3 (5, 6, 7). With sx0 -3, column
            // -1 covers -4..-1, so x0 is again 3. An aligned start gives a full den.
            int x0 = sx0 % den;
            if (x0 != 0)
            {
                x0 = (x0 < 0) ? (-x0) : (den - x0);
            }
            else
            {
                x0 = den;
            }
            int w = g.Width;
            // x1 counts the subsamples in the last column, measured from the exclusive right edge.
            // For sx0 5 and width 10 the edge is 15, and column 3 holds 12-14, so x1 is 3.
            int x1 = (sx0 + w) % den;
            // A negative remainder means the right edge lies left of the bitmap's first column, so
            // nothing can be drawn.
            if (x1 < 0)
            {
                return;
            }
            if (x1 == 0)
            {
                x1 = den;
            }

            // Column count: two partial columns plus the whole ones between them. With w 10, x0 3,
            // x1 3 and den 4 this is (10-6)/4+2 = 3 columns.
            int sw = (w - x0 - x1) / den + 2;

            // Floor division. C# integer division truncates toward zero, so negative positions are
            // first moved down by den-1. With den 4, -3 becomes -6/4 = -1, the column that holds
            // subsample -3.
            if (sx0 < 0)
            {
                sx0 -= den - 1;
            }

            sx0 /= den;

            // Bottom edge in subsamples, rounded the same way as x. It is exclusive, and the mask
            // occupies the h subsamples above it.
            ry = ry * den - g.DtY;
            int sy = ry >= 0 ? (int)(ry + 0.5f) : (int)(ry - 0.5f);
            // A bottom edge above the bitmap leaves nothing visible.
            if (sy < 0)
            {
                return;
            }
            // y0 is the number of subsamples in the bottom destination row. With den 4 and sy 9,
            // the row covering 8-11 gets only subsample 8, so y0 is 1. An aligned edge gives a
            // full row.
            int y0 = sy % den;
            if (y0 == 0)
            {
                y0 = den;
            }

            int h = g.Height;
            // Move to the top edge. y1 counts the top row's subsamples in the same way x0 does for
            // the first column.
            sy -= h;
            int y1 = sy % den;
            if (y1 != 0)
            {
                y1 = (y1 < 0) ? (-y1) : (den - y1);
            }
            else
            {
                y1 = den;
            }

            // Row count and floor division mirror the column computation above; afterwards sy is
            // the top pixel row.
            int sh = (h - y0 - y1) / den + 2;
            if (sy < 0)
            {
                sy -= den - 1;
            }
            sy /= den;

            // xSkipped counts mask columns cut off on the left, and ySkipped counts rows cut off
            // at the bottom. Rows cut at the top only shrink rectH, because coverage rows are
            // indexed upward from the bottom.
            int xSkipped = 0;
            int ySkipped = 0;

            int rectW = sw;
            int rectH = sh;

            // The destination rectangle is clipped to the whole bitmap, or to clipBounds when
            // clipToBounds is set.
            if (!clipToBounds)
            {
                if (sx0 < 0)
                {
                    rectW += sx0;
                    xSkipped = -sx0;
                    sx0 = 0;
                }
                if (sx0 + rectW > targetBitmap.PixelWidth)
                {
                    rectW = targetBitmap.PixelWidth - sx0;
                }
                // Rows above the top edge are dropped by shrinking rectH and moving sy to 0.
                if (sy < 0)
                {
                    rectH += sy;
                    sy = 0;
                }
                if (sy + rectH > targetBitmap.PixelHeight)
                {
                    // Rows below the bitmap stay in conv. ySkipped makes the indexing step over
                    // them.
                    ySkipped = sy + rectH - targetBitmap.PixelHeight;
                    rectH -= ySkipped;
                }
            }
            else
            {
                if (sx0 < clipBounds.X)
                {
                    // For a moment sx0 holds the number of columns left of the clip, and then it
                    // is set to the clip's left edge.
                    sx0 = (int)(clipBounds.X - sx0);
                    rectW -= sx0;
                    xSkipped = sx0;
                    sx0 = (int)clipBounds.X;
                }
                if (sx0 + rectW > clipBounds.Right)
                {
                    rectW = (int)(clipBounds.Right - sx0);
                }
                if (sy < clipBounds.Y)
                {
                    rectH += sy - (int)clipBounds.Y;
                    sy = (int)clipBounds.Y;
                }
                if ((sy + rectH) > clipBounds.Bottom)
                {
                    ySkipped = sy + rectH - (int)clipBounds.Bottom;
                    rectH -= ySkipped;
                }
            }

            if ((rectW <= 0) || (rectH <= 0))
            {
                return;
            }

            // Coverage buffer in column-major order. Each of the sw unclipped columns takes sh
            // entries, and entry 0 is the bottom row, so column i, row k from the bottom, is
            // conv[i * sh + k].
            byte* conv = stackalloc byte[sh * sw];

            // With one subsample per pixel, each bit is its own coverage of 0 or 1. Otherwise the
            // bits are summed per pixel, starting with y0 subsamples in the bottom row and x0
            // glyph columns in the first destination column.
            if (den == 1)
            {
                UnpackBilevelMask(g, conv);
            }
            else
            {
                PackBilevelMask(g, conv, y0, x0, sh);
            }

            // den is now the maximum coverage. With den 4 a pixel holds 16 subsamples, so a count
            // of 8 gives opacity 8 * (1/16) = 0.5 through oneOvermax.
            den *= den;

            // When a clip region is set, drawing goes through the region filler instead. The glyph
            // rectangle is intersected with the clip region's Clone, and MaskRenderContext carries
            // the coverage buffer, skip offsets, position, color and maximum.
            if (clipRegion != null)
            {
                var r = new RectangularFigure(sx0, sy, rectW, rectH);
                Region rgn = new Region(new IFigure[] { r });

                var clippedRgn = clipRegion.Clone();
                clippedRgn.CombineWithRegion(rgn, RegionCombineMode.Intersect, Matrix3x2.Identity);

                var tmp = new MaskRenderContext(conv, sh, ySkipped, xSkipped, sx0, sy, rectW, rectH, color, den);

                FillWithGradient(clippedRgn, tmp, null, null, Matrix3x2.Identity, Matrix3x2.Identity);
                return;
            }

            var b = targetBitmap;
            var db = bilevelMask;
            // doSet is passed only to the SetPixel calls in the paths where HasTransparency is
            // false. There it sets the bilevel pixel, or clears it when invertMask is on.
            bool doSet = !invertMask;
            bool toMask = true;
            // Source pixels come from the backdrop bitmap when there is one. Otherwise they come
            // from the target itself, and toMask is false.
            var mask = BackdropBitmap;
            if (mask == null)
            {
                // With no backdrop, nothing is drawn when HasTransparency reports false for the
                // color.
                if (PixelBlender.HasTransparency(color) == false)
                {
                    return;
                }

                mask = b;
                toMask = false;
            }

            // x keeps the clipped start column for indexing bilevel mask rows. sx0 then becomes a
            // linear offset into the row-major target, backdrop and grayscale buffers, which share
            // the target's width.
            int x = sx0;
            int w0 = b.PixelWidth;

            sx0 += sy * w0;

            uint* bMaskPixels = mask.Pixels + sx0;
            uint* bPixels = b.Pixels + sx0;

            float oneOvermax = 1.0f / den;
            // The column loops start i0 at xSkipped so that conv columns line up with the clipped
            // destination. Adding xSkipped to rectW keeps the iteration count equal to the visible
            // width.
            rectW += xSkipped;
            // Six loop variants follow, selected by whether there is a grayscale mask, by the
            // blend mode and by the backdrop's opacity. Each walks target rows downward while j0
            // counts down, so the top destination row reads the highest coverage row. Pixels with
            // zero coverage are left untouched.
            if (grayscaleMask == null)
            {
                if (blendMode != BlendMode.Normal)
                {
                    // Non-normal modes combine the source pixel with the color through the mode's
                    // blend function. Partial coverage adds an opacity weight.
                    PixelBlender.BlendFunction f = PixelBlender.GetBlendFunction(blendMode);

                    bool opaqueM = mask.Opaque;

                    for (int j0 = rectH - 1; j0 >= 0; --j0)
                    {
                        uint* bMaskCur = bMaskPixels;
                        uint* bCur = bPixels;

                        if (db == null)
                        {
                            // global clip only
                            for (int i0 = xSkipped; i0 < rectW; ++i0)
                            {
                                // Coverage of conv column i0 at row j0 + ySkipped from the bottom.
                                // A value of den means full coverage, and anything below den
                                // scales the opacity.
                                int ga = conv[i0 * sh + j0 + ySkipped];
                                if (ga != 0)
                                {
                                    if (ga < den)
                                    {
                                        *bCur = BlendPixelWithOpacity(*bMaskCur, color, opaqueM, f, oneOvermax * ga);
                                    }
                                    else
                                    {
                                        *bCur = BlendPixel(*bMaskCur, color, opaqueM, f);
                                    }
                                }
                                bMaskCur++;
                                bCur++;
                            }
                        }
                        else
                        {
                            // With a bilevel mask, its row is fetched for the current destination
                            // row. sy is incremented after each row so the mask and the target
                            // stay aligned.
                            byte* dbPixels = db.GetRowPointer(sy);
                            int dbX = x;

                            // HasTransparency chooses between coverage-weighted blending, which
                            // also sets the bilevel pixel, and a path that writes the source pixel
                            // made opaque for any nonzero coverage and then sets or clears the
                            // bilevel pixel according to doSet.
                            if (PixelBlender.HasTransparency(color))
                            {
                                for (int i0 = xSkipped; i0 < rectW; ++i0)
                                {
                                    int ga = conv[i0 * sh + j0 + ySkipped];
                                    if (ga != 0)
                                    {
                                        if (ga < den)
                                        {
                                            *bCur = BlendPixelWithOpacity(*bMaskCur, color, opaqueM, f, oneOvermax * ga);
                                        }
                                        else
                                        {
                                            *bCur = BlendPixel(*bMaskCur, color, opaqueM, f);
                                        }
                                        db.SetPixel(dbPixels, dbX);
                                    }
                                    bMaskCur++;
                                    bCur++;
                                    dbX++;
                                }
                            }
                            else
                            {
                                for (int i0 = xSkipped; i0 < rectW; ++i0)
                                {
                                    if (conv[i0 * sh + j0 + ySkipped] != 0)
                                    {
                                        *bCur = PixelBlender.SetOpaqueColor(*bMaskCur, opaqueM);
                                        db.SetPixel(dbPixels, dbX, doSet);
                                    }
                                    bMaskCur++;
                                    bCur++;
                                    dbX++;
                                }
                            }
                            sy++;
                        }

                        bMaskPixels += w0;
                        bPixels += w0;
                    }
                }
                else
                {
                    // Normal blend mode: an opaque source bitmap uses SetOpaqueColor, a non-opaque
                    // one uses SetColor. A fractional opacity is passed only for partial coverage.
                    if (mask.Opaque)
                    {
                        for (int j0 = rectH - 1; j0 >= 0; --j0)
                        {
                            uint* bMaskCur = bMaskPixels;
                            uint* bCur = bPixels;

                            if (db == null)
                            {
                                // global clip only
                                for (int i0 = xSkipped; i0 < rectW; ++i0)
                                {
                                    int ga = conv[i0 * sh + j0 + ySkipped];
                                    if (ga != 0)
                                    {
                                        if (ga < den)
                                        {
                                            *bCur = PixelBlender.SetOpaqueColor(*bMaskCur, color, oneOvermax * ga);
                                        }
                                        else
                                        {
                                            *bCur = PixelBlender.SetOpaqueColor(*bMaskCur, color);
                                        }
                                    }
                                    bMaskCur++;
                                    bCur++;
                                }
                            }
                            else
                            {
                                byte* dbPixels = db.GetRowPointer(sy);
                                int dbX = x;

                                if (PixelBlender.HasTransparency(color))
                                {
                                    for (int i0 = xSkipped; i0 < rectW; ++i0)
                                    {
                                        int ga = conv[i0 * sh + j0 + ySkipped];
                                        if (ga != 0)
                                        {
                                            if (ga < den)
                                            {
                                                *bCur = PixelBlender.SetOpaqueColor(*bMaskCur, color, oneOvermax * ga);
                                            }
                                            else
                                            {
                                                *bCur = PixelBlender.SetOpaqueColor(*bMaskCur, color);
                                            }
                                            db.SetPixel(dbPixels, dbX);
                                        }
                                        bMaskCur++;
                                        bCur++;
                                        dbX++;
                                    }
                                }
                                else
                                {
                                    for (int i0 = xSkipped; i0 < rectW; ++i0)
                                    {
                                        // Partial coverage is treated like full coverage here: any
                                        // set subsample copies the source pixel with its alpha
                                        // byte forced to 0xff.
                                        if (conv[i0 * sh + j0 + ySkipped] != 0)
                                        {
                                            *bCur = *bMaskCur | 0xff000000;
                                            db.SetPixel(dbPixels, dbX, doSet);
                                        }
                                        bMaskCur++;
                                        bCur++;
                                        dbX++;
                                    }
                                }
                                sy++;
                            }

                            bMaskPixels += w0;
                            bPixels += w0;
                        }
                    }
                    else
                    {
                        // Non-opaque source: colors are combined with SetColor, and the
                        // non-transparent path copies the source pixel unchanged.
                        for (int j0 = rectH - 1; j0 >= 0; --j0)
                        {
                            uint* bMaskCur = bMaskPixels;
                            uint* bCur = bPixels;

                            if (db == null)
                            {
                                // global clip only
                                for (int i0 = xSkipped; i0 < rectW; ++i0)
                                {
                                    int ga = conv[i0 * sh + j0 + ySkipped];
                                    if (ga != 0)
                                    {
                                        if (ga < den)
                                        {
                                            *bCur = PixelBlender.SetColor(*bMaskCur, color, oneOvermax * ga);
                                        }
                                        else
                                        {
                                            *bCur = PixelBlender.SetColor(*bMaskCur, color);
                                        }
                                    }
                                    bMaskCur++;
                                    bCur++;
                                }
                            }
                            else
                            {
                                byte* dbPixels = db.GetRowPointer(sy);
                                int dbX = x;

                                if (PixelBlender.HasTransparency(color))
                                {
                                    for (int i0 = xSkipped; i0 < rectW; ++i0)
                                    {
                                        int ga = conv[i0 * sh + j0 + ySkipped];
                                        if (ga != 0)
                                        {
                                            if (ga < den)
                                            {
                                                *bCur = PixelBlender.SetColor(*bMaskCur, color, oneOvermax * ga);
                                            }
                                            else
                                            {
                                                *bCur = PixelBlender.SetColor(*bMaskCur, color);
                                            }
                                            db.SetPixel(dbPixels, dbX);
                                        }
                                        bMaskCur++;
                                        bCur++;
                                        dbX++;
                                    }
                                }
                                else
                                {
                                    for (int i0 = xSkipped; i0 < rectW; ++i0)
                                    {
                                        if (conv[i0 * sh + j0 + ySkipped] != 0)
                                        {
                                            *bCur = *bMaskCur;
                                            db.SetPixel(dbPixels, dbX, doSet);
                                        }
                                        bMaskCur++;
                                        bCur++;
                                        dbX++;
                                    }
                                }
                                sy++;
                            }

                            bMaskPixels += w0;
                            bPixels += w0;
                        }
                    }
                }
            }
            else
            {
                // The grayscale mask holds one byte per pixel at the same linear offset.
                // SetGrayColor combines each covered pixel's color with that gray value before
                // blending.
                byte* graybase = grayscaleMask.Pixels + sx0;

                if (blendMode != BlendMode.Normal)
                {
                    PixelBlender.BlendFunction f = PixelBlender.GetBlendFunction(blendMode);
                    bool opaqueM = mask.Opaque;

                    for (int j0 = rectH - 1; j0 >= 0; --j0)
                    {
                        var grayptr = graybase;
                        uint* bMaskCur = bMaskPixels;
                        uint* bCur = bPixels;

                        if (db == null)
                        {
                            // global clip only
                            for (int i0 = xSkipped; i0 < rectW; ++i0)
                            {
                                int ga = conv[i0 * sh + j0 + ySkipped];

                                if (ga != 0)
                                {
                                    uint color0 = PixelBlender.SetGrayColor(color, *grayptr);
                                    if (ga < den)
                                    {
                                        *bCur = BlendPixelWithOpacity(*bMaskCur, color0, opaqueM, f, oneOvermax * ga);
                                    }
                                    else
                                    {
                                        *bCur = BlendPixel(*bMaskCur, color0, opaqueM, f);
                                    }
                                }
                                grayptr++;
                                bMaskCur++;
                                bCur++;
                            }
                        }
                        else
                        {
                            byte* dbPixels = db.GetRowPointer(sy);
                            int dbX = x;
                            for (int i0 = xSkipped; i0 < rectW; ++i0)
                            {
                                int ga = conv[i0 * sh + j0 + ySkipped];
                                if (ga != 0)
                                {
                                    uint color0 = PixelBlender.SetGrayColor(color, *grayptr);
                                    // HasTransparency is tested per pixel on the gray-adjusted
                                    // color. When it is false, the pixel is written only if a
                                    // separate backdrop exists (toMask), and otherwise left as it
                                    // is.
                                    if (PixelBlender.HasTransparency(color0))
                                    {
                                        if (ga < den)
                                        {
                                            *bCur = BlendPixelWithOpacity(*bMaskCur, color0, opaqueM, f, oneOvermax * ga);
                                        }
                                        else
                                        {
                                            *bCur = BlendPixel(*bMaskCur, color0, opaqueM, f);
                                        }
                                        db.SetPixel(dbPixels, dbX);
                                    }
                                    else if (toMask)
                                    {
                                        *bCur = PixelBlender.SetOpaqueColor(*bMaskCur, opaqueM);
                                        db.SetPixel(dbPixels, dbX, doSet);
                                    }
                                }
                                grayptr++;
                                bMaskCur++;
                                bCur++;
                                dbX++;
                            }
                            sy++;
                        }

                        // All three buffers move down one target row; graybase can move by w0
                        // because it shares the target's width.
                        graybase += w0;
                        bMaskPixels += w0;
                        bPixels += w0;
                    }
                }
                else
                {
                    // Normal blend with a grayscale mask splits on source opacity, as the path
                    // without a grayscale mask does.
                    if (mask.Opaque)
                    {
                        for (int j0 = rectH - 1; j0 >= 0; --j0)
                        {
                            var grayptr = graybase;
                            uint* bMaskCur = bMaskPixels;
                            uint* bCur = bPixels;

                            if (db == null)
                            {
                                // global clip only
                                for (int i0 = xSkipped; i0 < rectW; ++i0)
                                {
                                    int ga = conv[i0 * sh + j0 + ySkipped];
                                    if (ga != 0)
                                    {
                                        uint color0 = PixelBlender.SetGrayColor(color, *grayptr);
                                        if (ga < den)
                                        {
                                            *bCur = PixelBlender.SetOpaqueColor(*bMaskCur, color0, oneOvermax * ga);
                                        }
                                        else
                                        {
                                            *bCur = PixelBlender.SetOpaqueColor(*bMaskCur, color0);
                                        }
                                    }
                                    grayptr++;
                                    bMaskCur++;
                                    bCur++;
                                }
                            }
                            else
                            {
                                byte* dbPixels = db.GetRowPointer(sy);
                                int dbX = x;
                                for (int i0 = xSkipped; i0 < rectW; ++i0)
                                {
                                    int ga = conv[i0 * sh + j0 + ySkipped];
                                    if (ga != 0)
                                    {
                                        uint color0 = PixelBlender.SetGrayColor(color, *grayptr);
                                        if (PixelBlender.HasTransparency(color0))
                                        {
                                            if (ga < den)
                                            {
                                                *bCur = PixelBlender.SetOpaqueColor(*bMaskCur, color0, oneOvermax * ga);
                                            }
                                            else
                                            {
                                                *bCur = PixelBlender.SetOpaqueColor(*bMaskCur, color0);
                                            }
                                            db.SetPixel(dbPixels, dbX);
                                        }
                                        else if (toMask)
                                        {
                                            *bCur = *bMaskCur | 0xff000000;
                                            db.SetPixel(dbPixels, dbX, doSet);
                                        }
                                    }
                                    grayptr++;
                                    bMaskCur++;
                                    bCur++;
                                    dbX++;
                                }
                                sy++;
                            }

                            graybase += w0;
                            bMaskPixels += w0;
                            bPixels += w0;
                        }
                    }
                    else
                    {
                        for (int j0 = rectH - 1; j0 >= 0; --j0)
                        {
                            var grayptr = graybase;
                            uint* bMaskCur = bMaskPixels;
                            uint* bCur = bPixels;

                            if (db == null)
                            {
                                // global clip only
                                for (int i0 = xSkipped; i0 < rectW; ++i0)
                                {
                                    int ga = conv[i0 * sh + j0 + ySkipped];
                                    if (ga != 0)
                                    {
                                        uint color0 = PixelBlender.SetGrayColor(color, *grayptr);
                                        if (ga < den)
                                        {
                                            *bCur = PixelBlender.SetColor(*bMaskCur, color0, oneOvermax * ga);
                                        }
                                        else
                                        {
                                            *bCur = PixelBlender.SetColor(*bMaskCur, color0);
                                        }
                                    }
                                    grayptr++;
                                    bMaskCur++;
                                    bCur++;
                                }
                            }
                            else
                            {
                                byte* dbPixels = db.GetRowPointer(sy);
                                int dbX = x;
                                for (int i0 = xSkipped; i0 < rectW; ++i0)
                                {
                                    int ga = conv[i0 * sh + j0 + ySkipped];
                                    if (ga != 0)
                                    {
                                        uint color0 = PixelBlender.SetGrayColor(color, *grayptr);
                                        if (PixelBlender.HasTransparency(color0))
                                        {
                                            if (ga < den)
                                            {
                                                *bCur = PixelBlender.SetColor(*bMaskCur, color0, oneOvermax * ga);
                                            }
                                            else
                                            {
                                                *bCur = PixelBlender.SetColor(*bMaskCur, color0);
                                            }
                                            db.SetPixel(dbPixels, dbX);
                                        }
                                        else if (toMask)
                                        {
                                            *bCur = *bMaskCur;
                                            db.SetPixel(dbPixels, dbX, doSet);
                                        }
                                    }
                                    grayptr++;
                                    bMaskCur++;
                                    bCur++;
                                    dbX++;
                                }
                                sy++;
                            }

                            graybase += w0;
                            bMaskPixels += w0;
                            bPixels += w0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Places each glyph of a horizontal run and fills its mask. The pen position travels in ry
        /// while rx stays fixed for the run. Each glyph is drawn at the pen position from before
        /// its own advance, and gt[i] must match the i-th glyph of the run's GlyphInfo chain.
        /// </summary>
        private void DrawHorizontalGlyphRun(GlyphMask[] gt, GlyphRun glyphRun, uint color, float rx, float ry, float emSize)
        {
            GlyphInfo gi = glyphRun.FirstGlyph;
            bool rtl = glyphRun.RightToLeft;
            for (int i = 0; i < glyphRun.GlyphCount; ++i)
            {
                float dy = ry;
                float dx = emSize * gi.XPlacement;
                // Left-to-right runs move the pen by subtracting the advance. Right-to-left runs
                // add it, add the glyph's RsbDelta to the drawing position and negate the X
                // placement.
                if (!rtl)
                {
                    ry -= emSize * gi.GlyphAdvance;
                }
                else
                {
                    ry += emSize * gi.GlyphAdvance;
                    dy += emSize * gi.RsbDelta;
                    dx = -dx;
                }
                GlyphMask g = gt[i];
                // Empty masks are skipped; the pen has already moved above.
                if (g.IsNonEmpty)
                {
                    // antialiasing
                    if (g.AntialiasColor)
                    {
                        dx += 0.5f;
                    }
                    // dx is subtracted from the pen value, so the X placement and the half-pixel
                    // antialias shift move the glyph toward smaller ry. The Y placement is
                    // subtracted from rx.
                    FillGlyphMask(g, color, rx - emSize * gi.YPlacement, dy - dx);
                }
                gi = gi.NextGlyph;
            }
        }

        /// <summary>
        /// Uses the same per-glyph offsets as DrawVerticalGlyphs but draws through FillGlyphMask
        /// with the opposite signs. The pen rx grows by each advance, Y placement and dy are added
        /// to rx, and X placement and dx are subtracted from ry.
        /// </summary>
        private void DrawVerticalGlyphRun(GlyphMask[] gt, GlyphRun glyphRun, FontTables t, uint color, float rx, float ry, float emSize)
        {
            // vmtx is loaded on demand. Without it, every glyph uses the font-wide top side
            // bearing.
            VerticalMetricsTable hmtx = t.vmtx;
            if (hmtx == null && t.Font.HasVmtx)
            {
                t.LoadTables(new TableTag[] { TableTag.vmtx });
                hmtx = t.vmtx;
            }

            GlyphInfo gi = glyphRun.FirstGlyph;

            float extraAdvance = emSize * t.Font.vmtxTopSideBearing;

            for (int i = 0; i < glyphRun.GlyphCount; ++i)
            {
                GlyphMask g = gt[i];

                if (g.IsNonEmpty)
                {
                    // synthesize bold, compensating for reduced advance width
                    float dx = 0f;
                    if ((gi.Flags & GlyphFlags.EmulatedUpright) != 0)
                    {
                        // subtracting the half size of synthesized bold
                        dx = -emSize * gi.EmulatedBoldSize / 2;
                    }

                    float dy = extraAdvance;
                    if (hmtx != null)
                    {
                        dy = emSize * hmtx.GetLeftSideBearing(gi.GlyphIndex);
                        // DtX is in subsamples; dividing by Denominator converts it to pixels.
                        dy += (float)g.DtX / g.Denominator;
                    }
                    // antialiasing
                    if (g.AntialiasColor)
                    {
                        dx += 0.5f;
                        dy += 0.5f;
                    }
                    FillGlyphMask(g, color, rx + (emSize * gi.YPlacement + dy), ry - (emSize * gi.XPlacement + dx));
                }

                // The pen moves after drawing and also for empty masks.
                rx += emSize * gi.GlyphAdvance;
                gi = gi.NextGlyph;
            }
        }

        /// <summary>
        /// Expands a mask with one subsample per pixel into conv, one byte (0 or 1) per bit, least
        /// significant bit first. Each column takes Height/8 bytes, so the output is Width columns
        /// of Height entries, matching conv's column-major layout when sh equals Height. Height is
        /// used as a whole number of bytes, and the shift drops any remainder.
        /// </summary>
        private unsafe void UnpackBilevelMask(GlyphMask g, byte* conv)
        {
            // Total bytes to expand. For example, Height 16 and Width 5 give 2 * 5 = 10 bytes,
            // which become 80 entries.
            int count = (g.Height >> 3) * g.Width;

            fixed (byte* glyph = g.Buffer)
            {
                byte* pg = glyph;

                for (int j = 0; j < count; ++j)
                {
                    uint b = *pg;
                    *conv = (byte)((b & 0x1));
                    conv[1] = (byte)((b >> 1) & 0x1);
                    conv[2] = (byte)((b >> 2) & 0x1);
                    conv[3] = (byte)((b >> 3) & 0x1);
                    conv[4] = (byte)((b >> 4) & 0x1);
                    conv[5] = (byte)((b >> 5) & 0x1);
                    conv[6] = (byte)((b >> 6) & 0x1);
                    conv[7] = (byte)(b >> 7);
                    conv += 8;
                    pg++;
                }
            }
        }

        /// <summary>
        /// Sums subsamples into per-pixel counts in conv, which has stride entries per destination
        /// column. Glyph columns are read one at a time, with bits running upward: the first y0
        /// bits go into the bottom row and each following den bits into the next row. The first
        /// destination column receives x0 glyph columns and each later column receives den, so
        /// counts from several glyph columns add up in the same entries.
        /// </summary>
        private unsafe void PackBilevelMask(GlyphMask g, byte* conv, int y0, int x0, int stride)
        {
            int den = g.Denominator;
            // Bytes per glyph column; wmod is the index of the column's last byte.
            int bytestride = g.Height >> 3;
            int columns = g.Width;
            int wmod = bytestride - 1;

            fixed (byte* glyph = g.Buffer)
            {
                byte* pg = glyph;
                // Glyph columns left before moving on to the next destination column. With den 4
                // and x0 3, glyph columns 0-2 go to destination column 0 and columns 3-6 go to
                // column 1.
                int columnCount = x0;

                for (int j = 0; j < columns; ++j)
                {
                    byte* cur = conv;

                    // The sum starts from the value already stored, since earlier glyph columns
                    // may have added to this destination column.
                    uint collect = *conv;
                    int cnt = y0;

                    for (int i = 0; i < bytestride; ++i)
                    {
                        uint b = *pg;
                        pg++;

                        collect += b & 0x1;
                        // When a row's share of subsamples is used up, the sum is stored, the next
                        // entry's current value is picked up, and a full row of den begins.
                        if (--cnt == 0)
                        {
                            *cur = (byte)collect;
                            collect = cur[1];
                            cnt = den;
                            ++cur;
                        }
                        collect += (b >> 1) & 0x1;
                        if (--cnt == 0)
                        {
                            *cur = (byte)collect;
                            collect = cur[1];
                            cnt = den;
                            ++cur;
                        }
                        collect += (b >> 2) & 0x1;
                        if (--cnt == 0)
                        {
                            *cur = (byte)collect;
                            collect = cur[1];
                            cnt = den;
                            ++cur;
                        }
                        collect += (b >> 3) & 0x1;
                        if (--cnt == 0)
                        {
                            *cur = (byte)collect;
                            collect = cur[1];
                            cnt = den;
                            ++cur;
                        }
                        collect += (b >> 4) & 0x1;
                        if (--cnt == 0)
                        {
                            *cur = (byte)collect;
                            collect = cur[1];
                            cnt = den;
                            ++cur;
                        }
                        collect += (b >> 5) & 0x1;
                        if (--cnt == 0)
                        {
                            *cur = (byte)collect;
                            collect = cur[1];
                            cnt = den;
                            ++cur;
                        }
                        collect += (b >> 6) & 0x1;
                        if (--cnt == 0)
                        {
                            *cur = (byte)collect;
                            collect = cur[1];
                            cnt = den;
                            ++cur;
                        }
                        collect += b >> 7;
                        if (--cnt == 0)
                        {
                            *cur = (byte)collect;
                            cnt = den;
                            // If the column's last bit completes a row, the loop stops here so the
                            // next entry is not loaded.
                            if (i == wmod)
                            {
                                break;
                            }
                            collect = cur[1];
                            ++cur;
                        }
                    }
                    // A partly filled top row (y1 subsamples) has not been stored yet. cnt below
                    // den means bits were added since the last store.
                    if (cnt < den)
                    {
                        *cur = (byte)collect;
                    }

                    // Once the current destination column has taken its share of glyph columns,
                    // move to the next one.
                    if (--columnCount == 0)
                    {
                        columnCount = den;
                        conv += stride;
                    }
                }
            }
        }

        /// <summary>
        /// Draws a <see cref="TextLayout"/> at the specified location.
        /// </summary>
        /// <param name="layout">The <see cref="TextLayout"/> object to draw.</param>
        /// <param name="x">The x-coordinate of the point where <paramref name="layout" /> is to be drawn.</param>
        /// <param name="y">The y-coordinate of the point where <paramref name="layout" /> is to be drawn.</param>
        /// <remarks>
        /// <para>The <see cref="TextLayout"/> must be truncated with the finalized contents 
        /// (<see cref="TextLayout.Truncate(TrimmingGranularity)"/> must return true) to draw something.</para>
        /// </remarks>
        public void DrawTextLayout(TextLayout layout, float x, float y)
        {
            // Throws when there is no target bitmap, or when the target is premultiplied but not
            // opaque.
            GcBitmap bit = targetBitmap ?? throw new Exception(Strings.NoImage);
            if (bit.Premultiplied && !bit.Opaque)
            {
                throw new Exception(Strings.PbgraImageNotOpaque);
            }
            // A backdrop must hold an image of exactly the target's size and follows the same
            // premultiplied rule, because FillGlyphMask reads it at the target's pixel offsets.
            GcBitmap mask = BackdropBitmap;
            if (mask != null)
            {
                if (!mask.HasImage)
                {
                    throw new Exception(Strings.NoImageInGca);
                }
                if ((mask.PixelWidth != bit.PixelWidth) || (mask.PixelHeight != bit.PixelHeight))
                {
                    throw new Exception(Strings.MaskSizeMismatch);
                }
                if (mask.Premultiplied && !mask.Opaque)
                {
                    throw new Exception(Strings.PbgraImageNotOpaque);
                }
            }

            // Truncate with no trimming finalizes the layout; a false result means nothing is
            // drawn.
            if (!layout.Truncate(TrimmingGranularity.None))
            {
                return;
            }

            // Converts layout units to 96-based pixels. For example, Resolution 72 gives 96/72 ≈
            // 1.333, so a content width of 72 becomes 96 pixels.
            float scaleFactor = 96f / layout.Resolution;
            // Content rectangle in pixels, offset by (x, y) and passed to the line drawers.
            RectangleF cr = new RectangleF(
                layout.ContentX * scaleFactor + x, layout.ContentY * scaleFactor + y,
                layout.ContentWidth * scaleFactor, layout.ContentHeight * scaleFactor
            );

            // draw backgrounds
            foreach (TextLine line in layout.Lines)
            {
                // The backgrounds of all lines are filled before any glyph is drawn, so a later
                // line's background cannot cover earlier text. Lines with no glyph runs are
                // skipped in both passes.
                if (line.GlyphRuns == null)
                {
                    continue; // invisible line
                }
                FillRunBackgrounds(layout, scaleFactor, line, x, y);
            }

            // Decoration span lists shared by every line of this call and filled by the line
            // drawers.
            var li = new List<GcGraphics.DecorationSpan>();
            var lb = new List<GcGraphics.DecorationSpan>();
            bool vert = layout.VerticalDirection;
            // When both aliased and forceAntialiasingForText are set, aliasing is switched off for
            // the text and restored in finally even if drawing throws. Otherwise lines are drawn
            // with the current setting.
            if (!aliased || !forceAntialiasingForText)
            {
                foreach (TextLine line in layout.Lines)
                {
                    if (line.GlyphRuns == null)
                    {
                        continue; // invisible line
                    }
                    // Horizontal layouts go to DrawTextLine and vertical ones to DrawTextLineRuns.
                    if (!vert)
                    {
                        DrawTextLine(layout, scaleFactor, line, x, y, cr, li, lb);
                    }
                    else
                    {
                        DrawTextLineRuns(layout, scaleFactor, line, x, y, cr, li, lb);
                    }
                }
            }
            else
            {
                aliased = false;
                try
                {
                    foreach (TextLine line in layout.Lines)
                    {
                        if (line.GlyphRuns == null)
                        {
                            continue; // invisible line
                        }
                        if (!vert)
                        {
                            DrawTextLine(layout, scaleFactor, line, x, y, cr, li, lb);
                        }
                        else
                        {
                            DrawTextLineRuns(layout, scaleFactor, line, x, y, cr, li, lb);
                        }
                    }
                }
                finally
                {
                    aliased = true;
                }
            }
        }

        /// <summary>
        /// Fills the background rectangle of each run in a line whose back color has nonzero alpha.
        /// In top-to-bottom flow, runs lie along x and take the line's position and height on y.
        /// Other flows swap the axes and use the line's width across.
        /// </summary>
        private void FillRunBackgrounds(TextLayout layout, float scaleFactor, TextLine line, float x, float y)
        {
            if (layout.FlowDirection == FlowDirection.TopToBottom)
            {
                foreach (GlyphRun glyphRun in line.GlyphRuns)
                {
                    // Zero-length runs get no background. Neither do fully transparent colors,
                    // where the alpha byte (the top 8 bits of the ARGB value) is 0.
                    if (glyphRun.Length == 0f)
                    {
                        continue;
                    }
                    uint backColor = (uint)glyphRun.Format.BackColor.ToArgb();
                    if ((backColor >> 24) == 0)
                    {
                        continue;
                    }
                    RectangleF r;
                    // Text runs span Offset to Offset+Length. Inline objects use their own
                    // rectangle, scaled and offset the same way.
                    if (glyphRun.InlineObject == null)
                    {
                        r = new RectangleF(
                            glyphRun.Offset * scaleFactor + x, line.Position * scaleFactor + y,
                            glyphRun.Length * scaleFactor, line.Height * scaleFactor
                        );
                        // In right-to-left runs Offset marks the right end, so the rectangle moves
                        // left by its width. For example, Offset 100 with Length 30 covers 70-100
                        // before scaling.
                        if (glyphRun.RightToLeft)
                        {
                            r.X -= r.Width;
                        }
                    }
                    else
                    {
                        var or = glyphRun.InlineObject.ObjectRect;
                        r = new RectangleF(
                            or.X * scaleFactor + x, or.Y * scaleFactor + y,
                            or.Width * scaleFactor, or.Height * scaleFactor
                        );
                    }
                    // Each rectangle is filled as its own region with one figure.
                    FillRegion(new Region(new IFigure[] { new RectangularFigure(r) }), backColor);
                }
            }
            else
            {
                bool rotateCounterclockwise = layout.RotateSidewaysCounterclockwise;

                foreach (GlyphRun glyphRun in line.GlyphRuns)
                {
                    if (glyphRun.Length == 0f)
                    {
                        continue;
                    }
                    uint backColor = (uint)glyphRun.Format.BackColor.ToArgb();
                    if ((backColor >> 24) == 0)
                    {
                        continue;
                    }
                    RectangleF r;
                    if (glyphRun.InlineObject == null)
                    {
                        r = new RectangleF(
                            line.Position * scaleFactor + x, glyphRun.Offset * scaleFactor + y,
                            line.Width * scaleFactor, glyphRun.Length * scaleFactor
                        );
                        // The run extends toward smaller y when exactly one of right-to-left and
                        // counterclockwise rotation holds; when both hold they cancel.
                        if (glyphRun.RightToLeft ^ rotateCounterclockwise)
                        {
                            r.Y -= r.Height;
                        }
                    }
                    else
                    {
                        var or = glyphRun.InlineObject.ObjectRect;
                        r = new RectangleF(
                            or.X * scaleFactor + x, or.Y * scaleFactor + y,
                            or.Width * scaleFactor, or.Height * scaleFactor
                        );
                    }
                    FillRegion(new Region(new IFigure[] { new RectangularFigure(r) }), backColor);
                }
            }
        }
    }
}
