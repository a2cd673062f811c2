/*
 * Renders a Word picture fragment onto a GcGraphics surface, either as SVG (including
 * gzip-compressed SVG) or as a raster image, and draws a red crossed box when neither can be
 * loaded. Draw picks the path from the content type; the SVG path and the image path each load and
 * cache the source, then either draw it directly or, when the base class's Placement holds effect
 * settings, rasterize it into a temporary bitmap and apply the effects in a fixed order. Both
 * paths share the ShapeLeft fill painter and the Outline3 border painter, and restore the caller's
 * transform before returning. Newly loaded sources are cached on the SharedPicture and registered
 * with the page layout for later disposal.
 */
using System;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Rendering;
using GrapeCity.Documents.Svg;
using System.IO;

namespace GrapeCity.Documents.Word.Layout
{
    /// <summary>
    /// Draws one placed instance of a SharedPicture; the loaded source and settings live on the
    /// shared object, so several fragments can reuse one decoded image or SVG document.
    /// </summary>
    public class PictureFragment : ObjectFragment
    {
        #region ctor

        internal PictureFragment(SharedPicture shared) : base(shared)
        {
        }

        #endregion ctor

        #region methods

        /// <summary>
        /// Nothing is drawn only when all three layers are invisible: zero opacity, no ShapeLeft
        /// fill with opacity, and no Outline3 border. Otherwise the SVG or image path runs, and the
        /// fallback runs when that path returns false because the source could not be loaded.
        /// </summary>
        internal override void Draw(GcGraphics g)
        {
            var shared = (SharedPicture)SharedObject;
            if (shared.Opacity == 0 && (shared.ShapeLeft == null || !shared.ShapeLeft.HasOpacity) && shared.Outline3 == null)
                return;
            var objRect = new RectangleF(0, 0, shared.Width, shared.Height);
            var drawn = false;
            if (shared.ContentType == "image/svg+xml")
            {
                drawn = DrawSvg(g, shared, objRect);
            }
            else
                drawn = DrawImage(g, shared, objRect);
            if (!drawn)
                DrawFallback(g, shared, objRect);
        }

