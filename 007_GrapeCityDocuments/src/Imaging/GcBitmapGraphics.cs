using System;
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Drawing;

namespace GrapeCity.Documents.Imaging
{
    /// <summary>
    /// A drawing surface over a <see cref="GcBitmap"/>: paths, shapes and images drawn on it are
    /// filled into the bitmap's pixels by a <see cref="BitmapRenderer"/>. Coordinates are in dots
    /// of <see cref="Resolution"/> per inch (the bitmap's own resolution at first, so one unit is
    /// one pixel), mapped by <see cref="Transform"/> and then moved by the pixel offset the
    /// graphics was made with.
    /// </summary>
    public sealed partial class GcBitmapGraphics : GcGraphics
    {
        private readonly GcBitmap _bitmap;
        private readonly BitmapRenderer _renderer;
        private readonly Vector2 _offset;
        private float _resolution;
        private Matrix3x2 _transform = Matrix3x2.Identity;
        private readonly Stack<Region> _clips = new Stack<Region>();

        internal GcBitmapGraphics(GcBitmap bitmap, float offsetX, float offsetY)
        {
            _bitmap = bitmap ?? throw new ArgumentNullException(nameof(bitmap));
            _renderer = new BitmapRenderer(bitmap);
            _offset = new Vector2(offsetX, offsetY);
            _resolution = bitmap.DpiX;
            UpdateRendererTransform();
        }

        /// <summary>The bitmap drawn into.</summary>
        public GcBitmap Bitmap => _bitmap;

        /// <summary>The renderer that fills the bitmap's pixels.</summary>
        public BitmapRenderer Renderer => _renderer;

        public override float Resolution
        {
            get => _resolution;
            set
            {
                if (!(value > 0f))
                    throw new ArgumentOutOfRangeException(nameof(value));
                _resolution = value;
                UpdateRendererTransform();
            }
        }

        public override float? SurfaceResolution => _bitmap.DpiX;

        /// <summary>The renderer's resampling of images.</summary>
        public override InterpolationMode InterpolationMode
        {
            get => _renderer.InterpolationMode;
            set => _renderer.InterpolationMode = value;
        }

        /// <summary>The renderer composes by blend mode and fills with image brushes.</summary>
        public override GcGraphicsFeatures Features => GcGraphicsFeatures.BlendModes | GcGraphicsFeatures.ImageBrushes | GcGraphicsFeatures.TransparencyGroups;

        public override Matrix3x2 Transform
        {
            get => _transform;
            set
            {
                _transform = value;
                UpdateRendererTransform();
            }
        }

        private void UpdateRendererTransform()
        {
            _renderer.Transform = ToDevice(_transform);
        }

        /// <summary>A transform of this surface's units followed by the mapping to the bitmap's pixels.</summary>
        private Matrix3x2 ToDevice(Matrix3x2 transform) =>
            transform * Matrix3x2.CreateScale(_bitmap.DpiX / _resolution, _bitmap.DpiY / _resolution) * Matrix3x2.CreateTranslation(_offset);

        /// <summary>The renderer clips to the intersection of the pushed clips, in device pixels.</summary>
        protected override void InternalPushClip(ClipEntry clip)
        {
            GraphicsPath area;
            if (clip.Path is Path bp)
                area = bp.ToPath();
            else
            {
                var rp = new Path();
                ((IPath)rp).AddRect(clip.Rect ?? RectangleF.Empty, FigureEnd.Closed);
                area = rp.ToPath();
            }
            var region = _renderer.ClipRegion?.Clone()
                ?? new Region(new RectangularFigure(new RectangleF(0, 0, _bitmap.PixelWidth, _bitmap.PixelHeight)));
            region.CombineWithPath(area, RegionCombineMode.Intersect, ToDevice(clip.Transform));
            _clips.Push(_renderer.ClipRegion);
            _renderer.ClipRegion = region;
            base.InternalPushClip(clip);
        }

        protected override void InternalPopClip(ClipEntry clip)
        {
            _renderer.ClipRegion = _clips.Count > 0 ? _clips.Pop() : null;
            base.InternalPopClip(clip);
        }

        protected override IPath InternalCreatePath() => new Path();

        /// <summary>
        /// Draws a GcBitmap by the renderer's image drawing (BitmapRenderer.DrawBitmap: the image
        /// stretched onto each rectangle the alignment gives, through the transform, resampled by
        /// InterpolationMode). Other images, and premultiplied translucent bitmaps the renderer
        /// does not take, go through the image brush of GcGraphics.
        /// </summary>
        protected override void InternalDrawImage(IImage image, RectangleF destRect, RectangleF? clipRect, ImageAlign align, float opacity)
        {
            if (!(image is GcBitmap bmp) || !bmp.HasImage || (bmp.Premultiplied && !bmp.Opaque))
            {
                base.InternalDrawImage(image, destRect, clipRect, align, opacity);
                return;
            }
            float w = image.HorizontalResolution > 0 ? image.Width * Resolution / image.HorizontalResolution : image.Width;
            float h = image.VerticalResolution > 0 ? image.Height * Resolution / image.VerticalResolution : image.Height;
            IDisposable clip = clipRect.HasValue ? PushClip(clipRect.Value) : null;
            try
            {
                foreach (var r in align.GetImageRects(destRect, w, h))
                    _renderer.DrawBitmap(bmp, r, opacity);
            }
            finally
            {
                clip?.Dispose();
            }
        }

