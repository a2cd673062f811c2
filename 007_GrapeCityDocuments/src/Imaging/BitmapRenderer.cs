/*
 * Fills the renderer's target bitmap with a solid rgba colour, a linear, radial or image brush, or
 * a hatch brush, and provides static helpers that build row spans and blend pixels. Every fill
 * first checks targetBitmap and the optional BackdropBitmap. It then takes an integer pixel box
 * from the region or path extents, clamped to the whole bitmap or to clipBounds. The rows of that
 * box go to one worker call, or to four row bands run with Task.Run and joined by Task.WaitAll
 * when multithreaded is set and there are at least eight rows. The span helpers sample at three or
 * five evenly spaced offsets inside a pixel, and the two blend helpers merge a source pixel into a
 * destination pixel through a blend function.
 */
using System.Drawing;
using System.Numerics;
using System;
using System.Threading.Tasks;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging.Localization;
using GrapeCity.Documents.Jpeg2000;
using FillMode = GrapeCity.Documents.Drawing.FillMode;

namespace GrapeCity.Documents.Imaging
{
    public partial class BitmapRenderer
    {
        /// <summary>
        /// Fills clipRegion with the single colour rgba through the worker f. It throws when there
        /// is no target, or when the target or backdrop is premultiplied but not opaque. It returns
        /// without drawing when cb, the region check a or the pixel box rules the fill out. With a
        /// backdrop, clipColorTarget is the backdrop and colorClip is true. Without one, the target
        /// stands in and colorClip is false, so f always receives a non-null bitmap for both
        /// parameters.
        /// </summary>
        private void DrawImage(Region clipRegion, uint rgba, Matrix3x2 transformation)
        {
            // The field is copied into a local, so the checks and the worker lambdas all use the
            // same bitmap reference.
            var colorTarget = targetBitmap;
            if (colorTarget == null)
                throw new Exception(Strings.q);
            // A premultiplied bitmap flagged Opaque is accepted; only the
            // premultiplied-and-not-opaque combination throws.
            if (colorTarget.Premultiplied && !colorTarget.Opaque)
                throw new Exception(Strings.ab);

            // Only this solid fill consults cb on the colour, and only when no backdrop is set.
            // With a backdrop that test is skipped.
            var clipColorTarget = BackdropBitmap;
            bool colorClip = true;
            if (clipColorTarget == null)
            {
                if (!PixelBlender.cb(rgba))
                    return;
                clipColorTarget = colorTarget;
                colorClip = false;
            }
            else
            {
                // The backdrop must hold an image of exactly the target's pixel size, because one
                // pixel box computed from the target is passed for both bitmaps.
                if (!clipColorTarget.HasImage)
                    throw new Exception(Strings.r);
                if (clipColorTarget.PixelWidth != colorTarget.PixelWidth || clipColorTarget.PixelHeight != colorTarget.PixelHeight)
                    throw new Exception(Strings.gp);
                if (clipColorTarget.Premultiplied && !clipColorTarget.Opaque)
                    throw new Exception(Strings.ab);
            }

            // A false result from the region's a call with the transformation ends the fill with
            // nothing drawn. This call runs before r, s, t and u are read below.
            if (!clipRegion.a(transformation))
                return;

            Rectangle bounds;
            // Without clipToBounds the box is limited to the whole bitmap, 0..PixelWidth by
            // 0..PixelHeight; with it, to the clipBounds rectangle.
            if (!clipToBounds)
                bounds = new Rectangle(0, 0, colorTarget.PixelWidth, colorTarget.PixelHeight);
            else
                bounds = clipBounds;

            // The float values r and s are widened by 0.995, truncated and then clamped. Example:
            // r = 10.3 and s = 20.2 give (int)9.305 = 9 and (int)21.195 = 21, so columns 9 to 21
            // when the bounds are 0..100. The cast truncates toward zero, so r = 0.4 gives
            // (int)(-0.595) = 0, not -1.
            var minX = Math.Max((int)(clipRegion.r - 0.995f), bounds.X);
            var maxX = Math.Min((int)(clipRegion.s + 0.995f), bounds.Right);
            // An empty or inverted column range draws nothing. The row range is not tested here:
            // when maxY <= minY the difference is below 8, and the single worker call receives
            // that range.
            if (minX >= maxX)
                return;
            // opacityTarget comes from bilevelMask and clipOpacityTarget from grayscaleMask; both
            // are passed through unchanged.
            var opacityTarget = bilevelMask;
            var clipOpacityTarget = grayscaleMask;
            var minY = Math.Max((int)(clipRegion.t - 0.995f), bounds.Y);
            var maxY = Math.Min((int)(clipRegion.u + 0.995f), bounds.Bottom);
            // These flags are copied from renderer fields, with smooth holding the inverse of
            // invertMask, so every band sees the same values.
            bool smooth = !invertMask;
            bool convertPixels = aliased;
            bool halfBlocksOpt = slowAntialiasing;
            // Boxes of fewer than eight rows, or a renderer with multithreaded off, are handled on
            // the calling thread in one call that covers minY to maxY.
            if (!multithreaded || maxY - minY < 8)
                f(minY, maxY, minX, maxX, rgba, colorTarget, clipColorTarget, clipOpacityTarget, opacityTarget,
                    colorClip, smooth, clipRegion, blendMode, convertPixels, halfBlocksOpt);
            else
            {
                // Splits minY..maxY into four adjacent bands, each ending where the next starts.
                // The shift binds after the subtraction, so y1 = minY + (height >> 2). Example
                // minY = 0, maxY = 100: y1 = 25, y2 = 25 + 75 / 3 = 50, y3 = 50 + (50 >> 1) = 75.
                // With maxY = 10: y1 = 2, y2 = 4, y3 = 7, giving bands of 2, 2, 3 and 3 rows.
                int y1 = (maxY - minY >> 2) + minY;
                int y2 = (maxY - y1) / 3 + y1;
                int y3 = (maxY - y2 >> 1) + y2;
                // The four calls share every argument except their row band, including clipRegion
                // and both bitmaps. Task.WaitAll blocks until all of them have ended, and rethrows
                // any failures wrapped in an AggregateException.
                Task.WaitAll(
                    Task.Run(() =>
                        f(minY, y1, minX, maxX, rgba, colorTarget, clipColorTarget, clipOpacityTarget, opacityTarget,
                            colorClip, smooth, clipRegion, blendMode, convertPixels, halfBlocksOpt)),
                    Task.Run(
                        () => f(y1, y2, minX, maxX, rgba, colorTarget, clipColorTarget, clipOpacityTarget,
                            opacityTarget, colorClip, smooth, clipRegion, blendMode, convertPixels, halfBlocksOpt)),
                    Task.Run(
                        () => f(y2, y3, minX, maxX, rgba, colorTarget, clipColorTarget, clipOpacityTarget,
                            opacityTarget, colorClip, smooth, clipRegion, blendMode, convertPixels, halfBlocksOpt)),
                    Task.Run(() => f(y3, maxY, minX, maxX, rgba, colorTarget, clipColorTarget,
                        clipOpacityTarget, opacityTarget, colorClip, smooth, clipRegion,
                        blendMode, convertPixels, halfBlocksOpt)));
            }
        }