        /// <summary>
        /// Returns false only when no SVG document could be loaded; every other outcome, including
        /// an empty pixel area, returns true. The local reload stays true when the cached document
        /// is reused and becomes false once a new document is parsed, and the finally block uses it
        /// to decide whether to cache the new document or dispose it.
        /// </summary>
        private bool DrawSvg(GcGraphics destG, SharedPicture shared, RectangleF objRect)
        {
            GcSvgDocument doc = shared.Placement;
            bool reload = true;
            if (doc == null || doc.IsDisposed)
            {
                try
                {
                    doc = null;
                    // In-memory ImageData takes precedence, and the file path is only read when no
                    // data is held and the file exists.
                    var data = shared.ImageData;
                    if (data == null && !string.IsNullOrWhiteSpace(shared.ImageFilePath) && File.Exists(shared.ImageFilePath))
                        data = File.ReadAllBytes(shared.ImageFilePath);
                    // Inputs shorter than 14 bytes are treated as unloadable. The first three
                    // bytes are checked against the gzip header (1F 8B, then deflate method 08),
                    // which selects the compressed loader.
                    if (data != null && data.Length >= 14)
                    {
                        if (data[0] == 0x1f && data[1] == 0x8b && data[2] == 0x8) // svgz
                            doc = GcSvgDocument.FromSvgz(data);
                        else
                        {
                            using (MemoryStream ms = new MemoryStream(data))
                                doc = GcSvgDocument.FromStream(ms);
                        }
                        reload = false;
                    }
                }
                catch(Exception)
                {
                    // そのまま処理を
                }
                // Parse errors are swallowed by the catch above, so a failed load reaches this
                // check with doc null and Draw falls back to the placeholder.
                if (doc == null)
                    return false;
            }

            var oldMatrix = destG.Transform;
            var matT = ComputeEffectTransform(shared);
            // An SVG is not pixel-flipped, so flips are folded into the transform. With row-vector
            // matrices the scale is applied first and then the translation, so horizontally x maps
            // to Width - x: x = 0 lands at Width and x = Width lands at 0, mirroring inside
            // objRect without moving it.
            if (shared.HorizontalFlip || shared.VerticalFlip)
            {
                if (!shared.VerticalFlip)
                {
                    matT = Matrix3x2.CreateTranslation(objRect.Width, 0) * matT;
                    matT = Matrix3x2.CreateScale(-1, 1) * matT;
                }
                else if (!shared.HorizontalFlip)
                {
                    matT = Matrix3x2.CreateTranslation(0, objRect.Height) * matT;
                    matT = Matrix3x2.CreateScale(1, -1) * matT;
                }
                else
                {
                    matT = Matrix3x2.CreateTranslation(objRect.Width, objRect.Height) * matT;
                    matT = Matrix3x2.CreateScale(-1, -1) * matT;
                }
            }
            // The result is the effect and flip transform followed by the caller's transform.
            // matS, the inverse of the caller's transform, is passed to the recorder and is also
            // the source of the pixel scale used for the effects.
            matT *= oldMatrix;
            var matS = InvertMatrix(oldMatrix);
            try
            {
                // The cast selects the base class's Placement, which holds the effect settings. It
                // is separate from SharedPicture.Placement, which caches the SVG document. Without
                // effects the document is drawn straight onto the destination.
                if (((SharedObject)shared).Placement == null)
                {
                    destG.Transform = matT;
                    DrawBlurShadowForObject(destG, shared, objRect);
                    // When the destination is a GeometryRecorder, only a red rectangle is
                    // recorded, marking the object's footprint instead of rendering the SVG.
                    var dest = destG as GeometryRecorder;
                    if (dest != null)
                        dest.FillRectangle(objRect, Color.Red);
                    else
                        destG.DrawSvg(doc, objRect, shared.Opacity);
                    DrawFilterBorder(destG, shared, objRect);
                }
                else
                {
                    var scaleX = (float)Math.Sqrt(matS.M11 * matS.M22); // 横、縦比が極端に違うときは値がおかしくなる
                    // With no surface resolution, 384 is used. For example, if the caller's
                    // transform halves both axes, matS doubles them, scaleX is sqrt(2 * 2) = 2,
                    // and scale = 2 * 384 / 96 = 8.
                    var resolution = destG.SurfaceResolution ?? 384;
                    var scale = scaleX * resolution / 96;
                    // This recorder only measures. It records the object rectangle and its border
                    // so that GetPixelBounds can size the temporary bitmap to cover the whole
                    // drawn area, including the outset border stroke.
                    var tmpG = new GeometryRecorder(matS, resolution) { Transform = matT };
                    tmpG.FillRectangle(objRect, Color.Red);

                    DrawFilterBorder(tmpG, shared, objRect);
                    tmpG.ComputeBounds();
                    var tmpRect = tmpG.GetPixelBounds();
                    // An empty pixel area skips rendering entirely but still reports success, so
                    // the fallback is not drawn.
                    if (tmpRect.Width > 0 && tmpRect.Height > 0)
                    {
                        var tmpBmp = new GcBitmap(tmpRect.Width, tmpRect.Height, false, resolution, resolution, false);
                        tmpBmp.Clear(0xFFFFFF);
                        // The graphics is offset by the negative bounds origin, so content that
                        // lands at tmpRect.X, tmpRect.Y in pixel space is written at bitmap pixel
                        // (0, 0).
                        using (var pg = tmpBmp.GetGraphics(-tmpRect.X, -tmpRect.Y))
                        {
                            pg.Transform = matT;
                            DrawBlurShadowForObject(pg, shared, objRect);
                            pg.DrawSvg(doc, objRect, shared.Opacity);
                            // The overlay is painted by swapping its fill into ShapeLeft and its
                            // blend mode into the graphics, then both are restored. The restore is
                            // needed because ShapeLeft lives on the shared object and is read
                            // again by later draws and by other fragments.
                            var filter = ((SharedObject)shared).Placement.FillOverlay;
                            if (filter != null)
                            {
                                var oldFill = shared.ShapeLeft;
                                var oldBlendMode = pg.BlendMode;
                                shared.ShapeLeft = filter.Fill;
                                pg.BlendMode = filter.BlendMode;
                                DrawBlurShadowForObject(pg, shared, objRect);
                                shared.ShapeLeft = oldFill;
                                pg.BlendMode = oldBlendMode;
                            }
                            var innerShadow = ((SharedObject)shared).Placement.InnerShadow;
                            if (innerShadow != null)
                            {
                                int left, top;
                                // The lambda redraws the fill and the SVG with the same transform,
                                // so CreateShadowBitmap can build the shadow from the object's own
                                // shape. The returned bitmap is blended back at the left and top
                                // offsets it reports.
                                using (var tmpBitmap = CreateShadowBitmap(innerShadow, (i) =>
                                {
                                    i.Transform = matT;
                                    DrawBlurShadowForObject(i, shared, objRect);
                                    i.DrawSvg(doc, objRect, shared.Opacity);
                                }, tmpRect, out left, out top, scale, resolution))
                                {
                                    tmpBmp.AlphaBlend(tmpBitmap, left, top);
                                }
                            }
                            DrawFilterBorder(pg, shared, objRect);
                        }

                        // Effects run in a fixed order: SoftEdge modifies the bitmap in place,
                        // then Blur, Glow, OuterShadow and Reflection each may return a
                        // replacement bitmap and enlarge tmpRectPx through ref, so each later step
                        // sees the grown area. Reflection is also given the original top and
                        // bottom of the object bounds.
                        var softEdge = ((SharedObject)shared).Placement.SoftEdge;
                        if (softEdge != null)
                        {
                            ApplyGlowEffect(tmpBmp, softEdge, scale);
                        }
                        var tmpRectPx = tmpRect;

                        var blurEffect = ((SharedObject)shared).Placement.Blur;
                        if (blurEffect != null)
                        {
                            tmpBmp = ApplySoftEdge(tmpBmp, blurEffect, ref tmpRectPx, scale, resolution);
                        }

                        var glow = ((SharedObject)shared).Placement.Glow;
                        if (glow != null)
                        {
                            tmpBmp = ApplyGlowShadow(tmpBmp, glow, ref tmpRectPx, scale, resolution);
                        }

                        var outerShadow = ((SharedObject)shared).Placement.OuterShadow;
                        if (outerShadow != null)
                        {
                            tmpBmp = ApplyReflection(tmpBmp, outerShadow, tmpG, ref tmpRectPx, matS, scale, resolution);
                        }

                        var reflectionEffect = ((SharedObject)shared).Placement.Reflection;
                        if (reflectionEffect != null)
                        {
                            tmpBmp = ApplyGradientFade(tmpBmp, reflectionEffect, tmpRect.Y, tmpRect.Bottom, ref tmpRectPx, scale, resolution);
                        }
                        // The final bitmap is drawn at the possibly enlarged pixel rectangle. If
                        // the surface still needs the image after this call, the bitmap is handed
                        // to the page layout for later disposal; otherwise it is freed at once.
                        DrawBitmapScaled(tmpBmp, destG, tmpRectPx.X, tmpRectPx.Y, tmpRectPx.Width, tmpRectPx.Height, resolution);
                        if (!destG.ImageCanBeDisposedAfterDrawing)
                            Page?.WordLayout.AddDisposable(tmpBmp);
                        else
                            tmpBmp.Dispose();
                    }
                    tmpG.Dispose();
                }
            }
            finally
            {
                // Runs even on exceptions. A newly parsed document is cached on the shared picture
                // and owned by the page layout; without a page it is disposed only when the
                // surface allows it. The caller's transform is always restored here.
                if (!reload)
                {
                    // キャッシュ無になっていないかもしれないが、ページが作られていない時は破棄する
                    if (Page != null)
                    {
                        shared.Placement = doc;
                        Page.WordLayout.AddDisposable(doc);
                    }
                    else if (destG.ImageCanBeDisposedAfterDrawing)
                        doc.Dispose();
                }
                destG.Transform = oldMatrix;
            }
            return true;
        }