        /// <summary>
        /// Draws the layout by the renderer's own text path (glyph bitmaps, hinted outlines,
        /// decorations). The renderer reads layout units as 1/96 inch, so the layout is scaled
        /// from its resolution to that for the draw, and the transform put back after it.
        /// </summary>
        protected override void InternalDrawTextLayout(Text.TextLayout textLayout, PointF origin)
        {
            float k = textLayout.Resolution / 96f;
            _renderer.BlendMode = BlendMode;
            _renderer.Transform = Matrix3x2.CreateScale(k) * ToDevice(_transform);
            try
            {
                _renderer.DrawTextLayout(textLayout, origin.X / k, origin.Y / k);
            }
            finally
            {
                UpdateRendererTransform();
            }
        }

        protected override void InternalDrawPath(IPath path, Pen pen)
        {
            if (pen == null || pen.Color.A == 0)
                return;
            _renderer.BlendMode = BlendMode;
            _renderer.FillPath(((Path)path).ToPath().Widen(pen), pen.Color);
        }

        protected override void InternalFillPath(IPath path, Color color)
        {
            _renderer.BlendMode = BlendMode;
            _renderer.FillPath(((Path)path).ToPath(), color);
        }

        protected override void InternalFillPath(IPath path, Brush brush, RectangleF? bounds, Matrix3x2? brushTransform)
        {
            _renderer.BlendMode = BlendMode;
            var gp = ((Path)path).ToPath();
            // An image brush is laid out from the top-left corner of the bounds (the path's
            // bounds when none are given), in the space of the brush transform.
            if (brush is ImageBrush)
            {
                var anchor = bounds ?? path.GetBounds(Matrix3x2.Identity);
                brushTransform = (brushTransform ?? Matrix3x2.Identity) * Matrix3x2.CreateTranslation(anchor.X, anchor.Y);
            }
            if (brushTransform.HasValue)
            {
                // The brush is laid out in its own space: draw through the brush transform and
                // map the path back into that space first.
                if (!Matrix3x2.Invert(brushTransform.Value, out var inverse))
                    return;
                var saved = _renderer.Transform;
                _renderer.Transform = brushTransform.Value * saved;
                gp = ((Path)path).ToPath(inverse);
                if (bounds.HasValue)
                    _renderer.FillPath(gp, brush, bounds.Value);
                else
                    _renderer.FillPath(gp, brush);
                _renderer.Transform = saved;
                return;
            }
            if (bounds.HasValue)
                _renderer.FillPath(gp, brush, bounds.Value);
            else
                _renderer.FillPath(gp, brush);
        }

        /// <summary>
        /// The path GcBitmapGraphics hands out: its figures are built by a <see cref="PathBuilder"/>
        /// and turned into the <see cref="GraphicsPath"/> the renderer fills.
        /// </summary>
        public sealed class Path : IPath
        {
            private GraphicsPath _path;

            private readonly PathBuilder _builder = new PathBuilder();
            private FillMode _fillMode = FillMode.Alternate;
            private PointF _current;
            private readonly List<PointF> _points = new List<PointF>();

            public bool FigureStarted => _builder.FigureStarted;

            public bool FigureHasSegments => _builder.FigureHasSegments;

            public void SetFillMode(FillMode fillMode) { _fillMode = fillMode; _path = null; }

            public FillMode GetFillMode() => _fillMode;

            public void BeginFigure(PointF point)
            {
                _path = null;
                _builder.BeginFigure(point.X, point.Y);
                _current = point;
                _points.Add(point);
            }

            public void AddLine(PointF point)
            {
                _path = null;
                _builder.AddLine(point.X, point.Y);
                _current = point;
                _points.Add(point);
            }

            public void AddBezier(PointF controlPoint1, PointF controlPoint2, PointF endPoint)
            {
                _path = null;
                _builder.AddCubicBezier(controlPoint1, controlPoint2, endPoint);
                _current = endPoint;
                _points.Add(controlPoint1);
                _points.Add(controlPoint2);
                _points.Add(endPoint);
            }

            public void AddQuadraticBezier(PointF controlPoint, PointF endPoint)
            {
                _path = null;
                _builder.AddQuadraticBezier(controlPoint, endPoint);
                _current = endPoint;
                _points.Add(controlPoint);
                _points.Add(endPoint);
            }

            public void AddArc(ArcSegment arc)
            {
                var points = arc.ToBeziers(_current);
                for (int i = 0; i + 2 < points.Count; i += 3)
                    AddBezier(points[i], points[i + 1], points[i + 2]);
            }

            public void EndFigure(FigureEnd figureEnd) { _builder.EndFigure(figureEnd == FigureEnd.Closed); _path = null; }

            public void CancelFigure() => _builder.CancelFigure();

            public void Close()
            {
                if (_builder.FigureStarted)
                    _builder.EndFigure(true);
                IsClosed = true;
            }

            public bool IsClosed { get; private set; }

            public RectangleF GetBounds(Matrix3x2 transform)
            {
                if (_points.Count == 0)
                    return RectangleF.Empty;
                float l = float.MaxValue, t = float.MaxValue, r = float.MinValue, b = float.MinValue;
                foreach (var p in _points)
                {
                    var v = Vector2.Transform(new Vector2(p.X, p.Y), transform);
                    l = Math.Min(l, v.X); t = Math.Min(t, v.Y);
                    r = Math.Max(r, v.X); b = Math.Max(b, v.Y);
                }
                return RectangleF.FromLTRB(l, t, r, b);
            }

            internal GraphicsPath ToPath() => ToPath(Matrix3x2.Identity);

            /// <summary>The figures ended so far (call <see cref="Close"/> first); the same object until the path changes.</summary>
            public GraphicsPath GraphicsPath => _path ??= ToPath();

            internal GraphicsPath ToPath(Matrix3x2 transform) => _builder.ToPath(_fillMode, transform);

            public void Dispose() => _builder.Clear();
        }
    }
}
