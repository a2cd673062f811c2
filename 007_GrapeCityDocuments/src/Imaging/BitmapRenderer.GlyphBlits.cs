/*
 * Draws pre-rendered glyph bitmaps into the renderer's 32-bit target, one glyph run at a time. The
 * three run methods walk a run's linked glyph list together with an array of glyph bitmaps. They
 * move a pen by each scaled advance and pass adjusted positions to RenderGlyphHorizontal, which
 * keeps the glyph's width along x, or to RenderGlyphVertical, which swaps the glyph's axes. Each
 * render method moves the position into oversampled units, finds and clips the block of output
 * pixels the glyph touches, and builds a per-pixel coverage mask on the stack. It then hands the
 * mask to DrawBrushRegion when a clip region is set, or blends it directly with a loop chosen by
 * grayscale bitmap, blend mode and background opacity. The direct loops can also update a bilevel
 * bitmap, and everything reads shared renderer state: the target, background, grayscale and
 * bilevel bitmaps and the clip and blend settings.
 */
using GrapeCity.Documents.Buffers;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Text;
using System.Numerics;

namespace GrapeCity.Documents.Imaging
{
    /// <summary>
    /// Provides a set of methods and properties for rendering content to bitmap images.
    /// </summary>
    public partial class BitmapRenderer
    {
        /// <summary>
        /// Draws one glyph bitmap with its width along x at (x, y), given in output pixels. The
        /// glyph is sampled at glyph.Scale subpixels per pixel on each axis. The method finds the
        /// block of output pixels the glyph touches and clips that block. It reduces the glyph to
        /// one coverage byte per pixel in a stack mask and blends the color through it, through
        /// DrawBrushRegion when a clip region is set and otherwise with one of the direct loops. It
        /// returns without drawing when a rounded high edge is negative or nothing is left after
        /// clipping.
        /// </summary>
        internal unsafe void RenderGlyphHorizontal(GlyphBitmap glyph, uint color, float x, float y)
        {
            // Subpixels per output pixel along each axis; a pixel cell spans scale subpixels in x
            // and scale in y.
            int scale = glyph.Scale;
            // Moves x into subpixel units and subtracts the glyph's OriginX; glyph.Width is later
            // subtracted from the result, so this is the higher of the two horizontal subpixel
            // edges.
            x = x * scale - glyph.OriginX;
            // Rounds half away from zero, so 12.8 becomes 13 and -12.8 becomes -13; a plain cast
            // would truncate both toward zero.
            int left = x >= 0f ? (int)(x + 0.5f) : (int)(x - 0.5f);
            // The low edge lies below this one, so when the high edge is negative every pixel of
            // the glyph falls at a negative column and nothing can be drawn.
            if (left < 0)
            {
                return;
            }
            // Counts the glyph subpixels in the pixel cell that holds the high edge: the remainder
            // by scale, with an exact cell boundary meaning a full cell. High edge 13 with scale 4
            // gives 1, and high edge 12 gives 4.
            int leftPad = left % scale;
            if (leftPad == 0)
            {
                leftPad = scale;
            }
            int glyphWidth = glyph.Width;
            // left now holds the low subpixel edge, which can be negative even though the high
            // edge was not.
            left -= glyphWidth;
            // Counts the glyph subpixels in the cell that holds the low edge, which is the
            // distance from that edge up to the next cell boundary. C# remainder keeps the
            // dividend's sign, hence the two cases. Edge 5 with scale 4 gives 4 - 1 = 3, edge -5
            // gives -(-1) = 1 (the cell from -8 to -4), and a boundary such as 8 gives a full 4.
            int rightPad = left % scale;
            if (rightPad != 0)
            {
                rightPad = rightPad < 0 ? -rightPad : scale - rightPad;
            }
            else
            {
                rightPad = scale;
            }
            // Output pixels touched are the two partly covered end cells plus the full cells
            // between them. High edge 13, width 8, scale 4 gives leftPad 1, rightPad 3 and (8 - 1
            // - 3) / 4 + 2 = 3. When both edges sit on the bounds of one cell the numerator is
            // negative, so high edge 12 with width 4 gives (4 - 4 - 4) / 4 + 2 = -1 + 2 = 1.
            int columns = (glyphWidth - leftPad - rightPad) / scale + 2;

            // Turns the low subpixel edge into a pixel column by floor division. C# division
            // truncates toward zero, so a negative edge is first pulled down by scale - 1. Edge -5
            // with scale 4 becomes (-5 - 3) / 4 = -2, the column whose cell spans -8 to -4, while
            // edge 5 becomes 1.
            if (left < 0)
            {
                left -= scale - 1;
            }
            left /= scale;

            // The vertical axis repeats the same steps, except that OriginY is added rather than
            // subtracted; the rounded value is again the high edge, and glyph.Height is taken from
            // it.
            y = y * scale + glyph.OriginY;
            int top = y >= 0f ? (int)(y + 0.5f) : (int)(y - 0.5f);
            // As on x, a negative high edge puts every row of the glyph at a negative row.
            if (top < 0)
            {
                return;
            }
            // topPad and bottomPad mirror leftPad and rightPad, counting glyph subpixels in the
            // cells of the high and the low vertical edge.
            int topPad = top % scale;
            if (topPad == 0)
            {
                topPad = scale;
            }
            int glyphHeight = glyph.Height;
            top -= glyphHeight;
            int bottomPad = top % scale;
            if (bottomPad != 0)
            {
                bottomPad = bottomPad < 0 ? -bottomPad : scale - bottomPad;
            }
            else
            {
                bottomPad = scale;
            }
            // Rows touched, built like columns; rows * columns is the size of the coverage mask
            // allocated below.
            int rows = (glyphHeight - topPad - bottomPad) / scale + 2;

            // Floor division to a pixel row, the same as for left.
            if (top < 0)
            {
                top -= scale - 1;
            }
            top /= scale;

            // width and height start as the unclipped pixel block. skipColumns and skipRows count
            // the mask entries to pass over when pixels at the right or bottom are clipped away.
            int skipColumns = 0;
            int skipRows = 0;
            int width = columns;
            int height = rows;

            // Without clip bounds the block is clipped to the target bitmap. The loops read the
            // mask back to front, so cutting pixels at the left or top only shortens width or
            // height. Cutting at the right or bottom turns into skip counts that shift every mask
            // index past the low-numbered entries.
            if (!hasClipBounds)
            {
                if (left < 0)
                {
                    width += left;
                    left = 0;
                }
                // Example: left 98 and width 5 on a bitmap 100 pixels wide gives skipColumns 3 and
                // width 2.
                if (left + width > bitmap.PixelWidth)
                {
                    skipColumns = left + width - bitmap.PixelWidth;
                    width -= skipColumns;
                }
                // Example: top -2 and height 5 become top 0 and height 3; the cut rows are the
                // high-numbered mask rows, so no skip count is needed.
                if (top < 0)
                {
                    height += top;
                    top = 0;
                }
                if (top + height > bitmap.PixelHeight)
                {
                    skipRows = top + height - bitmap.PixelHeight;
                    height -= skipRows;
                }
            }
            else
            {
                // With clip bounds the same clipping runs against clipBounds. Right and Bottom act
                // as exclusive limits here, as PixelWidth and PixelHeight do above.
                if (left < clipBounds.X)
                {
                    width += left - clipBounds.X;
                    left = clipBounds.X;
                }
                if (left + width > clipBounds.Right)
                {
                    skipColumns = left + width - clipBounds.Right;
                    width -= skipColumns;
                }
                if (top < clipBounds.Y)
                {
                    height += top - clipBounds.Y;
                    top = clipBounds.Y;
                }
                if (top + height > clipBounds.Bottom)
                {
                    skipRows = top + height - clipBounds.Bottom;
                    height -= skipRows;
                }
            }
            // Nothing remains after clipping, for example for a glyph entirely outside the bitmap
            // or the bounds.
            if (width <= 0 || height <= 0)
            {
                return;
            }
            // The mask covers the whole unclipped block, one byte per output pixel. It is
            // allocated on the stack, so its size grows with the glyph's pixel size, and it only
            // exists until this method returns.
            byte* mask = stackalloc byte[columns * rows];
            // With scale 1 each glyph subpixel is one output pixel, so no cells need combining.
            if (scale == 1)
            {
                UnpackBilevelRow(glyph, mask);
            }
            else
            {
                // For larger scales PackBilevelRow gets leftPad, topPad and the mask row length
                // columns, which are the values that fix how the subpixel grid lines up with the
                // pixel cells.
                PackBilevelRow(glyph, mask, leftPad, topPad, columns);
            }
            // From here scale is the number of subpixels in a pixel cell. A mask value at or above
            // it counts as full coverage, and a smaller nonzero value counts as partial. With
            // scale 1 this stays 1, so every nonzero entry is full and the partial branches never
            // run.
            scale *= scale;

            // With a clip region the glyph goes through the general region drawing path instead of
            // the direct loops below.
            if (clipRegion != null)
            {
                var glyphBounds = new Region(new IFigure[] { new RectangularFigure((float)left, (float)top, (float)width, (float)height) });
                // The intersection is built on a clone, so clipRegion itself is not combined with
                // the glyph rectangle. The glyph is then painted only where the clip region and
                // the clipped block overlap.
                var region = clipRegion.Clone();
                region.CombineWithRegion(glyphBounds, RegionCombineMode.Intersect, Matrix3x2.Identity);
                // The mask source receives the same values the direct loops use: the stack mask
                // with its row length, both skip counts, the clipped block, the color and the
                // squared scale. Because the mask lives on this method's stack, DrawBrushRegion
                // has to finish with it before this method returns.
                var maskSource = new HorizontalMaskSource(mask, columns, skipColumns, skipRows, left, top, width, height, color, scale);
                DrawBrushRegion(region, maskSource, null, null, Matrix3x2.Identity, Matrix3x2.Identity);
                return;
            }

            // Direct path: the renderer's target, bilevel and background bitmaps are copied into
            // locals for the loops, and markClear is passed to every ClearBit call below.
            GcBitmap target = bitmap;
            BilevelBitmap bilevel = bilevelBitmap;
            bool markClear = !backgroundUnmodified;
            bool hasBackground = true;
            GcBitmap background = backgroundBitmap;
            // Without a separate background the target is blended onto itself, so the source and
            // destination pointers address the same pixels. hasBackground stays false, so the
            // grayscale loops never restore a pixel.
            if (background == null)
            {
                // A color that IsVisible rejects leaves nothing to blend and no background to
                // restore from, so the call ends. As a result, the branches below that handle an
                // invisible color only run when a separate background bitmap exists.
                if (!ContourFlags.IsVisible(color))
                {
                    return;
                }
                background = target;
                hasBackground = false;
            }
            // Keeps the block's left pixel column for indexing bits in bilevel lines, before left
            // becomes a linear offset.
            int startX = left;
            // The row stride is the target width in pixels. The background and grayscale buffers
            // are addressed with this same stride, so they are indexed as if they had the target's
            // width.
            int stride = target.PixelWidth;
            // Linear offset of the block's top-left pixel; left 10, top 3 and stride 200 give 610.
            left += top * stride;

            uint* srcRow = background.Pixels + left;
            uint* dstRow = target.Pixels + left;
            // Turns a coverage count into a fraction of a pixel. With glyph scale 4, scale is now
            // 16, so coverage 8 blends at 0.5.
            float coverageScale = 1f / scale;

            // The direct path picks one of six loops. Without a grayscale bitmap and with one,
            // each has a loop for a non-Normal blend mode, for an opaque background and for a
            // background that is not opaque. Each loop has a plain variant and a variant that also
            // keeps the bilevel bitmap up to date.
            if (grayscaleBitmap == null)
            {
                // Non-Normal blend modes look up their blend function once. BlendPixel and
                // BlendPixelWithAlpha also take the background's Opaque flag, read once below.
                if (blendMode != BlendMode.Normal)
                {
                    var blendFunction = ContourFlags.GetBlendFunction(blendMode);
                    bool opaque = background.Opaque;

                    // Rows count down from height - 1 while the pixel pointers move down the
                    // bitmap, and columns count down while the pointers move right, so the mask is
                    // read back to front. The block's top-left pixel reads entry (height - 1 +
                    // skipRows) * columns + width - 1 + skipColumns. This reversed reading is why
                    // right and bottom clipping need skip counts.
                    for (int row = height - 1; row >= 0; row--)
                    {
                        uint* srcPixel = srcRow;
                        uint* dstPixel = dstRow;
                        // In the plain variant only pixels with nonzero coverage are written, and
                        // pixels with zero coverage are not touched.
                        if (bilevel == null)
                        {
                            for (int col = width - 1; col >= 0; col--)
                            {
                                int coverage = mask[(row + skipRows) * columns + col + skipColumns];
                                if (coverage != 0)
                                {
                                    // Partial coverage blends with the coverage fraction, and a
                                    // count at or above the squared scale blends the full color.
                                    if (coverage < scale)
                                    {
                                        *dstPixel = BlendPixelWithAlpha(*srcPixel, color, opaque, blendFunction, coverageScale * coverage);
                                    }
                                    else
                                    {
                                        *dstPixel = BlendPixel(*srcPixel, color, opaque, blendFunction);
                                    }
                                }
                                srcPixel++;
                                dstPixel++;
                            }
                        }
                        else
                        {
                            // Bilevel bits are addressed by bitmap row and column. top follows the
                            // current bitmap row, and bitX restarts at the block's left column for
                            // each row.
                            byte* bits = bilevel.GetLine(top);
                            int bitX = startX;

                            // The color is the same for every pixel, so visibility is tested once
                            // per row rather than per pixel.
                            if (ContourFlags.IsVisible(color))
                            {
                                for (int col = width - 1; col >= 0; col--)
                                {
                                    int coverage = mask[(row + skipRows) * columns + col + skipColumns];
                                    if (coverage != 0)
                                    {
                                        if (coverage < scale)
                                        {
                                            *dstPixel = BlendPixelWithAlpha(*srcPixel, color, opaque, blendFunction, coverageScale * coverage);
                                        }
                                        else
                                        {
                                            *dstPixel = BlendPixel(*srcPixel, color, opaque, blendFunction);
                                        }
                                        // Each pixel that received the color has its bit set in
                                        // the bilevel line.
                                        bilevel.SetBit(bits, bitX);
                                    }
                                    srcPixel++;
                                    dstPixel++;
                                    bitX++;
                                }
                            }
                            else
                            {
                                // For a color that IsVisible rejects, covered pixels get the
                                // background pixel back, passed through MakeOpaque with the
                                // background's opaque flag, and their bilevel bits are cleared.
                                for (int col = width - 1; col >= 0; col--)
                                {
                                    if (mask[(row + skipRows) * columns + col + skipColumns] != 0)
                                    {
                                        *dstPixel = ContourFlags.MakeOpaque(*srcPixel, opaque);
                                        bilevel.ClearBit(bits, bitX, markClear);
                                    }
                                    srcPixel++;
                                    dstPixel++;
                                    bitX++;
                                }
                            }
                            // top is only used by GetLine, so it is advanced only in the bilevel
                            // branch.
                            top++;
                        }

                        // Both row pointers step a full stride, so the next row starts at the
                        // block's left column one row down.
                        srcRow += stride;
                        dstRow += stride;
                    }
                    return;
                }

                // Normal blend mode over an opaque background uses the BlendOpaque helpers, which
                // take no opacity flag.
                if (background.Opaque)
                {
                    for (int row = height - 1; row >= 0; row--)
                    {
                        uint* srcPixel = srcRow;
                        uint* dstPixel = dstRow;
                        if (bilevel == null)
                        {
                            for (int col = width - 1; col >= 0; col--)
                            {
                                int coverage = mask[(row + skipRows) * columns + col + skipColumns];
                                if (coverage != 0)
                                {
                                    // BlendOpaqueCoverage takes the fraction, so coverage 4 of 16
                                    // blends at 0.25.
                                    if (coverage < scale)
                                    {
                                        *dstPixel = ContourFlags.BlendOpaqueCoverage(*srcPixel, color, coverageScale * coverage);
                                    }
                                    else
                                    {
                                        *dstPixel = ContourFlags.BlendOpaque(*srcPixel, color);
                                    }
                                }
                                srcPixel++;
                                dstPixel++;
                            }
                        }
                        else
                        {
                            // Same bilevel bookkeeping as in the blend-mode loop: row from top,
                            // column from startX.
                            byte* bits = bilevel.GetLine(top);
                            int bitX = startX;

                            if (ContourFlags.IsVisible(color))
                            {
                                for (int col = width - 1; col >= 0; col--)
                                {
                                    int coverage = mask[(row + skipRows) * columns + col + skipColumns];
                                    if (coverage != 0)
                                    {
                                        if (coverage < scale)
                                        {
                                            *dstPixel = ContourFlags.BlendOpaqueCoverage(*srcPixel, color, coverageScale * coverage);
                                        }
                                        else
                                        {
                                            *dstPixel = ContourFlags.BlendOpaque(*srcPixel, color);
                                        }
                                        bilevel.SetBit(bits, bitX);
                                    }
                                    srcPixel++;
                                    dstPixel++;
                                    bitX++;
                                }
                            }
                            else
                            {
                                for (int col = width - 1; col >= 0; col--)
                                {
                                    // Restoring the background in the opaque case forces the
                                    // pixel's top byte to 0xff instead of calling MakeOpaque.
                                    if (mask[(row + skipRows) * columns + col + skipColumns] != 0)
                                    {
                                        *dstPixel = *srcPixel | 0xff000000;

                                        bilevel.ClearBit(bits, bitX, markClear);
                                    }
                                    srcPixel++;
                                    dstPixel++;
                                    bitX++;
                                }
                            }

                            top++;
                        }
                        srcRow += stride;
                        dstRow += stride;
                    }

                    return;
                }

                // Normal blend mode over a background that is not opaque uses Blend and
                // BlendCoverage.
                for (int row = height - 1; row >= 0; row--)
                {
                    uint* srcPixel = srcRow;
                    uint* dstPixel = dstRow;
                    if (bilevel == null)
                    {
                        for (int col = width - 1; col >= 0; col--)
                        {
                            int coverage = mask[(row + skipRows) * columns + col + skipColumns];
                            if (coverage != 0)
                            {
                                if (coverage < scale)
                                {
                                    *dstPixel = ContourFlags.BlendCoverage(*srcPixel, color, coverageScale * coverage);
                                }
                                else
                                {
                                    *dstPixel = ContourFlags.Blend(*srcPixel, color);
                                }
                            }
                            srcPixel++;
                            dstPixel++;
                        }
                    }
                    else
                    {
                        byte* bits = bilevel.GetLine(top);
                        int bitX = startX;

                        if (ContourFlags.IsVisible(color))
                        {
                            for (int col = width - 1; col >= 0; col--)
                            {
                                int coverage = mask[(row + skipRows) * columns + col + skipColumns];
                                if (coverage != 0)
                                {
                                    if (coverage < scale)
                                    {
                                        *dstPixel = ContourFlags.BlendCoverage(*srcPixel, color, coverageScale * coverage);
                                    }
                                    else
                                    {
                                        *dstPixel = ContourFlags.Blend(*srcPixel, color);
                                    }
                                    bilevel.SetBit(bits, bitX);
                                }
                                srcPixel++;
                                dstPixel++;
                                bitX++;
                            }
                        }
                        else
                        {
                            // Here restored pixels are copied from the background unchanged,
                            // keeping their own alpha.
                            for (int col = width - 1; col >= 0; col--)
                            {
                                if (mask[(row + skipRows) * columns + col + skipColumns] != 0)
                                {
                                    *dstPixel = *srcPixel;
                                    bilevel.ClearBit(bits, bitX, markClear);
                                }
                                srcPixel++;
                                dstPixel++;
                                bitX++;
                            }
                        }
                        top++;
                    }
                    srcRow += stride;
                    dstRow += stride;
                }
                return;
            }
            // With a grayscale bitmap each covered pixel's color is first tinted by the gray byte
            // at the same position. A third pointer walks the grayscale buffer one byte per pixel,
            // in step with the pixel pointers.
            byte* grayRow = grayscaleBitmap.Pixels + left;

            if (blendMode != BlendMode.Normal)
            {
                var blendFunction = ContourFlags.GetBlendFunction(blendMode);
                bool opaque = background.Opaque;

                for (int row = height - 1; row >= 0; row--)
                {
                    byte* gray = grayRow;
                    uint* srcPixel = srcRow;
                    uint* dstPixel = dstRow;
                    if (bilevel == null)
                    {
                        for (int col = width - 1; col >= 0; col--)
                        {
                            int coverage = mask[(row + skipRows) * columns + col + skipColumns];
                            if (coverage != 0)
                            {
                                // The tint is computed per pixel, since it depends on the gray
                                // value under that pixel; the plain variant blends it without a
                                // visibility test.
                                var tinted = ContourFlags.ApplyGrayMask(color, *gray);

                                if (coverage < scale)
                                {
                                    *dstPixel = BlendPixelWithAlpha(*srcPixel, tinted, opaque, blendFunction, coverageScale * coverage);
                                }
                                else
                                {
                                    *dstPixel = BlendPixel(*srcPixel, tinted, opaque, blendFunction);
                                }
                            }
                            // gray advances with the destination pointer and not with the mask
                            // index, so it reads the gray value of the pixel being written.
                            gray++;
                            srcPixel++;
                            dstPixel++;
                        }
                    }
                    else
                    {
                        byte* bits = bilevel.GetLine(top);
                        int bitX = startX;

                        // In the grayscale bilevel variants visibility is judged per pixel on the
                        // tinted color, since the gray byte can change it.
                        for (int col = width - 1; col >= 0; col--)
                        {
                            int coverage = mask[(row + skipRows) * columns + col + skipColumns];
                            if (coverage != 0)
                            {
                                var tinted = ContourFlags.ApplyGrayMask(color, *gray);
                                // A visible tint is blended and its bit set. An invisible tint
                                // restores the background pixel and clears its bit, but only when
                                // a separate background exists; otherwise the pixel is left as it
                                // is.
                                if (ContourFlags.IsVisible(tinted))
                                {
                                    if (coverage < scale)
                                    {
                                        *dstPixel = BlendPixelWithAlpha(*srcPixel, tinted, opaque, blendFunction, coverageScale * coverage);
                                    }
                                    else
                                    {
                                        *dstPixel = BlendPixel(*srcPixel, tinted, opaque, blendFunction);
                                    }
                                    bilevel.SetBit(bits, bitX);
                                }
                                else if (hasBackground)
                                {
                                    *dstPixel = ContourFlags.MakeOpaque(*srcPixel, opaque);
                                    bilevel.ClearBit(bits, bitX, markClear);
                                }
                            }
                            gray++;
                            srcPixel++;
                            dstPixel++;
                            bitX++;
                        }
                        top++;
                    }
                    // The grayscale row pointer steps by the same stride as the pixel rows.
                    grayRow += stride;
                    srcRow += stride;
                    dstRow += stride;
                }
                return;
            }

            // Grayscale with Normal blend mode over an opaque background, using the BlendOpaque
            // helpers on the tinted color.
            if (background.Opaque)
            {
                for (int row = height - 1; row >= 0; row--)
                {
                    byte* gray = grayRow;
                    uint* srcPixel = srcRow;
                    uint* dstPixel = dstRow;
                    if (bilevel == null)
                    {
                        for (int col = width - 1; col >= 0; col--)
                        {
                            int coverage = mask[(row + skipRows) * columns + col + skipColumns];
                            if (coverage != 0)
                            {
                                var tinted = ContourFlags.ApplyGrayMask(color, *gray);

                                if (coverage < scale)
                                {
                                    *dstPixel = ContourFlags.BlendOpaqueCoverage(*srcPixel, tinted, coverageScale * coverage);
                                }
                                else
                                {
                                    *dstPixel = ContourFlags.BlendOpaque(*srcPixel, tinted);
                                }
                            }
                            gray++;
                            srcPixel++;
                            dstPixel++;
                        }
                    }
                    else
                    {
                        byte* bits = bilevel.GetLine(top);
                        int bitX = startX;

                        for (int col = width - 1; col >= 0; col--)
                        {
                            int coverage = mask[(row + skipRows) * columns + col + skipColumns];
                            if (coverage != 0)
                            {
                                var tinted = ContourFlags.ApplyGrayMask(color, *gray);

                                // A visible tint is blended and marked. An invisible one, when a
                                // background exists, restores the background with its top byte
                                // forced to 0xff and clears the bit.
                                if (ContourFlags.IsVisible(tinted))
                                {
                                    if (coverage < scale)
                                    {
                                        *dstPixel = ContourFlags.BlendOpaqueCoverage(*srcPixel, tinted, coverageScale * coverage);
                                    }
                                    else
                                    {
                                        *dstPixel = ContourFlags.BlendOpaque(*srcPixel, tinted);
                                    }
                                    bilevel.SetBit(bits, bitX);
                                }
                                else if (hasBackground)
                                {
                                    *dstPixel = *srcPixel | 0xff000000;
                                    bilevel.ClearBit(bits, bitX, markClear);
                                }
                            }
                            gray++;
                            srcPixel++;
                            dstPixel++;
                            bitX++;
                        }
                        top++;
                    }

                    grayRow += stride;
                    srcRow += stride;
                    dstRow += stride;
                }

                return;
            }

            // Grayscale with Normal blend mode over a background that is not opaque. Restored
            // pixels are copied without changing their alpha.
            for (int row = height - 1; row >= 0; row--)
            {
                byte* gray = grayRow;
                uint* srcPixel = srcRow;
                uint* dstPixel = dstRow;
                if (bilevel == null)
                {
                    for (int col = width - 1; col >= 0; col--)
                    {
                        int coverage = mask[(row + skipRows) * columns + col + skipColumns];
                        if (coverage != 0)
                        {
                            var tinted = ContourFlags.ApplyGrayMask(color, *gray);

                            if (coverage < scale)
                            {
                                *dstPixel = ContourFlags.BlendCoverage(*srcPixel, tinted, coverageScale * coverage);
                            }
                            else
                            {
                                *dstPixel = ContourFlags.Blend(*srcPixel, tinted);
                            }
                        }
                        gray++;
                        srcPixel++;
                        dstPixel++;
                    }
                }
                else
                {
                    byte* bits = bilevel.GetLine(top);
                    int bitX = startX;

                    for (int col = width - 1; col >= 0; col--)
                    {
                        int coverage = mask[(row + skipRows) * columns + col + skipColumns];
                        if (coverage != 0)
                        {
                            var tinted = ContourFlags.ApplyGrayMask(color, *gray);

                            // The same per-pixel split as above: blend and set the bit, or restore
                            // from the background and clear the bit.
                            if (ContourFlags.IsVisible(tinted))
                            {
                                if (coverage < scale)
                                {
                                    *dstPixel = ContourFlags.BlendCoverage(*srcPixel, tinted, coverageScale * coverage);
                                }
                                else
                                {
                                    *dstPixel = ContourFlags.Blend(*srcPixel, tinted);
                                }
                                bilevel.SetBit(bits, bitX);
                            }
                            else if (hasBackground)
                            {
                                *dstPixel = *srcPixel;

                                bilevel.ClearBit(bits, bitX, markClear);
                            }
                        }
                        gray++;
                        srcPixel++;
                        dstPixel++;
                        bitX++;
                    }
                    top++;
                }
                grayRow += stride;
                srcRow += stride;
                dstRow += stride;
            }
        }

