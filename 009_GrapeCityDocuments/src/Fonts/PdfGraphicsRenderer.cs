/*
 * Renders PDF page content onto a GcGraphics surface by overriding the painting, clipping, image,
 * shading, form and soft-mask hooks of ContentProcessor. Most drawing hooks multiply the state's
 * CTM by the surface's current matrix, set that device matrix around the draw call, then put the
 * saved matrix back. Clips are mirrored in clipStack, whose entries must pair one-to-one with
 * pushes on CurrentGraphics. Glyphs drawn in a clipping text mode collect in pendingTextClips
 * until FlushPendingClip turns them into one clip. Forms, transparency groups, soft masks, Type 3
 * glyphs and tiling patterns swap Content, Resources, CurrentGraphics, PixelBounds and state, and
 * restore them in finally blocks. RenderContent is the entry point and may first redirect the
 * whole page into an isolated group.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Graphics;
using GrapeCity.Documents.Pdf.Graphics.Images;
using GrapeCity.Documents.Pdf.Layers;
using GrapeCity.Documents.Pdf.Log;
using GrapeCity.Documents.Pdf.Renderer;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;
using GrapeCity.Documents.Svg;
using PointF = System.Drawing.PointF;
using RectangleF = System.Drawing.RectangleF;

namespace GrapeCity.Documents.Fonts
{
    /// <summary>
    /// Content processor whose drawing hooks paint onto CurrentGraphics, which is RootGraphics
    /// unless a group, mask or tile surface is temporarily active.
    /// </summary>
    internal class PdfGraphicsRenderer : ContentProcessor
    {
        /// <summary>
        /// Surface supplied by the caller; it receives BeginBlockOperation and EndBlockOperation,
        /// and the final composite when RenderContent renders the page through a group.
        /// </summary>
        public readonly GrapeCity.Documents.Drawing.GcGraphics RootGraphics;
        /// <summary>
        /// When non-null, images that have a cache key come from this cache instead of being
        /// decoded on each draw, and ownsBitmap stays false so PaintImage never disposes them.
        /// </summary>
        public readonly GrapeCity.Documents.Pdf.RenderingCache ResourceCache;
        /// <summary>
        /// When true, RenderContent skips TransparencyResolver and uses TransparencyFeatures.None,
        /// so no page-level group is created.
        /// </summary>
        public readonly bool IsTransparencyDisabled;
        /// <summary>
        /// Page area in device units; RenderContent rounds it outward into PixelBounds with
        /// ToPixelRect.
        /// </summary>
        protected RectangleF ClipArea;
        /// <summary>
        /// Integer pixel rectangle of the surface being drawn; it is replaced by an origin-based
        /// rectangle while drawing into a group or tile and restored afterwards, and it limits
        /// group bounds and tile sizes.
        /// </summary>
        protected System.Drawing.Rectangle PixelBounds;
        /// <summary>
        /// Device matrix of the first glyph in the current pending text clip batch; later glyphs
        /// are moved into this glyph's space so FlushPendingClip can build the whole batch under
        /// one matrix.
        /// </summary>
        private Matrix3x2 textClipMatrix;
        /// <summary>
        /// Surface that drawing hooks target; swapped to group or tile graphics and restored by the
        /// methods that swap it.
        /// </summary>
        public GrapeCity.Documents.Drawing.GcGraphics CurrentGraphics;
        /// <summary>
        /// Same value that ComputeTileSize uses literally as the smallest allowed cap on a tile
        /// side.
        /// </summary>
        private const int MaxTileSize = 3000;

        /// <summary>
        /// Smallest stroke width, in device pixels, that PaintPath lets a solid stroke have; the
        /// same value appears there as a literal.
        /// </summary>
        public const float MinLineWidth = 0.4f;

        /// <summary>
        /// One entry per clip pushed onto CurrentGraphics, in push order; PopClip removes the last
        /// entry and pops its region, and GetClipBounds intersects the entries' bounds.
        /// </summary>
        private readonly List<ClipEntry> clipStack = new List<ClipEntry>();
        /// <summary>
        /// Glyph outlines recorded in a clipping text mode, waiting for FlushPendingClip to combine
        /// them into one clip region.
        /// </summary>
        private readonly List<RecordingPath> pendingTextClips = new List<RecordingPath>();

        /// <summary>
        /// Stores the surfaces and options; PixelBounds stays unset until RenderContent computes it
        /// from clipArea.
        /// </summary>
        public PdfGraphicsRenderer(ContentSource content, Matrix3x2 matrix, PageResources resources, GrapeCity.Documents.Drawing.GcGraphics graphics, GrapeCity.Documents.Pdf.RenderingCache cache, RenderOptions options, RectangleF clipArea, bool disableTransparency, ViewState viewState) : base(content, matrix, resources, options, viewState)
        {
            this.RootGraphics = graphics;
            this.CurrentGraphics = graphics;
            this.ResourceCache = cache;
            this.IsTransparencyDisabled = disableTransparency;
            this.ClipArea = clipArea;
        }

        /// <summary>
        /// Rounds rect outward to whole pixels so the result covers it: X=10.3, Width=5.4 gives
        /// Right 15.7, pixel X 10, Width ceil(15.7)-10 = 6, and offset X 0.3.
        /// </summary>
        private static void ToPixelRect(RectangleF rect, out System.Drawing.Rectangle pixelRect, out PointF offset)
        {
            pixelRect = new System.Drawing.Rectangle();
            pixelRect.X = (int)Math.Floor(rect.X);
            pixelRect.Y = (int)Math.Floor(rect.Y);
            pixelRect.Width = (int)Math.Ceiling(rect.Right) - pixelRect.X;
            pixelRect.Height = (int)Math.Ceiling(rect.Bottom) - pixelRect.Y;
            offset = new PointF();
            offset.X = rect.X - pixelRect.X;
            offset.Y = rect.Y - pixelRect.Y;
        }

        /// <summary>
        /// Converts the PathBuilder subpaths into an IPath on graphics, in the same user-space
        /// coordinates; the caller sets the device matrix and owns the result. NonZero maps to
        /// Nonzero, and any other rule maps to EvenOdd. Commands other than LineCommand and
        /// CurveCommand add nothing.
        /// </summary>
        private GrapeCity.Documents.Drawing.IPath BuildPath(GrapeCity.Documents.Drawing.GcGraphics graphics, PathBuilder source, PaintMode fillRule)
        {
            GrapeCity.Documents.Drawing.IPath path = GrapeCity.Documents.Pdf.GcGraphicsExt.CreatePathEx(graphics);
            path.SetFillMode(fillRule == PaintMode.NonZero ? GrapeCity.Documents.Drawing.FillMode.Nonzero : GrapeCity.Documents.Drawing.FillMode.EvenOdd);
            foreach (SubPath subPath in source.SubPaths)
            {
                path.BeginFigure(new PointF(subPath.StartX, subPath.StartY));
                foreach (PathCommand command in subPath.Commands)
                {
                    if (command is LineCommand line)
                    {
                        path.AddLine(new PointF(line.X, line.Y));
                    }
                    else
                    {
                        if (command is CurveCommand curve)
                        {
                            path.AddBezier(new PointF(curve.X1, curve.Y1), new PointF(curve.X2, curve.Y2), new PointF(curve.X3, curve.Y3));
                        }
                    }
                }
                // A closed subpath ends with FigureEnd.Closed, so a stroke joins its last point
                // back to the start.
                path.EndFigure(subPath.Closed ? GrapeCity.Documents.Drawing.FigureEnd.Closed : GrapeCity.Documents.Drawing.FigureEnd.Open);
            }
            path.Close();
            return path;
        }

        /// <summary>
        /// Replays every recorded glyph figure into one new path, pushes it as a single clip under
        /// textClipMatrix, counts it in State.ClipCount and empties the batch; it does nothing when
        /// no glyph was recorded.
        /// </summary>
        protected override void FlushPendingClip()
        {
            if (this.pendingTextClips.Count > 0)
            {
                GrapeCity.Documents.Drawing.IPath path = this.CurrentGraphics.CreatePath();
                foreach (RecordingPath recorded in this.pendingTextClips)
                {
                    foreach (RecordingPath.PathFigure figure in recorded)
                    {
                        path.BeginFigure(figure.StartPoint);
                        foreach (RecordingPath.PathSegment segment in figure)
                        {
                            segment.DrawTo(path);
                        }
                        path.EndFigure(figure.Ending);
                    }
                }
                // The fill mode of the first recorded glyph applies to the whole combined path.
                path.SetFillMode(this.pendingTextClips[0].FillRule);
                path.Close();
                // The recorded figures are in the first glyph's space (see DrawGlyph), so the clip
                // region must be created under textClipMatrix; the surface matrix is restored once
                // the clip is pushed.
                Matrix3x2 savedMatrix = this.CurrentGraphics.GetMatrix();
                this.CurrentGraphics.SetMatrix(this.textClipMatrix);
                GrapeCity.Documents.Drawing.IClipRegion region = this.CurrentGraphics.CreateClipRegion(path);
                // Bounds taken under textClipMatrix are in device space, matching the other
                // entries that GetClipBounds intersects.
                this.clipStack.Add(new ClipEntry(region, path, path.GetBounds(this.textClipMatrix)));
                this.CurrentGraphics.PushClip(region);
                this.CurrentGraphics.SetMatrix(savedMatrix);
                this.State.ClipCount++;
                this.pendingTextClips.Clear();
            }
        }

        /// <summary>
        /// Passes the text array, with this renderer, to the current font's ApplyTextArray; nothing
        /// happens when CanPaint is false or no font is set.
        /// </summary>
        protected override void ApplyDashPattern(PdfArray textArray)
        {
            if (this.CanPaint() && this.State.Font != null)
            {
                this.State.Font.ApplyTextArray(this, textArray);
            }
        }

        /// <summary>
        /// Finds the named pattern in Resources and lets its instance paint path. Shading paints
        /// pass no color, and tile paints pass their UnderlyingColor. Any other paint type, a
        /// missing Resources object or an unknown pattern name paints nothing.
        /// </summary>
        protected void PaintPatternFill(GrapeCity.Documents.Drawing.IPath path, ColorSpace2.PatternPaint paint)
        {
            PatternColorSpace.ShadingPaint shadingPaint = paint as PatternColorSpace.ShadingPaint;
            if (shadingPaint == null)
            {
                PdfArrayWrapper.TilePaint tilePaint = paint as PdfArrayWrapper.TilePaint;
                if (tilePaint == null)
                {
                    return;
                }
                ExtGStateResource tilePattern = this.Resources?.GetPattern(tilePaint.PatternName);
                if (tilePattern != null)
                {
                    tilePattern.GetInstance(this.Document)?.Paint(this, path, tilePaint.UnderlyingColor);
                }
            }
            else
            {
                ExtGStateResource shadingPattern = this.Resources?.GetPattern(shadingPaint.PatternName);
                if (shadingPattern != null)
                {
                    shadingPattern.GetInstance(this.Document)?.Paint(this, path, null);
                }
            }
        }

        protected void PaintPatternStroke(GrapeCity.Documents.Drawing.IPath path, ColorSpace2.PatternPaint paint)
        {
        }

        /// <summary>
        /// Builds the current path once and uses it for both the fill and the stroke; a null
        /// fillRule means stroke only, and the path is then built with NonZero. Solid colors are
        /// drawn under the device matrix, and patterns go through PaintPatternFill and
        /// PaintPatternStroke.
        /// </summary>
        protected override void PaintPath(bool stroke, PaintMode? fillRule)
        {
            if (!this.CanPaint())
            {
                return;
            }
            // Records whether the device matrix is already set, so the stroke branch does not set
            // it twice and can undo it before painting a pattern stroke.
            bool transformSet = false;
            Matrix3x2 savedMatrix = this.CurrentGraphics.GetMatrix();
            using (GrapeCity.Documents.Drawing.IPath path = this.BuildPath(this.CurrentGraphics, this.CurrentPath, fillRule.HasValue ? fillRule.Value : PaintMode.NonZero))
            {
                // With System.Numerics row vectors, Multiply(a, b) applies a first, so user-space
                // points go through the CTM and then through the surface's own matrix.
                Matrix3x2 deviceMatrix = Matrix3x2.Multiply(this.State.Ctm, savedMatrix);
                if (fillRule.HasValue)
                {
                    System.Drawing.Color fillColor;
                    if (this.State.TryGetFillColor(out fillColor))
                    {
                        this.CurrentGraphics.SetMatrix(deviceMatrix);
                        transformSet = true;
                        this.CurrentGraphics.FillPath(path, fillColor);
                    }
                    else
                    {
                        // Pattern fills get the untransformed path with the surface matrix
                        // unchanged; the pattern code reads State.Ctm itself.
                        this.PaintPatternFill(path, this.State.FillPaint);
                    }
                }
                if (stroke)
                {
                    System.Drawing.Color strokeColor;
                    if (this.State.TryGetStrokeColor(out strokeColor))
                    {
                        if (!transformSet)
                        {
                            this.CurrentGraphics.SetMatrix(deviceMatrix);
                        }
                        float lineWidth = this.State.LineWidth;
                        // The width is raised only when the surface lacks DrawPathNoTransform and
                        // the device matrix can be decomposed into scales.
                        if (!this.CurrentGraphics.Features.HasFlag(GrapeCity.Documents.Drawing.GcGraphicsFeatures.DrawPathNoTransform) &&
                            GrapeCity.Documents.Drawing.DMatrix.TryCreate(deviceMatrix, out GrapeCity.Documents.Drawing.DMatrix decomposed))
                        {
                            // Ratio of SurfaceResolution to Resolution; it is 1 when the surface
                            // reports no separate resolution.
                            float resolutionScale = this.CurrentGraphics.SurfaceResolution.GetValueOrDefault(this.CurrentGraphics.Resolution) / this.CurrentGraphics.Resolution;
                            float scale = Math.Min(Math.Abs(decomposed.ScaleX), Math.Abs(decomposed.ScaleY)) * resolutionScale;
                            // Uses the smaller axis scale. Example: LineWidth 0.1 at scale 2 gives
                            // 0.2 device pixels, which is below 0.4, so the width becomes 0.4 / 2
                            // = 0.2 user units; a zero-width line gets the same treatment.
                            if (lineWidth * scale < 0.4f)
                            {
                                lineWidth = 0.4f / scale;
                            }
                        }
                        this.CurrentGraphics.DrawPath(path, this.CreatePen(strokeColor, lineWidth));
                    }
                    else
                    {
                        // Pattern strokes must see the surface matrix as it was, not the device
                        // matrix set for the fill.
                        if (transformSet)
                        {
                            this.CurrentGraphics.SetMatrix(savedMatrix);
                        }
                        this.PaintPatternStroke(path, this.State.StrokePaint);
                    }
                }
            }
            // Restores the surface matrix after painting, whichever branches ran.
            this.CurrentGraphics.SetMatrix(savedMatrix);
        }

        /// <summary>
        /// Creates the clip region under the device matrix from the user-space path. The path and
        /// region pass to a ClipEntry, which PopClip disposes.
        /// </summary>
        protected override void ClipToPath(PathBuilder source, PaintMode fillRule)
        {
            Matrix3x2 savedMatrix = this.CurrentGraphics.GetMatrix();
            Matrix3x2 deviceMatrix = Matrix3x2.Multiply(base.CurrentState.Ctm, savedMatrix);
            this.CurrentGraphics.SetMatrix(deviceMatrix);
            GrapeCity.Documents.Drawing.IPath path = this.BuildPath(this.CurrentGraphics, source, fillRule);
            GrapeCity.Documents.Drawing.IClipRegion region = this.CurrentGraphics.CreateClipRegion(path);
            this.clipStack.Add(new ClipEntry(region, path, path.GetBounds(deviceMatrix)));
            this.CurrentGraphics.PushClip(region);
            this.CurrentGraphics.SetMatrix(savedMatrix);
        }

        /// <summary>
        /// Pushes a clip from a glyph-space path. Setting M22 to -1 negates y before the text
        /// rendering matrix applies, the same flip DrawGlyph uses for glyph outlines. The clip is
        /// counted in State.ClipCount.
        /// </summary>
        protected void ClipToFlippedPath(GrapeCity.Documents.Drawing.IPath path)
        {
            Matrix3x2 savedMatrix = this.CurrentGraphics.GetMatrix();
            Matrix3x2 clipMatrix = Matrix3x2.Multiply(this.GetTextRenderingMatrix(), savedMatrix);
            Matrix3x2 flip = Matrix3x2.Identity;
            flip.M22 = -1f;
            clipMatrix = Matrix3x2.Multiply(flip, clipMatrix);
            this.CurrentGraphics.SetMatrix(clipMatrix);
            GrapeCity.Documents.Drawing.IClipRegion region = this.CurrentGraphics.CreateClipRegion(path);
            this.clipStack.Add(new ClipEntry(region, path, path.GetBounds(clipMatrix)));
            this.CurrentGraphics.PushClip(region);
            this.CurrentGraphics.SetMatrix(savedMatrix);
            this.State.ClipCount++;
        }

        /// <summary>
        /// Pushes a rectangular clip in user space. No path is kept, and the bounds are the
        /// bounding box of the rectangle after the device transform.
        /// </summary>
        protected void ClipToRectangle(RectangleF rect)
        {
            Matrix3x2 savedMatrix = this.CurrentGraphics.GetMatrix();
            Matrix3x2 deviceMatrix = Matrix3x2.Multiply(base.CurrentState.Ctm, savedMatrix);
            this.CurrentGraphics.SetMatrix(deviceMatrix);
            GrapeCity.Documents.Drawing.IClipRegion region = this.CurrentGraphics.CreateClipRegion(rect);
            this.clipStack.Add(new ClipEntry(region, null, deviceMatrix.Transform(rect).ToRect()));
            this.CurrentGraphics.PushClip(region);
            this.CurrentGraphics.SetMatrix(savedMatrix);
        }

        /// <summary>
        /// Pops the newest clip from both the surface and clipStack, then disposes its region and
        /// path; the stack must not be empty, or indexing at -1 throws.
        /// </summary>
        protected override void PopClip()
        {
            ClipEntry entry = this.clipStack[this.clipStack.Count - 1];
            this.clipStack.RemoveAt(this.clipStack.Count - 1);
            this.CurrentGraphics.PopClip(entry.Region);
            entry.Dispose();
        }

        /// <summary>
        /// Lets the shading paint itself with no path and no color, so it covers whatever clip is
        /// active; name is not used.
        /// </summary>
        protected override void PaintShading(PdfName name, PdfShading shading)
        {
            if (shading != null)
            {
                shading.GetShading(this.Document).Paint(this, null, null);
            }
        }

        /// <summary>
        /// Obtains a bitmap from the cache or by decoding, draws it stretched over the unit square
        /// under ImageMatrix, the CTM and the surface matrix, and uses FillAlpha as its opacity.
        /// </summary>
        protected override void PaintImage(PdfName name, PdfImageBase image)
        {
            if (!this.CanPaint())
            {
                return;
            }
            GrapeCity.Documents.Imaging.GcBitmap bitmap = null;
            bool ownsBitmap = false;
            bool svgOwnsImage = false;
            object cacheKey = image.GetCacheKey();
            // The current fill color, or black when the fill is a pattern, goes to the decoder
            // with the image.
            if (!this.State.TryGetFillColor(out System.Drawing.Color color))
            { color = System.Drawing.Color.Black; }
            // Cached bitmaps belong to the cache; ownsBitmap stays false for them.
            if (this.ResourceCache != null && cacheKey != null)
            {
                bitmap = this.ResourceCache.GetImage(image, cacheKey, color, this.Options == RenderOptions.Strict);
            }
            else
            {
                // Under RenderOptions.Strict a decode failure is rethrown; otherwise the bitmap is
                // null and nothing is drawn.
                bitmap = DecodeImage(image, color, this.Options == RenderOptions.Strict, out ownsBitmap);

                // Only a freshly decoded bitmap drawn on an SVG surface is handed over, by setting
                // OwnImages around the single DrawImage call.
                if (ownsBitmap && this.CurrentGraphics is GcSvgGraphics)
                {
                    svgOwnsImage = true;
                }
            }
            if (bitmap != null)
            {
                Matrix3x2 savedMatrix = this.CurrentGraphics.GetMatrix();
                Matrix3x2 imageMatrix = Matrix3x2.Multiply(base.CurrentState.Ctm, savedMatrix);
                // ImageMatrix is applied before the CTM, mapping the unit square that DrawImage
                // fills into user space.
                imageMatrix = Matrix3x2.Multiply(ContentProcessor.ImageMatrix, imageMatrix);
                this.CurrentGraphics.SetMatrix(imageMatrix);
                if (svgOwnsImage)
                {
                    ((GcSvgGraphics)this.CurrentGraphics).OwnImages = true;
                }
                this.CurrentGraphics.DrawImage(bitmap, new RectangleF(0f, 0f, 1f, 1f), null, GrapeCity.Documents.Drawing.ImageAlign.StretchImage, this.State.FillAlpha);
                if (svgOwnsImage)
                {
                    ((GcSvgGraphics)this.CurrentGraphics).OwnImages = false;
                }
                // A bitmap decoded here is disposed only when the surface says it may be disposed
                // right after drawing.
                if (this.CurrentGraphics.ImageCanBeDisposedAfterDrawing && ownsBitmap)
                {
                    bitmap.Dispose();
                }
                this.CurrentGraphics.SetMatrix(savedMatrix);
            }
        }

        /// <summary>
        /// Renders a form into a new group surface sized to the form's BBox in device pixels,
        /// clipped to PixelBounds. If that intersection is empty, group stays null and nothing is
        /// drawn. Otherwise the caller must composite and dispose group, which is placed at
        /// groupBounds.
        /// </summary>
        private void RenderTransparencyGroup(FormXObject form, bool isolated, bool knockout, bool forMask, out GrapeCity.Documents.Drawing.IGcTransparencyGroup group, out System.Drawing.Rectangle groupBounds)
        {

            GrapeCity.Documents.Drawing.GcGraphics savedGraphics = this.CurrentGraphics;
            SoftMaskResult savedSoftMask = this.State.ActiveSoftMask;
            System.Drawing.Rectangle savedPixelBounds = PixelBounds;
            group = null;
            groupBounds = System.Drawing.Rectangle.Empty;
            try
            {
                Matrix3x2 groupMatrix = CurrentGraphics.GetMatrix();
                // The form BBox goes through the CTM and the surface matrix, and its bounding box
                // in device units is taken.
                RectangleF formBounds = Matrix3x2.Multiply(this.State.Ctm, groupMatrix).Transform(form.Bounds).ToRect();
                ToPixelRect(formBounds, out groupBounds, out PointF offset);
                // Clamps the group to the current surface. Example: a form at (-20,-20) sized
                // 100x100 over PixelBounds (0,0,50,50) gives a group of (0,0,50,50).
                int left = Math.Max(groupBounds.Left, PixelBounds.Left);
                int top = Math.Max(groupBounds.Top, PixelBounds.Top);
                int right = Math.Min(groupBounds.Right, PixelBounds.Right);
                int bottom = Math.Min(groupBounds.Bottom, PixelBounds.Bottom);
                groupBounds = System.Drawing.Rectangle.FromLTRB(left, top, right, bottom);
                if (groupBounds.Width > 0 && groupBounds.Height > 0)
                {
                    group = this.CurrentGraphics.CreateTransparencyGroup(groupBounds, isolated, knockout, forMask);
                    // Shifts the matrix so device pixel groupBounds.X and groupBounds.Y become 0,0
                    // on the group surface; with groupBounds.X 30, device x 30 draws at group x 0.
                    groupMatrix.M31 -= groupBounds.X;
                    groupMatrix.M32 -= groupBounds.Y;
                    group.Graphics.SetMatrix(groupMatrix);
                    // Inside the group, the drawable area starts at the origin with the group's
                    // size.
                    this.PixelBounds = new System.Drawing.Rectangle(0, 0, groupBounds.Width, groupBounds.Height);
                    // The content starts with no soft mask and full alpha inside the state pushed
                    // by RenderFormXObject; the outer fill alpha is applied once, when
                    // PaintFormXObject composites the group.
                    this.State.ActiveSoftMask = null;
                    CurrentGraphics = group.Graphics;
                    this.State.FillAlpha = 1f;
                    this.State.StrokeAlpha = 1f;
                    this.RenderFormContent(form);
                }
            }
            finally
            {
                // Disposes a soft mask that the form content set inside the group before restoring
                // the outer mask, surface and pixel bounds.
                if (this.State.ActiveSoftMask != savedSoftMask)
                {
                    this.State.ActiveSoftMask?.Dispose();
                }
                this.PixelBounds = savedPixelBounds;
                this.CurrentGraphics = savedGraphics;
                this.State.ActiveSoftMask = savedSoftMask;
            }
        }

        /// <summary>
        /// Clips to the form BBox with NonZero, runs the form stream as the current content, pops
        /// any states the stream left open, then pops the BBox clip. Content is left pointing at
        /// the form stream, so callers restore it.
        /// </summary>
        private void RenderFormContent(FormXObject form)
        {
            PathBuilder clipPath = new PathBuilder();
            RectangleF bounds = form.Bounds;
            clipPath.AddRectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height);
            this.ClipToPath(clipPath, PaintMode.NonZero);
            // States pushed by the form but never popped are removed here, so the following
            // PopClip removes the BBox clip pushed above.
            int stateDepth = this.StateStack.Count;
            using (Stream stream = form.GetStream())
            {
                if (stream != null)
                {
                    this.Content = new ContentStream2(this.Content.Document, stream, this.Content.SuppressErrors, this.Resources);
                    this.ProcessContent();
                }
            }
            while (this.StateStack.Count > stateDepth)
            {
                this.PopState();
            }
            this.PopClip();
        }

        /// <summary>
        /// Pushes a state, applies the form matrix, switches to the form's resources and renders
        /// the form directly or as a group. The finally block restores content, resources,
        /// ResourceStack, FormMatrix and state, even after an exception.
        /// </summary>
        private void RenderFormXObject(FormXObject form, bool asGroup, bool isolated, bool knockout, bool forMask, out GrapeCity.Documents.Drawing.IGcTransparencyGroup group, out System.Drawing.Rectangle groupBounds)
        {
            this.PushState();
            var savedContent = this.Content;
            var savedResources = this.Resources;
            var pushedResources = false;
            var savedFormMatrix = this.FormMatrix;
            group = null;
            groupBounds = System.Drawing.Rectangle.Empty;
            try
            {
                Matrix3x2 formMatrix = form.Matrix;
                // The form matrix is applied before the current CTM: a form translation of (10,0)
                // under a CTM that scales by 2 sends the form origin to (20,0).
                this.State.RelativeCtm = Matrix3x2.Multiply(formMatrix, this.State.RelativeCtm);
                this.State.Ctm = Matrix3x2.Multiply(formMatrix, this.State.Ctm);
                this.FormMatrix = this.State.Ctm;
                PageResources formResources = form.InternalResources;
                // A form without its own resources keeps using the current ones.
                if (formResources != null)
                {
                    // The outer resources are put on ResourceStack only when there were some;
                    // pushedResources tells the finally block to remove exactly that one entry.
                    if (this.Resources != null)
                    {
                        ResourceStack.Add(this.Resources);
                        pushedResources = true;
                    }
                    this.Resources = formResources;
                }
                if (asGroup)
                {
                    this.RenderTransparencyGroup(form, isolated, knockout, forMask, out group, out groupBounds);
                }
                else
                {
                    this.RenderFormContent(form);
                }
            }
            finally
            {
                this.Content = savedContent;
                this.Resources = savedResources;
                if (pushedResources)
                {
                    ResourceStack.RemoveAt(ResourceStack.Count - 1);
                }
                this.FormMatrix = savedFormMatrix;
                this.PopState();
            }
        }

        /// <summary>
        /// Skips the form when painting is off or the ViewState reports its layer as inactive. It
        /// renders the form, then composites and disposes the group if one was made.
        /// </summary>
        protected override void PaintFormXObject(PdfName name, FormXObject form)
        {
            if (!this.CanPaint())
            {
                return;
            }

            if (this.ViewState != null)
            {
                if (form.Layer != null)
                {
                    if (!this.ViewState.IsLayerActive(form.Layer))
                    {
                        return;
                    }
                }
            }

            bool asGroup = false;
            bool isolated = false;
            bool knockout = false;
            var features = this.CurrentGraphics.Features;
            TransparencyInfo groupInfo = form.TransparencyGroupInfo;
            // A form is rendered as a group only when it has transparency group info and bit 1 of
            // the surface Features is set; otherwise its content is drawn directly on the current
            // surface.
            if (groupInfo != null && ((int)features & 1) != 0)
            {
                asGroup = true;
                isolated = groupInfo.Isolated;
                knockout = groupInfo.Knockout;
            }
            RenderFormXObject(form, asGroup, isolated, knockout, false, out var group, out var groupBounds);
            if (group != null)
            {
                // The whole group surface is placed at groupBounds.Location, with the current
                // FillAlpha as its opacity.
                this.CurrentGraphics.Composite(group, new System.Drawing.Rectangle(0, 0, groupBounds.Width, groupBounds.Height), groupBounds.Location, this.State.FillAlpha);

                if (group is IDisposable)
                {
                    ((IDisposable)group).Dispose();
                }
            }
        }

        /// <summary>
        /// Renders the mask's form as a group meant for a mask and turns that group into a
        /// transparency mask of type Alpha or Luminosity, according to Subtype. It returns null
        /// when bit 1 of Features is clear, when the group is empty, or when no mask is produced.
        /// </summary>
        protected override SoftMaskResult BuildSoftMask(SoftMask softMask)
        {
            if (((int)this.CurrentGraphics.Features & 1) == 0)
            {
                return null;
            }
            bool isolated = false;
            bool knockout = false;
            FormXObject form = softMask.FormXObject;
            TransparencyInfo groupInfo = form.TransparencyGroupInfo;
            if (groupInfo != null)
            {
                isolated = groupInfo.Isolated;
                knockout = groupInfo.Knockout;
            }
            RenderFormXObject(form, true, isolated, knockout, true, out var group, out var groupBounds);
            SoftMaskResult result = null;
            if (group != null)
            {
                object mask;
                // On an EldeRaGraphics surface, the mask is created without a filter, and any TR
                // entry is cloned from this document into the surface's document and set on the
                // mask when the mask is a SoftMask.
                if (this.CurrentGraphics is GrapeCity.Documents.Pdf.EldeRaGraphics)
                {
                    GrapeCity.Documents.Pdf.EldeRaGraphics pdfGraphics = (GrapeCity.Documents.Pdf.EldeRaGraphics)this.CurrentGraphics;
                    mask = this.CurrentGraphics.CreateTransparencyMask(group, softMask.Subtype == PdfName.Std.Alpha ? GrapeCity.Documents.Drawing.TransparencyMaskType.Alpha : GrapeCity.Documents.Drawing.TransparencyMaskType.Luminosity, groupBounds, null);
                    if (((IPdfDict)softMask).TryGet(PdfName.Std.TR, out IPdfDict transfer, true))
                    {
                        if (mask is SoftMask)
                        {
                            MergeDocumentsData mergeData = new MergeDocumentsData();
                            mergeData.SourceDoc = this.Document;
                            mergeData.Doc = pdfGraphics.Doc;

                            ((SoftMask)mask).Set(PdfName.Std.TR, transfer.CloneForMerge(mergeData));
                        }
                    }
                }
                else
                {
                    // On other surfaces, TR becomes a per-value filter: an identity function whose
                    // samples equal MaskConstants.InvertedSamples uses InvertingMaskFilter, and
                    // any other function uses TransferFunctionMaskFilter. With no loader or no
                    // function, no filter is used.
                    SoftMaskLoader loader = PdfObjectHelper.Get<SoftMaskLoader, IPdfDict>(softMask, PdfName.Std.TR, this.Document, SoftMaskLoader.Create);
                    GrapeCity.Documents.Drawing.IGcTransparencyMaskFilter filter = null;
                    if (loader != null)
                    {
                        SoftMaskLoader.MaskTransferFunction function = loader.GetFunction(1);
                        if (function != null)
                        {
                            if (function is SoftMaskLoader.IdentityTransferFunction)
                            {
                                byte[] samples = SoftMaskLoader.GetSamples(loader.PdfDict);
                                if (samples != null && BitFlags.SequenceEquals(samples, MaskConstants.InvertedSamples))
                                {
                                    filter = InvertingMaskFilter.Instance;
                                }
                            }
                            if (filter == null)
                            {
                                filter = new TransferFunctionMaskFilter(function);
                            }
                        }
                    }

                    mask = this.CurrentGraphics.CreateTransparencyMask(group, softMask.Subtype == PdfName.Std.Alpha ? GrapeCity.Documents.Drawing.TransparencyMaskType.Alpha : GrapeCity.Documents.Drawing.TransparencyMaskType.Luminosity, groupBounds, filter);
                }

                // The result keeps the mask with its pixel bounds; the group has served its
                // purpose and is disposed right after.
                if (mask != null)
                {
                    result = new SoftMaskResult() { Bounds = groupBounds, Mask = mask };
                }

                if (group is IDisposable)
                {
                    ((IDisposable)group).Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// A null softMask clears the surface's transparency mask.
        /// </summary>
        protected override void SetSoftMask(SoftMaskResult softMask)
        {
            this.CurrentGraphics.SetTransparencyMask(softMask != null ? softMask.Mask : null);
        }

        /// <summary>
        /// Blend modes are ignored unless bit 8 of the surface Features is set.
        /// </summary>
        protected override void SetBlendMode(PdfBlendMode blendMode)
        {
            if (((int)this.CurrentGraphics.Features & 8) != 0)
            {
                this.CurrentGraphics.BlendMode = GeneralHelpers.ToDrawingBlendMode(blendMode);
            }
        }

        /// <summary>
        /// Entry point that renders the content between BeginBlockOperation and EndBlockOperation
        /// on the root surface. The finally block pops every clip still on clipStack and disposes
        /// the page group, even when rendering throws.
        /// </summary>
        public override void RenderContent()
        {
            GrapeCity.Documents.Drawing.IGcTransparencyGroup group = null;
            this.RootGraphics.BeginBlockOperation();
            try
            {
                TransparencyFeatures transparency;
                // Content.Reset runs after the analysis and before any drawing.
                if (this.IsTransparencyDisabled) transparency = TransparencyFeatures.None;
                else transparency = TransparencyResolver.Analyze(this.Content, this.Resources, this.Options);
                this.Content.Reset();
                PointF offset;
                ToPixelRect(this.ClipArea, out this.PixelBounds, out offset);
                var features = this.CurrentGraphics.Features;
                // When the content uses a blend mode and the surface has bits 8 and 1 set, the
                // whole page is drawn into an isolated, non-knockout group and composited at the
                // page location with no alpha override.
                if ((transparency & TransparencyFeatures.ContentStreamUsesBlendMode) != 0 &&
                    ((int)features & 8) != 0 && ((int)features & 1) != 0)
                {
                    System.Drawing.Rectangle groupRect = this.PixelBounds;
                    group = this.RootGraphics.CreateTransparencyGroup(groupRect, true, false, false);
                    Matrix3x2 groupMatrix = this.RootGraphics.GetMatrix();
                    groupMatrix.M31 -= this.PixelBounds.X;
                    groupMatrix.M32 -= this.PixelBounds.Y;
                    group.Graphics.SetMatrix(groupMatrix);
                    System.Drawing.Rectangle pageBounds = this.PixelBounds;
                    // The group surface starts at pixel 0,0 and keeps the page width and height;
                    // pageBounds keeps the real location for the composite.
                    this.PixelBounds.X = 0; this.PixelBounds.Y = 0;
                    this.CurrentGraphics = group.Graphics;
                    base.RenderContent();
                    this.RootGraphics.Composite(group, new System.Drawing.Rectangle(0, 0, pageBounds.Width, pageBounds.Height), pageBounds.Location, null);
                }
                else
                {
                    CurrentGraphics = RootGraphics;
                    base.RenderContent();
                }
            }
            finally
            {
                // Leaves the root surface's clip stack balanced even if rendering stopped partway.
                while (this.clipStack.Count > 0)
                {
                    this.PopClip();
                }
                if (group is IDisposable)
                {
                    ((IDisposable)group).Dispose();
                }
                this.RootGraphics.EndBlockOperation();
            }
        }

        /// <summary>
        /// Returns the decoded bitmap and whether the caller owns it. A failure is logged to
        /// ParserLog when that log exists, then rethrown when rethrow is true; otherwise null is
        /// returned with ownsBitmap false.
        /// </summary>
        public static GrapeCity.Documents.Imaging.GcBitmap DecodeImage(PdfImageBase image, System.Drawing.Color color, bool rethrow, out bool ownsBitmap)
        {
            try
            {
                return image.GetBitmap(color, System.Drawing.Color.Transparent, out ownsBitmap);
            }
            catch (Exception ex)
            {
                GrapeCity.Documents.Pdf.EldeRaDocument.ParserLog?.AddItem(new LogEntryException(ex));
                if (rethrow)
                {
                    throw;
                }
                ownsBitmap = false;
                return null;
            }
        }

        /// <summary>
        /// Paints one glyph in the current text rendering mode. Plain Fill with a solid color goes
        /// straight to the font renderer. Otherwise the glyph outline is filled and stroked as the
        /// mode requires, and clipping modes also record it for FlushPendingClip. Modes that
        /// neither paint nor clip only build and dispose the path.
        /// </summary>
        public void DrawGlyph(GrapeCity.Documents.Pdf.Text.Font.FontRenderer renderer, int index)
        {
            GraphicsContext state = base.CurrentState;
            if (state.TextMode == TextRenderingMode.Fill && state.TryGetFillColor(out System.Drawing.Color textColor))
            {
                Matrix3x2 glyphMatrix = Matrix3x2.Multiply(this.GetTextRenderingMatrix(), this.CurrentGraphics.GetMatrix());
                renderer.Draw(this.CurrentGraphics, index, textColor, glyphMatrix);
                return;
            }

            GrapeCity.Documents.Drawing.IPath path;
            RecordingPath clipPath = null;
            TextRenderingMode mode = state.TextMode;
            if (mode == TextRenderingMode.Clip || mode == TextRenderingMode.FillClip ||
                mode == TextRenderingMode.FillStrokeClip || mode == TextRenderingMode.StrokeClip)
            {
                // Outlines the glyph twice, once into the recorder and once into the real path;
                // SourcePath is then cleared so the recording does not refer to path, which is
                // disposed at the end.
                path = this.CurrentGraphics.CreatePath();
                clipPath = new RecordingPath(path);
                renderer.DrawPath(clipPath, index);
                renderer.DrawPath(path, index);
                clipPath.SourcePath = null;
            }
            else
            {
                path = this.CurrentGraphics.CreatePath();
                renderer.DrawPath(path, index);
            }

            switch (mode)
            {
                case TextRenderingMode.Fill:
                case TextRenderingMode.FillClip:
                case TextRenderingMode.FillStroke:
                case TextRenderingMode.FillStrokeClip:
                    {
                        if (state.TryGetFillColor(out System.Drawing.Color fillColor))
                        {
                            Matrix3x2 savedMatrix = this.CurrentGraphics.GetMatrix();
                            Matrix3x2 flip = Matrix3x2.Identity;
                            flip.M22 = -1;
                            // Setting M22 to -1 negates y before the text rendering matrix
                            // applies.
                            Matrix3x2 textMatrix = Matrix3x2.Multiply(this.GetTextRenderingMatrix(), savedMatrix);
                            this.CurrentGraphics.SetMatrix(Matrix3x2.Multiply(flip, textMatrix));
                            this.CurrentGraphics.FillPath(path, fillColor);
                            this.CurrentGraphics.SetMatrix(savedMatrix);
                        }
                        else
                        {
                            // Pattern code reads State.Ctm and State.RelativeCtm, so both
                            // temporarily become the flipped glyph matrices so the pattern lines
                            // up with the glyph's coordinates; both are restored afterwards.
                            Matrix3x2 savedCtm = this.State.Ctm, savedRelativeCtm = this.State.RelativeCtm;
                            Matrix3x2 flip = Matrix3x2.Identity;
                            flip.M22 = -1;
                            this.State.Ctm = Matrix3x2.Multiply(flip, this.GetTextRenderingMatrix());
                            this.State.RelativeCtm = Matrix3x2.Multiply(flip, Matrix3x2.Multiply(this.GetTextMatrix(), this.State.RelativeCtm));
                            this.PaintPatternFill(path, state.FillPaint);
                            this.State.Ctm = savedCtm;
                            this.State.RelativeCtm = savedRelativeCtm;
                        }
                        break;
                    }
            }

            switch (mode)
            {
                case TextRenderingMode.Stroke:
                case TextRenderingMode.StrokeClip:
                case TextRenderingMode.FillStroke:
                case TextRenderingMode.FillStrokeClip:
                    {
                        if (state.TryGetStrokeColor(out System.Drawing.Color strokeColor))
                        {
                            // Fallback width in glyph units: LineWidth 1 and FontSize 10 give
                            // min(0.04, 1/10*0.25) = 0.025. It is replaced below when both
                            // matrices decompose.
                            float lineWidth = Math.Min(0.04f, this.State.LineWidth / this.State.FontSize * 0.25f);
                            if (!this.CurrentGraphics.Features.HasFlag(GrapeCity.Documents.Drawing.GcGraphicsFeatures.DrawPathNoTransform))
                            {
                                Matrix3x2 currentMatrix = this.CurrentGraphics.GetMatrix();
                                Matrix3x2 flippedText = Matrix3x2.Identity;
                                flippedText.M22 = -1;
                                Matrix3x2 textMatrix = Matrix3x2.Multiply(this.GetTextRenderingMatrix(), currentMatrix);
                                flippedText = Matrix3x2.Multiply(flippedText, textMatrix);
                                if (GrapeCity.Documents.Drawing.DMatrix.TryCreate(flippedText, out GrapeCity.Documents.Drawing.DMatrix decomposed))
                                {
                                    float textScale = Math.Min(Math.Abs(decomposed.ScaleX), Math.Abs(decomposed.ScaleY));
                                    if (GrapeCity.Documents.Drawing.DMatrix.TryCreate(Matrix3x2.Multiply(this.State.Ctm, currentMatrix), out decomposed))
                                    {
                                        float ctmScale = Math.Min(Math.Abs(decomposed.ScaleX), Math.Abs(decomposed.ScaleY));
                                        // Converts the user-space line width into glyph units so
                                        // the device width matches the CTM: LineWidth 1, ctmScale
                                        // 2 and textScale 20 give 0.1, and 0.1 * 20 = 2 device
                                        // units.
                                        lineWidth = this.State.LineWidth * ctmScale / textScale;
                                    }
                                }
                            }
                            GrapeCity.Documents.Drawing.Pen pen = this.CreatePen(strokeColor, lineWidth);
                            // When CreatePen returns null, the stroke is skipped.
                            if (pen != null)
                            {
                                Matrix3x2 savedMatrix = this.CurrentGraphics.GetMatrix();
                                Matrix3x2 flip = Matrix3x2.Identity;
                                flip.M22 = -1;
                                Matrix3x2 textMatrix = Matrix3x2.Multiply(this.GetTextRenderingMatrix(), savedMatrix);
                                this.CurrentGraphics.SetMatrix(Matrix3x2.Multiply(flip, textMatrix));
                                this.CurrentGraphics.DrawPath(path, pen);
                                this.CurrentGraphics.SetMatrix(savedMatrix);
                            }
                        }
                        break;
                    }
            }

            // The first glyph of a batch sets textClipMatrix. Each later glyph is mapped by its
            // own matrix times the inverse of textClipMatrix into the first glyph's space, so one
            // matrix serves the whole batch. If textClipMatrix cannot be inverted, the glyph is
            // added unchanged.
            if (clipPath != null)
            {
                Matrix3x2 textMatrix = Matrix3x2.Multiply(this.GetTextRenderingMatrix(), this.CurrentGraphics.GetMatrix());
                Matrix3x2 glyphMatrix = Matrix3x2.Identity;
                glyphMatrix.M22 = -1;
                glyphMatrix = Matrix3x2.Multiply(glyphMatrix, textMatrix);

                if (this.pendingTextClips.Count <= 0)
                {
                    this.textClipMatrix = glyphMatrix;
                }
                else
                {
                    if (Matrix3x2.Invert(this.textClipMatrix, out Matrix3x2 inverse))
                    {
                        Matrix3x2 relative = Matrix3x2.Multiply(glyphMatrix, inverse);
                        clipPath.TransformPath(relative);
                    }
                }
                this.pendingTextClips.Add(clipPath);
            }
            path.Dispose();

        }

        /// <summary>
        /// Runs a Type 3 glyph procedure as content, under a CTM of FontMatrix times the text
        /// rendering matrix and with the font's resources when it has some. Errors in the procedure
        /// are suppressed. The current path is saved and cleared so the glyph's paths do not mix
        /// with the page's, then everything is restored in finally.
        /// </summary>
        public void DrawType3Glyph(GrapeCity.Documents.Pdf.Text.FontType3.Type3Renderer renderer, GrapeCity.Documents.Pdf.Text.FontType3.Type3Glyph glyph)
        {
            this.PushState();
            var savedContent = this.Content;
            var savedResources = this.Resources;
            var savedPath = this.CurrentPath.Clone();
            this.CurrentPath.Clear();
            try
            {
                this.State.Ctm = Matrix3x2.Multiply(renderer.FontMatrix, this.GetTextRenderingMatrix());
                this.State.RelativeCtm = Matrix3x2.Multiply(renderer.FontMatrix, this.GetTextMatrix());
                PageResources fontResources = ((GrapeCity.Documents.Pdf.Text.FontType3)renderer.Owner).Resources;
                if (fontResources != null)
                {
                    this.Resources = fontResources;
                }
                if (glyph.Content != null)
                {
                    using (Stream stream = new MemoryStream(glyph.Content))
                    {
                        this.Content = new ContentStream2(this.Content.Document, stream, true, this.Resources);
                        this.ProcessContent();
                    }
                }
            }
            finally
            {
                this.Content = savedContent;
                this.Resources = savedResources;
                this.CurrentPath = savedPath;
                this.PopState();
            }
        }

        /// <summary>
        /// Uses an image brush when bit 16 of the surface Features is set; otherwise the pattern
        /// content is drawn once per cell under a clip.
        /// </summary>
        public void PaintTilingPattern(GrapeCity.Documents.Drawing.IPath path, ExtGStateResource.TilingPatternInfo pattern, ColorSpace2.PatternPaint paint)
        {
            if (((int)this.CurrentGraphics.Features & 16) != 0)
            {
                this.PaintTilingPatternWithBrush(path, pattern, paint);
                return;
            }
            this.PaintTilingPatternByTiles(path, pattern, paint);
        }

        /// <summary>
        /// Renders one pattern cell into a bitmap, then fills path with an ImageBrush whose matrix
        /// maps bitmap pixels back through pattern space to the path's user space.
        /// </summary>
        private void PaintTilingPatternWithBrush(GrapeCity.Documents.Drawing.IPath path, ExtGStateResource.TilingPatternInfo pattern, ColorSpace2.PatternPaint paint)
        {
            Matrix3x2 ctm = this.State.Ctm;
            Matrix3x2 transform = this.CurrentGraphics.Transform;
            Matrix3x2 deviceMatrix = Matrix3x2.Multiply(ctm, transform);
            // A device matrix that cannot be inverted draws nothing.
            if (!Matrix3x2.Invert(deviceMatrix, out Matrix3x2 inverse))
            {
                return;
            }
            // Pattern space hangs off InitialMatrix, not the current CTM, so the pattern stays
            // fixed to the page when the CTM changes.
            Matrix3x2 patternToDevice = Matrix3x2.Multiply(this.InitialMatrix, transform);
            Matrix3x2 patternMatrix = pattern.Matrix ?? Matrix3x2.Identity;

            BitFlags.GetScale(patternMatrix, out float patternScaleX, out float patternScaleY);
            BitFlags.GetScale(patternToDevice, out float deviceScaleX, out float deviceScaleY);

            // Pixels per pattern unit on each axis; ComputeTileSize turns this and the step into a
            // tile size and the scale actually used.
            float scaleX = patternScaleX * deviceScaleX;
            float scaleY = patternScaleY * deviceScaleY;
            ComputeTileSize(pattern.XStep, this.PixelBounds.Width, scaleX, out float tileScaleX, out int tileWidth);
            ComputeTileSize(pattern.YStep, this.PixelBounds.Height, scaleY, out float tileScaleY, out int tileHeight);

            RectangleF bbox = pattern.BBox;
            // A negative BBox origin is clamped to 0 for the tile offset and the brush
            // translation.
            if (bbox.X < 0f) bbox.X = 0f;
            if (bbox.Y < 0f) bbox.Y = 0f;

            using (GrapeCity.Documents.Imaging.GcBitmap tile = GeneralHelpers.CreateSizedBitmap(tileWidth, tileHeight, false))
            {
                this.PushState();
                var savedContent = this.Content;
                var savedResources = this.Resources;
                var pushedResources = false;
                var savedFormMatrix = this.FormMatrix;
                var savedGraphics = this.CurrentGraphics;
                var savedSoftMask = this.State.ActiveSoftMask;
                var savedPixelBounds = this.PixelBounds;
                try
                {
                    this.State.RelativeCtm = Matrix3x2.Identity;
                    this.State.Ctm = Matrix3x2.Identity;
                    this.FormMatrix = Matrix3x2.Identity;
                    if (pattern.Resources != null)
                    {
                        if (this.Resources != null)
                        {
                            ResourceStack.Add(this.Resources);
                            pushedResources = true;
                        }
                        this.Resources = pattern.Resources;
                    }
                    using (GrapeCity.Documents.Imaging.GcBitmapGraphics tileGraphics = tile.CreateGraphics(System.Drawing.Color.Transparent))
                    {
                        // Scales pattern units into tile pixels and shifts the BBox origin to
                        // pixel 0,0.
                        tileGraphics.Transform = new Matrix3x2(tileScaleX, 0f, 0f, tileScaleY, -bbox.X * tileScaleX, -bbox.Y * tileScaleY);
                        this.PixelBounds = new System.Drawing.Rectangle(0, 0, tileWidth, tileHeight);
                        // A paint passed in becomes the fill paint of the pattern content.
                        if (paint != null)
                        {
                            this.State.FillPaint = paint;
                        }
                        this.State.ActiveSoftMask = null;
                        this.CurrentGraphics = tileGraphics;
                        int stateDepth = this.StateStack.Count;
                        using (Stream stream = pattern.ContentStream.GetPdfStream())
                        {
                            if (stream != null)
                            {
                                this.Content = new ContentStream2(this.Content.Document, stream, this.Content.SuppressErrors, this.Resources);
                                this.ProcessContent();
                            }
                        }
                        // Pops states left open by the pattern content before the finally block
                        // pops the state pushed here.
                        if (this.StateStack.Count > stateDepth)
                        {
                            while (this.StateStack.Count > stateDepth)
                            {
                                this.PopState();
                            }
                        }
                    }
                }
                finally
                {
                    // Disposes the soft mask left by the pattern content, then restores surface,
                    // pixel bounds, mask, content, resources, ResourceStack, FormMatrix and state.
                    this.State.ActiveSoftMask?.Dispose();
                    this.PixelBounds = savedPixelBounds;
                    this.CurrentGraphics = savedGraphics;
                    this.State.ActiveSoftMask = savedSoftMask;
                    this.Content = savedContent;
                    this.Resources = savedResources;
                    if (pushedResources)
                    {
                        ResourceStack.RemoveAt(ResourceStack.Count - 1);
                    }
                    this.FormMatrix = savedFormMatrix;
                    this.PopState();
                }
                // Read from the last factor back: tile pixels are scaled by 1/tileScale, shifted
                // by the BBox origin, mapped by the pattern matrix and patternToDevice into device
                // space, then by the inverse device matrix into the path's user space.
                Matrix3x2 brushMatrix = Matrix3x2.Multiply(patternToDevice, inverse);
                brushMatrix = Matrix3x2.Multiply(patternMatrix, brushMatrix);
                brushMatrix = Matrix3x2.Multiply(Matrix3x2.CreateTranslation(bbox.X, bbox.Y), brushMatrix);
                brushMatrix = Matrix3x2.Multiply(Matrix3x2.CreateScale(1f / tileScaleX, 1f / tileScaleY), brushMatrix);
                var pathBounds = path.GetBounds(Matrix3x2.Identity);
                // This last step shifts by the negated top-left of the path bounds, in user space.
                brushMatrix *= Matrix3x2.CreateTranslation(-pathBounds.X, -pathBounds.Y);
                // The path is filled under the device matrix, and the surface matrix is set back
                // to transform afterwards.
                this.CurrentGraphics.SetMatrix(deviceMatrix);
                var brush = new GrapeCity.Documents.Drawing.ImageBrush(tile);
                this.CurrentGraphics.FillPath(path, brush, null, brushMatrix);
                this.CurrentGraphics.SetMatrix(transform);
            }
        }

        /// <summary>
        /// Clips to path, then runs the pattern content once per cell covering the path bounds in
        /// pattern space, with each cell clipped to the BBox size. An uninvertible pattern matrix
        /// draws nothing.
        /// </summary>
        private void PaintTilingPatternByTiles(GrapeCity.Documents.Drawing.IPath path, ExtGStateResource.TilingPatternInfo pattern, ColorSpace2.PatternPaint paint)
        {
            // The path bounds are taken in RelativeCtm space and mapped into cell coordinates by
            // the inverse pattern matrix.
            RectangleF pathBounds = path.GetBounds(this.State.RelativeCtm);
            Matrix3x2 patternMatrix = pattern.Matrix ?? Matrix3x2.Identity;
            if (!Matrix3x2.Invert(patternMatrix, out Matrix3x2 inverse))
            {
                return;
            }
            this.PushState();
            var savedContent = this.Content;
            var savedResources = this.Resources;
            if (pattern.Resources != null)
            {
                this.Resources = pattern.Resources;
            }
            try
            {
                if (paint != null)
                {
                    this.State.FillPaint = paint;
                }
                Quadrilateral patternArea = inverse.Transform(pathBounds);
                RectangleF tileArea = patternArea.ToRect();
                float stepX = Math.Abs(pattern.XStep);
                float stepY = Math.Abs(pattern.YStep);
                // Starts at the grid point on or before the area's edge, so partial cells at the
                // edge are drawn too.
                float startX = ComputeTileOffset(tileArea.X, pattern.BBox.X, stepX);
                float startY = ComputeTileOffset(tileArea.Y, pattern.BBox.Y, stepY);
                Matrix3x2 savedMatrix = this.CurrentGraphics.GetMatrix();
                Matrix3x2 deviceMatrix = Matrix3x2.Multiply(base.CurrentState.Ctm, savedMatrix);
                this.CurrentGraphics.SetMatrix(deviceMatrix);

                // The path clip is pushed under the device matrix and lasts until the using block
                // ends.
                using (this.CurrentGraphics.PushClip(path))
                {
                    this.CurrentGraphics.SetMatrix(savedMatrix);
                    using (Stream stream = pattern.ContentStream.GetPdfStream())
                    {
                        this.Content = new ContentStream2(this.Content.Document, stream, true, this.Resources);
                        Matrix3x2 tileMatrix = Matrix3x2.Identity;
                        float right = tileArea.Right;
                        float bottom = tileArea.Bottom;
                        for (tileMatrix.M32 = startY; tileMatrix.M32 < bottom; tileMatrix.M32 += stepY)
                        {
                            for (tileMatrix.M31 = startX; tileMatrix.M31 < right; tileMatrix.M31 += stepX)
                            {
                                Matrix3x2 cellMatrix = Matrix3x2.Multiply(tileMatrix, patternMatrix);
                                // Each cell's offset is applied before the pattern matrix, and
                                // BaseMatrix then maps the result to the page.
                                this.State.Ctm = Matrix3x2.Multiply(cellMatrix, base.BaseMatrix);
                                this.State.RelativeCtm = cellMatrix;
                                this.ClipToRectangle(new RectangleF(0, 0, pattern.BBox.Width, pattern.BBox.Height));
                                // The same stream is rewound and processed again for every cell.
                                this.Content.Reset();
                                this.ProcessContent();
                                this.PopClip();
                                // A zero step would never advance, so only one column is drawn.
                                if (FloatComparer.AreEqual(stepX, 0f))
                                {
                                    break;
                                }
                            }
                            // Likewise, a zero Y step draws only one row.
                            if (FloatComparer.AreEqual(stepY, 0f))
                            {
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                this.Content = savedContent;
                this.Resources = savedResources;
                this.PopState();
            }
        }

        /// <summary>
        /// Intersects the device bounds of all active clips: (0,0,100,100) and (50,50,100,100) give
        /// (50,50,50,50). With no clips it returns RectangleF.Empty.
        /// </summary>
        public RectangleF GetClipBounds()
        {
            if (this.clipStack.Count <= 0)
            {
                return RectangleF.Empty;
            }
            RectangleF rectangleF = this.clipStack[0].Bounds;
            for (int i = 1; i < this.clipStack.Count; i++)
            {
                rectangleF = RectangleF.Intersect(rectangleF, this.clipStack[i].Bounds);
            }
            return rectangleF;
        }

        /// <summary>
        /// Tile side is ceil(|step| * scale) pixels, capped at the larger of 3000 and pixelSize.
        /// Step 10 at scale 0.33 gives ceil(3.3) = 4 pixels and tileScale 0.4. Step 2000 at scale 2
        /// gives 4000, which is capped to 3000 while tileScale stays 2.
        /// </summary>
        internal static void ComputeTileSize(float step, int pixelSize, float scale, out float tileScale, out int tileSize)
        {
            step = Math.Abs(step);
            int maxSize = Math.Max(3000, pixelSize);
            tileSize = (int)Math.Ceiling(step * scale);
            if (tileSize >= maxSize)
            {
                tileSize = maxSize;
                tileScale = scale;
            }
            else
            {
                tileScale = tileSize / step;
            }
        }

        /// <summary>
        /// Returns the greatest point origin + k*step that is at most start. Origin 5, start 23 and
        /// step 10 give 15; origin 5, start -12 and step 10 give 5 - ceil(1.7)*10 = -15.
        /// </summary>
        internal static float ComputeTileOffset(float start, float origin, float step)
        {
            if (origin < start)
            {
                return origin + (int)((start - origin) / step) * step;
            }
            return origin - (float)Math.Ceiling((origin - start) / step) * step;
        }

        /// <summary>
        /// Maps each mask value through the PDF transfer function: the byte becomes 0..1, is
        /// evaluated, then is scaled back, clamped to 0..255 and truncated. If alpha 128 (0.502)
        /// evaluates to 0.25, the result is 63. The input and output buffers are reused on every
        /// call.
        /// </summary>
        private class TransferFunctionMaskFilter : GrapeCity.Documents.Drawing.IGcTransparencyMaskFilter
        {
            public TransferFunctionMaskFilter(SoftMaskLoader.MaskTransferFunction function)
            {
                this.Function = function;
            }

            public byte FilterAlphaValue(byte alpha)
            {
                this.input[0] = alpha / 255f;
                this.Function.Evaluate(this.input, 1, this.output, 0, 1);
                return (byte)Math.Max(Math.Min(this.output[0] * 255f, 255f), 0f);
            }

            public readonly SoftMaskLoader.MaskTransferFunction Function;
            private readonly float[] input = new float[1];
            private readonly float[] output = new float[1];
        }

        /// <summary>
        /// Shared filter that inverts mask values: ~alpha equals 255 - alpha, so 200 becomes 55.
        /// </summary>
        private class InvertingMaskFilter : GrapeCity.Documents.Drawing.IGcTransparencyMaskFilter
        {
            private InvertingMaskFilter()
            {
            }

            public byte FilterAlphaValue(byte alpha)
            {
                return (byte)~alpha;
            }

            public static readonly InvertingMaskFilter Instance = new InvertingMaskFilter();
        }

        /// <summary>
        /// Clip region, optional path and device bounds of one pushed clip; Dispose releases both
        /// objects and nulls them, so a second call does nothing.
        /// </summary>
        private class ClipEntry : IDisposable
        {
            public ClipEntry(GrapeCity.Documents.Drawing.IClipRegion region, GrapeCity.Documents.Drawing.IPath path, RectangleF bounds)
            {
                this.Region = region;
                this.Path = path;
                this.Bounds = bounds;
            }

            public void Dispose()
            {
                if (this.Region != null)
                {
                    this.Region.Dispose();
                    this.Region = null;
                }
                if (this.Path != null)
                {
                    this.Path.Dispose();
                    this.Path = null;
                }
            }

            public RectangleF Bounds;
            public GrapeCity.Documents.Drawing.IClipRegion Region;
            public GrapeCity.Documents.Drawing.IPath Path;
        }

        /// <summary>
        /// IPath that records figures and segments instead of drawing them, so glyph outlines can
        /// be moved with TransformPath and replayed into a real path by FlushPendingClip.
        /// </summary>
        private class RecordingPath : List<RecordingPath.PathFigure>, GrapeCity.Documents.Drawing.IPath, IDisposable
        {
            public RecordingPath(GrapeCity.Documents.Drawing.IPath sourcePath)
            {
                this.SourcePath = sourcePath;
            }

            /// <summary>
            /// Last figure begun; accessing it before any BeginFigure throws.
            /// </summary>
            public PathFigure CurrentFigure
            {
                get
                {
                    return this[this.Count - 1];
                }
            }

            public bool IsClosed
            {
                get
                {
                    return this.isClosed;
                }
            }

            /// <summary>
            /// True while the last figure has not been ended by EndFigure.
            /// </summary>
            public bool FigureStarted
            {
                get
                {
                    return this.Count > 0 && !this.CurrentFigure.Closed;
                }
            }

            public bool FigureHasSegments
            {
                get
                {
                    return this.CurrentFigure.Count > 0;
                }
            }

            public void AddArc(GrapeCity.Documents.Drawing.ArcSegment arc)
            {
            }

            public void AddBezier(PointF control1, PointF control2, PointF end)
            {
                this.CurrentFigure.Add(new BezierSegment
                {
                    FirstControl = control1,
                    SecondControl = control2,
                    Point = end
                });
            }

            public void AddLine(PointF point)
            {
                this.CurrentFigure.Add(new LineSegment
                {
                    Point = point
                });
            }

            /// <summary>
            /// Turns a quadratic curve into a cubic with control points two thirds of the way from
            /// each end to the quadratic control point. Start (0,0), control (3,3) and end (6,0)
            /// give (2,2) and (4,2).
            /// </summary>
            public void AddQuadraticBezier(PointF control, PointF end)
            {
                PathFigure figure = this.CurrentFigure;
                PointF start = (figure.Count > 0) ? figure[figure.Count - 1].Point : figure.StartPoint;
                figure.Add(new BezierSegment
                {
                    FirstControl = new PointF((control.X - start.X) * 2f / 3f + start.X, (control.Y - start.Y) * 2f / 3f + start.Y),
                    SecondControl = new PointF((control.X - end.X) * 2f / 3f + end.X, (control.Y - end.Y) * 2f / 3f + end.Y),
                    Point = end
                });
            }

            /// <summary>
            /// Each BeginFigure starts a new figure, and later segments go to it.
            /// </summary>
            public void BeginFigure(PointF point)
            {
                this.Add(new PathFigure
                {
                    StartPoint = point
                });
            }

            /// <summary>
            /// Closed marks the figure as ended; Ending decides whether it joins back
            /// geometrically.
            /// </summary>
            public void EndFigure(GrapeCity.Documents.Drawing.FigureEnd ending)
            {
                PathFigure figure = this.CurrentFigure;
                figure.Ending = ending;
                figure.Closed = true;
            }

            /// <summary>
            /// Drops the last figure only if it was never ended.
            /// </summary>
            public void CancelFigure()
            {
                int num = this.Count - 1;
                if (num >= 0 && !this[num].Closed)
                {
                    this.RemoveAt(num);
                }
            }

            public void Close()
            {
                this.isClosed = true;
            }

            public void Dispose()
            {
            }

            public RectangleF GetBounds()
            {
                return RectangleF.Empty;
            }

            public RectangleF GetBounds(Matrix3x2 matrix)
            {
                return RectangleF.Empty;
            }

            public void SetFillMode(GrapeCity.Documents.Drawing.FillMode fillMode)
            {
                this.FillRule = fillMode;
            }

            public GrapeCity.Documents.Drawing.FillMode GetFillMode() => this.FillRule;

            /// <summary>
            /// Moves every figure's start point and segment points, including Bezier control
            /// points, by matrix.
            /// </summary>
            public void TransformPath(Matrix3x2 matrix)
            {
                foreach (PathFigure figure in this)
                {
                    figure.TransformFigure(matrix);
                }
            }

            public GrapeCity.Documents.Drawing.IPath SourcePath;

            /// <summary>
            /// Fill mode set by SetFillMode; FlushPendingClip uses the first recording's value for
            /// the whole batch.
            /// </summary>
            public GrapeCity.Documents.Drawing.FillMode FillRule;

            private bool isClosed;

            /// <summary>
            /// One figure: a start point, segments in order, and how it ended.
            /// </summary>
            public class PathFigure : List<PathSegment>
            {
                public void TransformFigure(Matrix3x2 matrix)
                {
                    this.StartPoint = matrix.Transform(this.StartPoint);
                    foreach (PathSegment segment in this)
                    {
                        segment.TransformSegment(matrix);
                    }
                }

                public PointF StartPoint;

                public GrapeCity.Documents.Drawing.FigureEnd Ending;

                public bool Closed;
            }

            /// <summary>
            /// Recorded segment ending at Point; DrawTo replays it onto a real path.
            /// </summary>
            public abstract class PathSegment
            {
                public abstract void DrawTo(GrapeCity.Documents.Drawing.IPath path);

                public virtual void TransformSegment(Matrix3x2 matrix)
                {
                    this.Point = matrix.Transform(this.Point);
                }

                public PointF Point;
            }

            public class LineSegment : PathSegment
            {
                public override void DrawTo(GrapeCity.Documents.Drawing.IPath path)
                {
                    path.AddLine(this.Point);
                }
            }

            /// <summary>
            /// Cubic segment whose two control points are transformed along with its end point.
            /// </summary>
            public class BezierSegment : PathSegment
            {
                public override void TransformSegment(Matrix3x2 matrix)
                {
                    base.TransformSegment(matrix);
                    this.FirstControl = matrix.Transform(this.FirstControl);
                    this.SecondControl = matrix.Transform(this.SecondControl);
                }

                public override void DrawTo(GrapeCity.Documents.Drawing.IPath path)
                {
                    path.AddBezier(this.FirstControl, this.SecondControl, this.Point);
                }

                public PointF FirstControl;

                public PointF SecondControl;
            }
        }

        [Flags]
        private enum RenderFlags
        {
            None = 0,

            Fill = 1,

            Stroke = 2
        }
    }
}