        /// <summary>
        /// Follows the same structure as DrawSvg, with a raster bitmap cached in shared.Bitmap.
        /// Cropping and flipping are applied to the pixels only when the bitmap was freshly loaded
        /// (reload false), because the bitmap that gets cached is the already cropped and flipped
        /// one.
        /// </summary>
        private bool DrawImage(GcGraphics destG, SharedPicture shared, RectangleF objRect)
        {
            var bitmap = shared.Bitmap;
            bool reload = true;
            if (bitmap == null || bitmap.IsDisposed)
            {
                try
                {
                    bitmap = null;
                    if (shared.ImageData != null)
                    {
                        bitmap = new GcBitmap();
                        bitmap.Load(shared.ImageData);
                        reload = false;
                    }
                    else if (!string.IsNullOrWhiteSpace(shared.ImageFilePath) && File.Exists(shared.ImageFilePath))
                    {
                        bitmap = new GcBitmap();
                        bitmap.Load(shared.ImageFilePath);
                        reload = false;
                    }
                }
                catch (Exception)
                {
                    // そのまま処理を
                    bitmap?.Dispose();
                    bitmap = null;
                }
                if (bitmap == null)
                    return false;
            }

            // Positive crop fractions remove pixels, and each is rounded to the nearest pixel. For
            // example, w = 200, LeftCrop = 0.1 and RightCrop = 0.25 give left = 20 and right = 50,
            // so newRect becomes X = 20, Width = 130. Negative fractions add empty padding instead
            // and are handled below.
            if (shared.HasCrop)
            {
                var w = bitmap.PixelWidth;
                var h = bitmap.PixelHeight;
                var left = shared.LeftCrop >= 0 ? (int)(shared.LeftCrop * w + 0.5f) : 0;
                var right = shared.RightCrop >= 0 ? (int)(shared.RightCrop * w + 0.5f) : 0;
                var top = shared.TopCrop >= 0 ? (int)(shared.TopCrop * h + 0.5f) : 0;
                var bottom = shared.BottomCrop >= 0 ? (int)(shared.BottomCrop * h + 0.5f) : 0;
                // When the crops leave no pixels on either axis, the bitmap is released and the
                // shared cache cleared. The method returns true, so the fallback placeholder is
                // not shown for a fully cropped picture.
                if (left + right >= w || top + bottom >= h)
                {
                    // 見えない
                    bitmap.Dispose();
                    shared.Bitmap = null;
                    return true;
                }
                var newRect = new Rectangle(0, 0, w, h);
                var usedCrop = false;
                if (left > 0)
                {
                    newRect.X += left;
                    newRect.Width -= left;
                    usedCrop = true;
                }
                if (top > 0)
                {
                    newRect.Y += top;
                    newRect.Height -= top;
                    usedCrop = true;
                }
                if (right > 0)
                {
                    newRect.Width -= right;
                    usedCrop = true;
                }
                if (bottom > 0)
                {
                    newRect.Height -= bottom;
                    usedCrop = true;
                }
                if (usedCrop && !reload)
                {
                    // 切り出し処理
                    var newBmp = bitmap.Clip(newRect);
                    bitmap.Dispose();
                    bitmap = newBmp;
                }
                // Negative crops shrink and shift the drawing rectangle rather than the bitmap.
                // For example, LeftCrop = -0.25 with w = 200 and no other crop gives paraWidth =
                // 0.25 * 200 + 200 = 250, objRect.X = Width * 0.2 and objRect.Width scaled by 200
                // / 250 = 0.8. The image then fills the right 80% of the frame.
                var oriParaX = 0f;
                if (shared.LeftCrop < 0)
                    oriParaX -= shared.LeftCrop;
                if (shared.RightCrop < 0)
                    oriParaX -= shared.RightCrop;
                if (oriParaX > 0)
                {
                    var paraWidth = oriParaX * w + newRect.Width;
                    if (shared.LeftCrop < 0)
                        objRect.X = objRect.Width * -shared.LeftCrop * w / paraWidth;
                    objRect.Width *= newRect.Width / paraWidth;
                }
                var oriParaY = 0f;
                if (shared.TopCrop < 0)
                    oriParaY -= shared.TopCrop;
                if (shared.BottomCrop < 0)
                    oriParaY -= shared.BottomCrop;
                if (oriParaY > 0)
                {
                    var paraHeight = oriParaY * h + newRect.Height;
                    if (shared.TopCrop < 0)
                        objRect.Y = objRect.Height * -shared.TopCrop * h / paraHeight;
                    objRect.Height *= newRect.Height / paraHeight;
                }
            }
            if (!reload)
            {
                // Flips are baked into the pixels here, so this path adds no flip matrix to the
                // transform, unlike the SVG path. Flipping both ways is done as a single
                // 180-degree rotation.
                if (shared.HorizontalFlip || shared.VerticalFlip)
                {
                    FlipRotateAction action;
                    if (!shared.VerticalFlip)
                        action = FlipRotateAction.FlipHorizontal;
                    else if (!shared.HorizontalFlip)
                        action = FlipRotateAction.FlipVertical;
                    else
                        action = FlipRotateAction.Rotate180;
                    var newBmp = bitmap.FlipRotate(action);
                    bitmap.Dispose();
                    bitmap = newBmp;
                }
            }

            var oldMatrix = destG.Transform;
            // Without the flip matrices, the transform is just the effect transform followed by
            // the caller's transform. matS is the inverse of the caller's transform, as in
            // DrawSvg.
            var matT = ComputeEffectTransform(shared) * oldMatrix;
            var matS = InvertMatrix(oldMatrix);
            try
            {
                // When no effect settings are present, the image is drawn stretched to objRect at
                // the shared opacity. A GeometryRecorder destination records only a red footprint
                // rectangle instead.
                if (((SharedObject)shared).Placement == null)
                {
                    destG.Transform = matT;
                    DrawBlurShadowForObject(destG, shared, objRect);
                    var dest = destG as GeometryRecorder;
                    if (dest != null)
                        dest.FillRectangle(objRect, Color.Red);
                    else
                        destG.DrawImage(bitmap, objRect, null, align: ImageAlign.StretchImage, opacity: shared.Opacity);
                    DrawFilterBorder(destG, shared, objRect);
                }
                else
                {
                    var scaleX = (float)Math.Sqrt(matS.M11 * matS.M22); // 横、縦比が極端に違うときは値がおかしくなる
                    var resolution = destG.SurfaceResolution ?? 384;
                    var scale = scaleX * resolution / 96;
                    // Measures the object and its border in pixel space so the temporary bitmap
                    // covers everything that will be drawn.
                    var tmpG = new GeometryRecorder(matS, resolution) { Transform = matT };
                    tmpG.FillRectangle(objRect, Color.Red);
                    DrawFilterBorder(tmpG, shared, objRect);
                    tmpG.ComputeBounds();
                    var tmpRect = tmpG.GetPixelBounds();
                    if (tmpRect.Width > 0 && tmpRect.Height > 0)
                    {
                        var tmpBmp = new GcBitmap(tmpRect.Width, tmpRect.Height, false, resolution, resolution, false);
                        tmpBmp.Clear(0xFFFFFF);
                        using (var pg = tmpBmp.GetGraphics(-tmpRect.X, -tmpRect.Y))
                        {
                            pg.Transform = matT;
                            DrawBlurShadowForObject(pg, shared, objRect);
                            pg.DrawImage(bitmap, objRect, null, align: ImageAlign.StretchImage, opacity: shared.Opacity);
                            // The overlay fill and blend mode are swapped in temporarily and then
                            // restored, because ShapeLeft is shared state read by later draws.
                            var filter = ((SharedObject)shared).Placement.FillOverlay;
                            if (filter != null)
                            {
                                var oldFill = shared.ShapeLeft;
                                var oldBlendMode = pg.BlendMode;
                                shared.ShapeLeft = filter.Fill;
                                pg.BlendMode = filter.BlendMode;
                                DrawBlurShadowForObject(pg, shared, objRect);
                                shared.ShapeLeft = oldFill;
                                pg.BlendMode = oldBlendMode;
                            }
                            var innerShadow = ((SharedObject)shared).Placement.InnerShadow;
                            if (innerShadow != null)
                            {
                                int left, top;
                                // The shadow callback repeats the fill and the stretched image
                                // draw with the same transform, so the inner shadow follows the
                                // drawn content.
                                using (var tmpBitmap = CreateShadowBitmap(innerShadow, (i) =>
                                {
                                    i.Transform = matT;
                                    DrawBlurShadowForObject(i, shared, objRect);
                                    i.DrawImage(bitmap, objRect, null, align: ImageAlign.StretchImage, opacity: shared.Opacity);
                                }, tmpRect, out left, out top, scale, resolution))
                                {
                                    tmpBmp.AlphaBlend(tmpBitmap, left, top);
                                }
                            }
                            DrawFilterBorder(pg, shared, objRect);
                        }

                        // The effect chain matches DrawSvg: SoftEdge, Blur, Glow, OuterShadow,
                        // then Reflection, with tmpRectPx growing through the ref parameters.
                        var softEdge = ((SharedObject)shared).Placement.SoftEdge;
                        if (softEdge != null)
                        {
                            ApplyGlowEffect(tmpBmp, softEdge, scale);
                        }
                        var tmpRectPx = tmpRect;

                        var blurEffect = ((SharedObject)shared).Placement.Blur;
                        if (blurEffect != null)
                        {
                            tmpBmp = ApplySoftEdge(tmpBmp, blurEffect, ref tmpRectPx, scale, resolution);
                        }

                        var glow = ((SharedObject)shared).Placement.Glow;
                        if (glow != null)
                        {
                            tmpBmp = ApplyGlowShadow(tmpBmp, glow, ref tmpRectPx, scale, resolution);
                        }

                        var outerShadow = ((SharedObject)shared).Placement.OuterShadow;
                        if (outerShadow != null)
                        {
                            tmpBmp = ApplyReflection(tmpBmp, outerShadow, tmpG, ref tmpRectPx, matS, scale, resolution);
                        }

                        var reflectionEffect = ((SharedObject)shared).Placement.Reflection;
                        if (reflectionEffect != null)
                        {
                            tmpBmp = ApplyGradientFade(tmpBmp, reflectionEffect, tmpRect.Y, tmpRect.Bottom, ref tmpRectPx, scale, resolution);
                        }
                        DrawBitmapScaled(tmpBmp, destG, tmpRectPx.X, tmpRectPx.Y, tmpRectPx.Width, tmpRectPx.Height, resolution);
                        if (!destG.ImageCanBeDisposedAfterDrawing)
                            Page?.WordLayout.AddDisposable(tmpBmp);
                        else
                            tmpBmp.Dispose();
                    }
                    tmpG.Dispose();
                }
            }
            finally
            {
                // A newly loaded and processed bitmap is cached and owned by the page layout. When
                // there is no page, it is disposed only if the surface allows it. The transform is
                // restored even if drawing throws.
                if (!reload)
                {
                    // キャッシュ無になっていないかもしれないが、ページが作られていない時は破棄する
                    if (Page != null)
                    {
                        shared.Bitmap = bitmap;
                        Page.WordLayout.AddDisposable(bitmap);
                    }
                    else if (destG.ImageCanBeDisposedAfterDrawing)
                        bitmap.Dispose();
                }
                destG.Transform = oldMatrix;
            }
            return true;
        }