        /// <summary>
        /// Draws a run of glyphs along a horizontal line. glyphs is indexed by i while the run's
        /// glyph list is followed from FirstGlyph, so entry i must belong to the i-th glyph, and
        /// there must be at least GlyphCount entries. scale multiplies every advance, placement and
        /// bearing into output pixels.
        /// </summary>
        private void DrawGlyphsHorizontal(GlyphBitmap[] glyphs, GlyphRun run, uint color, float x, float y, float scale)
        {
            GlyphInfo glyph = run.FirstGlyph;
            bool rightToLeft = run.RightToLeft;
            for (int i = 0; i < run.GlyphCount; i++)
            {
                // The pen position before it moves is where this glyph is drawn.
                float glyphX = x;
                float offsetX = scale * glyph.XPlacement;
                // Left-to-right runs decrease x by each scaled advance and subtract the scaled
                // XPlacement from the drawing position.
                if (!rightToLeft)
                {
                    x -= scale * glyph.GlyphAdvance;
                }
                else
                {
                    // Right-to-left runs increase x instead, move the drawing position by the
                    // scaled BearingX, and negate the placement so that it is added.
                    x += scale * glyph.GlyphAdvance;
                    glyphX += scale * glyph.BearingX;
                    offsetX = -offsetX;
                }
                var glyphBitmap = glyphs[i];

                // The pen has already moved, so glyphs without a bitmap still use up their
                // advance.
                if (glyphBitmap.HasBitmap)
                {
                    // For a Shifted bitmap, half a pixel more is subtracted from the x position.
                    if (glyphBitmap.Shifted)
                    {
                        offsetX += 0.5f;
                    }

                    // The y position is the baseline plus the scaled YPlacement, and it is the
                    // same for every glyph of the run.
                    RenderGlyphHorizontal(glyphBitmap, color, glyphX - offsetX, y + scale * glyph.YPlacement);
                }

                glyph = glyph.NextGlyph;
            }
        }