        /// <summary>
        /// Fills clipRegion with a gradient or image brush through a BitmapDrawOp and the worker i.
        /// A caller may pass a ready drawOp. When it passes null, one is built from the brush and
        /// boundingRegion, and an unsupported brush type ends the call with nothing drawn. Unlike
        /// the solid fill there is no cb colour test, and the region check is b, which takes both
        /// the shape and the brush transformation.
        /// </summary>
        private unsafe void FillWithGradient(Region clipRegion, BitmapDrawOp drawOp, Brush brush, Region boundingRegion,
            Matrix3x2 transformation, Matrix3x2 brushTransformation)
        {
            var colorTarget = targetBitmap;
            if (colorTarget == null)
                throw new Exception(Strings.q);
            //Calculations imply non-premultiplied data, so alpha<255 pixels must be non-premultiplied
            if (!colorTarget.Opaque && colorTarget.Premultiplied) //which means the bitmap data context is premultiplied.
                throw new Exception(Strings.ab);
            
            // Same backdrop rule as the solid fill: without BackdropBitmap the target doubles as
            // clipColorTarget and colorClip is false.
            var clipColorTarget = BackdropBitmap;
            bool colorClip = true;
            if (clipColorTarget == null)
            {
                clipColorTarget = colorTarget;
                colorClip = false;
            }
            else
            {
                if (!clipColorTarget.HasImage)
                    throw new Exception(Strings.r);
                if (clipColorTarget.PixelWidth != colorTarget.PixelWidth || clipColorTarget.PixelHeight != colorTarget.PixelHeight)
                    throw new Exception(Strings.gp);
                //Calculations imply non-premultiplied data, so alpha<255 pixels must be non-premultiplied
                if (clipColorTarget.Premultiplied && !clipColorTarget.Opaque) //which means the bitmap data context is premultiplied.
                    throw new Exception(Strings.ab);
            }

            // Returns before any drawOp is built or used when b rejects the region under the two
            // transformations.
            if (!clipRegion.b(transformation, brushTransformation))
                return;

            if (drawOp == null)
            {
                RectangleF rectangle = RectangleF.Empty;
                // The rectangle stays RectangleF.Empty when aa is set. Otherwise v and x are taken
                // as left and top, and w and y as the far edges. Example: v = 10, x = 5, w = 110,
                // y = 55 give a 100 by 50 rectangle at (10, 5).
                if (!boundingRegion.aa)
                {
                    float left = boundingRegion.v;
                    float top = boundingRegion.x;
                    rectangle = new RectangleF(left, top, boundingRegion.w - left, boundingRegion.y - top);
                }

                // Brush kinds are tested in order: LinearGradientBrush, then RadialGradientBrush,
                // whose ay_ flag picks RadialGradientFillExtended over RadialGradientFill, then
                // ImageBrush. Any other brush, such as a HatchBrush, leaves drawOp null.
                // ImageBrushFill does not receive the rectangle.
                if (brush is LinearGradientBrush linear)
                {
                    drawOp = new LinearGradientFill(linear, rectangle);
                }
                else if (brush is RadialGradientBrush radial)
                {
                    if (radial.ay_)
                        drawOp = new RadialGradientFillExtended(radial, rectangle);
                    else 
                        drawOp = new RadialGradientFill(radial, rectangle);
                }
                else if (brush is ImageBrush image)
                {
                    drawOp = new ImageBrushFill(image);
                }

                // Reached with no supported brush. The method ends with nothing drawn and no gd
                // call, since no drawOp exists.
                if (drawOp == null)
                    return;
            }

            Rectangle bounds;
            if (!clipToBounds)
                bounds = new Rectangle(0, 0, colorTarget.PixelWidth, colorTarget.PixelHeight);
            else
                bounds = clipBounds;
            var minX = Math.Max((int)(clipRegion.r - 0.995f), bounds.X);
            var maxX = Math.Min((int)(clipRegion.s + 0.995f), bounds.Right);
            // Even with no columns to draw, gd is still called on the drawOp, whether it was built
            // here or passed in.
            if (minX >= maxX)
            {
                drawOp.gd();
                return;
            }
            var opacityTarget = bilevelMask;
            var clipOpacityTarget = grayscaleMask;
            var minY = Math.Max((int)(clipRegion.t - 0.995f), bounds.Y);
            var maxY = Math.Min((int)(clipRegion.u + 0.995f), bounds.Bottom);
            bool smooth = !invertMask;
            bool convertPixels = aliased;
            bool halfBlocksOpt = slowAntialiasing;
            // The drawOp and brushTransformation are shared by the single call or by all four
            // bands. The band split uses the same arithmetic as the solid fill.
            if (!multithreaded || maxY - minY < 8)
                i(minY, maxY, minX, maxX, drawOp, brushTransformation, colorTarget, clipColorTarget, clipOpacityTarget,
                    opacityTarget, colorClip, smooth, clipRegion, blendMode, convertPixels, halfBlocksOpt);
            else
            {
                int y1 = (maxY - minY >> 2) + minY;
                int y2 = (maxY - y1) / 3 + y1;
                int y3 = (maxY - y2 >> 1) + y2;
                Task.WaitAll(
                    Task.Run(() =>
                        i(minY, y1, minX, maxX, drawOp, brushTransformation, colorTarget, clipColorTarget,
                            clipOpacityTarget, opacityTarget, colorClip, smooth, clipRegion, blendMode, convertPixels,
                            halfBlocksOpt)),
                    Task.Run(
                        () => i(y1, y2, minX, maxX, drawOp, brushTransformation, colorTarget, clipColorTarget,
                            clipOpacityTarget, opacityTarget, colorClip, smooth, clipRegion, blendMode, convertPixels,
                            halfBlocksOpt)),
                    Task.Run(
                        () => i(y2, y3, minX, maxX, drawOp, brushTransformation, colorTarget, clipColorTarget,
                            clipOpacityTarget, opacityTarget, colorClip, smooth, clipRegion, blendMode, convertPixels,
                            halfBlocksOpt)),
                    Task.Run(() => i(y3, maxY, minX, maxX, drawOp, brushTransformation, colorTarget,
                        clipColorTarget, clipOpacityTarget, opacityTarget, colorClip, smooth, 
                        clipRegion, blendMode, convertPixels, halfBlocksOpt)));
            }
            // gd runs only after Task.WaitAll has returned, so no band is still using drawOp when
            // it is called.
            drawOp.gd();
        }

