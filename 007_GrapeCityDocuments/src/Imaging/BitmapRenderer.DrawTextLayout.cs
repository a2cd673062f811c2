/*
 * Draws a TextLayout into the renderer's target bitmap by turning each glyph's packed one-bit
 * supersampled bitmap into per-pixel coverage and blending the text color through it.
 * DrawTextLayout checks the target and background bitmaps, fills run background rectangles for
 * every line, and then passes each line to RenderGlyphRuns or DrawGlyphRuns depending on
 * layout.VerticalDirection. The run walkers follow a run's glyph chain, turning advances,
 * placements and vertical metrics into pen positions, and hand each glyph to BlitGlyphMask or
 * RenderGlyphVertical. BlitGlyphMask builds a column-major coverage mask through UnpackBilevelRow
 * or PackBilevelRow. It then clips the mask and writes pixels using renderer state shared by all
 * these methods: bitmap, backgroundBitmap, clipBounds, clipRegion, grayscaleBitmap, bilevelBitmap,
 * blendMode and aliased.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using DColor = System.Drawing.Color;
using DRectangleF = System.Drawing.RectangleF;
using GrapeCity.Documents.Buffers;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Imaging
{
    /// <summary>
    /// Provides 2D rendering on top of a <see cref="GcBitmap"/>.
    /// </summary>
    public partial class BitmapRenderer
    {
        /// <summary>
        /// Draws a vertical run whose pen moves toward smaller x, each glyph going through
        /// RenderGlyphVertical. glyphs[i] is paired with the i-th glyph of the chain that starts at
        /// run.FirstGlyph, so the array and the chain must both hold at least run.GlyphCount
        /// entries.
        /// </summary>
        private unsafe void DrawVerticalRunUpward(GlyphBitmap[] glyphs, GlyphRun run, FontTables tables, uint color, float x, float y, float scale)
        {
            // The table read here is cached on tables, so when LoadTables runs below, later calls
            // with the same tables object find it already loaded.
            VerticalMetricsTable verticalMetrics = tables.VerticalMetrics;
            // The vmtx table is loaded on first use, and only when tables.Font.HasVheaTable is set.
            // Otherwise the offset falls back to tables.Font.HorizontalAscender for every glyph.
            if (verticalMetrics == null && tables.Font.HasVheaTable)
            {
                tables.LoadTables(new TableTag[] { TableTag.vmtx });
                verticalMetrics = tables.VerticalMetrics;
            }

            var gi = run.FirstGlyph;
            // The ascender fallback does not depend on the glyph, so it is computed once per run
            // and reused for every glyph that has no vertical metric.
            float topSB = scale * tables.Font.HorizontalAscender;
            
            for (int i = 0; i < run.GlyphCount; i++)
            {
                var glyph = glyphs[i];

                // A glyph without a bitmap is not drawn, but the pen still moves by its advance
                // below, so blank glyphs keep their space.
                if (glyph.HasBitmap)
                {
                    float xOffs = 0;
                    if ((gi.Flags & GlyphFlags.EmulatedUpright) != 0)
                    {
                        // Glyphs flagged EmulatedUpright are shifted by minus half of gi.HorizontalAdvance at the
                        // current scale.
                        xOffs = -scale * gi.HorizontalAdvance / 2;
                    }

                    // yOffs starts at the per-run ascender fallback and is replaced by the scaled
                    // per-glyph value when vertical metrics are available.
                    float yOffs = topSB;
                    if (verticalMetrics != null)
                    {
                        yOffs = scale * verticalMetrics.d(gi.GlyphIndex);
                        // glyph.OriginY is in sample units, and dividing by glyph.Scale converts it to
                        // pixels. BlitGlyphMask subtracts glyph.OriginY after scaling by glyph.Scale.
                        yOffs += (float)glyph.OriginY / glyph.Scale;
                    }
                    // A shifted glyph is moved half a pixel on both axes; both offsets feed the
                    // final position, so both get the same 0.5.
                    if (glyph.Shifted)
                    {
                        xOffs += 0.5f;
                        yOffs += 0.5f;
                    }
                    // x moves left by the scaled YPlacement plus yOffs, and y moves by the scaled
                    // XPlacement plus xOffs. Example: scale 0.5, YPlacement 100 and yOffs 20 give
                    // an x argument of x - 70.
                    RenderGlyphVertical(glyph, color, x - (scale * gi.YPlacement + yOffs), y + (scale * gi.XPlacement + xOffs));
                }

                // The pen moves by the scaled advance toward smaller x, mirroring the downward
                // variant, which adds it.
                x -= scale * gi.GlyphAdvance;
                gi = gi.NextGlyph;
            }
        }

        /// <summary>
        /// Draws one glyph by mapping its samples to pixels: glyph.Height lines run along target x
        /// and the glyph.Width bits of each line run along target y, from the bottom up. Positions
        /// are scaled by glyph.Scale into sample units, grouped into pixel cells whose edges may
        /// cut the first and last cells short, counted into a mask, clipped, and blended.
        /// </summary>
        internal unsafe void BlitGlyphMask(GlyphBitmap glyph, uint color, float x, float y)
        {
            // n is the number of samples per pixel along each axis; a pixel cell holds up to n
            // times n samples.
            int n = glyph.Scale;
            // Converts the pixel position to sample units and subtracts the glyph's OriginY.
            // Example: x 10.3, n 4 and OriginY 2 give 39.2.
            x = x * n - glyph.OriginY;
            // Rounds half away from zero, because a plain cast truncates toward zero and would
            // round negative values the other way.
            int pixelX = (x < 0.0 ? (int)(x - 0.5f) : (int)(x + 0.5f));
            // leftPad is the number of samples that fall in the first pixel column. With n 4,
            // pixelX 39 leaves remainder 3, so leftPad is 1 and sample 39 is alone in pixel 9.
            // pixelX -3 leaves remainder -3, so leftPad is 3, samples -3 to -1 in pixel -1. A zero
            // remainder means a full cell of n.
            int leftPad = pixelX % n;
            if (leftPad != 0) { leftPad = ((leftPad < 0) ? (-leftPad) : (n - leftPad)); } else { leftPad = n; }
            int sampleWidth = glyph.Height;
            // rightPad counts the samples in the last pixel column. Continuing the example with 10
            // samples, the span ends at 49, and 49 % 4 is 1, so only sample 48 falls in pixel 12.
            int rightPad = (pixelX + sampleWidth) % n;
            // A negative remainder means the sample span ends left of sample column zero, and the
            // method returns without drawing.
            if (rightPad < 0) { return; }
            if (rightPad == 0) { rightPad = n; }
            // The mask width is the full middle cells plus the first and last partial cells. In
            // the example, (10 - 1 - 1) / 4 + 2 gives 4 columns, for pixels 9 through 12.
            int maskWidth = ((sampleWidth - leftPad - rightPad) / n + 2);
            // Integer division truncates toward zero, so negative positions are first moved down
            // by n - 1 to get floor division. Example: -3 becomes -6, and -6 / 4 gives -1, the
            // pixel holding samples -4 to -1.
            if (pixelX < 0) { pixelX -= n - 1; }
            pixelX /= n;
            // The rounded y is one past the glyph's lowest sample row; the top edge is found below
            // by subtracting the sample height.
            y = y * n - glyph.OriginX;
            int pixelY = (y < 0.0 ? (int)(y - 0.5f) : (int)(y + 0.5f));
            // A bottom edge above row zero puts the whole glyph above the bitmap, so nothing is
            // drawn.
            if (pixelY < 0) { return; }
            // bottomPad is the number of samples in the lowest pixel row. pixelY is not negative
            // here, so the remainder needs no sign handling. Example: pixelY 14 with n 4 gives 2,
            // samples 12 and 13.
            int bottomPad = pixelY % n;
            if (bottomPad == 0) { bottomPad = n; }
            int sampleHeight = glyph.Width;
            // pixelY now holds the top sample row, and the top pad is computed the same way as
            // leftPad.
            pixelY -= sampleHeight;
            int topPad = pixelY % n;
            if (topPad != 0) { topPad = ((topPad < 0) ? (-topPad) : (n - topPad)); } else { topPad = n; }
            // Like maskWidth, the mask height is the full middle cells plus one partial cell at
            // each end.
            int maskHeight = ((sampleHeight - bottomPad - topPad) / n + 2);
            if (pixelY < 0) { pixelY -= n - 1; }
            pixelY /= n;
            // skipCols counts mask columns cut off at the left, and skipRows counts mask rows cut
            // off at the bottom. width and height become the visible pixel counts.
            int skipRows = 0;
            int skipCols = 0;
            int width = maskWidth;
            int height = maskHeight;
            // Without clip bounds the glyph is clamped to the bitmap; otherwise it is clamped to
            // clipBounds.
            if (!hasClipBounds)
            {
                if (pixelX < 0)
                {
                    // Left overhang shrinks the visible width, and the same number of mask columns
                    // is skipped.
                    width += pixelX;
                    skipCols = -pixelX;
                    pixelX = 0;
                }
                if (pixelX + width > bitmap.PixelWidth)
                {
                    width = bitmap.PixelWidth - pixelX;
                }
                // Top overhang only shrinks height. The row loops start at mask row height - 1 for
                // the top visible pixel row, so the dropped top rows are never read.
                if (pixelY < 0)
                {
                    height += pixelY;
                    pixelY = 0;
                }
                if (pixelY + height > bitmap.PixelHeight)
                {
                    // Bottom overhang removes the lowest mask rows, which have the smallest
                    // indices, so they are skipped by offsetting every mask row index.
                    skipRows = pixelY + height - bitmap.PixelHeight;
                    height -= skipRows;
                }
            }
            else
            {
                if (pixelX < clipBounds.X)
                {
                    // pixelX briefly holds the overhang past clipBounds.X before it is reset to
                    // the clip edge.
                    pixelX = clipBounds.X - pixelX;
                    width -= pixelX;
                    skipCols = pixelX;
                    pixelX = clipBounds.X;
                }
                if (pixelX + width > clipBounds.Right)
                {
                    width = clipBounds.Right - pixelX;
                }
                if (pixelY < clipBounds.Y)
                {
                    // pixelY - clipBounds.Y is negative here, so height loses the rows above the
                    // clip.
                    height += pixelY - clipBounds.Y;
                    pixelY = clipBounds.Y;
                }
                if (pixelY + height > clipBounds.Bottom)
                {
                    skipRows = pixelY + height - clipBounds.Bottom;
                    height -= skipRows;
                }
            }
            // A fully clipped glyph returns before any mask is built.
            if (width <= 0 || height <= 0)
            {
                return;
            }
            // The mask is column-major: column c takes maskHeight bytes starting at c *
            // maskHeight, and row 0 is the bottom cell. It is sized for the whole glyph even when
            // clipped, because packing fills every cell.
            byte* mask = stackalloc byte[maskHeight * maskWidth];
            // When n is 1, both pads are 1, so maskWidth equals glyph.Height and maskHeight equals
            // glyph.Width. The samples are then copied one per cell, with no summing.
            if (n == 1)
            {
                UnpackBilevelRow(glyph, mask);
            }
            else
            {
                // Passing bottomPad and leftPad as the first cell sizes makes the cell edges line
                // up with pixel edges in the target.
                PackBilevelRow(glyph, mask, bottomPad, leftPad, maskHeight);
            }
            // From here n is the sample count of a fully covered pixel. Example: with Scale 4, n
            // becomes 16, and a cell count of 12 blends at 12 * (1/16) = 0.75.
            n *= n;
            // With a clip region, a clone of it is intersected with the glyph's pixel rectangle.
            // The mask, its offsets and the color go into a MaskBlitContext for DrawBrushRegion,
            // and none of the direct loops below run.
            if (clipRegion != null)
            {
                var r2 = new RectangularFigure(pixelX, pixelY, width, height);
                var clip = clipRegion.Clone();
                var cfig = new Region(new IFigure[] { r2 });
                clip.CombineWithRegion(cfig, RegionCombineMode.Intersect, Matrix3x2.Identity);
                var gmask = new MaskBlitContext(mask, maskHeight, skipRows, skipCols, pixelX, pixelY, width, height, color, n);
                DrawBrushRegion(clip, gmask, null, null, Matrix3x2.Identity, Matrix3x2.Identity);
                return;
            }
            GcBitmap target = bitmap;
            BilevelBitmap bilevel = bilevelBitmap;
            // bilevelValue is the bit written for pixels that are copied from the source instead
            // of blended.
            bool bilevelValue = !backgroundUnmodified;
            bool hasBackground = true;
            GcBitmap source = backgroundBitmap;
            // Without a background bitmap the source is the target, so src and dst point at the
            // same pixels. A color that is not opaque returns here without drawing.
            if (source == null)
            {
                if (!ContourFlags.IsOpaque(color))
                {
                    return;
                }
                source = target;
                hasBackground = false;
            }
            int startX = pixelX;
            int pixelWidth = target.PixelWidth;
            // pixelX becomes the linear index of the top-left visible pixel. Example: width 800,
            // pixelX 9 and pixelY 5 give 4009. startX keeps the column for bilevel bit indices.
            pixelX += pixelY * pixelWidth;
            uint* srcRow = source.Pixels + pixelX;
            uint* dstRow = target.Pixels + pixelX;
            float coverageScale = 1f / n;
            // Adding skipCols lets col run over mask column indices from skipCols on, while src
            // and dst start at the first visible pixel.
            width += skipCols;
            // The branches below choose grayscale shading or none, then a blend mode, an opaque
            // source or the general blend. Every row loop walks pixel rows from the top down while
            // row counts down, since mask row 0 is the bottom.
            if (grayscaleBitmap == null)
            {
                // A nonzero blendMode routes every pixel through the selected blend function,
                // passing whether the source is opaque.
                if (blendMode != 0)
                {
                    ContourFlags.BlendFunction blend = ContourFlags.GetBlendFunction(blendMode);
                    bool opaque = source.Opaque;
                    for (int row = height - 1; row >= 0; row--)
                    {
                        uint* src = srcRow;
                        uint* dst = dstRow;
                        if (bilevel == null)
                        {
                            for (int col = skipCols; col < width; col++)
                            {
                                int coverage;
                                // The mask index is column * maskHeight plus row plus skipRows.
                                // Example: maskHeight 5, col 2, row 1 and skipRows 1 read byte 12.
                                if ((coverage = mask[col * maskHeight + row + skipRows]) != 0)
                                {
                                    // A count below the full sample count blends at reduced alpha;
                                    // a full count blends at full strength.
                                    if (coverage < n)
                                    {
                                        *dst = BlendPixelWithAlpha(*src, color, opaque, blend, coverageScale * coverage);
                                    }
                                    else
                                    {
                                        *dst = BlendPixel(*src, color, opaque, blend);
                                    }
                                }
                                src++;
                                dst++;
                            }
                        }
                        else
                        {
                            // pixelY is advanced only in the bilevel branches and is used only
                            // here to find the bilevel row for the current pixel row.
                            byte* bilevelRow = bilevel.GetRowPointer(pixelY);
                            int bitX = startX;
                            // With an opaque color, each covered pixel is blended and its bilevel
                            // bit set.
                            if (ContourFlags.IsOpaque(color))
                            {
                                for (int col = skipCols; col < width; col++)
                                {
                                    int coverage;
                                    if ((coverage = mask[col * maskHeight + row + skipRows]) != 0)
                                    {
                                        if (coverage < n)
                                        {
                                            *dst = BlendPixelWithAlpha(*src, color, opaque, blend, coverageScale * coverage);
                                        }
                                        else
                                        {
                                            *dst = BlendPixel(*src, color, opaque, blend);
                                        }
                                        bilevel.SetBit(bilevelRow, bitX);
                                    }
                                    src++;
                                    dst++;
                                    bitX++;
                                }
                            }
                            else
                            {
                                // This branch runs only with a background bitmap, because a
                                // non-opaque color without one returned earlier. Any nonzero count
                                // copies the background pixel as opaque and writes bilevelValue.
                                for (int col = skipCols; col < width; col++)
                                {
                                    if (mask[col * maskHeight + row + skipRows] != 0)
                                    {
                                        *dst = ContourFlags.MakeOpaque(*src, opaque);
                                        bilevel.UpdateBit(bilevelRow, bitX, bilevelValue);
                                    }
                                    src++;
                                    dst++;
                                    bitX++;
                                }
                            }
                            pixelY++;
                        }
                        // Source and target rows advance by the same stride; DrawTextLayout
                        // requires the background to match the target's size.
                        srcRow += pixelWidth;
                        dstRow += pixelWidth;
                    }
                    return;
                }
                // For an opaque source, the same structure uses the opaque blend functions.
                if (source.Opaque)
                {
                    for (int row = height - 1; row >= 0; row--)
                    {
                        uint* src = srcRow;
                        uint* dst = dstRow;
                        if (bilevel == null)
                        {
                            for (int col = skipCols; col < width; col++)
                            {
                                int coverage;
                                if ((coverage = mask[col * maskHeight + row + skipRows]) != 0)
                                {
                                    if (coverage < n)
                                    {
                                        *dst = ContourFlags.BlendOpaqueCoverage(*src, color, coverageScale * coverage);
                                    }
                                    else
                                    {
                                        *dst = ContourFlags.BlendOpaque(*src, color);
                                    }
                                }
                                src++;
                                dst++;
                            }
                        }
                        else
                        {
                            byte* bilevelRow = bilevel.GetRowPointer(pixelY);
                            int bitX = startX;
                            if (ContourFlags.IsOpaque(color))
                            {
                                for (int col = skipCols; col < width; col++)
                                {
                                    int coverage;
                                    if ((coverage = mask[col * maskHeight + row + skipRows]) != 0)
                                    {
                                        if (coverage < n)
                                        {
                                            *dst = ContourFlags.BlendOpaqueCoverage(*src, color, coverageScale * coverage);
                                        }
                                        else
                                        {
                                            *dst = ContourFlags.BlendOpaque(*src, color);
                                        }
                                        bilevel.SetBit(bilevelRow, bitX);
                                    }
                                    src++;
                                    dst++;
                                    bitX++;
                                }
                            }
                            else
                            {
                                for (int col = skipCols; col < width; col++)
                                {
                                    if (mask[col * maskHeight + row + skipRows] != 0)
                                    {
                                        *dst = (*src | 0xFF000000u);
                                        bilevel.UpdateBit(bilevelRow, bitX, bilevelValue);
                                    }
                                    src++;
                                    dst++;
                                    bitX++;
                                }
                            }
                            pixelY++;
                        }
                        srcRow += pixelWidth;
                        dstRow += pixelWidth;
                    }
                    return;
                }
                // The general case for a source that is not opaque uses Blend and BlendCoverage.
                for (int row = height - 1; row >= 0; row--)
                {
                    uint* src = srcRow;
                    uint* dst = dstRow;
                    if (bilevel == null)
                    {
                        for (int col = skipCols; col < width; col++)
                        {
                            int coverage;
                            if ((coverage = mask[col * maskHeight + row + skipRows]) != 0)
                            {
                                if (coverage < n)
                                {
                                    *dst = ContourFlags.BlendCoverage(*src, color, coverageScale * coverage);
                                }
                                else
                                {
                                    *dst = ContourFlags.Blend(*src, color);
                                }
                            }
                            src++;
                            dst++;
                        }
                    }
                    else
                    {
                        byte* bilevelRow = bilevel.GetRowPointer(pixelY);
                        int bitX = startX;
                        if (ContourFlags.IsOpaque(color))
                        {
                            for (int col = skipCols; col < width; col++)
                            {
                                int coverage;
                                if ((coverage = mask[col * maskHeight + row + skipRows]) != 0)
                                {
                                    if (coverage < n)
                                    {
                                        *dst = ContourFlags.BlendCoverage(*src, color, coverageScale * coverage);
                                    }
                                    else
                                    {
                                        *dst = ContourFlags.Blend(*src, color);
                                    }
                                    bilevel.SetBit(bilevelRow, bitX);
                                }
                                src++;
                                dst++;
                                bitX++;
                            }
                        }
                        else
                        {
                            for (int col = skipCols; col < width; col++)
                            {
                                if (mask[col * maskHeight + row + skipRows] != 0)
                                {
                                    *dst = *src;
                                    bilevel.UpdateBit(bilevelRow, bitX, bilevelValue);
                                }
                                src++;
                                dst++;
                                bitX++;
                            }
                        }
                        pixelY++;
                    }
                    srcRow += pixelWidth;
                    dstRow += pixelWidth;
                }
                return;
            }
            // The grayscale row uses the same linear offset, so its bytes are indexed with the
            // same width and stride as the target pixels.
            byte* grayRow = grayscaleBitmap.Pixels + pixelX;
            if (blendMode != 0)
            {
                ContourFlags.BlendFunction blend = ContourFlags.GetBlendFunction(blendMode);
                bool opaque = source.Opaque;
                for (int row = height - 1; row >= 0; row--)
                {
                    byte* gray = grayRow;
                    uint* src = srcRow;
                    uint* dst = dstRow;
                    if (bilevel == null)
                    {
                        for (int col = skipCols; col < width; col++)
                        {
                            int coverage;
                            if ((coverage = mask[col * maskHeight + row + skipRows]) != 0)
                            {
                                // Each covered pixel's color is shaded by the grayscale value at
                                // that pixel before blending.
                                uint shaded = ContourFlags.ApplyGrayMask(color, *gray);
                                if (coverage < n)
                                {
                                    *dst = BlendPixelWithAlpha(*src, shaded, opaque, blend, coverageScale * coverage);
                                }
                                else
                                {
                                    *dst = BlendPixel(*src, shaded, opaque, blend);
                                }
                            }
                            gray++;
                            src++;
                            dst++;
                        }
                    }
                    else
                    {
                        byte* bilevelRow = bilevel.GetRowPointer(pixelY);
                        int bitX = startX;
                        for (int col = skipCols; col < width; col++)
                        {
                            int coverage;
                            if ((coverage = mask[col * maskHeight + row + skipRows]) != 0)
                            {
                                uint shaded = ContourFlags.ApplyGrayMask(color, *gray);
                                // With grayscale shading, opacity is tested on the shaded color of
                                // each pixel rather than on color. A shaded color that is not
                                // opaque copies the background only when there is one; otherwise
                                // the pixel is left untouched.
                                if (ContourFlags.IsOpaque(shaded))
                                {
                                    if (coverage < n)
                                    {
                                        *dst = BlendPixelWithAlpha(*src, shaded, opaque, blend, coverageScale * coverage);
                                    }
                                    else
                                    {
                                        *dst = BlendPixel(*src, shaded, opaque, blend);
                                    }
                                    bilevel.SetBit(bilevelRow, bitX);
                                }
                                else if (hasBackground)
                                {
                                    *dst = ContourFlags.MakeOpaque(*src, opaque);
                                    bilevel.UpdateBit(bilevelRow, bitX, bilevelValue);
                                }
                            }
                            gray++;
                            src++;
                            dst++;
                            bitX++;
                        }
                        pixelY++;
                    }
                    grayRow += pixelWidth;
                    srcRow += pixelWidth;
                    dstRow += pixelWidth;
                }
                return;
            }
            // The opaque-source grayscale branch follows the same rules using the opaque blend
            // functions.
            if (source.Opaque)
            {
                for (int row = height - 1; row >= 0; row--)
                {
                    byte* gray = grayRow;
                    uint* src = srcRow;
                    uint* dst = dstRow;
                    if (bilevel == null)
                    {
                        for (int col = skipCols; col < width; col++)
                        {
                            int coverage;
                            if ((coverage = mask[col * maskHeight + row + skipRows]) != 0)
                            {
                                uint shaded = ContourFlags.ApplyGrayMask(color, *gray);
                                if (coverage < n)
                                {
                                    *dst = ContourFlags.BlendOpaqueCoverage(*src, shaded, coverageScale * coverage);
                                }
                                else
                                {
                                    *dst = ContourFlags.BlendOpaque(*src, shaded);
                                }
                            }
                            gray++;
                            src++;
                            dst++;
                        }
                    }
                    else
                    {
                        byte* bilevelRow = bilevel.GetRowPointer(pixelY);
                        int bitX = startX;
                        for (int col = skipCols; col < width; col++)
                        {
                            int coverage;
                            if ((coverage = mask[col * maskHeight + row + skipRows]) != 0)
                            {
                                uint shaded = ContourFlags.ApplyGrayMask(color, *gray);
                                if (ContourFlags.IsOpaque(shaded))
                                {
                                    if (coverage < n)
                                    {
                                        *dst = ContourFlags.BlendOpaqueCoverage(*src, shaded, coverageScale * coverage);
                                    }
                                    else
                                    {
                                        *dst = ContourFlags.BlendOpaque(*src, shaded);
                                    }
                                    bilevel.SetBit(bilevelRow, bitX);
                                }
                                else if (hasBackground)
                                {
                                    *dst = (*src | 0xFF000000u);
                                    bilevel.UpdateBit(bilevelRow, bitX, bilevelValue);
                                }
                            }
                            gray++;
                            src++;
                            dst++;
                            bitX++;
                        }
                        pixelY++;
                    }
                    grayRow += pixelWidth;
                    srcRow += pixelWidth;
                    dstRow += pixelWidth;
                }
                return;
            }
            // The general grayscale branch, for a source that is not opaque, follows the same
            // rules with Blend and BlendCoverage.
            for (int row = height - 1; row >= 0; row--)
            {
                byte* gray = grayRow;
                uint* src = srcRow;
                uint* dst = dstRow;
                if (bilevel == null)
                {
                    for (int col = skipCols; col < width; col++)
                    {
                        int coverage;
                        if ((coverage = mask[col * maskHeight + row + skipRows]) != 0)
                        {
                            uint shaded = ContourFlags.ApplyGrayMask(color, *gray);
                            if (coverage < n)
                            {
                                *dst = ContourFlags.BlendCoverage(*src, shaded, coverageScale * coverage);
                            }
                            else
                            {
                                *dst = ContourFlags.Blend(*src, shaded);
                            }
                        }
                        gray++;
                        src++;
                        dst++;
                    }
                }
                else
                {
                    byte* bilevelRow = bilevel.GetRowPointer(pixelY);
                    int bitX = startX;
                    for (int col = skipCols; col < width; col++)
                    {
                        int coverage;
                        if ((coverage = mask[col * maskHeight + row + skipRows]) != 0)
                        {
                            uint shaded = ContourFlags.ApplyGrayMask(color, *gray);
                            if (ContourFlags.IsOpaque(shaded))
                            {
                                if (coverage < n)
                                {
                                    *dst = ContourFlags.BlendCoverage(*src, shaded, coverageScale * coverage);
                                }
                                else
                                {
                                    *dst = ContourFlags.Blend(*src, shaded);
                                }
                                bilevel.SetBit(bilevelRow, bitX);
                            }
                            else if (hasBackground)
                            {
                                *dst = *src;
                                bilevel.UpdateBit(bilevelRow, bitX, bilevelValue);
                            }
                        }
                        gray++;
                        src++;
                        dst++;
                        bitX++;
                    }
                    pixelY++;
                }
                grayRow += pixelWidth;
                srcRow += pixelWidth;
                dstRow += pixelWidth;
            }
        }

        /// <summary>
        /// Draws a run whose pen moves along the y argument of BlitGlyphMask: left to right runs
        /// decrease y by each scaled advance. The scaled YPlacement is subtracted from x for every
        /// glyph.
        /// </summary>
        private void DrawHorizontalGlyphs(GlyphBitmap[] glyphs, GlyphRun run, uint color, float x, float y, float scale)
        {
            var gi = run.FirstGlyph;
            bool rightToLeft = run.RightToLeft;
            for (int i = 0; i < run.GlyphCount; i++)
            {
                // glyphY keeps the pen position before the advance, so left to right glyphs are
                // drawn where the pen stood.
                float glyphY = y;
                float placement = scale * gi.XPlacement;
                if (!rightToLeft)
                {
                    y -= scale * gi.GlyphAdvance;
                }
                else
                {
                    // In right-to-left runs the pen moves first and the glyph is drawn from the
                    // new position offset by gi.XAdvance. The placement sign flips to match the reversed
                    // direction.
                    y += scale * gi.GlyphAdvance;
                    glyphY += scale * gi.XAdvance;
                    placement = -placement;
                }

                var glyph = glyphs[i];
                if (glyph.HasBitmap)
                {
                    // The half-pixel shift is added to placement, which is subtracted from glyphY,
                    // so the glyph moves toward smaller y.
                    if (glyph.Shifted)
                    {
                        placement += 0.5f;
                    }
                    BlitGlyphMask(glyph, color, x - scale * gi.YPlacement, glyphY - placement);
                }
                gi = gi.NextGlyph;
            }
        }

        /// <summary>
        /// Mirrors DrawVerticalRunUpward with the pen moving toward larger x. Offsets are added to
        /// x and subtracted from y, and each glyph goes to BlitGlyphMask instead of
        /// RenderGlyphVertical.
        /// </summary>
        private unsafe void DrawVerticalRunDownward(GlyphBitmap[] glyphs, GlyphRun run, FontTables tables, uint color, float x, float y, float scale)
        {
            VerticalMetricsTable verticalMetrics = tables.VerticalMetrics;
            if (verticalMetrics == null && tables.Font.HasVheaTable)
            {
                tables.LoadTables(new TableTag[] { TableTag.vmtx });
                verticalMetrics = tables.VerticalMetrics;
            }

            var gi = run.FirstGlyph;
            float topSB = scale * tables.Font.HorizontalAscender;
            
            for (int i = 0; i < run.GlyphCount; i++)
            {
                var glyph = glyphs[i];

                if (glyph.HasBitmap)
                {
                    float xOffs = 0;
                    if ((gi.Flags & GlyphFlags.EmulatedUpright) != 0)
                    {
                        xOffs = -scale * gi.HorizontalAdvance / 2;
                    }

                    float yOffs = topSB;
                    if (verticalMetrics != null)
                    {
                        yOffs = scale * verticalMetrics.d(gi.GlyphIndex);
                        // BlitGlyphMask multiplies x by glyph.Scale and subtracts OriginY, so this
                        // term cancels it. Example: Scale 4 and OriginY 6 add 1.5 pixels, which
                        // become 6 samples and are then removed, leaving the vertical metric to
                        // place the glyph.
                        yOffs += (float)glyph.OriginY / glyph.Scale;
                    }
                    if (glyph.Shifted)
                    {
                        xOffs += 0.5f;
                        yOffs += 0.5f;
                    }
                    BlitGlyphMask(glyph, color, x + (scale * gi.YPlacement + yOffs), y - (scale * gi.XPlacement + xOffs));
                }

                // The pen moves toward larger x by the scaled advance, including for glyphs
                // without a bitmap.
                x += scale * gi.GlyphAdvance;
                gi = gi.NextGlyph;
            }
        }

        /// <summary>
        /// Expands the packed bits into one byte per sample, least significant bit first. Only
        /// whole bytes of glyph.Width are counted, so any bits beyond a multiple of 8 are not copied.
        /// </summary>
        private unsafe void UnpackBilevelRow(GlyphBitmap glyph, byte* mask)
        {
            // Writing the mask in order matches its column-major layout because, with a Scale of
            // 1, each column is glyph.Width bytes long. Bit 0 of a line's first byte lands in the
            // bottom row of that line's column.
            int byteCount = (glyph.Width >> 3) * glyph.Height;
            fixed (byte* data = glyph.Data)
            {
                byte* src = data;
                for (int i = 0; i < byteCount; i++)
                {
                    uint bits = (*src);
                    *mask = (byte)(bits & 1u);
                    mask[1] = (byte)((bits >> 1) & 1u);
                    mask[2] = (byte)((bits >> 2) & 1u);
                    mask[3] = (byte)((bits >> 3) & 1u);
                    mask[4] = (byte)((bits >> 4) & 1u);
                    mask[5] = (byte)((bits >> 5) & 1u);
                    mask[6] = (byte)((bits >> 6) & 1u);
                    mask[7] = (byte)(bits >> 7);
                    mask += 8;
                    src++;
                }
            }
        }

        /// <summary>
        /// Counts supersampled bits into pixel cells of the column-major mask. Each glyph line goes
        /// up one column from row 0; firstRowCount bits fill the first cell and n bits each cell
        /// after it. The first firstColumnCount lines share the first column, then n lines share
        /// each column. stride is the column length, maskHeight.
        /// </summary>
        private unsafe void PackBilevelRow(GlyphBitmap glyph, byte* mask, int firstRowCount, int firstColumnCount, int stride)
        {
            int n = glyph.Scale;
            int bytesPerLine = glyph.Width >> 3;
            int lineCount = glyph.Height;
            int lastByte = bytesPerLine - 1;
            fixed (byte* data = glyph.Data)
            {
                byte* src = data;
                int columnCount = firstColumnCount;
                for (int i = 0; i < lineCount; i++)
                {
                    byte* dst = mask;
                    // sum starts from the count already in the cell, so lines that share a column
                    // add their bits together.
                    uint sum = *mask;
                    int rowCount = firstRowCount;
                    for (int j = 0; j < bytesPerLine; j++)
                    {
                        uint bits = *src;
                        src++;
                        sum += bits & 1u;
                        // When a cell has received its share of bits, its count is stored, the
                        // next cell's existing count is loaded, and counting restarts at n.
                        if (--rowCount == 0)
                        {
                            *dst = (byte)sum;
                            sum = dst[1];
                            rowCount = n;
                            dst++;
                        }
                        sum += (bits >> 1) & 1u;
                        if (--rowCount == 0)
                        {
                            *dst = (byte)sum;
                            sum = dst[1];
                            rowCount = n;
                            dst++;
                        }
                        sum += (bits >> 2) & 1u;
                        if (--rowCount == 0)
                        {
                            *dst = (byte)sum;
                            sum = dst[1];
                            rowCount = n;
                            dst++;
                        }
                        sum += (bits >> 3) & 1u;
                        if (--rowCount == 0)
                        {
                            *dst = (byte)sum;
                            sum = dst[1];
                            rowCount = n;
                            dst++;
                        }
                        sum += (bits >> 4) & 1u;
                        if (--rowCount == 0)
                        {
                            *dst = (byte)sum;
                            sum = dst[1];
                            rowCount = n;
                            dst++;
                        }
                        sum += (bits >> 5) & 1u;
                        if (--rowCount == 0)
                        {
                            *dst = (byte)sum;
                            sum = dst[1];
                            rowCount = n;
                            dst++;
                        }
                        sum += (bits >> 6) & 1u;
                        if (--rowCount == 0)
                        {
                            *dst = (byte)sum;
                            sum = dst[1];
                            rowCount = n;
                            dst++;
                        }
                        sum += bits >> 7;
                        if (--rowCount == 0)
                        {
                            *dst = (byte)sum;
                            rowCount = n;
                            // At the last bit of the line, the count is stored without reading
                            // dst[1] or advancing, since the next byte belongs to the following
                            // column or lies past the mask.
                            if (j == lastByte)
                            {
                                break;
                            }
                            sum = dst[1];
                            dst++;
                        }
                    }
                    // A partly filled last cell is stored here. Example: n 4, firstRowCount 2 and
                    // a 16-bit line fill cells of 2, 4, 4 and 4 bits, and the last 2 bits leave
                    // rowCount at 2, so that cell is written now.
                    if (rowCount < n)
                    {
                        *dst = (byte)sum;
                    }
                    // Moves to the next mask column after its lines are summed: after
                    // firstColumnCount lines the first time, and after every n lines from then on.
                    if (--columnCount == 0)
                    {
                        columnCount = n;
                        mask += stride;
                    }
                }
            }
        }

        /// <summary>
        /// Draws a <see cref="TextLayout"/> at the specified location.
        /// </summary>
        /// <param name="layout">The text layout to draw.</param>
        /// <param name="x">X coordinate.</param>
        /// <param name="y">Y coordinate.</param>
        public void DrawTextLayout(TextLayout layout, float x, float y)
        {
            // Drawing needs a target bitmap; without one the method throws.
            var dst = bitmap ?? throw new Exception(Localization.Strings.NoTargetBitmap);
            // A premultiplied target must be opaque; otherwise the method throws.
            if (dst.Premultiplied && !dst.Opaque)
            {
                throw new Exception(Localization.Strings.PremultipliedNotOpaque);
            }
            // A background must hold an image, match the target's size and follow the same
            // premultiplied rule, because the blit loops index it with the target's offsets and
            // stride.
            var sp = backgroundBitmap;
            if (sp != null)
            {
                if (!sp.HasImage) { throw new Exception(Localization.Strings.BackgroundHasNoImage); }
                if (sp.PixelWidth != dst.PixelWidth || sp.PixelHeight != dst.PixelHeight)
                {
                    throw new Exception(Localization.Strings.BackgroundSizeMismatch);
                }
                if (sp.Premultiplied && !sp.Opaque)
                {
                    throw new Exception(Localization.Strings.PremultipliedNotOpaque);
                }
            }

            // Nothing is drawn when layout.Truncate with TrimmingGranularity.None returns false.
            if (!layout.Truncate(TrimmingGranularity.None))
            {
                return;
            }
            // dpi is the factor that turns layout coordinates into target pixels in every call
            // below.
            var dpi = 96 / layout.Resolution;
            // pRect is the layout's content rectangle in pixels, offset by x and y, and is passed
            // to each line's run rendering.
            var pRect = new DRectangleF(layout.ContentX * dpi + x, layout.ContentY * dpi + y,
                layout.ContentWidth * dpi, layout.ContentHeight * dpi);
            // Backgrounds of all lines are filled before any glyph is drawn, so no background
            // covers text from an earlier line.
            foreach (var line in layout.Lines)
            {
                if (line.GlyphRuns != null)
                {
                    FillRunBackgrounds(layout, dpi, line, x, y);
                }
            }

            // One pair of span lists is created per call and shared across every line's run
            // rendering.
            var shadows = new List<GrapeCity.Documents.Drawing.GcGraphics.DecorationSpan>();
            var protos = new List<GrapeCity.Documents.Drawing.GcGraphics.DecorationSpan>();
            bool vert = layout.VerticalDirection;
            // Lines are rendered directly unless aliased and forceAntialiasingForText are both
            // set.
            if (!aliased || !forceAntialiasingForText)
            {
                foreach (var line in layout.Lines)
                {
                    if (line.GlyphRuns != null)
                    {
                        if (!vert)
                        {
                            RenderGlyphRuns(layout, dpi, line, x, y, pRect, shadows, protos);
                        }
                        else
                        {
                            DrawGlyphRuns(layout, dpi, line, x, y, pRect, shadows, protos);
                        }
                    }
                }
                return;
            }

            // Otherwise aliasing is turned off while lines are rendered. The finally block sets it
            // back to true even on an exception, which is its prior value, since this branch is
            // only reached when aliased was true.
            aliased = false;
            try
            {
                foreach (var line in layout.Lines)
                {
                    if (line.GlyphRuns != null)
                    {
                        if (!vert)
                        {
                            RenderGlyphRuns(layout, dpi, line, x, y, pRect, shadows, protos);
                        }
                        else
                        {
                            DrawGlyphRuns(layout, dpi, line, x, y, pRect, shadows, protos);
                        }
                    }
                }
            }
            finally
            {
                aliased = true;
            }
        }

        /// <summary>
        /// Fills one rectangle per run that has nonzero length and a back color that is not fully
        /// transparent. scale multiplies layout units, and x and y offset the result.
        /// </summary>
        private void FillRunBackgrounds(TextLayout layout, float scale, TextLine line, float x, float y)
        {
            // In top-to-bottom flow, run offsets and lengths lie along x and the line's position
            // and height along y.
            if (layout.FlowDirection == FlowDirection.TopToBottom)
            {
                foreach (GlyphRun glyphRun in line.GlyphRuns)
                {
                    if (glyphRun.Length != 0f)
                    {
                        uint argb = (uint)((DColor)glyphRun.Format.BackColor).ToArgb();
                        // The top byte of ToArgb is alpha; a zero alpha skips the run.
                        if ((argb & 4278190080u) != 0u)
                        {
                            DRectangleF dRectangleF;
                            InlineObject inlineObject = glyphRun.InlineObject;
                            bool rightToLeft = glyphRun.RightToLeft;
                            if (inlineObject == null)
                            {
                                // Example: line.X 10, Offset 20, scale 2 and x 5 give a left edge
                                // of 65.
                                dRectangleF = new DRectangleF((line.X + glyphRun.Offset) * scale + x, line.Position * scale + y,
                                    glyphRun.Length * scale, line.Height * scale);
                                // In right-to-left runs the offset marks the right edge, so the
                                // rectangle is moved left by its width.
                                if (rightToLeft)
                                {
                                    dRectangleF.X -= dRectangleF.Width;
                                }
                            }
                            else
                            {
                                // Inline objects use their ObjectRect as given, with no
                                // right-to-left adjustment.
                                ObjectRect objectRect = inlineObject.ObjectRect;
                                dRectangleF = new DRectangleF(objectRect.X * scale + x, objectRect.Y * scale + y,
                                    objectRect.Width * scale, objectRect.Height * scale);
                            }
                            FillRegion(new Region(new IFigure[] { new RectangularFigure(dRectangleF) }), argb);
                        }
                    }
                }
                return;
            }
            // Other flows swap the axes: the line's position and width lie along x, and run
            // offsets and lengths along y.
            bool rotateSidewaysCounterclockwise = layout.RotateSidewaysCounterclockwise;
            foreach (GlyphRun glyphRun2 in line.GlyphRuns)
            {
                if (glyphRun2.Length != 0f)
                {
                    uint argb2 = (uint)((DColor)glyphRun2.Format.BackColor).ToArgb();
                    if ((argb2 & 4278190080u) != 0u)
                    {
                        DRectangleF dRectangleF2;
                        InlineObject inlineObject2 = glyphRun2.InlineObject;
                        bool rightToLeft2 = glyphRun2.RightToLeft;
                        if (inlineObject2 == null)
                        {
                            dRectangleF2 = new DRectangleF(line.Position * scale + x, glyphRun2.Offset * scale + y, line.Width * scale,
                                glyphRun2.Length * scale);
                            // Either right-to-left or counterclockwise rotation reverses the y
                            // direction and moves the rectangle up by its height; when both are
                            // set they cancel.
                            if (rightToLeft2 ^ rotateSidewaysCounterclockwise)
                            {
                                dRectangleF2.Y -= dRectangleF2.Height;
                            }
                        }
                        else
                        {
                            ObjectRect objectRect2 = inlineObject2.ObjectRect;
                            dRectangleF2 = new DRectangleF(objectRect2.X * scale + x, objectRect2.Y * scale + y,
                                objectRect2.Width * scale, objectRect2.Height * scale);
                        }
                        FillRegion(new Region(new IFigure[] { new RectangularFigure(dRectangleF2) }), argb2);
                    }
                }
            }
        }
    }
}
