/*
 * Draws glyph coverage masks into the renderer's target bitmap, one glyph at a time or along a
 * horizontal, vertical or rotated glyph run. The run methods walk a glyph linked list and move a
 * pen position by each glyph's scaled advance and placement. For each glyph they pass its mask and
 * position to BlitGlyph or BlitRotatedGlyph. A blit converts the position into mask units and
 * works out which destination pixels the mask spans and how many mask units fall in each edge
 * pixel; it then clips that rectangle to the bitmap or to clipBounds and expands the mask into a
 * per-pixel coverage buffer on the stack. With a clipRegion set, the buffer goes to
 * FillWithGradient; otherwise nested loops blend the glyph color into targetBitmap, reading
 * BackdropBitmap, grayscaleMask, bilevelMask, blendMode and invertMask, none of which is assigned
 * here.
 */
using System;
using System.Linq;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Jpeg2000;

namespace GrapeCity.Documents.Imaging
{
    public partial class BitmapRenderer
    {
        /// <summary>
        /// Blits one upright glyph mask at (x, y) given in destination pixels. On each axis the
        /// rounded mask-unit coordinate is one end of the glyph's span, and subtracting the mask's
        /// extent gives the other end. The loops read the buffer in reverse on both axes, so buffer
        /// column 0 lands on the right edge of the drawn rectangle and buffer row 0 on its bottom
        /// edge. Nothing is drawn when a rounded coordinate is negative, when clipping leaves no
        /// area, or when there is no backdrop and PixelBlender.cb returns false for the color.
        /// </summary>
        internal unsafe void BlitGlyph(GlyphMask mask, uint color, float x, float y)
        {
            // scaleFactor is the number of mask units per destination pixel along each axis, as
            // the arithmetic below uses it; a value of 1 takes the UnpackBilevelMask path with no
            // packing.
            int scaleFactor = mask.k;
            x = x * scaleFactor - mask.u;
            // The cast truncates toward zero, so adding or subtracting 0.5 first rounds half away
            // from zero: 36.5 gives 37 and -2.5 gives -3.
            int x1 = (x >= 0) ? (int)(x + 0.5f) : (int)(x - 0.5f);
            // A negative rounded end skips the glyph, and it also keeps the remainder on the next
            // line from being negative.
            if (x1 < 0) return;
            // Counts how many mask units of the span fall in the destination column at this end,
            // treating x1 as an exclusive end; a zero remainder means that column is filled, so
            // scaleFactor is used. With scaleFactor 4, x1 36 gives remainder 0 and so 4 units (32
            // to 35), while x1 38 would give 2.
            int leftModFactor = x1 % scaleFactor;
            leftModFactor = (leftModFactor != 0) ? leftModFactor : scaleFactor;
            // After subtracting mask.r, x1 is the other end of the span, which covers mask.r mask
            // units in all.
            x1 -= mask.r;
            // C# % keeps the sign of the dividend, so both signs are handled here. With
            // scaleFactor 4, a remainder of 3 leaves 4 - 3 = 1 unit in this end column, a
            // remainder of -3 (x1 = -3) leaves 3 units, and a zero remainder means a full column.
            int rightModFactor = x1 % scaleFactor;
            if (rightModFactor != 0)
            {
                rightModFactor = (rightModFactor < 0) ? -rightModFactor : scaleFactor - rightModFactor;
            }
            else
            {
                rightModFactor = scaleFactor;
            }
            // The whole columns between the two partial end columns, plus the two end columns
            // themselves. Example: scaleFactor 4, rounded end 36 and mask.r 13 give ends 36 and 23
            // with counts 4 and 1, so w = (13 - 4 - 1) / 4 + 2 = 4, the columns 5 through 8 that
            // hold units 23 to 35.
            int w = (mask.r - leftModFactor - rightModFactor) / scaleFactor + 2;

            // Integer division truncates toward zero, so a negative value is first moved down by
            // scaleFactor - 1 to get floor division. For example -3 becomes -6, and -6 / 4 = -1,
            // the column holding unit -3; plain -3 / 4 would give 0 and shift the glyph one column
            // right.
            if (x1 < 0) x1 -= scaleFactor - 1;
            x1 = x1 / scaleFactor;
            // The vertical axis uses the same scheme, except that mask.v is added instead of
            // subtracted; y1 is then rounded the same way as x1.
            y = y * scaleFactor + mask.v;

            int y1 = (y >= 0) ? (int)(y + 0.5f) : (int)(y - 0.5f);
            if (y1 < 0) return;
            // topModFactor and bottomModFactor count the mask units in the two end rows, just as
            // the column counts above do, and h follows the same formula as w with mask.s as the
            // extent.
            int topModFactor = y1 % scaleFactor;
            topModFactor = (topModFactor != 0) ? topModFactor : scaleFactor;
            y1 -= mask.s;
            int bottomModFactor = y1 % scaleFactor;
            if (bottomModFactor != 0)
            {
                bottomModFactor = (bottomModFactor < 0) ? -bottomModFactor : scaleFactor - bottomModFactor;
            }
            else
            {
                bottomModFactor = scaleFactor;
            }
            int h = (mask.s - topModFactor - bottomModFactor) / scaleFactor + 2;

            if (y1 < 0) y1 -= scaleFactor - 1;
            // From here x1 and y1 are the top-left destination pixel of the w by h rectangle,
            // which may still be negative before clipping.
            y1 = y1 / scaleFactor;

            // cropLeft and cropTop count the leading buffer columns and rows to skip; drawW and
            // drawH shrink to the part that stays visible.
            int cropLeft = 0;
            int cropTop = 0;
            int drawW = w;
            int drawH = h;

            // Without clipToBounds the rectangle is clipped to the whole target bitmap; otherwise
            // it is clipped to clipBounds.
            if (!clipToBounds)
            {
                // The pixel loops pair rising destination columns with falling buffer columns.
                // Cutting pixels off the left therefore only lowers drawW and drops the last
                // buffer columns, while cutting them off the right also sets cropLeft to skip the
                // first buffer columns. Example: x1 -2 with w 4 leaves drawW 2 at x1 0, with
                // cropLeft still 0.
                if (x1 < 0)
                {
                    drawW += x1;
                    x1 = 0;
                }
                if (x1 + drawW > targetBitmap.PixelWidth)
                {
                    cropLeft = x1 + drawW - targetBitmap.PixelWidth;
                    drawW -= cropLeft;
                }
                // Rows follow the same rule, because rows are also read bottom-up: a cut at the
                // top only lowers drawH, and a cut at the bottom sets cropTop.
                if (y1 < 0)
                {
                    drawH += y1;
                    y1 = 0;
                }
                if (y1 + drawH > targetBitmap.PixelHeight)
                {
                    cropTop = y1 + drawH - targetBitmap.PixelHeight;
                    drawH -= cropTop;
                }
            }
            else
            {
                // The same clipping against clipBounds; Right and Bottom act as exclusive limits,
                // as PixelWidth and PixelHeight do in the branch above.
                if (x1 < clipBounds.X)
                {
                    drawW += x1 - clipBounds.X;
                    x1 = clipBounds.X;
                }
                if (x1 + drawW > clipBounds.Right)
                {
                    cropLeft = x1 + drawW - clipBounds.Right;
                    drawW -= cropLeft;
                }
                if (y1 < clipBounds.Y)
                {
                    drawH += y1 - clipBounds.Y;
                    y1 = clipBounds.Y;
                }
                if (y1 + drawH > clipBounds.Bottom)
                {
                    cropTop = y1 + drawH - clipBounds.Bottom;
                    drawH -= cropTop;
                }
            }
            // Covers a glyph lying wholly outside the bitmap or the clip bounds; the buffer is not
            // built in that case.
            if (drawW <= 0 || drawH <= 0) return;

            // The coverage buffer is h rows of w bytes, indexed row * w + column. It lives on the
            // stack, so its pointer is valid only until this method returns; the clipRegion path
            // therefore hands it to FillWithGradient before returning. Its size grows with the
            // glyph's pixel size.
            byte* lineAlpha = stackalloc byte[w * h];
            // With scaleFactor 1 the mask maps one-to-one onto pixels. Otherwise PackBilevelMask
            // is passed the unit counts of the buffer's first column and first row, along with the
            // row length w.
            if (scaleFactor == 1)
            {
                UnpackBilevelMask(mask, lineAlpha);
            }
            else
            {
                PackBilevelMask(mask, lineAlpha, leftModFactor, topModFactor, w);
            }
            // From here scaleFactor is the number of mask units in one full pixel, and each alpha
            // is measured against it. With 4 units per axis the limit is 16: alpha 16 or more
            // takes the full-coverage call, while alpha 6 blends with opacity 6 / 16 = 0.375.
            scaleFactor *= scaleFactor;

            // With a clip region, the drawn rectangle is intersected with a clone of clipRegion,
            // and FillWithGradient does the pixel work from the GlyphRasterData built from the
            // buffer and the crop and size values; the direct loops below are then skipped.
            if (clipRegion != null)
            {
                var tempRgn = new Region(new IFigure[] { new RectangularFigure(x1, y1, drawW, drawH) });
                var rgn = clipRegion.Clone();
                rgn.CombineWithRegion(tempRgn, RegionCombineMode.Intersect, System.Numerics.Matrix3x2.Identity);
                var info = new GlyphRasterData(lineAlpha, w, cropLeft, cropTop, x1, y1, drawW, drawH, color, scaleFactor);
                FillWithGradient(rgn, info, null, null, System.Numerics.Matrix3x2.Identity, System.Numerics.Matrix3x2.Identity);
                return;
            }

            // bilevelMask, when present, is called for each covered pixel through its f or e
            // method, and invertMask sets the flag passed to e.
            var dstBmp = targetBitmap;
            var clipBmp = bilevelMask;
            bool setFullTransparent = !invertMask;
            bool setOpaque = true;
            var srcBmp = BackdropBitmap;
            // With no backdrop, the destination is read as its own source. setOpaque is cleared,
            // so the grayscale loops below leave alone pixels whose tColor PixelBlender.cb turns
            // down. The whole glyph is skipped when cb returns false for color.
            if (srcBmp == null)
            {
                if (!PixelBlender.cb(color)) return;
                srcBmp = dstBmp;
                setOpaque = false;
            }

            // offsetX keeps the destination column for the clip mask, while x1 becomes a linear
            // pixel offset with rows PixelWidth apart: x1 5, y1 3 and width 100 give 305.
            int offsetX = x1;
            int targetLineLen = dstBmp.PixelWidth;
            x1 += y1 * targetLineLen;

            // The backdrop is addressed with the destination's row length, so it must share that
            // width for one offset to reach the same pixel in both bitmaps.
            var sourceP = srcBmp.bc_ + x1;
            var targetP = dstBmp.bc_ + x1;

            // Multiplying a partial count by this value turns it into an opacity between 0 and 1.
            float scaleFactorInv = (float)1 / scaleFactor;

            // Six loop variants follow, chosen by whether grayscaleMask is set, whether blendMode
            // is Normal and whether the source is opaque. Each variant splits again on whether
            // bilevelMask is present, so these choices are made once per glyph rather than inside
            // the pixel loops.
            if (grayscaleMask == null)
            {

                // Modes other than Normal go through BlendPixel and BlendPixelWithOpacity, using
                // the info PixelBlender.ak returns for blendMode and the source's Opaque flag.
                if (blendMode != BlendMode.Normal)
                {
                    var blendModeInfo = PixelBlender.ak(blendMode);
                    bool srcBmpOpaque = srcBmp.Opaque;

                    // i counts down while the row pointers move down the bitmap. The first drawn
                    // row therefore reads buffer row drawH - 1 + cropTop, and the last drawn row
                    // reads buffer row cropTop.
                    for (int i = drawH - 1; i >= 0; i--)
                    {
                        var pSrc = sourceP;
                        var pTarget = targetP;

                        if (clipBmp == null)
                        {
                            for (int j = drawW - 1; j >= 0; j--)
                            {
                                // Example: w 4, cropTop 1, cropLeft 1, i 0 and j 2 give pos (0 +
                                // 1) * 4 + 2 + 1 = 7.
                                int pos = (i + cropTop) * w + j + cropLeft;
                                int alpha = lineAlpha[pos];
                                // Zero coverage leaves the target pixel untouched.
                                if (alpha != 0)
                                {
                                    // A count below a full pixel blends with opacity alpha /
                                    // scaleFactor; anything else takes the full-coverage call.
                                    if (alpha < scaleFactor)
                                    {
                                        *pTarget = BlendPixelWithOpacity(*pSrc, color, srcBmpOpaque, blendModeInfo, scaleFactorInv * alpha);
                                    }
                                    else
                                    {
                                        *pTarget = BlendPixel(*pSrc, color, srcBmpOpaque, blendModeInfo);
                                    }
                                }
                                // The pointers move right by one pixel while j falls, which is
                                // what reverses the buffer's column order.
                                pSrc++;
                                pTarget++;
                            }
                        }
                        else
                        {
                            // The clip row comes from y1, which only this branch advances. stride
                            // starts at the first drawn column and moves with the pointers, so f
                            // and e get the column being written.
                            var pClip = clipBmp.c(y1);
                            int stride = offsetX;
                            // color is fixed for the whole glyph, so PixelBlender.cb is checked
                            // once per row here. When it is true, covered pixels are blended and f
                            // is called for their column. When it is false, covered pixels take
                            // PixelBlender.cc of the source, and e is called with
                            // setFullTransparent.
                            if (PixelBlender.cb(color))
                            {
                                for (int j = drawW - 1; j >= 0; j--)
                                {
                                    int pos = (i + cropTop) * w + j + cropLeft;
                                    int alpha = lineAlpha[pos];
                                    if (alpha != 0)
                                    {
                                        if (alpha < scaleFactor)
                                        {
                                            *pTarget = BlendPixelWithOpacity(*pSrc, color, srcBmpOpaque, blendModeInfo, scaleFactorInv * alpha);
                                        }
                                        else
                                        {
                                            *pTarget = BlendPixel(*pSrc, color, srcBmpOpaque, blendModeInfo);
                                        }
                                        clipBmp.f(pClip, stride);
                                    }
                                    pSrc++;
                                    pTarget++;
                                    stride++;
                                }
                            }
                            else
                            {
                                for (int j = drawW - 1; j >= 0; j--)
                                {
                                    int pos = (i + cropTop) * w + j + cropLeft;
                                    int alpha = lineAlpha[pos];
                                    if (alpha != 0)
                                    {
                                        *pTarget = PixelBlender.cc(*pSrc, srcBmpOpaque);
                                        clipBmp.e(pClip, stride, setFullTransparent);
                                    }
                                    pSrc++;
                                    pTarget++;
                                    stride++;
                                }
                            }
                            // Keeps y1 on the destination row for the next clipBmp.c call.
                            y1++;
                        }

                        // Both pointers advance a whole row, and the per-row copies restart at the
                        // first drawn column.
                        sourceP += targetLineLen;
                        targetP += targetLineLen;
                    }
                }
                else if (srcBmp.Opaque)
                {
                    for (int i = drawH - 1; i >= 0; i--)
                    {
                        var pSrc = sourceP;
                        var pTarget = targetP;

                        if (clipBmp == null)
                        {
                            for (int j = drawW - 1; j >= 0; j--)
                            {
                                int pos = (i + cropTop) * w + j + cropLeft;
                                int alpha = lineAlpha[pos];
                                if (alpha != 0)
                                {
                                    if (alpha < scaleFactor)
                                    {
                                        *pTarget = PixelBlender.bx(*pSrc, color, scaleFactorInv * alpha);
                                    }
                                    else
                                    {
                                        *pTarget = PixelBlender.by(*pSrc, color);
                                    }
                                }
                                pSrc++;
                                pTarget++;
                            }
                        }
                        else
                        {
                            var pClip = clipBmp.c(y1);
                            int stride = offsetX;
                            if (PixelBlender.cb(color))
                            {
                                for (int j = drawW - 1; j >= 0; j--)
                                {
                                    int pos = (i + cropTop) * w + j + cropLeft;
                                    int alpha = lineAlpha[pos];
                                    if (alpha != 0)
                                    {
                                        if (alpha < scaleFactor)
                                        {
                                            *pTarget = PixelBlender.bx(*pSrc, color, scaleFactorInv * alpha);
                                        }
                                        else
                                        {
                                            *pTarget = PixelBlender.by(*pSrc, color);
                                        }
                                        clipBmp.f(pClip, stride);
                                    }
                                    pSrc++;
                                    pTarget++;
                                    stride++;
                                }
                            }
                            else
                            {
                                for (int j = drawW - 1; j >= 0; j--)
                                {
                                    int pos = (i + cropTop) * w + j + cropLeft;
                                    int alpha = lineAlpha[pos];
                                    // When cb is false, covered pixels copy the source with its
                                    // top byte forced to 0xFF.
                                    if (alpha != 0)
                                    {
                                        *pTarget = *pSrc | 0xff000000;
                                        clipBmp.e(pClip, stride, setFullTransparent);
                                    }
                                    pSrc++;
                                    pTarget++;
                                    stride++;
                                }
                            }
                            y1++;
                        }

                        sourceP += targetLineLen;
                        targetP += targetLineLen;
                    }
                }
                else
                {
                    // Normal mode over a source that is not opaque uses PixelBlender.bv for
                    // partial coverage and bw for full coverage.
                    for (int i = drawH - 1; i >= 0; i--)
                    {
                        var pSrc = sourceP;
                        var pTarget = targetP;

                        if (clipBmp == null)
                        {
                            for (int j = drawW - 1; j >= 0; j--)
                            {
                                int pos = (i + cropTop) * w + j + cropLeft;
                                int alpha = lineAlpha[pos];
                                if (alpha != 0)
                                {
                                    if (alpha < scaleFactor)
                                    {
                                        *pTarget = PixelBlender.bv(*pSrc, color, scaleFactorInv * alpha);
                                    }
                                    else
                                    {
                                        *pTarget = PixelBlender.bw(*pSrc, color);
                                    }
                                }
                                pSrc++;
                                pTarget++;
                            }
                        }
                        else
                        {
                            var pClip = clipBmp.c(y1);
                            int stride = offsetX;
                            if (PixelBlender.cb(color))
                            {
                                for (int j = drawW - 1; j >= 0; j--)
                                {
                                    int pos = (i + cropTop) * w + j + cropLeft;
                                    int alpha = lineAlpha[pos];
                                    if (alpha != 0)
                                    {
                                        if (alpha < scaleFactor)
                                        {
                                            *pTarget = PixelBlender.bv(*pSrc, color, scaleFactorInv * alpha);
                                        }
                                        else
                                        {
                                            *pTarget = PixelBlender.bw(*pSrc, color);
                                        }
                                        clipBmp.f(pClip, stride);
                                    }
                                    pSrc++;
                                    pTarget++;
                                    stride++;
                                }
                            }
                            else
                            {
                                for (int j = drawW - 1; j >= 0; j--)
                                {
                                    int pos = (i + cropTop) * w + j + cropLeft;
                                    int alpha = lineAlpha[pos];
                                    // In this variant, covered pixels copy the source unchanged
                                    // when cb is false.
                                    if (alpha != 0)
                                    {
                                        *pTarget = *pSrc;
                                        clipBmp.e(pClip, stride, setFullTransparent);
                                    }
                                    pSrc++;
                                    pTarget++;
                                    stride++;
                                }
                            }
                            y1++;
                        }

                        sourceP += targetLineLen;
                        targetP += targetLineLen;
                    }
                }
            }
            else
            {
                // grayscaleMask is indexed with the same linear offset and row length, one byte
                // per destination pixel, and pIByte moves in step with the pixel pointers.
                var iBytePtr = grayscaleMask.bg_ + x1;
                if (blendMode != BlendMode.Normal)
                {
                    var blendModeInfo = PixelBlender.ak(blendMode);
                    bool srcBmpOpaque = srcBmp.Opaque;
                    for (int i = drawH - 1; i >= 0; i--)
                    {
                        var pIByte = iBytePtr;
                        var pSrc = sourceP;
                        var pTarget = targetP;
                        if (clipBmp == null)
                        {
                            for (int j = drawW - 1; j >= 0; j--)
                            {
                                int pos = (i + cropTop) * w + j + cropLeft;
                                int alpha = lineAlpha[pos];
                                if (alpha != 0)
                                {
                                    // The glyph color is combined with the gray byte under this
                                    // pixel through PixelBlender.v, so the color being blended
                                    // varies from pixel to pixel.
                                    var tColor = PixelBlender.v(color, *pIByte);
                                    if (alpha < scaleFactor)
                                    {
                                        *pTarget = BlendPixelWithOpacity(*pSrc, tColor, srcBmpOpaque, blendModeInfo, scaleFactorInv * alpha);
                                    }
                                    else
                                    {
                                        *pTarget = BlendPixel(*pSrc, tColor, srcBmpOpaque, blendModeInfo);
                                    }
                                }
                                pIByte++;
                                pSrc++;
                                pTarget++;
                            }
                        }
                        else
                        {
                            var pClip = clipBmp.c(y1);
                            int stride = offsetX;
                            for (int j = drawW - 1; j >= 0; j--)
                            {
                                int pos = (i + cropTop) * w + j + cropLeft;
                                int alpha = lineAlpha[pos];
                                if (alpha != 0)
                                {
                                    var tColor = PixelBlender.v(color, *pIByte);
                                    // cb is checked per pixel here because tColor changes per
                                    // pixel. Pixels it turns down are written from the source only
                                    // when setOpaque is set, that is, when a backdrop exists.
                                    if (PixelBlender.cb(tColor))
                                    {
                                        if (alpha < scaleFactor)
                                        {
                                            *pTarget = BlendPixelWithOpacity(*pSrc, tColor, srcBmpOpaque, blendModeInfo, scaleFactorInv * alpha);
                                        }
                                        else
                                        {
                                            *pTarget = BlendPixel(*pSrc, tColor, srcBmpOpaque, blendModeInfo);
                                        }
                                        clipBmp.f(pClip, stride);
                                    }
                                    else if (setOpaque)
                                    {
                                        *pTarget = PixelBlender.cc(*pSrc, srcBmpOpaque);
                                        clipBmp.e(pClip, stride, setFullTransparent);
                                    }
                                }
                                pIByte++;
                                pSrc++;
                                pTarget++;
                                stride++;
                            }
                            y1++;
                        }

                        // All three row pointers advance by the same row length, so they stay on
                        // the same destination row.
                        iBytePtr += targetLineLen;
                        sourceP += targetLineLen;
                        targetP += targetLineLen;
                    }
                }
                else if (srcBmp.Opaque)
                {
                    // Normal mode over an opaque source with a gray mask: bx and by blend tColor,
                    // and turned-down pixels copy the source with its top byte forced to 0xFF.
                    for (int i = drawH - 1; i >= 0; i--)
                    {
                        var pIByte = iBytePtr;
                        var pSrc = sourceP;
                        var pTarget = targetP;
                        if (clipBmp == null)
                        {
                            for (int j = drawW - 1; j >= 0; j--)
                            {
                                int pos = (i + cropTop) * w + j + cropLeft;
                                int alpha = lineAlpha[pos];
                                if (alpha != 0)
                                {
                                    var tColor = PixelBlender.v(color, *pIByte);
                                    if (alpha < scaleFactor)
                                    {
                                        *pTarget = PixelBlender.bx(*pSrc, tColor, scaleFactorInv * alpha);
                                    }
                                    else
                                    {
                                        *pTarget = PixelBlender.by(*pSrc, tColor);
                                    }
                                }
                                pIByte++;
                                pSrc++;
                                pTarget++;
                            }
                        }
                        else
                        {
                            var pClip = clipBmp.c(y1);
                            int stride = offsetX;
                            for (int j = drawW - 1; j >= 0; j--)
                            {
                                int pos = (i + cropTop) * w + j + cropLeft;
                                int alpha = lineAlpha[pos];
                                if (alpha != 0)
                                {
                                    var tColor = PixelBlender.v(color, *pIByte);
                                    if (PixelBlender.cb(tColor))
                                    {
                                        if (alpha < scaleFactor)
                                        {
                                            *pTarget = PixelBlender.bx(*pSrc, tColor, scaleFactorInv * alpha);
                                        }
                                        else
                                        {
                                            *pTarget = PixelBlender.by(*pSrc, tColor);
                                        }
                                        clipBmp.f(pClip, stride);
                                    }
                                    else if (setOpaque)
                                    {
                                        *pTarget = *pSrc | 0xff000000;
                                        clipBmp.e(pClip, stride, setFullTransparent);
                                    }
                                }
                                pIByte++;
                                pSrc++;
                                pTarget++;
                                stride++;
                            }
                            y1++;
                        }
                        iBytePtr += targetLineLen;
                        sourceP += targetLineLen;
                        targetP += targetLineLen;
                    }
                }
                else
                {
                    // Normal mode over a source that is not opaque with a gray mask: bv and bw
                    // blend tColor, and turned-down pixels copy the source unchanged.
                    for (int i = drawH - 1; i >= 0; i--)
                    {
                        var pIByte = iBytePtr;
                        var pSrc = sourceP;
                        var pTarget = targetP;
                        if (clipBmp == null)
                        {
                            for (int j = drawW - 1; j >= 0; j--)
                            {
                                int pos = (i + cropTop) * w + j + cropLeft;
                                int alpha = lineAlpha[pos];
                                if (alpha != 0)
                                {
                                    var tColor = PixelBlender.v(color, *pIByte);
                                    if (alpha < scaleFactor)
                                    {
                                        *pTarget = PixelBlender.bv(*pSrc, tColor, scaleFactorInv * alpha);
                                    }
                                    else
                                    {
                                        *pTarget = PixelBlender.bw(*pSrc, tColor);
                                    }
                                }
                                pIByte++;
                                pSrc++;
                                pTarget++;
                            }
                        }
                        else
                        {
                            var pClip = clipBmp.c(y1);
                            int stride = offsetX;
                            for (int j = drawW - 1; j >= 0; j--)
                            {
                                int pos = (i + cropTop) * w + j + cropLeft;
                                int alpha = lineAlpha[pos];
                                if (alpha != 0)
                                {
                                    var tColor = PixelBlender.v(color, *pIByte);
                                    if (PixelBlender.cb(tColor))
                                    {
                                        if (alpha < scaleFactor)
                                        {
                                            *pTarget = PixelBlender.bv(*pSrc, tColor, scaleFactorInv * alpha);
                                        }
                                        else
                                        {
                                            *pTarget = PixelBlender.bw(*pSrc, tColor);
                                        }
                                        clipBmp.f(pClip, stride);
                                    }
                                    else if (setOpaque)
                                    {
                                        *pTarget = *pSrc;
                                        clipBmp.e(pClip, stride, setFullTransparent);
                                    }
                                }
                                pIByte++;
                                pSrc++;
                                pTarget++;
                                stride++;
                            }
                            y1++;
                        }
                        iBytePtr += targetLineLen;
                        sourceP += targetLineLen;
                        targetP += targetLineLen;
                    }
                }
            }
        }