        /// <summary>
        /// Fills clipRegion with a gradient or image brush whose geometry comes straight from
        /// boundingRectangle rather than from a bounding region. The drawOp is always built here,
        /// and every normal return after it is built calls gd on it once. Validation, column and
        /// row clamping and the four-band split match the region-based gradient fill.
        /// </summary>
        private unsafe void FillRectangleWithBrush(Region clipRegion, Brush brush, RectangleF boundingRectangle,
            Matrix3x2 transformation, Matrix3x2 brushTransformation)
        {
            var colorTarget = targetBitmap;
            if (colorTarget == null)
                throw new Exception(Strings.q);
            //Calculations imply non-premultiplied data, so alpha<255 pixels must be non-premultiplied
            if (!colorTarget.Opaque && colorTarget.Premultiplied) //which means the bitmap data context is premultiplied.
                throw new Exception(Strings.ab);

            var clipColorTarget = BackdropBitmap;
            bool colorClip = true;
            if (clipColorTarget == null)
            {
                clipColorTarget = colorTarget;
                colorClip = false;
            }
            else
            {
                if (!clipColorTarget.HasImage)
                    throw new Exception(Strings.r);
                if (clipColorTarget.PixelWidth != colorTarget.PixelWidth || clipColorTarget.PixelHeight != colorTarget.PixelHeight)
                    throw new Exception(Strings.gp);
                //Calculations imply non-premultiplied data, so alpha<255 pixels must be non-premultiplied
                if (clipColorTarget.Premultiplied && !clipColorTarget.Opaque)
                    throw new Exception(Strings.ab);
            }


            // The region test runs before the draw op is built, so a rejected region allocates
            // nothing.
            if (!clipRegion.b(transformation, brushTransformation))
                return;

            // Same brush dispatch as the region-based gradient fill, with boundingRectangle passed
            // to the gradient fills unchanged.
            BitmapDrawOp drawOp = null;
            if (brush is LinearGradientBrush linear)
            {
                drawOp = new LinearGradientFill(linear, boundingRectangle);
            }
            else if (brush is RadialGradientBrush radial)
            {
                if (radial.ay_)
                    drawOp = new RadialGradientFillExtended(radial, boundingRectangle);
                else
                    drawOp = new RadialGradientFill(radial, boundingRectangle);
            }
            else if (brush is ImageBrush image)
            {
                drawOp = new ImageBrushFill(image);
            }

            // Unsupported brush types end the call here with nothing drawn.
            if (drawOp == null)
                return;

            Rectangle bounds;
            if (!clipToBounds)
                bounds = new Rectangle(0, 0, colorTarget.PixelWidth, colorTarget.PixelHeight);
            else
                bounds = clipBounds;
            var minX = Math.Max((int)(clipRegion.r - 0.995f), bounds.X);
            var maxX = Math.Min((int)(clipRegion.s + 0.995f), bounds.Right);
            // gd is called before this early exit too, matching the call after drawing.
            if (minX >= maxX)
            {
                drawOp.gd();
                return;
            }
            var opacityTarget = bilevelMask;
            var clipOpacityTarget = grayscaleMask;
            var minY = Math.Max((int)(clipRegion.t - 0.995f), bounds.Y);
            var maxY = Math.Min((int)(clipRegion.u + 0.995f), bounds.Bottom);
            bool smooth = !invertMask;
            bool convertPixels = aliased;
            bool halfBlocksOpt = slowAntialiasing;
            // Rows are split as in the other fills; the four-task path needs multithreaded set and
            // at least eight rows.
            if (!multithreaded || maxY - minY < 8)
                i(minY, maxY, minX, maxX, drawOp, brushTransformation, colorTarget, clipColorTarget, clipOpacityTarget,
                    opacityTarget, colorClip, smooth, clipRegion, blendMode, convertPixels, halfBlocksOpt);
            else
            {
                int y1 = (maxY - minY >> 2) + minY;
                int y2 = (maxY - y1) / 3 + y1;
                int y3 = (maxY - y2 >> 1) + y2;
                Task.WaitAll(
                    Task.Run(() =>
                        i(minY, y1, minX, maxX, drawOp, brushTransformation, colorTarget, clipColorTarget,
                            clipOpacityTarget, opacityTarget,
                            colorClip, smooth, clipRegion, blendMode, convertPixels, halfBlocksOpt)),
                    Task.Run(
                        () => i(y1, y2, minX, maxX, drawOp, brushTransformation, colorTarget, clipColorTarget,
                            clipOpacityTarget, opacityTarget, colorClip, smooth, clipRegion, blendMode, convertPixels,
                            halfBlocksOpt)),
                    Task.Run(
                        () => i(y2, y3, minX, maxX, drawOp, brushTransformation, colorTarget, clipColorTarget,
                            clipOpacityTarget, opacityTarget, colorClip, smooth, clipRegion, blendMode, convertPixels,
                            halfBlocksOpt)),
                    Task.Run(() => i(y3, maxY, minX, maxX, drawOp, brushTransformation, colorTarget,
                        clipColorTarget, clipOpacityTarget, opacityTarget, colorClip, smooth, clipRegion,
                        blendMode, convertPixels, halfBlocksOpt)));
            }
            // Called only after all bands have joined.
            drawOp.gd();
        }