        /// <summary>
        /// Marks an unloadable picture with a red rectangle crossed by both diagonals, inside the
        /// same effect transform. A recorder receives a yellow footprint rectangle instead. The
        /// Outline3 border is drawn in either case, and the caller's transform is restored.
        /// </summary>
        void DrawFallback(GcGraphics g, SharedPicture shared, RectangleF objRect)
        {
            var oldMatrix = g.Transform;
            var matT = ComputeEffectTransform(shared);
            g.Transform = matT * oldMatrix;

            var dest = g as GeometryRecorder;
            if (dest != null)
                dest.FillRectangle(objRect, Color.Yellow);
            else
            {
                DrawBlurShadowForObject(g, shared, objRect);
                var pen = new Pen(Color.Red);
                g.DrawRectangle(objRect, pen);

                var left = objRect.X;
                var top = objRect.Y;
                var right = objRect.Width + left;
                var bottom = objRect.Height + top;
                g.DrawLine(new PointF(left, top), new PointF(right, bottom), pen);
                g.DrawLine(new PointF(left, bottom), new PointF(right, top), pen);
            }
            DrawFilterBorder(g, shared, objRect);
            g.Transform = oldMatrix;
        }

        /// <summary>
        /// Paints the ShapeLeft fill across the object rectangle, but only when it has opacity. A
        /// recorder gets only a yellow footprint, so it measures the area without running the
        /// painter.
        /// </summary>
        private void DrawBlurShadowForObject(GcGraphics destG, SharedPicture shared, RectangleF objRect)
        {
            var blurShadow = shared.ShapeLeft;
            if (blurShadow != null && blurShadow.HasOpacity)
            {
                var dest = destG as GeometryRecorder;
                if (dest != null)
                    dest.FillRectangle(objRect, Color.Yellow);
                else
                {
                    // The painter needs a path, so a closed rectangle path is built for objRect
                    // and disposed after painting.
                    var path = destG.CreatePath();
                    path.AddRect(objRect, FigureEnd.Closed);
                    path.Close();
                    blurShadow.Paint(destG, path, objRect, this, ColorTint.RectObject);
                    path.Dispose();
                }
            }
        }

        /// <summary>
        /// Strokes the Outline3 border with round joins when a border is present. The rectangle is
        /// inflated by half the pen width because a stroke is centred on its path, so the whole
        /// stroke sits outside the picture. For example, width 4 turns a 100 x 50 rect at (0, 0)
        /// into 104 x 54 at (-2, -2).
        /// </summary>
        private void DrawFilterBorder(GcGraphics destG, SharedPicture shared, RectangleF objRect)
        {
            var border = shared.Outline3;
            if (border != null)
            {
                var outset = border.Width * 0.5f;
                // objRect is passed by value, so inflating it here does not change the caller's
                // rectangle.
                objRect.Inflate(outset, outset);

                var path = destG.CreatePath();
                path.AddRect(objRect, FigureEnd.Closed);
                path.Close();
                var pen = border.CreatePen();
                pen.LineJoin = PenLineJoin.Round;
                destG.DrawPath(path, pen);
                path.Dispose();
            }
        }
        #endregion methods
    }
}
