using System;
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;

namespace GrapeCity.Documents.Drawing
{
    /// <summary>
    /// The drawing surface that PDF pages, bitmaps and the other targets derive from. The public
    /// drawing calls check their arguments and pass on to the protected Internal* methods, which a
    /// surface overrides; the shapes that a surface does not draw itself (lines, rectangles,
    /// ellipses, polygons, images) are built as paths and filled or stroked through it.
    /// Coordinates are in units of <see cref="Resolution"/> dots per inch, transformed by
    /// <see cref="Transform"/>.
    /// </summary>
    public abstract partial class GcGraphics : IDisposable
    {
        readonly List<ClipEntry> _clipStack = new List<ClipEntry>();
        readonly List<RectangleF> _clipBounds = new List<RectangleF>();
        readonly List<(RectangleF bounds, float opacity)> _layerStack = new List<(RectangleF, float)>();
        BlendMode _blendMode = BlendMode.Normal;

        /// <summary>
        /// The dots per inch of the coordinates given to this surface.
        /// </summary>
        public abstract float Resolution { get; set; }

        /// <summary>
        /// The dots per inch the surface renders at, where that differs from <see cref="Resolution"/>;
        /// null when the surface has no device resolution of its own (a vector target).
        /// </summary>
        public virtual float? SurfaceResolution => null;

        /// <summary>
        /// The transform applied to everything drawn.
        /// </summary>
        public abstract Matrix3x2 Transform { get; set; }

        /// <summary>
        /// How what is drawn is blended with what is under it.
        /// </summary>
        public virtual BlendMode BlendMode
        {
            get => _blendMode;
            set => _blendMode = value;
        }

        /// <summary>
        /// The optional abilities of this surface.
        /// </summary>
        public virtual GcGraphicsFeatures Features => GcGraphicsFeatures.None;

        /// <summary>
        /// Whether this surface blends by <paramref name="blendMode"/>: Normal always, the others where
        /// <see cref="Features"/> include <see cref="GcGraphicsFeatures.BlendModes"/>.
        /// </summary>
        public virtual bool IsBlendModeSupported(BlendMode blendMode) =>
            blendMode == BlendMode.Normal || (Features & GcGraphicsFeatures.BlendModes) != 0;

        /// <summary>How images drawn on this surface are resampled.</summary>
        public virtual InterpolationMode InterpolationMode { get; set; } = InterpolationMode.Linear;

        /// <summary>Whether images can be resampled by <paramref name="interpolationMode"/> on this surface.</summary>
        public virtual bool IsInterpolationModeSupported(InterpolationMode interpolationMode) => true;

        /// <summary>
        /// True when an image passed to DrawImage is used up by the call, so the caller may
        /// dispose of it right after; false when the surface keeps a reference to it (a document
        /// that writes the image when it is saved).
        /// </summary>
        public virtual bool ImageCanBeDisposedAfterDrawing => true;

        /// <summary>The product of the opacities of the pushed transparency layers.</summary>
        protected float LayerOpacity
        {
            get
            {
                float o = 1f;
                foreach (var l in _layerStack)
                    o *= l.opacity;
                return o;
            }
        }

        /// <summary>The bounds of the innermost transparency layer, or null outside layers.</summary>
        protected RectangleF? LayerBounds => _layerStack.Count == 0 ? (RectangleF?)null : _layerStack[_layerStack.Count - 1].bounds;

        /// <summary>The clip regions pushed, innermost last.</summary>
        protected IReadOnlyList<ClipEntry> ClipStack => _clipStack;

        #region disposing
        /// <summary>
        /// Ends drawing: the clips and transparency layers still pushed are dropped. A surface
        /// that owns resources releases them in <see cref="Dispose(bool)"/>.
        /// </summary>
        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;
            for (int k = _clipStack.Count - 1; k >= 0; k--)
                PopClip(_clipStack[k]);
            _layerStack.Clear();
        }
        #endregion

        #region transform aliases
        internal Matrix3x2 GetMatrix() => Transform;

        internal void SetMatrix(Matrix3x2 m) => Transform = m;