        /// <summary>
        /// Fills a path with a hatch brush. When the renderer has a clipRegion, the path is folded
        /// into a copy of that region and the region hatch fill does the drawing. Otherwise each
        /// figure is flattened under transform, and the bounding box of the flattened figures sets
        /// the pixel box. The transformed point arrays of figures with intersections then go to the
        /// worker k, together with the fill mode and the summed intersection count.
        /// </summary>
        private void FillPathWithHatch(GraphicsPath path, HatchBrush hatchBrush)
        {
            // apply the clip based on a path
            if (clipRegion != null)
            {
                // Cloning leaves the renderer's clipRegion field unchanged by the intersection.
                Region clip = clipRegion.Clone();
                clip.CombineWithPath(path, RegionCombineMode.Intersect, transform);
                // FillRegionWithHatch makes its own target and backdrop checks, so this branch
                // does not repeat them.
                FillRegionWithHatch(clip, hatchBrush, Matrix3x2.Identity); // no need to apply the transform, since we passed it to CombineWithPath.
            }
            else
            {
                // Same target and backdrop validation as the region fills, needed here because
                // this branch draws directly.
                var colorTarget = targetBitmap;
                if (colorTarget == null)
                    throw new Exception(Strings.q);
                //Calculations imply non-premultiplied data, so alpha<255 pixels must be non-premultiplied
                if (colorTarget.Premultiplied && !colorTarget.Opaque) //which means the bitmap data context is premultiplied.
                    throw new Exception(Strings.ab);

                var clipColorTarget = BackdropBitmap;
                bool colorClip = true;
                if (clipColorTarget == null)
                {
                    clipColorTarget = colorTarget;
                    colorClip = false;
                }
                else
                {
                    if (!clipColorTarget.HasImage)
                        throw new Exception(Strings.r);
                    if (clipColorTarget.PixelWidth != colorTarget.PixelWidth || clipColorTarget.PixelHeight != colorTarget.PixelHeight)
                        throw new Exception(Strings.gp);
                    //Calculations imply non-premultiplied data, so alpha<255 pixels must be non-premultiplied
                    if (clipColorTarget.Premultiplied && !clipColorTarget.Opaque) //which means the bitmap data context is premultiplied.
                        throw new Exception(Strings.ab);
                }

                // First pass: each figure's Flatten result decides whether its transformed extents
                // join the bounding box.
                var figures = path.Figures;
                Matrix3x2 pathTransform = transform;
                float minX = 0, maxX = 0, minY = 0, maxY = 0;

                int count = 0;
                for (int i = 0; i < figures.Length; i++)
                {
                    IFigure fig = figures[i];
                    if (fig.Flatten(pathTransform))
                    {
                        // The first flattened figure sets all four bounds outright, so the
                        // starting zeros never widen the box. Without this, a path lying entirely
                        // at x 50..80 would get minX = 0.
                        if (count != 0)
                        {
                            if (minX > fig.TransformedMinX)
                                minX = fig.TransformedMinX;
                            if (maxX < fig.TransformedMaxX)
                                maxX = fig.TransformedMaxX;
                            if (minY > fig.TransformedMinY)
                                minY = fig.TransformedMinY;
                            if (maxY < fig.TransformedMaxY)
                                maxY = fig.TransformedMaxY;
                        }
                        else
                        {
                            minX = fig.TransformedMinX;
                            maxX = fig.TransformedMaxX;
                            minY = fig.TransformedMinY;
                            maxY = fig.TransformedMaxY;
                        }
                        count++;
                    }
                }

                // No figure flattened, so there is nothing to draw.
                if (count == 0)
                    return;

                // Second pass: the array is sized by the count of flattened figures, and only
                // figures reporting MaxIntersections above zero are stored, packed from index 0.
                // maxIntersections totals those counts; for example, figures reporting 4 and 6
                // give 10.
                var allPoints = new PointF[count][];
                int goodCount = 0;
                int maxIntersections = 0;
                for (int i = 0; i < figures.Length; i++)
                {
                    var fig = figures[i];
                    int intersections = fig.MaxIntersections;
                    if (intersections > 0)
                    {
                        allPoints[goodCount] = fig.TransformedPoints;
                        maxIntersections += intersections;
                        goodCount++;
                    }
                }

                Rectangle bounds;
                if (!clipToBounds)
                    bounds = new Rectangle(0, 0, colorTarget.PixelWidth, colorTarget.PixelHeight);
                else
                    bounds = clipBounds;
                // Same 0.995 widening and clamping as the region fills, applied to the float box
                // gathered above. An empty column range returns.
                var xmin = System.Math.Max((int)(minX - 0.995f), bounds.X);
                var xmax = System.Math.Min((int)(maxX + 0.995f), bounds.Right);
                if (xmin >= xmax)
                    return;
                var opacityTarget = bilevelMask;
                var clipOpacityTarget = grayscaleMask;

                var ymin = System.Math.Max((int)(minY - 0.995f), bounds.Y);
                var ymax = System.Math.Min((int)(maxY + 0.995f), bounds.Bottom);

                // One HatchFill object is shared by all row bands.
                var cb = new HatchFill(hatchBrush);
                bool smooth = !invertMask;
                // Any fill mode other than Winding is passed as false.
                bool winding = path.FillMode == FillMode.Winding;
                bool convertPixels = aliased;
                bool halfBlocksOpt = slowAntialiasing;
                // Same choice between one call and four Task.Run bands as the region fills, using
                // ymin and ymax.
                if (!multithreaded || ymax - ymin < 8)
                    k(ymin, ymax, xmin, xmax, allPoints, cb, winding, colorTarget, clipColorTarget, clipOpacityTarget,
                        opacityTarget, colorClip, smooth, maxIntersections, blendMode, convertPixels, halfBlocksOpt);
                else
                {
                    // Band arithmetic matches the other fills: ymin = 0 and ymax = 40 give y1 =
                    // 10, y2 = 20 and y3 = 30.
                    int y1 = (ymax - ymin >> 2) + ymin;
                    int y2 = (ymax - y1) / 3 + y1;
                    int y3 = (ymax - y2 >> 1) + y2;
                    Task.WaitAll(
                        Task.Run(() =>
                            k(ymin, y1, xmin, xmax, allPoints, cb, winding, colorTarget, clipColorTarget,
                                clipOpacityTarget, opacityTarget,
                                colorClip, smooth, maxIntersections, blendMode, convertPixels, halfBlocksOpt)),
                        Task.Run(
                            () => k(y1, y2, xmin, xmax, allPoints, cb, winding, colorTarget, clipColorTarget,
                                clipOpacityTarget, opacityTarget,
                                colorClip, smooth, maxIntersections, blendMode, convertPixels, halfBlocksOpt)),
                        Task.Run(
                            () => k(y2, y3, xmin, xmax, allPoints, cb, winding, colorTarget, clipColorTarget,
                                clipOpacityTarget, opacityTarget,
                                colorClip, smooth, maxIntersections, blendMode, convertPixels, halfBlocksOpt)),
                        Task.Run(() => k(y3, ymax, xmin, xmax, allPoints, cb, winding, colorTarget,
                            clipColorTarget, clipOpacityTarget, opacityTarget,
                            colorClip, smooth, maxIntersections, blendMode, convertPixels, halfBlocksOpt)));
                }
            }
        }