        /// <summary>
        /// Blits each glyph of a horizontal run, using marks[i] as the mask of the i-th glyph, so
        /// marks needs at least GlyphCount entries. x moves by size times each advance: down for
        /// left-to-right runs and up for right-to-left ones. Glyphs whose mask has o false are not
        /// drawn, but they still move the pen.
        /// </summary>
        void DrawGlyphRun2(GlyphMask[] marks, Text.GlyphRun glyphRun, uint color, float x, float y, float size)
        {
            // The glyphs form a linked list, walked in step with i through NextGlyph.
            var gi = glyphRun.FirstGlyph;
            for (int i = 0; i < glyphRun.GlyphCount; i++)
            {

                // tx is where this glyph is drawn, taken before x moves; dh, the scaled
                // XPlacement, is subtracted from it.
                var tx = x;
                // Example: size 12 and XPlacement 0.25 give an offset of 3.
                var dh = size * gi.XPlacement;
                if (!glyphRun.RightToLeft)
                {
                    x -= size * gi.GlyphAdvance;
                }
                else
                {
                    // For right-to-left runs the drawing point also shifts by size * gi.aa, and
                    // the placement is applied with the opposite sign.
                    x += size * gi.GlyphAdvance;
                    tx += size * gi.aa;
                    dh = -dh;
                }

                var mark = marks[i];
                if (mark.o)
                {
                    // When mark.m is set, half a pixel is added to the offset, moving the glyph
                    // 0.5 to the left.
                    if (mark.m)
                        dh += 0.5f;
                    // The vertical placement is scaled by size and added to y.
                    BlitGlyph(mark, color, tx - dh, y + size * gi.YPlacement);
                }

                gi = gi.NextGlyph;
            }
        }