        /// <summary>
        /// Draws a run as a column of glyphs that keep their own orientation, so each glyph goes
        /// through RenderGlyphHorizontal while the pen moves in y. Vertical metrics from the font
        /// tables set each glyph's y offset when they are available. glyphs must line up with the
        /// run's glyph list as in DrawGlyphsHorizontal, and there is no right-to-left handling
        /// here.
        /// </summary>
        private void DrawGlyphsWithFontTables(GlyphBitmap[] glyphs, GlyphRun run, FontTables tables, uint color, float x, float y, float scale)
        {
            var verticalMetrics = tables.VerticalMetrics;

            // The vmtx table is loaded on first need, and only when the font reports vertical
            // metrics, and VerticalMetrics is then read again. If it is still null, every glyph
            // uses the default offset.
            if (verticalMetrics == null && tables.Font.HasVerticalMetrics)
            {
                tables.LoadTables(new TableTag[] { TableTag.vmtx });
                verticalMetrics = tables.VerticalMetrics;
            }
            GlyphInfo glyph = run.FirstGlyph;
            // Without vertical metrics each glyph is offset in y by the font's
            // DefaultVerticalAdvance, scaled.
            float defaultOffsetY = scale * tables.Font.DefaultVerticalAdvance;

            for (int i = 0; i < run.GlyphCount; i++)
            {
                var glyphBitmap = glyphs[i];

                if (glyphBitmap.HasBitmap)
                {
                    float offsetX = 0;

                    // Glyphs flagged EmulatedUpright move in x by half their scaled BearingY.
                    if (0 != (glyph.Flags & GlyphFlags.EmulatedUpright))
                    {
                        offsetX = -scale * glyph.BearingY / 2;
                    }

                    float offsetY = defaultOffsetY;
                    if (verticalMetrics != null)
                    {
                        // With vertical metrics the offset is the glyph's scaled top side bearing
                        // plus the bitmap's OriginY converted from subpixels to pixels.
                        offsetY = scale * verticalMetrics.GetTopSideBearing(glyph.GlyphIndex);
                        // The float cast keeps the fraction, so OriginY 6 at Scale 4 adds 1.5
                        // rather than 1.
                        offsetY += (float)glyphBitmap.OriginY / glyphBitmap.Scale;
                    }
                    // Shifted bitmaps move half a pixel further on both axes.
                    if (glyphBitmap.Shifted)
                    {
                        offsetX += 0.5f;
                        offsetY += 0.5f;
                    }
                    // Both offsets, together with the scaled placements, are subtracted from the
                    // pen position.
                    RenderGlyphHorizontal(glyphBitmap, color, x - (scale * glyph.XPlacement + offsetX), y - (scale * glyph.YPlacement + offsetY));
                }
                // The pen moves for every glyph, with or without a bitmap, decreasing y by the
                // scaled advance.
                y -= scale * glyph.GlyphAdvance;
                glyph = glyph.NextGlyph;
            }
        }