        /// <summary>
        /// Fills clipRegion with a hatch brush through the worker m. It validates the target and
        /// optional backdrop, and returns when a is false for transformation. It then clamps the
        /// widened region extents to the bitmap or clipBounds and splits rows as the other fills
        /// do. When called from the path hatch fill, transformation is the identity because the
        /// region already carries the transform.
        /// </summary>
        private void FillRegionWithHatch(Region clipRegion, HatchBrush hatchBrush, Matrix3x2 transformation)
        {
            var colorTarget = targetBitmap;
            if (colorTarget == null)
                throw new Exception(Strings.q);
            //Calculations imply non-premultiplied data, so alpha<255 pixels must be non-premultiplied
            if (colorTarget.Premultiplied && !colorTarget.Opaque) //which means the bitmap data context is premultiplied.
                throw new Exception(Strings.ab);

            var clipColorTarget = BackdropBitmap;
            bool colorClip = true;
            // Unlike the solid fill, a missing backdrop leads to no cb test; the fill goes ahead
            // with the target standing in.
            if (clipColorTarget == null)
            {
                clipColorTarget = colorTarget;
                colorClip = false;
            }
            else
            {
                if (!clipColorTarget.HasImage)
                    throw new Exception(Strings.r);
                if (clipColorTarget.PixelWidth != colorTarget.PixelWidth || clipColorTarget.PixelHeight != colorTarget.PixelHeight)
                    throw new Exception(Strings.gp);
                if (clipColorTarget.Premultiplied && !clipColorTarget.Opaque)
                    throw new Exception(Strings.ab);
            }

            if (!clipRegion.a(transformation))
                return;

            Rectangle bounds;
            if (!clipToBounds)
                bounds = new Rectangle(0, 0, colorTarget.PixelWidth, colorTarget.PixelHeight);
            else
                bounds = clipBounds;

            var minX = Math.Max((int)(clipRegion.r - 0.995f), bounds.X);
            var maxX = Math.Min((int)(clipRegion.s + 0.995f), bounds.Right);
            if (minX >= maxX)
                return;
            var opacityTarget = bilevelMask;
            var clipOpacityTarget = grayscaleMask;
            var minY = Math.Max((int)(clipRegion.t - 0.995f), bounds.Y);
            var maxY = Math.Min((int)(clipRegion.u + 0.995f), bounds.Bottom);
            // Created once and shared by every row band.
            var hatchFill = new HatchFill(hatchBrush);
            bool smooth = !invertMask;
            bool convertPixels = aliased;
            bool halfBlocksOpt = slowAntialiasing;
            if (!multithreaded || maxY - minY < 8)
                m(minY, maxY, minX, maxX, hatchFill, colorTarget, clipColorTarget, clipOpacityTarget, opacityTarget,
                    colorClip, smooth, clipRegion, blendMode, convertPixels, halfBlocksOpt);
            else
            {
                // Example: minY = 8 and maxY = 24 give y1 = 12, y2 = 12 + 12 / 3 = 16 and y3 = 16
                // + 4 = 20, so four bands of 4 rows each.
                int y1 = (maxY - minY >> 2) + minY;
                int y2 = (maxY - y1) / 3 + y1;
                int y3 = (maxY - y2 >> 1) + y2;
                Task.WaitAll(
                    Task.Run(() =>
                        m(minY, y1, minX, maxX, hatchFill, colorTarget, clipColorTarget, clipOpacityTarget,
                            opacityTarget, colorClip, smooth, clipRegion, blendMode, convertPixels, halfBlocksOpt)),
                    Task.Run(
                        () => m(y1, y2, minX, maxX, hatchFill, colorTarget, clipColorTarget, clipOpacityTarget,
                            opacityTarget, colorClip, smooth, clipRegion, blendMode, convertPixels, halfBlocksOpt)),
                    Task.Run(
                        () => m(y2, y3, minX, maxX, hatchFill, colorTarget, clipColorTarget, clipOpacityTarget,
                            opacityTarget, colorClip, smooth, clipRegion, blendMode, convertPixels, halfBlocksOpt)),
                    Task.Run(() => m(y3, maxY, minX, maxX, hatchFill, colorTarget, clipColorTarget,
                        clipOpacityTarget, opacityTarget, colorClip, smooth, clipRegion,
                        blendMode, convertPixels, halfBlocksOpt)));
            }
        }