        /// <summary>
        /// Blits each glyph of a vertical run, lowering y by size times each glyph's advance. A
        /// glyph's vertical offset comes from the table read through font.cl when there is one;
        /// otherwise size * font.Font.db is used for every glyph.
        /// </summary>
        void DrawVerticalGlyphRun2(GlyphMask[] marks, Text.GlyphRun glyphRun, Text.FontTables font, uint color, float x, float y, float size)
        {
            // When font.cl is null and font.Font.cu is true, the vmtx table is loaded and font.cl
            // is read again; if it is still null, the fallback offset applies.
            var hmtx = font.cl;
            if (hmtx == null && font.Font.cu)
            {
                font.LoadTables(new Text.TableTag[] { Text.TableTag.vmtx });
                hmtx = font.cl;
            }

            var gi = glyphRun.FirstGlyph;
            // The offset used for each glyph when no metrics table is available.
            float extra = size * font.Font.db;

            for (int i = 0; i < glyphRun.GlyphCount; i++)
            {
                var mark = marks[i];
                if (mark.o)
                {
                    var dx = 0f;
                    // Glyphs flagged EmulatedUpright get dx of minus half of size * gi.ab, and dx
                    // is subtracted from x below.
                    if ((gi.Flags & Text.GlyphFlags.EmulatedUpright) != 0)
                        dx = -size * gi.ab / 2;

                    var extraH = extra;
                    if (hmtx != null)
                    {
                        // The float cast keeps the fraction: mask.v 7 and mask.k 4 add 1.75 rather
                        // than 1.
                        extraH = size * hmtx.d(gi.GlyphIndex);
                        extraH += (float)mark.v / mark.k;
                    }

                    // mark.m adds half a pixel on both axes.
                    if (mark.m)
                    {
                        dx += 0.5f;
                        extraH += 0.5f;
                    }
                    // Placement, dx and the vertical offset are all subtracted from the pen
                    // position.
                    BlitGlyph(mark, color, x - (size * gi.XPlacement + dx), y - (size * gi.YPlacement + extraH));
                }
                // y moves after every glyph, whether it was drawn or not.
                y -= size * gi.GlyphAdvance;
                gi = gi.NextGlyph;
            }
        }