        /// <summary>
        /// Draws one glyph bitmap with its axes swapped: glyph.Height runs along output x and
        /// glyph.Width along output y, and the mask is stored as one run of rows bytes per output
        /// column. The steps follow RenderGlyphHorizontal: subpixel edges, pixel counts, clipping,
        /// a stack coverage mask, and then the clip region path or a direct loop.
        /// </summary>
        internal unsafe void RenderGlyphVertical(GlyphBitmap glyph, uint color, float x, float y)
        {
            int scale = glyph.Scale;
            // x uses OriginY and gives the high edge; glyph.Height is subtracted from it, since
            // the glyph's height lies along x.
            x = x * scale + glyph.OriginY;
            int left = x >= 0f ? (int)(x + 0.5f) : (int)(x - 0.5f);
            if (left < 0)
            {
                return;
            }
            // leftPad, rightPad and columns follow the horizontal method, with glyph.Height in
            // place of the width.
            int leftPad = left % scale;
            if (leftPad == 0)
            {
                leftPad = scale;
            }
            int glyphHeight = glyph.Height;
            left -= glyphHeight;
            int rightPad = left % scale;
            if (rightPad != 0)
            {
                rightPad = rightPad < 0 ? -rightPad : scale - rightPad;
            }
            else
            {
                rightPad = scale;
            }
            int columns = (glyphHeight - leftPad - rightPad) / scale + 2;

            if (left < 0)
            {
                left -= scale - 1;
            }
            left /= scale;

            // y uses OriginX, and here the rounded value is the low edge, with glyph.Width added
            // to reach the high edge. A negative top does not end the call.
            y = y * scale + glyph.OriginX;
            int top = y >= 0f ? (int)(y + 0.5f) : (int)(y - 0.5f);

            // topPad counts the glyph subpixels in the cell holding the low edge, computed like
            // rightPad in the horizontal method. Top 5 at scale 4 gives 3, top -5 gives 1, and a
            // cell boundary gives scale.
            int topPad = top % scale;
            if (topPad != 0)
            {
                topPad = topPad < 0 ? -topPad : scale - topPad;
            }
            else
            {
                topPad = scale;
            }
            int glyphWidth = glyph.Width;
            // bottomPad counts the subpixels in the cell holding the high edge top + glyphWidth,
            // the same way as leftPad.
            int bottomPad = (top + glyphWidth) % scale;
            // A negative remainder, which occurs when the high edge is negative and off a cell
            // boundary, ends the call.
            if (bottomPad < 0)
            {
                return;
            }
            if (bottomPad == 0)
            {
                bottomPad = scale;
            }
            // Example: top 5, width 8 and scale 4 give topPad 3, bottomPad 13 % 4 = 1, and rows (8
            // - 3 - 1) / 4 + 2 = 3.
            int rows = (glyphWidth - topPad - bottomPad) / scale + 2;

            if (top < 0)
            {
                top -= scale - 1;
            }
            top /= scale;

            // Here mask rows are read forward, so rows clipped at the top become skipRows and rows
            // clipped at the bottom just shorten height. Columns are still read in reverse, so
            // only the right side needs skipColumns.
            int skipRows = 0;
            int skipColumns = 0;
            int width = columns;
            int height = rows;

            if (!hasClipBounds)
            {
                if (left < 0)
                {
                    width += left;
                    left = 0;
                }
                if (left + width > bitmap.PixelWidth)
                {
                    skipColumns = left + width - bitmap.PixelWidth;
                    width -= skipColumns;
                }
                // Example: top -2 and height 5 become top 0, height 3 and skipRows 2.
                if (top < 0)
                {
                    height += top;
                    skipRows = -top;
                    top = 0;
                }
                // Bottom overflow trims height to the rows left in the bitmap.
                if (top + height > bitmap.PixelHeight)
                {
                    height = bitmap.PixelHeight - top;
                }
            }
            else
            {
                if (left < clipBounds.X)
                {
                    width += left - clipBounds.X;
                    left = clipBounds.X;
                }
                if (left + width > clipBounds.Right)
                {
                    skipColumns = left + width - clipBounds.Right;
                    width -= skipColumns;
                }
                if (top < clipBounds.Y)
                {
                    // top briefly holds the number of rows above clipBounds.Y; that count is both
                    // removed from height and skipped in the mask before top becomes clipBounds.Y.
                    top = clipBounds.Y - top;
                    height -= top;
                    skipRows = top;
                    top = clipBounds.Y;
                }

                // As without bounds, overflow past Bottom only trims height.
                if (top + height > clipBounds.Bottom)
                {
                    height = clipBounds.Bottom - top;
                }
            }
            if (width <= 0 || height <= 0)
            {
                return;
            }
            // The mask again covers the whole unclipped block, but rows is now its run length:
            // each output column's coverage is one run of rows bytes.
            byte* mask = stackalloc byte[rows * columns];
            if (scale == 1)
            {
                UnpackBilevelRow(glyph, mask);
            }
            else
            {
                // PackBilevelRow gets topPad and leftPad in swapped argument positions compared
                // with the horizontal call, and rows as the run length, matching the swapped axes.
                PackBilevelRow(glyph, mask, topPad, leftPad, rows);
            }
            // Squared as in the horizontal method, so counts at or above it are full coverage.
            scale *= scale;

            if (clipRegion != null)
            {
                var glyphBounds = new Region(new IFigure[] { new RectangularFigure((float)left, (float)top, (float)width, (float)height) });
                var region = clipRegion.Clone();
                region.CombineWithRegion(glyphBounds, RegionCombineMode.Intersect, Matrix3x2.Identity);
                // VerticalMaskSource takes the run length rows and the skip counts in
                // row-then-column order.
                var maskSource = new VerticalMaskSource(mask, rows, skipRows, skipColumns, left, top, width, height, color, scale);
                DrawBrushRegion(region, maskSource, null, null, Matrix3x2.Identity, Matrix3x2.Identity);
                return;
            }

            GcBitmap target = bitmap;
            BilevelBitmap bilevel = bilevelBitmap;
            bool markClear = !backgroundUnmodified;
            bool hasBackground = true;
            GcBitmap background = backgroundBitmap;
            if (background == null)
            {
                if (!ContourFlags.IsVisible(color))
                {
                    return;
                }
                background = target;
                hasBackground = false;
            }
            int startX = left;
            int stride = target.PixelWidth;
            left += top * stride;

            uint* srcRow = background.Pixels + left;
            uint* dstRow = target.Pixels + left;
            float coverageScale = 1f / scale;

            // height becomes an end index, so the loops run row from skipRows up to but not
            // including it and use row as the mask row directly. skipRows 2 and height 5 give rows
            // 2 through 6.
            height += skipRows;

            if (grayscaleBitmap == null)
            {
                if (blendMode != BlendMode.Normal)
                {
                    var blendFunction = ContourFlags.GetBlendFunction(blendMode);
                    bool opaque = background.Opaque;

                    // The top-left output pixel reads mask entry (width - 1 + skipColumns) * rows
                    // + skipRows. Each step right lowers the entry by one run of rows, and each
                    // step down raises it by one.
                    for (int row = skipRows; row < height; row++)
                    {
                        uint* srcPixel = srcRow;
                        uint* dstPixel = dstRow;
                        if (bilevel == null)
                        {
                            for (int col = width - 1; col >= 0; col--)
                            {
                                int coverage = mask[(col + skipColumns) * rows + row];
                                if (coverage != 0)
                                {
                                    if (coverage < scale)
                                    {
                                        *dstPixel = BlendPixelWithAlpha(*srcPixel, color, opaque, blendFunction, coverageScale * coverage);
                                    }
                                    else
                                    {
                                        *dstPixel = BlendPixel(*srcPixel, color, opaque, blendFunction);
                                    }
                                }
                                srcPixel++;
                                dstPixel++;
                            }
                        }
                        else
                        {
                            // Bilevel bookkeeping matches the horizontal method: the line for the
                            // current bitmap row, and bits from the block's left column.
                            byte* bits = bilevel.GetLine(top);
                            int bitX = startX;

                            if (ContourFlags.IsVisible(color))
                            {
                                for (int col = width - 1; col >= 0; col--)
                                {
                                    int coverage = mask[(col + skipColumns) * rows + row];
                                    if (coverage != 0)
                                    {
                                        if (coverage < scale)
                                        {
                                            *dstPixel = BlendPixelWithAlpha(*srcPixel, color, opaque, blendFunction, coverageScale * coverage);
                                        }
                                        else
                                        {
                                            *dstPixel = BlendPixel(*srcPixel, color, opaque, blendFunction);
                                        }
                                        bilevel.SetBit(bits, bitX);
                                    }
                                    srcPixel++;
                                    dstPixel++;
                                    bitX++;
                                }
                            }
                            else
                            {
                                // For a color that IsVisible rejects, covered pixels are restored
                                // from the background through MakeOpaque and their bits cleared.
                                for (int col = width - 1; col >= 0; col--)
                                {
                                    if (mask[(col + skipColumns) * rows + row] != 0)
                                    {
                                        *dstPixel = ContourFlags.MakeOpaque(*srcPixel, opaque);
                                        bilevel.ClearBit(bits, bitX, markClear);
                                    }
                                    srcPixel++;
                                    dstPixel++;
                                    bitX++;
                                }
                            }

                            top++;
                        }

                        srcRow += stride;
                        dstRow += stride;
                    }

                    return;
                }

                // Normal blend mode over an opaque background, with the same column-major mask
                // reads.
                if (background.Opaque)
                {
                    for (int row = skipRows; row < height; row++)
                    {
                        uint* srcPixel = srcRow;
                        uint* dstPixel = dstRow;
                        if (bilevel == null)
                        {
                            for (int col = width - 1; col >= 0; col--)
                            {
                                int coverage = mask[(col + skipColumns) * rows + row];
                                if (coverage != 0)
                                {
                                    if (coverage < scale)
                                    {
                                        *dstPixel = ContourFlags.BlendOpaqueCoverage(*srcPixel, color, coverageScale * coverage);
                                    }
                                    else
                                    {
                                        *dstPixel = ContourFlags.BlendOpaque(*srcPixel, color);
                                    }
                                }
                                srcPixel++;
                                dstPixel++;
                            }
                        }
                        else
                        {
                            byte* bits = bilevel.GetLine(top);
                            int bitX = startX;

                            if (ContourFlags.IsVisible(color))
                            {
                                for (int col = width - 1; col >= 0; col--)
                                {
                                    int coverage = mask[(col + skipColumns) * rows + row];
                                    if (coverage != 0)
                                    {
                                        if (coverage < scale)
                                        {
                                            *dstPixel = ContourFlags.BlendOpaqueCoverage(*srcPixel, color, coverageScale * coverage);
                                        }
                                        else
                                        {
                                            *dstPixel = ContourFlags.BlendOpaque(*srcPixel, color);
                                        }
                                        bilevel.SetBit(bits, bitX);
                                    }
                                    srcPixel++;
                                    dstPixel++;
                                    bitX++;
                                }
                            }
                            else
                            {
                                // Restored pixels get their top byte forced to 0xff here.
                                for (int col = width - 1; col >= 0; col--)
                                {
                                    if (mask[(col + skipColumns) * rows + row] != 0)
                                    {
                                        *dstPixel = *srcPixel | 0xff000000;

                                        bilevel.ClearBit(bits, bitX, markClear);
                                    }
                                    srcPixel++;
                                    dstPixel++;
                                    bitX++;
                                }
                            }

                            top++;
                        }

                        srcRow += stride;
                        dstRow += stride;
                    }

                    return;
                }

                // Normal blend mode over a background that is not opaque, where restored pixels
                // are copied unchanged.
                for (int row = skipRows; row < height; row++)
                {
                    uint* srcPixel = srcRow;
                    uint* dstPixel = dstRow;
                    if (bilevel == null)
                    {
                        for (int col = width - 1; col >= 0; col--)
                        {
                            int coverage = mask[(col + skipColumns) * rows + row];
                            if (coverage != 0)
                            {
                                if (coverage < scale)
                                {
                                    *dstPixel = ContourFlags.BlendCoverage(*srcPixel, color, coverageScale * coverage);
                                }
                                else
                                {
                                    *dstPixel = ContourFlags.Blend(*srcPixel, color);
                                }
                            }
                            srcPixel++;
                            dstPixel++;
                        }
                    }
                    else
                    {
                        byte* bits = bilevel.GetLine(top);
                        int bitX = startX;

                        if (ContourFlags.IsVisible(color))
                        {
                            for (int col = width - 1; col >= 0; col--)
                            {
                                int coverage = mask[(col + skipColumns) * rows + row];
                                if (coverage != 0)
                                {
                                    if (coverage < scale)
                                    {
                                        *dstPixel = ContourFlags.BlendCoverage(*srcPixel, color, coverageScale * coverage);
                                    }
                                    else
                                    {
                                        *dstPixel = ContourFlags.Blend(*srcPixel, color);
                                    }
                                    bilevel.SetBit(bits, bitX);
                                }
                                srcPixel++;
                                dstPixel++;
                                bitX++;
                            }
                        }
                        else
                        {
                            for (int col = width - 1; col >= 0; col--)
                            {
                                if (mask[(col + skipColumns) * rows + row] != 0)
                                {
                                    *dstPixel = *srcPixel;
                                    bilevel.ClearBit(bits, bitX, markClear);
                                }
                                srcPixel++;
                                dstPixel++;
                                bitX++;
                            }
                        }
                        top++;
                    }
                    srcRow += stride;
                    dstRow += stride;
                }
                return;
            }

            // Grayscale values are read at the same offset and stride as the target pixels and
            // tint each covered pixel's color.
            byte* grayRow = grayscaleBitmap.Pixels + left;

            if (blendMode != BlendMode.Normal)
            {
                var blendFunction = ContourFlags.GetBlendFunction(blendMode);
                bool opaque = background.Opaque;

                for (int row = skipRows; row < height; row++)
                {
                    byte* gray = grayRow;
                    uint* srcPixel = srcRow;
                    uint* dstPixel = dstRow;
                    if (bilevel == null)
                    {
                        for (int col = width - 1; col >= 0; col--)
                        {
                            int coverage = mask[(col + skipColumns) * rows + row];
                            if (coverage != 0)
                            {
                                var tinted = ContourFlags.ApplyGrayMask(color, *gray);

                                if (coverage < scale)
                                {
                                    *dstPixel = BlendPixelWithAlpha(*srcPixel, tinted, opaque, blendFunction, coverageScale * coverage);
                                }
                                else
                                {
                                    *dstPixel = BlendPixel(*srcPixel, tinted, opaque, blendFunction);
                                }
                            }
                            gray++;
                            srcPixel++;
                            dstPixel++;
                        }
                    }
                    else
                    {
                        byte* bits = bilevel.GetLine(top);
                        int bitX = startX;

                        for (int col = width - 1; col >= 0; col--)
                        {
                            // Coverage comes from the column-major mask, while the gray byte
                            // follows the destination pixel.
                            int coverage = mask[(col + skipColumns) * rows + row];
                            if (coverage != 0)
                            {
                                var tinted = ContourFlags.ApplyGrayMask(color, *gray);

                                // A visible tint is blended and its bit set. An invisible tint is
                                // restored from the background and its bit cleared, but only when
                                // a separate background exists.
                                if (ContourFlags.IsVisible(tinted))
                                {
                                    if (coverage < scale)
                                    {
                                        *dstPixel = BlendPixelWithAlpha(*srcPixel, tinted, opaque, blendFunction, coverageScale * coverage);
                                    }
                                    else
                                    {
                                        *dstPixel = BlendPixel(*srcPixel, tinted, opaque, blendFunction);
                                    }
                                    bilevel.SetBit(bits, bitX);
                                }
                                else if (hasBackground)
                                {
                                    *dstPixel = ContourFlags.MakeOpaque(*srcPixel, opaque);
                                    bilevel.ClearBit(bits, bitX, markClear);
                                }
                            }
                            gray++;
                            srcPixel++;
                            dstPixel++;
                            bitX++;
                        }
                        top++;
                    }
                    grayRow += stride;
                    srcRow += stride;
                    dstRow += stride;
                }
                return;
            }

            // Grayscale with Normal blend mode over an opaque background.
            if (background.Opaque)
            {
                for (int row = skipRows; row < height; row++)
                {
                    byte* gray = grayRow;
                    uint* srcPixel = srcRow;
                    uint* dstPixel = dstRow;
                    if (bilevel == null)
                    {
                        for (int col = width - 1; col >= 0; col--)
                        {
                            int coverage = mask[(col + skipColumns) * rows + row];
                            if (coverage != 0)
                            {
                                var tinted = ContourFlags.ApplyGrayMask(color, *gray);

                                if (coverage < scale)
                                {
                                    *dstPixel = ContourFlags.BlendOpaqueCoverage(*srcPixel, tinted, coverageScale * coverage);
                                }
                                else
                                {
                                    *dstPixel = ContourFlags.BlendOpaque(*srcPixel, tinted);
                                }
                            }
                            gray++;
                            srcPixel++;
                            dstPixel++;
                        }
                    }
                    else
                    {
                        byte* bits = bilevel.GetLine(top);
                        int bitX = startX;

                        for (int col = width - 1; col >= 0; col--)
                        {
                            int coverage = mask[(col + skipColumns) * rows + row];
                            if (coverage != 0)
                            {
                                var tinted = ContourFlags.ApplyGrayMask(color, *gray);

                                if (ContourFlags.IsVisible(tinted))
                                {
                                    if (coverage < scale)
                                    {
                                        *dstPixel = ContourFlags.BlendOpaqueCoverage(*srcPixel, tinted, coverageScale * coverage);
                                    }
                                    else
                                    {
                                        *dstPixel = ContourFlags.BlendOpaque(*srcPixel, tinted);
                                    }
                                    bilevel.SetBit(bits, bitX);
                                }
                                else if (hasBackground)
                                {
                                    *dstPixel = *srcPixel | 0xff000000;

                                    bilevel.ClearBit(bits, bitX, markClear);
                                }
                            }
                            gray++;
                            srcPixel++;
                            dstPixel++;
                            bitX++;
                        }

                        top++;
                    }

                    grayRow += stride;
                    srcRow += stride;
                    dstRow += stride;
                }

                return;
            }

            // Grayscale with Normal blend mode over a background that is not opaque, the last of
            // the six loops.
            for (int row = skipRows; row < height; row++)
            {
                byte* gray = grayRow;
                uint* srcPixel = srcRow;
                uint* dstPixel = dstRow;
                if (bilevel == null)
                {
                    for (int col = width - 1; col >= 0; col--)
                    {
                        int coverage = mask[(col + skipColumns) * rows + row];
                        if (coverage != 0)
                        {
                            var tinted = ContourFlags.ApplyGrayMask(color, *gray);

                            if (coverage < scale)
                            {
                                *dstPixel = ContourFlags.BlendCoverage(*srcPixel, tinted, coverageScale * coverage);
                            }
                            else
                            {
                                *dstPixel = ContourFlags.Blend(*srcPixel, tinted);
                            }
                        }
                        gray++;
                        srcPixel++;
                        dstPixel++;
                    }
                }
                else
                {
                    byte* bits = bilevel.GetLine(top);
                    int bitX = startX;

                    for (int col = width - 1; col >= 0; col--)
                    {
                        int coverage = mask[(col + skipColumns) * rows + row];
                        if (coverage != 0)
                        {
                            var tinted = ContourFlags.ApplyGrayMask(color, *gray);

                            if (ContourFlags.IsVisible(tinted))
                            {
                                if (coverage < scale)
                                {
                                    *dstPixel = ContourFlags.BlendCoverage(*srcPixel, tinted, coverageScale * coverage);
                                }
                                else
                                {
                                    *dstPixel = ContourFlags.Blend(*srcPixel, tinted);
                                }
                                bilevel.SetBit(bits, bitX);
                            }
                            else if (hasBackground)
                            {
                                *dstPixel = *srcPixel;

                                bilevel.ClearBit(bits, bitX, markClear);
                            }
                        }
                        gray++;
                        srcPixel++;
                        dstPixel++;
                        bitX++;
                    }
                    top++;
                }
                grayRow += stride;
                srcRow += stride;
                dstRow += stride;
            }
        }