        // full alpha AND transparent pixels
        private static unsafe void WriteThreeChannelSpans(Region.ICoverageSource pi, byte* s0, byte* s1, byte* s2, int x0, float x,
            float y, float t)
        {
            // Samples pi at x + 1/6, x + 1/2 and x + 5/6, the centres of three equal thirds of a
            // pixel, and passes each span to fp on s0, s1 or s2. Crossings are read in start/end
            // pairs. Each is tripled and rounded by adding 0.5 before truncation, so one pixel
            // maps to three buffer cells. Example: crossings 10.2 and 12.0 give 31 and 36, a
            // length of 5 written at s0 + (31 - x0); with x0 = 30 that is offset 1.
            int intersections = pi.a(out var dpoints, x + 1f / 6, y, t);
            for (int j = 0; j < intersections; j += 2)
            {
                var left = (int)(dpoints[j] * 3 + 0.5f);
                var right = (int)(dpoints[j + 1] * 3 + 0.5f);

                // draw a pixel of 100% opacity at 1/6 of pixel
                PixelBlender.fp(s0 + (left - x0), right - left, true);
            }

            // The a call fills dpoints again, so the values from the first offset are not used
            // after this point.
            intersections = pi.a(out dpoints, x + 0.5f, y, t);
            for (int j = 0; j < intersections; j += 2)
            {
                var left = (int)(dpoints[j] * 3 + 0.5f);
                var right = (int)(dpoints[j + 1] * 3 + 0.5f);

                // draw a pixel of 100% opacity at 3/6 of pixel
                PixelBlender.fp(s1 + (left - x0), right - left, true);
            }

            intersections = pi.a(out dpoints, x + 5f / 6, y, t);
            for (int j = 0; j < intersections; j += 2)
            {
                var left = (int)(dpoints[j] * 3 + 0.5f);
                var right = (int)(dpoints[j + 1] * 3 + 0.5f);

                // draw a pixel of 100% opacity at 5/6 of pixel
                PixelBlender.fp(s2 + (left - x0), right - left, true);
            }
        }

        // full alpha AND transparent pixels
        private static unsafe void WriteThreeChannelPathSpans(float[] dpoints, byte* s0, byte* s1, byte* s2, int x0, PointF[][] allPoints, 
            bool[] off, bool alt, float x, float y, float t)
        {
            // Path form of the three-offset sampling. For each offset, alt picks r, which also
            // takes the off array, or n, to fill the caller's dpoints from allPoints. i then takes
            // that raw count with y and t and returns the number of entries read as start/end
            // pairs. dpoints is overwritten at each offset. The tripling and rounding match the
            // region form, so x0 is in the same tripled units.
            int intersections = alt 
                ? PixelBlender.r(allPoints, dpoints, off, x + 1f / 6) 
                : PixelBlender.n(allPoints, dpoints, x + 1f / 6);
            intersections = PixelBlender.i(dpoints, intersections, y, t);
            for (int j = 0; j < intersections; j += 2)
            {
                var left = (int)(dpoints[j] * 3 + 0.5f);
                var right = (int)(dpoints[j + 1] * 3 + 0.5f);

                // draw a pixel of 100% opacity at 1/6 of pixel
                PixelBlender.fp(s0 + (left - x0), right - left, true);
            }

            intersections = alt
                ? PixelBlender.r(allPoints, dpoints, off, x + 0.5f)
                : PixelBlender.n(allPoints, dpoints, x + 0.5f);
            intersections = PixelBlender.i(dpoints, intersections, y, t);
            for (int j = 0; j < intersections; j += 2)
            {
                var left = (int)(dpoints[j] * 3 + 0.5f);
                var right = (int)(dpoints[j + 1] * 3 + 0.5f);

                // draw a pixel of 100% opacity at 3/6 of pixel
                PixelBlender.fp(s1 + (left - x0), right - left, true);
            }

            intersections = alt
                ? PixelBlender.r(allPoints, dpoints, off, x + 5f / 6)
                : PixelBlender.n(allPoints, dpoints, x + 5f / 6);
            intersections = PixelBlender.i(dpoints, intersections, y, t);
            for (int j = 0; j < intersections; j += 2)
            {
                var left = (int)(dpoints[j] * 3 + 0.5f);
                var right = (int)(dpoints[j + 1] * 3 + 0.5f);

                // draw a pixel of 100% opacity at 5/6 of pixel
                PixelBlender.fp(s2 + (left - x0), right - left, true);
            }
        }