        /// <summary>
        /// Blits a glyph whose mask axes are swapped relative to BlitGlyph: mask.v and mask.s set
        /// the horizontal span, mask.u and mask.r the vertical one, and the buffer is filled column
        /// by column. Columns are still read right to left, but rows are read top-down, so top
        /// clipping sets cropTop and bottom clipping only lowers drawH. Nothing is drawn for a
        /// negative rounded x, a negative bottom remainder, an empty clipped area, or no backdrop
        /// with a color cb turns down.
        /// </summary>
        internal unsafe void BlitRotatedGlyph(GlyphMask mask, uint color, float x, float y)
        {
            int scaleFactor = mask.k;
            // As in BlitGlyph, x1 is the exclusive right end of the horizontal span in mask units;
            // here mask.s is the span's length.
            x = x * scaleFactor + mask.v;
            int x1 = (x >= 0) ? (int)(x + 0.5f) : (int)(x - 0.5f);
            if (x1 < 0) return;
            int leftModFactor = x1 % scaleFactor;
            leftModFactor = (leftModFactor != 0) ? leftModFactor : scaleFactor;
            x1 -= mask.s;
            int rightModFactor = x1 % scaleFactor;
            if (rightModFactor != 0)
            {
                rightModFactor = (rightModFactor < 0) ? -rightModFactor : scaleFactor - rightModFactor;
            }
            else
            {
                rightModFactor = scaleFactor;
            }
            int w = (mask.s - leftModFactor - rightModFactor) / scaleFactor + 2;

            if (x1 < 0) x1 -= scaleFactor - 1;
            x1 = x1 / scaleFactor;

            // Unlike BlitGlyph, y1 here is the top of the span, which runs mask.r units downward,
            // and a negative y1 does not end the call.
            y = y * scaleFactor + mask.u;
            int y1 = (y >= 0) ? (int)(y + 0.5f) : (int)(y - 0.5f);
            // Counts the mask units in the first row. With scaleFactor 4, y1 6 leaves 4 - 2 = 2
            // units (6 and 7) in row 1, y1 -3 leaves 3 units, and a zero remainder means a full
            // row.
            int topModFactor = y1 % scaleFactor;
            if (topModFactor != 0)
            {
                topModFactor = (topModFactor < 0) ? -topModFactor : scaleFactor - topModFactor;
            }
            else
            {
                topModFactor = scaleFactor;
            }

            int height = mask.r;
            // Counts the units in the last row from the exclusive end y1 + height. Example: y1 6
            // and height 10 give 16 % 4 = 0, so 4 units (12 to 15), and h = (10 - 2 - 4) / 4 + 2 =
            // 3, rows 1 to 3.
            int bottomModFactor = (y1 + height) % scaleFactor;
            // A negative remainder only occurs when the span ends above zero; such glyphs are
            // skipped.
            if (bottomModFactor < 0) return;
            if (bottomModFactor == 0)
            {
                bottomModFactor = scaleFactor;
            }
            int h = (height - topModFactor - bottomModFactor) / scaleFactor + 2;

            if (y1 < 0) y1 -= scaleFactor - 1;
            y1 = y1 / scaleFactor;

            int cropLeft = 0;
            int cropTop = 0;
            int drawW = w;
            int drawH = h;

            if (!clipToBounds)
            {
                if (x1 < 0)
                {
                    drawW += x1;
                    x1 = 0;
                }
                if (x1 + drawW > targetBitmap.PixelWidth)
                {
                    cropLeft = x1 + drawW - targetBitmap.PixelWidth;
                    drawW -= cropLeft;
                }
                // Rows cut off the top are skipped through cropTop, because these loops read rows
                // top-down; cuts at the bottom only lower drawH. Example: y1 -2 with h 5 gives
                // drawH 3, cropTop 2 and y1 0.
                if (y1 < 0)
                {
                    drawH += y1;
                    cropTop = -y1;
                    y1 = 0;
                }
                if (y1 + drawH > targetBitmap.PixelHeight)
                {
                    drawH = targetBitmap.PixelHeight - y1;
                }
            }
            else
            {
                if (x1 < clipBounds.X)
                {
                    drawW += x1 - clipBounds.X;
                    x1 = clipBounds.X;
                }
                if (x1 + drawW > clipBounds.Right)
                {
                    cropLeft = x1 + drawW - clipBounds.Right;
                    drawW -= cropLeft;
                }
                if (y1 < clipBounds.Y)
                {
                    drawH += y1 - clipBounds.Y;
                    cropTop = clipBounds.Y - y1;
                    y1 = clipBounds.Y;
                }
                if (y1 + drawH > clipBounds.Bottom)
                {
                    drawH = clipBounds.Bottom - y1;
                }
            }
            if (drawW <= 0 || drawH <= 0) return;

            // The buffer is column-major: each of the w columns holds h bytes, indexed column * h
            // + row.
            byte* lineAlpha = stackalloc byte[h * w];
            if (scaleFactor == 1)
            {
                UnpackBilevelMask(mask, lineAlpha);
            }
            else
            {
                // The first-row and first-column counts are passed in the opposite order from
                // BlitGlyph, with h as the length, matching the transposed layout.
                PackBilevelMask(mask, lineAlpha, topModFactor, leftModFactor, h);
            }
            scaleFactor *= scaleFactor;

            if (clipRegion != null)
            {
                var tempRgn = new Region(new IFigure[] { new RectangularFigure(x1, y1, drawW, drawH) });
                var rgn = clipRegion.Clone();
                rgn.CombineWithRegion(tempRgn, RegionCombineMode.Intersect, System.Numerics.Matrix3x2.Identity);
                // RotatedGlyphRasterData gets h as the column length, with cropTop before
                // cropLeft.
                var info = new RotatedGlyphRasterData(lineAlpha, h, cropTop, cropLeft, x1, y1, drawW, drawH, color, scaleFactor);
                FillWithGradient(rgn, info, null, null, System.Numerics.Matrix3x2.Identity, System.Numerics.Matrix3x2.Identity);
                return;
            }

            var dstBmp = targetBitmap;
            var clipBmp = bilevelMask;
            bool setFullTransparent = !invertMask;
            bool setOpaque = true;
            var srcBmp = BackdropBitmap;
            if (srcBmp == null)
            {
                if (!PixelBlender.cb(color)) return;
                srcBmp = dstBmp;
                setOpaque = false;
            }

            int offsetX = x1;
            int targetLineLen = dstBmp.PixelWidth;
            x1 += y1 * targetLineLen;

            var sourceP = srcBmp.bc_ + x1;
            var targetP = dstBmp.bc_ + x1;

            float scaleFactorInv = (float)1 / scaleFactor;

            // drawH becomes the exclusive end row in the buffer, so i runs from cropTop over the
            // original drawH rows.
            drawH += cropTop;
            if (grayscaleMask == null)
            {
                if (blendMode != BlendMode.Normal)
                {
                    var blendModeInfo = PixelBlender.ak(blendMode);
                    bool srcBmpOpaque = srcBmp.Opaque;

                    // i is the buffer row and rises together with the destination row.
                    for (int i = cropTop; i < drawH; i++)
                    {
                        var pSrc = sourceP;
                        var pTarget = targetP;

                        if (clipBmp == null)
                        {
                            for (int j = drawW - 1; j >= 0; j--)
                            {
                                int pos = j + cropLeft;
                                // Example: h 3, cropLeft 1, j 0 and i 2 read byte (0 + 1) * 3 + 2
                                // = 5.
                                int alpha = lineAlpha[pos * h + i];
                                if (alpha != 0)
                                {
                                    if (alpha < scaleFactor)
                                    {
                                        *pTarget = BlendPixelWithOpacity(*pSrc, color, srcBmpOpaque, blendModeInfo, scaleFactorInv * alpha);
                                    }
                                    else
                                    {
                                        *pTarget = BlendPixel(*pSrc, color, srcBmpOpaque, blendModeInfo);
                                    }
                                }
                                pSrc++;
                                pTarget++;
                            }
                        }
                        else
                        {
                            // As in BlitGlyph, y1 tracks the destination row for the clip mask,
                            // and stride tracks the destination column.
                            var pClip = clipBmp.c(y1);
                            int stride = offsetX;
                            if (PixelBlender.cb(color))
                            {
                                for (int j = drawW - 1; j >= 0; j--)
                                {
                                    int pos = j + cropLeft;
                                    int alpha = lineAlpha[pos * h + i];
                                    if (alpha != 0)
                                    {
                                        if (alpha < scaleFactor)
                                        {
                                            *pTarget = BlendPixelWithOpacity(*pSrc, color, srcBmpOpaque, blendModeInfo, scaleFactorInv * alpha);
                                        }
                                        else
                                        {
                                            *pTarget = BlendPixel(*pSrc, color, srcBmpOpaque, blendModeInfo);
                                        }
                                        clipBmp.f(pClip, stride);
                                    }
                                    pSrc++;
                                    pTarget++;
                                    stride++;
                                }
                            }
                            else
                            {
                                for (int j = drawW - 1; j >= 0; j--)
                                {
                                    int pos = j + cropLeft;
                                    int alpha = lineAlpha[pos * h + i];
                                    if (alpha != 0)
                                    {
                                        *pTarget = PixelBlender.cc(*pSrc, srcBmpOpaque);
                                        clipBmp.e(pClip, stride, setFullTransparent);
                                    }
                                    pSrc++;
                                    pTarget++;
                                    stride++;
                                }
                            }

                            y1++;
                        }

                        sourceP += targetLineLen;
                        targetP += targetLineLen;
                    }
                }
                else if (srcBmp.Opaque)
                {
                    // Normal mode over an opaque source: bx and by blend, and when cb is false
                    // covered pixels copy the source with its top byte forced to 0xFF.
                    for (int i = cropTop; i < drawH; i++)
                    {
                        var pSrc = sourceP;
                        var pTarget = targetP;

                        if (clipBmp == null)
                        {
                            for (int j = drawW - 1; j >= 0; j--)
                            {
                                int pos = j + cropLeft;
                                int alpha = lineAlpha[pos * h + i];
                                if (alpha != 0)
                                {
                                    if (alpha < scaleFactor)
                                    {
                                        *pTarget = PixelBlender.bx(*pSrc, color, scaleFactorInv * alpha);
                                    }
                                    else
                                    {
                                        *pTarget = PixelBlender.by(*pSrc, color);
                                    }
                                }
                                pSrc++;
                                pTarget++;
                            }
                        }
                        else
                        {
                            var pClip = clipBmp.c(y1);
                            int stride = offsetX;
                            if (PixelBlender.cb(color))
                            {
                                for (int j = drawW - 1; j >= 0; j--)
                                {
                                    int pos = j + cropLeft;
                                    int alpha = lineAlpha[pos * h + i];
                                    if (alpha != 0)
                                    {
                                        if (alpha < scaleFactor)
                                        {
                                            *pTarget = PixelBlender.bx(*pSrc, color, scaleFactorInv * alpha);
                                        }
                                        else
                                        {
                                            *pTarget = PixelBlender.by(*pSrc, color);
                                        }
                                        clipBmp.f(pClip, stride);
                                    }
                                    pSrc++;
                                    pTarget++;
                                    stride++;
                                }
                            }
                            else
                            {
                                for (int j = drawW - 1; j >= 0; j--)
                                {
                                    int pos = j + cropLeft;
                                    int alpha = lineAlpha[pos * h + i];
                                    if (alpha != 0)
                                    {
                                        *pTarget = *pSrc | 0xff000000;
                                        clipBmp.e(pClip, stride, setFullTransparent);
                                    }
                                    pSrc++;
                                    pTarget++;
                                    stride++;
                                }
                            }
                            y1++;
                        }

                        sourceP += targetLineLen;
                        targetP += targetLineLen;
                    }
                }
                else
                {
                    // Normal mode over a source that is not opaque: bv and bw blend, and when cb
                    // is false covered pixels copy the source unchanged.
                    for (int i = cropTop; i < drawH; i++)
                    {
                        var pSrc = sourceP;
                        var pTarget = targetP;

                        if (clipBmp == null)
                        {
                            for (int j = drawW - 1; j >= 0; j--)
                            {
                                int pos = j + cropLeft;
                                int alpha = lineAlpha[pos * h + i];
                                if (alpha != 0)
                                {
                                    if (alpha < scaleFactor)
                                    {
                                        *pTarget = PixelBlender.bv(*pSrc, color, scaleFactorInv * alpha);
                                    }
                                    else
                                    {
                                        *pTarget = PixelBlender.bw(*pSrc, color);
                                    }
                                }
                                pSrc++;
                                pTarget++;
                            }
                        }
                        else
                        {
                            var pClip = clipBmp.c(y1);
                            int stride = offsetX;
                            if (PixelBlender.cb(color))
                            {
                                for (int j = drawW - 1; j >= 0; j--)
                                {
                                    int pos = j + cropLeft;
                                    int alpha = lineAlpha[pos * h + i];
                                    if (alpha != 0)
                                    {
                                        if (alpha < scaleFactor)
                                        {
                                            *pTarget = PixelBlender.bv(*pSrc, color, scaleFactorInv * alpha);
                                        }
                                        else
                                        {
                                            *pTarget = PixelBlender.bw(*pSrc, color);
                                        }
                                        clipBmp.f(pClip, stride);
                                    }
                                    pSrc++;
                                    pTarget++;
                                    stride++;
                                }
                            }
                            else
                            {
                                for (int j = drawW - 1; j >= 0; j--)
                                {
                                    int pos = j + cropLeft;
                                    int alpha = lineAlpha[pos * h + i];
                                    if (alpha != 0)
                                    {
                                        *pTarget = *pSrc;
                                        clipBmp.e(pClip, stride, setFullTransparent);
                                    }
                                    pSrc++;
                                    pTarget++;
                                    stride++;
                                }
                            }
                            y1++;
                        }

                        sourceP += targetLineLen;
                        targetP += targetLineLen;
                    }
                }
            }
            else
            {
                // The gray mask shares the destination's linear offset and row length, so it
                // advances one row per i alongside the pixel pointers.
                var iBytePtr = grayscaleMask.bg_ + x1;
                if (blendMode != BlendMode.Normal)
                {
                    var blendModeInfo = PixelBlender.ak(blendMode);
                    bool srcBmpOpaque = srcBmp.Opaque;
                    for (int i = cropTop; i < drawH; i++)
                    {
                        var pIByte = iBytePtr;
                        var pSrc = sourceP;
                        var pTarget = targetP;
                        if (clipBmp == null)
                        {
                            for (int j = drawW - 1; j >= 0; j--)
                            {
                                int pos = j + cropLeft;
                                int alpha = lineAlpha[pos * h + i];
                                if (alpha != 0)
                                {
                                    var tColor = PixelBlender.v(color, *pIByte);
                                    if (alpha < scaleFactor)
                                    {
                                        *pTarget = BlendPixelWithOpacity(*pSrc, tColor, srcBmpOpaque, blendModeInfo, scaleFactorInv * alpha);
                                    }
                                    else
                                    {
                                        *pTarget = BlendPixel(*pSrc, tColor, srcBmpOpaque, blendModeInfo);
                                    }
                                }
                                pIByte++;
                                pSrc++;
                                pTarget++;
                            }
                        }
                        else
                        {
                            var pClip = clipBmp.c(y1);
                            int stride = offsetX;
                            for (int j = drawW - 1; j >= 0; j--)
                            {
                                int pos = j + cropLeft;
                                int alpha = lineAlpha[pos * h + i];
                                if (alpha != 0)
                                {
                                    // Each covered pixel gets its own tColor, so cb is tested per
                                    // pixel rather than once per row.
                                    var tColor = PixelBlender.v(color, *pIByte);
                                    if (PixelBlender.cb(tColor))
                                    {
                                        if (alpha < scaleFactor)
                                        {
                                            *pTarget = BlendPixelWithOpacity(*pSrc, tColor, srcBmpOpaque, blendModeInfo, scaleFactorInv * alpha);
                                        }
                                        else
                                        {
                                            *pTarget = BlendPixel(*pSrc, tColor, srcBmpOpaque, blendModeInfo);
                                        }
                                        clipBmp.f(pClip, stride);
                                    }
                                    else if (setOpaque)
                                    {
                                        *pTarget = PixelBlender.cc(*pSrc, srcBmpOpaque);
                                        clipBmp.e(pClip, stride, setFullTransparent);
                                    }
                                }
                                pIByte++;
                                pSrc++;
                                pTarget++;
                                stride++;
                            }
                            y1++;
                        }

                        iBytePtr += targetLineLen;
                        sourceP += targetLineLen;
                        targetP += targetLineLen;
                    }
                }
                else if (srcBmp.Opaque)
                {
                    // Gray mask over an opaque source in Normal mode, blended through bx and by.
                    for (int i = cropTop; i < drawH; i++)
                    {
                        var pIByte = iBytePtr;
                        var pSrc = sourceP;
                        var pTarget = targetP;
                        if (clipBmp == null)
                        {
                            for (int j = drawW - 1; j >= 0; j--)
                            {
                                int pos = j + cropLeft;
                                int alpha = lineAlpha[pos * h + i];
                                if (alpha != 0)
                                {
                                    var tColor = PixelBlender.v(color, *pIByte);
                                    if (alpha < scaleFactor)
                                    {
                                        *pTarget = PixelBlender.bx(*pSrc, tColor, scaleFactorInv * alpha);
                                    }
                                    else
                                    {
                                        *pTarget = PixelBlender.by(*pSrc, tColor);
                                    }
                                }
                                pIByte++;
                                pSrc++;
                                pTarget++;
                            }
                        }
                        else
                        {
                            var pClip = clipBmp.c(y1);
                            int stride = offsetX;
                            for (int j = drawW - 1; j >= 0; j--)
                            {
                                int pos = j + cropLeft;
                                int alpha = lineAlpha[pos * h + i];
                                if (alpha != 0)
                                {
                                    var tColor = PixelBlender.v(color, *pIByte);
                                    if (PixelBlender.cb(tColor))
                                    {
                                        if (alpha < scaleFactor)
                                        {
                                            *pTarget = PixelBlender.bx(*pSrc, tColor, scaleFactorInv * alpha);
                                        }
                                        else
                                        {
                                            *pTarget = PixelBlender.by(*pSrc, tColor);
                                        }
                                        clipBmp.f(pClip, stride);
                                    }
                                    else if (setOpaque)
                                    {
                                        *pTarget = *pSrc | 0xff000000;
                                        clipBmp.e(pClip, stride, setFullTransparent);
                                    }
                                }
                                pIByte++;
                                pSrc++;
                                pTarget++;
                                stride++;
                            }
                            y1++;
                        }
                        iBytePtr += targetLineLen;
                        sourceP += targetLineLen;
                        targetP += targetLineLen;
                    }
                }
                else
                {
                    // Gray mask over a source that is not opaque in Normal mode, blended through
                    // bv and bw.
                    for (int i = cropTop; i < drawH; i++)
                    {
                        var pIByte = iBytePtr;
                        var pSrc = sourceP;
                        var pTarget = targetP;
                        if (clipBmp == null)
                        {
                            for (int j = drawW - 1; j >= 0; j--)
                            {
                                int pos = j + cropLeft;
                                int alpha = lineAlpha[pos * h + i];
                                if (alpha != 0)
                                {
                                    var tColor = PixelBlender.v(color, *pIByte);
                                    if (alpha < scaleFactor)
                                    {
                                        *pTarget = PixelBlender.bv(*pSrc, tColor, scaleFactorInv * alpha);
                                    }
                                    else
                                    {
                                        *pTarget = PixelBlender.bw(*pSrc, tColor);
                                    }
                                }
                                pIByte++;
                                pSrc++;
                                pTarget++;
                            }
                        }
                        else
                        {
                            var pClip = clipBmp.c(y1);
                            int stride = offsetX;
                            for (int j = drawW - 1; j >= 0; j--)
                            {
                                int pos = j + cropLeft;
                                int alpha = lineAlpha[pos * h + i];
                                if (alpha != 0)
                                {
                                    var tColor = PixelBlender.v(color, *pIByte);
                                    if (PixelBlender.cb(tColor))
                                    {
                                        if (alpha < scaleFactor)
                                        {
                                            *pTarget = PixelBlender.bv(*pSrc, tColor, scaleFactorInv * alpha);
                                        }
                                        else
                                        {
                                            *pTarget = PixelBlender.bw(*pSrc, tColor);
                                        }
                                        clipBmp.f(pClip, stride);
                                    }
                                    else if (setOpaque)
                                    {
                                        *pTarget = *pSrc;
                                        clipBmp.e(pClip, stride, setFullTransparent);
                                    }
                                }
                                pIByte++;
                                pSrc++;
                                pTarget++;
                                stride++;
                            }
                            y1++;
                        }
                        iBytePtr += targetLineLen;
                        sourceP += targetLineLen;
                        targetP += targetLineLen;
                    }
                }
            }
        }