        /// <summary>
        /// Draws a run along a vertical line with each glyph's axes swapped through
        /// RenderGlyphVertical. glyphs must line up with the run's glyph list as in
        /// DrawGlyphsHorizontal, and scale multiplies every advance, placement and bearing. The pen
        /// moves in y while x stays fixed.
        /// </summary>
        private void DrawGlyphsVertical(GlyphBitmap[] glyphs, GlyphRun run, uint color, float x, float y, float scale)
        {
            var glyph = run.FirstGlyph;
            bool rightToLeft = run.RightToLeft;

            for (int i = 0; i < run.GlyphCount; i++)
            {
                var glyphY = y;
                var offset = scale * glyph.XPlacement;
                // Left-to-right runs increase y by each scaled advance. Right-to-left runs
                // decrease it, move the drawing position back by the scaled BearingX, and negate
                // the placement.
                if (!rightToLeft)
                {
                    y += scale * glyph.GlyphAdvance;
                }
                else
                {
                    y -= scale * glyph.GlyphAdvance;
                    glyphY -= scale * glyph.BearingX;
                    offset = -offset;
                }
                // The pen has already moved, so glyphs without a bitmap still use up their
                // advance.
                var glyphBitmap = glyphs[i];

                if (glyphBitmap.HasBitmap)
                {
                    // Shifted bitmaps are drawn half a pixel further along y.
                    if (glyphBitmap.Shifted)
                    {
                        offset += 0.5f;
                    }

                    // The placement offset is added here, not subtracted as in
                    // DrawGlyphsHorizontal, and the scaled YPlacement moves the glyph along x.
                    RenderGlyphVertical(glyphBitmap, color, x + scale * glyph.YPlacement, glyphY + offset);
                }

                glyph = glyph.NextGlyph;
            }
        }

    }
}