        // full alpha AND transparent pixels
        private static unsafe void WriteFiveChannelSpans(Region.ICoverageSource pi,
            byte* s0,
            byte* s1,
            byte* s2,
            byte* s3,
            byte* s4,
            int x0, float x,
            float y,
            float t)
        {
            // Five-offset counterpart of the region sampling. The offsets 1/10, 3/10, 5/10, 7/10
            // and 9/10 are the centres of five equal fifths of a pixel, and crossings are
            // multiplied by 5 before rounding, so one pixel spans five buffer cells. Example:
            // crossings 2.0 and 3.2 give (int)10.5 = 10 and (int)16.5 = 16, a span of 6 cells at
            // s0 + (10 - x0).
            int intersections = pi.a(out var dpoints, x + 1f / 10, y, t);
            for (int j = 0; j < intersections; j += 2)
            {
                var left = (int)(dpoints[j] * 5 + 0.5f);
                var right = (int)(dpoints[j + 1] * 5 + 0.5f);

                // draw a pixel of 100% opacity at 1/10 of pixel
                PixelBlender.fp(s0 + (left - x0), right - left, true);
            }

            // Each offset goes to the next buffer in order, from s1 for 3/10 through s4 for 9/10.
            intersections = pi.a(out dpoints, x + 3f / 10, y, t);
            for (int j = 0; j < intersections; j += 2)
            {
                var left = (int)(dpoints[j] * 5 + 0.5f);
                var right = (int)(dpoints[j + 1] * 5 + 0.5f);

                // draw a pixel of 100% opacity at 3/10 of pixel
                PixelBlender.fp(s1 + (left - x0), right - left, true);
            }

            intersections = pi.a(out dpoints, x + 5f / 10, y, t);
            for (int j = 0; j < intersections; j += 2)
            {
                var left = (int)(dpoints[j] * 5 + 0.5f);
                var right = (int)(dpoints[j + 1] * 5 + 0.5f);

                // draw a pixel of 100% opacity at 5/10 of pixel
                PixelBlender.fp(s2 + (left - x0), right - left, true);
            }

            intersections = pi.a(out dpoints, x + 7f / 10, y, t);
            for (int j = 0; j < intersections; j += 2)
            {
                var left = (int)(dpoints[j] * 5 + 0.5f);
                var right = (int)(dpoints[j + 1] * 5 + 0.5f);

                // draw a pixel of 100% opacity at 7/10 of pixel
                PixelBlender.fp(s3 + (left - x0), right - left, true);
            }

            intersections = pi.a(out dpoints, x + 9f / 10, y, t);
            for (int j = 0; j < intersections; j += 2)
            {
                var left = (int)(dpoints[j] * 5 + 0.5f);
                var right = (int)(dpoints[j + 1] * 5 + 0.5f);

                // draw a pixel of 100% opacity at 9/10 of pixel
                PixelBlender.fp(s4 + (left - x0), right - left, true);
            }
        }

        // full alpha AND transparent pixels
        private static unsafe void WriteFiveChannelPathSpans(float[] dpoints, byte* s0, byte* s1, byte* s2, byte* s3, byte* s4,
            int x0, PointF[][] allPoints, bool[] off, bool alt, float x, float y, float t)
        {
            // Five-offset path sampling: the same r or n choice by alt, followed by i with y and
            // t, repeated at the five tenth offsets. Crossings are multiplied by 5 and written to
            // s0 through s4. dpoints is reused, so each offset's values replace the previous ones.
            int intersections = alt
                ? PixelBlender.r(allPoints, dpoints, off, x + 1f / 10)
                : PixelBlender.n(allPoints, dpoints, x + 1f / 10);
            intersections = PixelBlender.i(dpoints, intersections, y, t);
            for (int j = 0; j < intersections; j += 2)
            {
                var left = (int)(dpoints[j] * 5 + 0.5f);
                var right = (int)(dpoints[j + 1] * 5 + 0.5f);

                // draw a pixel of 100% opacity at 1/10 of pixel
                PixelBlender.fp(s0 + (left - x0), right - left, true);
            }

            intersections = alt
                ? PixelBlender.r(allPoints, dpoints, off, x + 3f / 10)
                : PixelBlender.n(allPoints, dpoints, x + 3f / 10);
            intersections = PixelBlender.i(dpoints, intersections, y, t);
            for (int j = 0; j < intersections; j += 2)
            {
                var left = (int)(dpoints[j] * 5 + 0.5f);
                var right = (int)(dpoints[j + 1] * 5 + 0.5f);

                // draw a pixel of 100% opacity at 3/10 of pixel
                PixelBlender.fp(s1 + (left - x0), right - left, true);
            }

            intersections = alt
                ? PixelBlender.r(allPoints, dpoints, off, x + 5f / 10)
                : PixelBlender.n(allPoints, dpoints, x + 5f / 10);
            intersections = PixelBlender.i(dpoints, intersections, y, t);
            for (int j = 0; j < intersections; j += 2)
            {
                var left = (int)(dpoints[j] * 5 + 0.5f);
                var right = (int)(dpoints[j + 1] * 5 + 0.5f);

                // draw a pixel of 100% opacity at 5/10 of pixel
                PixelBlender.fp(s2 + (left - x0), right - left, true);
            }

            intersections = alt
                ? PixelBlender.r(allPoints, dpoints, off, x + 7f / 10)
                : PixelBlender.n(allPoints, dpoints, x + 7f / 10);
            intersections = PixelBlender.i(dpoints, intersections, y, t);
            for (int j = 0; j < intersections; j += 2)
            {
                var left = (int)(dpoints[j] * 5 + 0.5f);
                var right = (int)(dpoints[j + 1] * 5 + 0.5f);

                // draw a pixel of 100% opacity at 7/10 of pixel
                PixelBlender.fp(s3 + (left - x0), right - left, true);
            }

            intersections = alt
                ? PixelBlender.r(allPoints, dpoints, off, x + 9f / 10)
                : PixelBlender.n(allPoints, dpoints, x + 9f / 10);
            intersections = PixelBlender.i(dpoints, intersections, y, t);
            for (int j = 0; j < intersections; j += 2)
            {
                var left = (int)(dpoints[j] * 5 + 0.5f);
                var right = (int)(dpoints[j + 1] * 5 + 0.5f);

                // draw a pixel of 100% opacity at 9/10 of pixel
                PixelBlender.fp(s4 + (left - x0), right - left, true);
            }
        }