        /// <summary>
        /// Blits each glyph of a run laid out along y through BlitRotatedGlyph, using marks[i] for
        /// glyph i, so marks needs at least GlyphCount entries. y grows by size times each advance
        /// for left-to-right runs and shrinks for right-to-left ones; glyphs whose mask has o false
        /// still move the pen.
        /// </summary>
        void DrawRotatedGlyphRun(GlyphMask[] marks, Text.GlyphRun glyphRun, uint color, float x, float y, float size)
        {
            var gi = glyphRun.FirstGlyph;
            bool rtl = glyphRun.RightToLeft;
            for (int i = 0; i < glyphRun.GlyphCount; i++)
            {
                // ty keeps this glyph's drawing position from before y moves; the scaled
                // XPlacement is added to it, and the scaled YPlacement is added to x.
                var ty = y;
                var dv = size * gi.XPlacement;
                if (!rtl)
                {
                    y += size * gi.GlyphAdvance;
                }
                else
                {
                    y -= size * gi.GlyphAdvance;
                    // Right-to-left runs also shift the drawing point back by size * gi.aa and
                    // apply the placement with the opposite sign.
                    ty -= size * gi.aa;
                    dv = -dv;
                }

                var mark = marks[i];
                if (mark.o)
                {
                    // mark.m adds half a pixel to the offset along y.
                    if (mark.m)
                        dv += 0.5f;
                    BlitRotatedGlyph(mark, color, x + size * gi.YPlacement, ty + dv);
                }

                // The next glyph in the linked list pairs with marks[i + 1].
                gi = gi.NextGlyph;
            }
        }
    }
}