        internal Matrix3x2 GetTransformMatrix() => Transform;

        internal void SetTransformMatrix(Matrix3x2 m) => Transform = m;

        internal Matrix3x2 h() => Transform;

        internal void i(Matrix3x2 m) => Transform = m;
        #endregion

        #region paths
        /// <summary>
        /// Creates an empty path of this surface's kind.
        /// </summary>
        public IPath CreatePath() => InternalCreatePath();

        /// <summary>
        /// Strokes the path with the pen.
        /// </summary>
        public void DrawPath(IPath path, Pen pen)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            if (pen == null)
                throw new ArgumentNullException(nameof(pen));
            InternalDrawPath(path, pen);
        }

        /// <summary>
        /// Fills the path with a colour.
        /// </summary>
        public void FillPath(IPath path, Color color)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            InternalFillPath(path, color);
        }

        /// <summary>
        /// Fills the path with a brush. <paramref name="bounds"/> is the area the brush's relative
        /// coordinates refer to (the path's bounds when null); <paramref name="brushTransform"/>
        /// is applied to the brush.
        /// </summary>
        public void FillPath(IPath path, Brush brush, RectangleF? bounds = null, Matrix3x2? brushTransform = null)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            if (brush == null)
                throw new ArgumentNullException(nameof(brush));
            if (brush is SolidBrush sb && brushTransform == null)
                InternalFillPath(path, sb.Color);
            else
                InternalFillPath(path, brush, bounds, brushTransform);
        }

        protected abstract IPath InternalCreatePath();

        protected abstract void InternalDrawPath(IPath path, Pen pen);

        protected abstract void InternalFillPath(IPath path, Color color);

        protected abstract void InternalFillPath(IPath path, Brush brush, RectangleF? bounds, Matrix3x2? brushTransform);
        #endregion

        #region shapes
        public void DrawLine(float x1, float y1, float x2, float y2, Pen pen)
        {
            DrawLine(new PointF(x1, y1), new PointF(x2, y2), pen);
        }

        public void DrawLine(PointF pt1, PointF pt2, Pen pen)
        {
            if (pen == null)
                throw new ArgumentNullException(nameof(pen));
            InternalDrawLine(pt1, pt2, pen);
        }

        public void DrawLine(PointF pt1, PointF pt2, Color color, float width = 1f)
        {
            DrawLine(pt1, pt2, new Pen(color, width));
        }

        /// <summary>Strokes the open polyline through the points.</summary>
        public void DrawLines(PointF[] points, Pen pen)
        {
            if (points == null)
                throw new ArgumentNullException(nameof(points));
            if (pen == null)
                throw new ArgumentNullException(nameof(pen));
            if (points.Length < 2)
                return;
            using (var path = PolygonPath(points, FigureEnd.Open))
                InternalDrawPath(path, pen);
        }

        public void DrawPolygon(PointF[] points, Pen pen)
        {
            if (points == null)
                throw new ArgumentNullException(nameof(points));
            if (pen == null)
                throw new ArgumentNullException(nameof(pen));
            if (points.Length < 2)
                return;
            using (var path = PolygonPath(points, FigureEnd.Closed))
                InternalDrawPath(path, pen);
        }

        public void FillPolygon(PointF[] points, Color color)
        {
            if (points == null)
                throw new ArgumentNullException(nameof(points));
            if (points.Length < 3)
                return;
            using (var path = PolygonPath(points, FigureEnd.Closed))
                InternalFillPath(path, color);
        }

        public void FillPolygon(PointF[] points, Brush brush)
        {
            if (points == null)
                throw new ArgumentNullException(nameof(points));
            if (brush == null)
                throw new ArgumentNullException(nameof(brush));
            if (points.Length < 3)
                return;
            using (var path = PolygonPath(points, FigureEnd.Closed))
                FillPath(path, brush);
        }

        public void DrawRectangle(RectangleF rect, Pen pen)
        {
            if (pen == null)
                throw new ArgumentNullException(nameof(pen));
            InternalDrawRectangle(rect, pen);
        }

        public void DrawRectangle(RectangleF rect, Color color, float width = 1f)
        {
            DrawRectangle(rect, new Pen(color, width));
        }

        public void FillRectangle(RectangleF rect, Color color)
        {
            InternalFillRectangle(rect, color);
        }

        /// <summary>
        /// Fills the rectangle with the brush; the brush's relative coordinates refer to
        /// <paramref name="brushBounds"/> when given, else to the rectangle.
        /// </summary>
        public void FillRectangle(RectangleF rect, Brush brush, RectangleF? brushBounds = null)
        {
            if (brush == null)
                throw new ArgumentNullException(nameof(brush));
            if (brush is SolidBrush sb)
            {
                InternalFillRectangle(rect, sb.Color);
                return;
            }
            using (var path = CreatePath())
            {
                path.AddRect(rect, FigureEnd.Closed);
                path.Close();
                InternalFillPath(path, brush, brushBounds ?? rect, null);
            }
        }

        /// <summary>Strokes a rectangle with corners rounded to the radius.</summary>
        public void DrawRoundRect(RectangleF rect, float radius, Pen pen)
        {
            if (pen == null)
                throw new ArgumentNullException(nameof(pen));
            using (var path = RoundRectPath(rect, radius, radius))
                InternalDrawPath(path, pen);
        }

        public void FillRoundRect(RectangleF rect, float radius, Color color)
        {
            using (var path = RoundRectPath(rect, radius, radius))
                InternalFillPath(path, color);
        }

        public void DrawEllipse(RectangleF rect, Pen pen)
        {
            if (pen == null)
                throw new ArgumentNullException(nameof(pen));
            using (var path = CreatePath())
            {
                path.AddEllipse(rect, FigureEnd.Closed);
                path.Close();
                InternalDrawPath(path, pen);
            }
        }

        public void FillEllipse(RectangleF rect, Color color)
        {
            using (var path = CreatePath())
            {
                path.AddEllipse(rect, FigureEnd.Closed);
                path.Close();
                InternalFillPath(path, color);
            }
        }

        public void FillEllipse(RectangleF rect, Brush brush)
        {
            if (brush == null)
                throw new ArgumentNullException(nameof(brush));
            using (var path = CreatePath())
            {
                path.AddEllipse(rect, FigureEnd.Closed);
                path.Close();
                FillPath(path, brush, rect);
            }
        }

        protected virtual void InternalDrawLine(PointF pt1, PointF pt2, Pen pen)
        {
            using (var path = CreatePath())
            {
                path.BeginFigure(pt1);
                path.AddLine(pt2);
                path.EndFigure(FigureEnd.Open);
                path.Close();
                InternalDrawPath(path, pen);
            }
        }

        protected virtual void InternalDrawRectangle(RectangleF rect, Pen pen)
        {
            using (var path = CreatePath())
            {
                path.AddRect(rect, FigureEnd.Closed);
                path.Close();
                InternalDrawPath(path, pen);
            }
        }

        protected virtual void InternalFillRectangle(RectangleF rect, Color color)
        {
            using (var path = CreatePath())
            {
                path.AddRect(rect, FigureEnd.Closed);
                path.Close();
                InternalFillPath(path, color);
            }
        }

        IPath PolygonPath(PointF[] points, FigureEnd end)
        {
            var path = CreatePath();
            path.BeginFigure(points[0]);
            for (int k = 1; k < points.Length; k++)
                path.AddLine(points[k]);
            path.EndFigure(end);
            path.Close();
            return path;
        }

        /// <summary>
        /// A closed rectangle path with corners rounded by quarter ellipses of the given radii
        /// (clamped to half the rectangle's sides).
        /// </summary>
        internal IPath RoundRectPath(RectangleF rect, float rx, float ry)
        {
            rx = Math.Max(0f, Math.Min(rx, rect.Width / 2));
            ry = Math.Max(0f, Math.Min(ry, rect.Height / 2));
            var path = CreatePath();
            if (rx == 0f || ry == 0f)
            {
                path.AddRect(rect, FigureEnd.Closed);
                path.Close();
                return path;
            }
            // 0.5523 is the control point distance of a quarter circle made of one cubic curve.
            const float k = 0.55228475f;
            float l = rect.Left, t = rect.Top, r = rect.Right, b = rect.Bottom;
            path.BeginFigure(new PointF(l + rx, t));
            path.AddLine(new PointF(r - rx, t));
            path.AddBezier(new PointF(r - rx + rx * k, t), new PointF(r, t + ry - ry * k), new PointF(r, t + ry));
            path.AddLine(new PointF(r, b - ry));
            path.AddBezier(new PointF(r, b - ry + ry * k), new PointF(r - rx + rx * k, b), new PointF(r - rx, b));
            path.AddLine(new PointF(l + rx, b));
            path.AddBezier(new PointF(l + rx - rx * k, b), new PointF(l, b - ry + ry * k), new PointF(l, b - ry));
            path.AddLine(new PointF(l, t + ry));
            path.AddBezier(new PointF(l, t + ry - ry * k), new PointF(l + rx - rx * k, t), new PointF(l + rx, t));
            path.EndFigure(FigureEnd.Closed);
            path.Close();
            return path;
        }
        #endregion

        #region images
        /// <summary>
        /// Draws the image (or the part of it given by <paramref name="srcRect"/>, in pixels) into
        /// the rectangle, placed as <paramref name="align"/> says (stretched when null), clipped to
        /// <paramref name="clipRect"/> when given.
        /// </summary>
        public void DrawImage(IImage image, RectangleF destRect, RectangleF? clipRect, ImageAlign align, float opacity = 1f)
        {
            if (image == null)
                throw new ArgumentNullException(nameof(image));
            InternalDrawImage(image, destRect, clipRect, align ?? ImageAlign.StretchImage, opacity);
        }

        /// <summary>
        /// Draws the image through an <see cref="ImageBrush"/> on each rectangle the alignment gives.
        /// A surface with its own image drawing overrides this.
        /// </summary>
        protected virtual void InternalDrawImage(IImage image, RectangleF destRect, RectangleF? clipRect, ImageAlign align, float opacity)
        {
            // The image's natural size in this surface's units.
            float w = image.HorizontalResolution > 0 ? image.Width * Resolution / image.HorizontalResolution : image.Width;
            float h = image.VerticalResolution > 0 ? image.Height * Resolution / image.VerticalResolution : image.Height;
            IDisposable clip = clipRect.HasValue ? PushClip(clipRect.Value) : null;
            try
            {
                var brush = new ImageBrush(image) { Opacity = opacity };
                foreach (var r in align.GetImageRects(destRect, w, h))
                {
                    using (var path = CreatePath())
                    {
                        path.AddRect(r, FigureEnd.Closed);
                        path.Close();
                        InternalFillPath(path, brush, r, null);
                    }
                }
            }
            finally
            {
                clip?.Dispose();
            }
        }
        #endregion

        #region clipping
        /// <summary>
        /// A pushed clip region with the transform that was current when it was made.
        /// </summary>
        protected sealed class ClipEntry : IClipRegion
        {
            internal ClipEntry(GcGraphics owner, IPath path, RectangleF? rect, Matrix3x2 transform, bool ownsPath)
            {
                Owner = owner;
                Path = path;
                Rect = rect;
                Transform = transform;
                OwnsPath = ownsPath;
            }

            internal GcGraphics Owner { get; }

            /// <summary>The clip path, or null for a rectangle clip.</summary>
            public IPath Path { get; }

            /// <summary>The clip rectangle, or null for a path clip.</summary>
            public RectangleF? Rect { get; }

            /// <summary>The transform the clip was made under.</summary>
            public Matrix3x2 Transform { get; }

            internal bool OwnsPath { get; }

            public void Dispose()
            {
                if (OwnsPath)
                    Path?.Dispose();
            }
        }

        sealed class ClipPopper : IDisposable
        {
            GcGraphics _g;
            readonly IClipRegion _region;
            readonly bool _disposeRegion;

            internal ClipPopper(GcGraphics g, IClipRegion region, bool disposeRegion)
            {
                _g = g;
                _region = region;
                _disposeRegion = disposeRegion;
            }

            public void Dispose()
            {
                if (_g == null)
                    return;
                _g.PopClip(_region);
                if (_disposeRegion)
                    _region.Dispose();
                _g = null;
            }
        }

        /// <summary>Makes a clip region of the path under the current transform.</summary>
        public IClipRegion CreateClipRegion(IPath path)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            return new ClipEntry(this, path, null, Transform, false);
        }

        /// <summary>Makes a clip region of the rectangle under the current transform.</summary>
        public IClipRegion CreateClipRegion(RectangleF rect)
        {
            return new ClipEntry(this, null, rect, Transform, false);
        }

        /// <summary>Restricts drawing to the region until it is popped.</summary>
        public IDisposable PushClip(IClipRegion region)
        {
            var entry = region as ClipEntry;
            if (entry == null || entry.Owner != this)
                throw new ArgumentException("The clip region was not made by this graphics.", nameof(region));
            _clipStack.Add(entry);
            InternalPushClip(entry);
            return new ClipPopper(this, entry, false);
        }

        /// <summary>Restricts drawing to the path; disposing the result pops the clip.</summary>
        public IDisposable PushClip(IPath path)
        {
            var region = CreateClipRegion(path);
            PushClip(region);
            return new ClipPopper(this, region, true);
        }

        /// <summary>Restricts drawing to the rectangle; disposing the result pops the clip.</summary>
        public IDisposable PushClip(RectangleF rect)
        {
            var region = CreateClipRegion(rect);
            PushClip(region);
            return new ClipPopper(this, region, true);
        }

        /// <summary>
        /// Removes the region, which must be the last one pushed and not yet popped; popping a
        /// region that is not on the stack does nothing.
        /// </summary>
        public void PopClip(IClipRegion region)
        {
            int idx = _clipStack.Count - 1;
            if (idx < 0 || !ReferenceEquals(_clipStack[idx], region))
                return;
            _clipStack.RemoveAt(idx);
            InternalPopClip((ClipEntry)region);
        }

        /// <summary>
        /// The device-space bounds that the pushed clips leave drawable, or null when nothing is
        /// clipped.
        /// </summary>
        protected RectangleF? ClipBounds => _clipBounds.Count == 0 ? (RectangleF?)null : _clipBounds[_clipBounds.Count - 1];

        /// <summary>
        /// Called after a clip is pushed: narrows <see cref="ClipBounds"/> to the clip's device
        /// bounds. A surface that clips applies the clip too, and calls this base.
        /// </summary>
        protected virtual void InternalPushClip(ClipEntry clip)
        {
            RectangleF r;
            if (clip.Path != null)
                r = clip.Path.GetBounds(clip.Transform);
            else
                r = Extensions.Transform(clip.Transform, clip.Rect.Value).ToRect();
            var cur = ClipBounds;
            if (cur.HasValue)
                r = RectangleF.Intersect(r, cur.Value);
            _clipBounds.Add(r);
        }

        /// <summary>
        /// Called after a clip is popped: widens <see cref="ClipBounds"/> back. A surface that
        /// clips restores its previous clip too, and calls this base.
        /// </summary>
        protected virtual void InternalPopClip(ClipEntry clip)
        {
            _clipBounds.RemoveAt(_clipBounds.Count - 1);
        }
        #endregion

        #region transparency layers
        /// <summary>
        /// Starts a layer: what is drawn until <see cref="PopTransparencyLayer"/> is composed
        /// with the given opacity.
        /// </summary>
        public void PushTransparencyLayer(RectangleF bounds, float opacity)
        {
            opacity = Math.Max(0f, Math.Min(1f, opacity));
            // The layer's opacity multiplies into LayerOpacity, which a surface applies to each
            // colour it draws until the layer is popped.
            _layerStack.Add((bounds, opacity));
        }

        /// <summary>Ends the last layer started.</summary>
        public void PopTransparencyLayer()
        {
            if (_layerStack.Count == 0)
                throw new InvalidOperationException("No transparency layer to pop.");
            _layerStack.RemoveAt(_layerStack.Count - 1);
        }


        #endregion
    }
}