        /// <summary>
        /// Blends a source pixel on top of destination pixel, optionally forcing source alpha to be 0xFF.
        /// </summary>
        /// <param name="a">The source pixel.</param>
        /// <param name="b">The destination pixel.</param>
        /// <param name="forceOpaque">If true, source pixel's alpha will be forced to 0xFF.</param>
        private static uint BlendPixelWithOpacity(uint a, uint b, bool forceOpaque, PixelBlender.BlendFunction f, float e)
        {
            // Same blend as BlendPixel, except that the destination alpha m is multiplied by e
            // before use. Tracing the formulas, e = 1 reproduces BlendPixel. With e = 0, m is 0, d
            // equals l, and the result is the source channels with alpha l, as over a transparent
            // destination. With forceOpaque, the source alpha byte is set to 0xFF before
            // unpacking.
            if (forceOpaque)
                a |= 0xFF000000;

            PixelBlender.aj(b, out var m, out var g, out var h, out var i); // m == some chance of pixel arriving from target
            m *= e; // 1 - m == some chance of pixel not arriving from target
            PixelBlender.aj(a, out var l, out var j, out var k, out var aa); // l == chance of arriving from prior blending operation

            // perform blending of the color pixel on the target pixel
            float ga = g, ha = h, ia = i;
            // ga, ha and ia keep the destination channels, so the change that f makes can be
            // scaled by the source alpha l on the next lines.
            f(ref g, ref h, ref i, j, k, aa);

            // blend target pixel values with blended values
            var d = (1 - m) * l;
            // d is the share the source adds where the destination is uncovered. Each channel
            // mixes f's result with the old destination by l, weights that by m, and adds the
            // source channel times d. The new alpha is m + (1 - m) * l; for example, m = 0.5 and l
            // = 0.5 give d = 0.25 and alpha 0.75.
            g = ((g - ga) * l + ga) * m + j * d;
            h = ((h - ha) * l + ha) * m + k * d;
            i = ((i - ia) * l + ia) * m + aa * d;
            m += d;

            // build combined pixel value
            var combined = (uint)(System.Math.Max(0, System.Math.Min(1, m)) * 255 + 0.5f);
            // The alpha is clamped to 0..1 and scaled to a byte, so 0.75 becomes (uint)191.75 =
            // 191. A zero byte yields 0x00FFFFFF, zero alpha with all three colour bytes at 0xFF,
            // and skips the division below, so no division by zero occurs.
            if (combined == 0)
            {
                combined = 0xFFFFFF;
            }
            else
            {
                // Dividing by alpha and scaling by 255 removes the alpha weighting from g, h and
                // i. Each is clamped to 0..255, rounded and shifted in below the alpha byte,
                // giving alpha, g, h and i from the high byte down.
                m = 255f / m;

                combined = (combined << 8) | (uint)(System.Math.Max(0, System.Math.Min(255, g * m)) + 0.5f);
                combined = (combined << 8) | (uint)(System.Math.Max(0, System.Math.Min(255, h * m)) + 0.5f);
                combined = (combined << 8) | (uint)(System.Math.Max(0, System.Math.Min(255, i * m)) + 0.5f);
            }

            // Sets the top byte to 0xFF, overriding both the computed alpha and the zero-alpha
            // result.
            if (forceOpaque)
                combined |= 0xFF000000;

            return combined;
        }

        // blend two pixels, e.g. bitmap target and color source.
        private static uint BlendPixel(uint a, uint b, bool forceOpaque, PixelBlender.BlendFunction f)
        {
            // Blends source a over destination b with blend function f and returns the packed
            // result. It follows the same steps as BlendPixelWithOpacity, without scaling the
            // destination alpha. Example: a fully opaque source (l = 1) over a transparent
            // destination (m = 0) gives d = 1, each channel equal to the source channel, and alpha
            // 1, that is an alpha byte of 255.
            if (forceOpaque)
                a |= 0xFF000000;

            PixelBlender.aj(b, out var m, out var g, out var h, out var i); // m == some chance of pixel arriving from target

            PixelBlender.aj(a, out var l, out var j, out var k, out var aa); // l == chance of arriving from prior blending operation

            // perform blending of the color pixel on the target pixel
            float ga = g, ha = h, ia = i;
            f(ref g, ref h, ref i, j, k, aa);

            // blend target pixel values with blended values
            var d = (1 - m) * l;
            // When the destination is opaque (m = 1), d is 0, and each channel is f's result mixed
            // with the old value by l alone.
            g = ((g - ga) * l + ga) * m + j * d;
            h = ((h - ha) * l + ha) * m + k * d;
            i = ((i - ia) * l + ia) * m + aa * d;
            m += d;

            // build combined pixel value
            var combined = (uint)(System.Math.Max(0, System.Math.Min(1, m)) * 255 + 0.5f);
            // Zero alpha maps to 0x00FFFFFF here as well.
            if (combined == 0)
            {
                combined = 0xFFFFFF;
            }
            else
            {
                // Example: alpha 0.5 gives m = 510, so a channel value of 0.25 becomes 127.5, then
                // 128 after adding 0.5 and truncating.
                m = 255f / m;

                combined = (combined << 8) | (uint)(System.Math.Max(0, System.Math.Min(255, g * m)) + 0.5f);
                combined = (combined << 8) | (uint)(System.Math.Max(0, System.Math.Min(255, h * m)) + 0.5f);
                combined = (combined << 8) | (uint)(System.Math.Max(0, System.Math.Min(255, i * m)) + 0.5f);
            }

            // As in the opacity variant, the alpha byte ends at 0xFF whenever forceOpaque is set.
            if (forceOpaque)
                combined |= 0xFF000000;

            return combined;
        }
    }
}
