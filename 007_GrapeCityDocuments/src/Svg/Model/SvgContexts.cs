using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Numerics;
using GrapeCity.Documents.Drawing;

namespace GrapeCity.Documents.Svg
{
    /// <summary>The matrix steps the element files write as Translate and Scale: each acts before the matrix it is called on.</summary>
    internal static class SvgMatrixExtensions
    {
        /// <summary>Moves by (x, y) in the units of m's user space.</summary>
        internal static Matrix3x2 Translate(this Matrix3x2 m, float x, float y) => Matrix3x2.CreateTranslation(x, y) * m;

        /// <summary>Scales in m's user space.</summary>
        internal static Matrix3x2 Scale(this Matrix3x2 m, float sx, float sy) => Matrix3x2.CreateScale(sx, sy) * m;
    }

    /// <summary>
    /// What lengths are resolved against while an SVG tree is laid out: the current viewport (its size, for
    /// percentages) and font size (for em and ex), and the matrix from the current user space to the device.
    /// Save and Restore keep these around the elements that change them.
    /// </summary>
    internal class LayoutContext
    {
        private readonly Stack<(float w, float h, float font, Matrix3x2 viewport, Matrix3x2 transform, SvgElement transformed)> _saved =
            new Stack<(float, float, float, Matrix3x2, Matrix3x2, SvgElement)>();

        internal LayoutContext(float viewportWidth, float viewportHeight, Matrix3x2 transform)
        {
            ViewportWidth = viewportWidth;
            ViewportHeight = viewportHeight;
            CurrentViewportMatrix = transform;
            Transform = transform;
        }

        /// <summary>The width of the current viewport, in user units.</summary>
        public float ViewportWidth { get; private set; }

        /// <summary>The height of the current viewport, in user units.</summary>
        public float ViewportHeight { get; private set; }

        public float CurrentViewportWidth => ViewportWidth;

        public float CurrentViewportHeight => ViewportHeight;

        /// <summary>The font size em and ex lengths are of, in user units.</summary>
        public float FontSize { get; set; } = 16f;

        /// <summary>The matrix of the current viewport's user space to the device.</summary>
        public Matrix3x2 CurrentViewportMatrix { get; private set; }

        /// <summary>The matrix of the current user space (the viewport's, with the transforms of the elements under it).</summary>
        public Matrix3x2 Transform { get; private set; }

        /// <summary>A new viewport size: percentages of the elements under it are of this.</summary>
        public void UpdateCurrentViewport(float width, float height)
        {
            ViewportWidth = width;
            ViewportHeight = height;
        }

        public void SetViewport(float width, float height) => UpdateCurrentViewport(width, height);

        public void SetViewportSize(float width, float height) => UpdateCurrentViewport(width, height);

        /// <summary>A new viewport matrix, which is also the current user space's.</summary>
        public void UpdateCurrentViewportMatrix(Matrix3x2 m)
        {
            CurrentViewportMatrix = m;
            Transform = m;
        }

        public void SetTransform(Matrix3x2 m) => Transform = m;

        /// <summary>The element whose transform the current user space has taken in (it is taken in once).</summary>
        internal SvgElement TransformedElement { get; set; }

        public virtual void Save() => _saved.Push((ViewportWidth, ViewportHeight, FontSize, CurrentViewportMatrix, Transform, TransformedElement));

        public virtual void Restore()
        {
            (ViewportWidth, ViewportHeight, FontSize, CurrentViewportMatrix, Transform, TransformedElement) = _saved.Pop();
        }

        /// <summary>Restores what Save kept when disposed.</summary>
        internal IDisposable SaveState()
        {
            Save();
            return new Restorer(this);
        }

        private sealed class Restorer : IDisposable
        {
            private LayoutContext _c;

            public Restorer(LayoutContext c)
            {
                _c = c;
            }

            public void Dispose()
            {
                _c?.Restore();
                _c = null;
            }
        }
    }

    /// <summary>
    /// Draws an SVG tree on a <see cref="GcGraphics"/>: the layout state with the inherited presentation
    /// attributes (fill, stroke and their opacities) that <see cref="SvgRenderer"/> draws the elements with.
    /// </summary>
    internal sealed class PaintContext : LayoutContext
    {
        private readonly List<(object style, SvgElement element)> _saved = new List<(object, SvgElement)>();

        internal PaintContext(SvgRenderer renderer, GcGraphics graphics, float viewportWidth, float viewportHeight, Matrix3x2 transform)
            : base(viewportWidth, viewportHeight, transform)
        {
            Renderer = renderer;
            Graphics = graphics;
        }

        internal SvgRenderer Renderer { get; }

        public GcGraphics Graphics { get; }

        /// <summary>The presentation attributes in force (the renderer's style).</summary>
        internal object Style { get; set; }

        public override void Save() => Save(null);

        public override void Restore()
        {
            base.Restore();
            Style = _saved[_saved.Count - 1].style;
            _saved.RemoveAt(_saved.Count - 1);
        }

        /// <summary>Saves the state for an element about to be drawn (Restore ends it); the element counts as being drawn until then.</summary>
        public void Save(SvgElement element)
        {
            base.Save();
            _saved.Add((Style, element));
        }

        /// <summary>Whether the element is being drawn (its drawing has begun and not ended).</summary>
        internal bool IsDrawing(SvgElement element) => _saved.Exists(f => f.element == element);

        private readonly Stack<List<IDisposable>> _kept = new Stack<List<IDisposable>>();

        /// <summary>The width of the current viewport.</summary>
        public float Width => ViewportWidth;

        /// <summary>The height of the current viewport.</summary>
        public float Height => ViewportHeight;

        /// <summary>Saves the state for an element drawn where it is used (PopAttributes restores it).</summary>
        public void PushAttributes() => Save();

        /// <summary>
        /// Stops an element drawn where it is used (a marker) from being drawn again within its own content: a
        /// reference cycle throws. The element counts as being drawn until PopAttributes.
        /// </summary>
        public void CheckCancel(SvgElement element)
        {
            if (IsDrawing(element))
                throw SvgException.InvalidOperation(element);
            _saved[_saved.Count - 1] = (_saved[_saved.Count - 1].style, element);
        }

        public void PopAttributes() => Restore();

        /// <summary>Begins drawing a graphics element: Unmark ends the clips kept for it and restores the state.</summary>
        public void MarkGraphicsElement(SvgElement element)
        {
            Save(element);
            _kept.Push(new List<IDisposable>());
        }

        public void Unmark()
        {
            var kept = _kept.Pop();
            for (int i = kept.Count - 1; i >= 0; i--)
                kept[i].Dispose();
            EndDraw();
        }

        /// <summary>Keeps a clip of the element being drawn, to end it at Unmark (at once when no element is marked).</summary>
        internal void Keep(IDisposable clip)
        {
            if (_kept.Count > 0)
                _kept.Peek().Add(clip);
            else
                clip.Dispose();
        }

        /// <summary>Clips to the box of an element's content (in the current user space) until disposed.</summary>
        public IDisposable TraceRect(RectangleF rect) => PushClip(rect);

        /// <summary>Begins drawing an element: EndDraw restores the state it began with.</summary>
        public void BeginDraw(SvgElement element) => Save(element);

        public void EndDraw() => Restore();

        /// <summary>Clips to a rectangle of the current user space until disposed.</summary>
        public IDisposable PushClip(RectangleF rect)
        {
            Graphics.Transform = Transform;
            return Graphics.PushClip(rect);
        }

        /// <summary>The same as <see cref="PushClip"/>: the viewport's clip.</summary>
        public IDisposable CachePattern(RectangleF rect) => PushClip(rect);
    }

    /// <summary>
    /// Measures an SVG tree: the device bounds of what it would draw, within the clips it sets. A transparency
    /// layer takes these bounds.
    /// </summary>
    internal sealed class RenderContext : LayoutContext
    {
        private readonly Stack<(RectangleF bounds, bool any, RectangleF? clip, int group)> _measures =
            new Stack<(RectangleF, bool, RectangleF?, int)>();
        private readonly Stack<RectangleF?> _clips = new Stack<RectangleF?>();
        private RectangleF _bounds;
        private bool _any;
        private RectangleF? _clip;

        internal RenderContext(float viewportWidth, float viewportHeight, Matrix3x2 transform)
            : base(viewportWidth, viewportHeight, transform)
        {
        }

        private readonly Stack<bool> _hiddenStack = new Stack<bool>();
        private bool _hidden;

        /// <summary>Whether what is measured now shows (it is not in a layer the clips hide).</summary>
        public bool Visible => !_hidden;

        /// <summary>The width of the current viewport.</summary>
        public float Width => ViewportWidth;

        /// <summary>The height of the current viewport.</summary>
        public float Height => ViewportHeight;

        public void PushAttributes() => Save();

        public void PopAttributes() => Restore();

        /// <summary>Whether the measure traces the clips of what is drawn (content boxes are clips then).</summary>
        public bool IsTranceRender { get; set; }

        /// <summary>Clips what is measured after it to an element's content box.</summary>
        public void TraceRect(RectangleF rect) => CachePattern(rect);

        /// <summary>When the clip in force leaves nothing, what the element measures after it is dropped (until Restore).</summary>
        public void PopLayerIfHidden()
        {
            if (_clip.HasValue && (_clip.Value.Width <= 0f || _clip.Value.Height <= 0f))
                _hidden = true;
        }

        /// <summary>Adds the bounds of a path's figures (within the clip in force).</summary>
        public void AddClippedRect(GrapeCity.Documents.Imaging.GraphicsPath path) => DrawPath(path);

        /// <summary>Whether the elements' attribute states (their clips) are taken in while measuring.</summary>
        public bool ProcessAttributes { get; set; } = true;

        /// <summary>Whether clips and other effects are taken in.</summary>
        public bool EffectsEnabled => ProcessAttributes;

        /// <summary>The device bounds of what was drawn (empty when nothing was).</summary>
        public RectangleF Bounds => _any ? _bounds : RectangleF.Empty;

        public RectangleF CurrentRectObjectBoundingBox => Bounds;

        public RectangleF BBox => Bounds;

        public override void Save()
        {
            base.Save();
            _clips.Push(_clip);
            _hiddenStack.Push(_hidden);
        }

        public override void Restore()
        {
            base.Restore();
            _clip = _clips.Pop();
            _hidden = _hiddenStack.Pop();
        }

        /// <summary>Starts measuring an element: EndMeasure adds what was measured since to the bounds before and restores the state.</summary>
        public void BeginMeasure()
        {
            Save();
            _measures.Push((_bounds, _any, _clip, 0));
            _bounds = RectangleF.Empty;
            _any = false;
        }

        /// <summary>Makes what the element measures one group: at EndMeasure it is added within the clip in force outside the element.</summary>
        public void BeginGroup()
        {
            if (_measures.Count == 0)
                return;
            var top = _measures.Pop();
            _measures.Push((top.bounds, top.any, top.clip, 1));
        }

        /// <summary>Begins the group of the element being measured (the same as <see cref="BeginGroup"/>).</summary>
        public void Start() => BeginGroup();

        public void EndMeasure()
        {
            var top = _measures.Pop();
            var inner = _bounds;
            bool innerAny = _any;
            Restore();
            _bounds = top.bounds;
            _any = top.any;
            if (innerAny)
            {
                if (top.group == 1 && top.clip.HasValue)
                    inner = RectangleF.Intersect(inner, top.clip.Value);
                AddBounds(inner, false);
            }
        }

        /// <summary>Clips what is measured after it to a rectangle of the current user space.</summary>
        public void CachePattern(RectangleF rect)
        {
            var r = Transformed(rect);
            _clip = _clip.HasValue ? RectangleF.Intersect(_clip.Value, r) : r;
        }

        public void PushClip(RectangleF rect) => CachePattern(rect);

        /// <summary>Adds the bounds of a path of the current user space.</summary>
        internal void AddPath(SvgPathData data)
        {
            if (data == null)
                return;
            using (var g = new SvgPathBounds())
            {
                data.AddTo(g);
                if (!g.IsEmpty)
                    AddBounds(Transformed(g.Bounds), true);
            }
        }

        /// <summary>Adds the bounds of a path's figures in the current user space.</summary>
        public void DrawPath(GrapeCity.Documents.Imaging.GraphicsPath path)
        {
            foreach (var f in path.Figures)
            {
                f.Flatten(Transform);
                if (f.TransformedPoints != null && f.TransformedPoints.Length > 0)
                    AddBounds(RectangleF.FromLTRB(f.TransformedMinX, f.TransformedMinY, f.TransformedMaxX, f.TransformedMaxY), true);
            }
        }

        /// <summary>Adds the bounds of a rectangle of the current user space.</summary>
        internal void AddRect(RectangleF rect) => AddBounds(Transformed(rect), true);

        private void AddBounds(RectangleF r, bool clip)
        {
            if (_hidden)
                return;
            if (clip && _clip.HasValue)
                r = RectangleF.Intersect(r, _clip.Value);
            _bounds = _any ? RectangleF.Union(_bounds, r) : r;
            _any = true;
        }

        private RectangleF Transformed(RectangleF r) => SvgPathBounds.Transform(r, Transform);
    }

    /// <summary>Finds the elements whose geometry holds a point of the device.</summary>
    internal sealed class HitTestContext : LayoutContext
    {
        internal HitTestContext(PointF point, float viewportWidth, float viewportHeight, Matrix3x2 transform)
            : base(viewportWidth, viewportHeight, transform)
        {
            Point = point;
        }

        /// <summary>The point tested, in device units.</summary>
        public PointF Point { get; }

        /// <summary>The elements hit, in drawing order (the last is on top).</summary>
        public List<SvgElement> Hits { get; } = new List<SvgElement>();

        /// <summary>Whether a path of the current user space holds the point (by its bounds).</summary>
        internal bool Holds(SvgPathData data)
        {
            if (data == null || !Matrix3x2.Invert(Transform, out var inv))
                return false;
            using (var g = new SvgPathBounds())
            {
                data.AddTo(g);
                var p = Vector2.Transform(new Vector2(Point.X, Point.Y), inv);
                return !g.IsEmpty && g.Bounds.Contains(p.X, p.Y);
            }
        }
    }

    /// <summary>The East Asian Width property of a character (Unicode Standard Annex #11).</summary>
    internal enum EastAsianWidth
    {
        Neutral,
        Ambiguous,
        Halfwidth,
        Fullwidth,
        Narrow,
        Wide,
    }

    /// <summary>
    /// Evaluates the conditional attributes (requiredExtensions, systemLanguage) a switch chooses its child by, and
    /// the character tests text layout makes (surrogates, East Asian width).
    /// </summary>
    internal static class ConditionEvaluator
    {
        internal static bool IsHighSurrogate(int c) => c >= 0xD800 && c <= 0xDBFF;

        internal static bool IsLowSurrogate(int c) => c >= 0xDC00 && c <= 0xDFFF;

        internal static int ToCodePoint(char high, char low) => char.ConvertToUtf32(high, low);

        // The Wide (W) and Fullwidth (F) blocks of UAX #11: Hangul Jamo, the CJK radicals, symbols, kana, Bopomofo,
        // ideographs, Yi, Hangul syllables, compatibility ideographs, vertical and small forms, fullwidth forms,
        // and the ideographs of planes 2 and 3; the halfwidth forms and the narrow Latin signs beside them.
        private static readonly (int first, int last, EastAsianWidth width)[] Blocks =
        {
            (0x1100, 0x115F, EastAsianWidth.Wide), (0x231A, 0x231B, EastAsianWidth.Wide), (0x2329, 0x232A, EastAsianWidth.Wide),
            (0x2E80, 0x303E, EastAsianWidth.Wide), (0x3041, 0x33FF, EastAsianWidth.Wide), (0x3400, 0x4DBF, EastAsianWidth.Wide),
            (0x4E00, 0x9FFF, EastAsianWidth.Wide), (0xA000, 0xA4CF, EastAsianWidth.Wide), (0xA960, 0xA97F, EastAsianWidth.Wide),
            (0xAC00, 0xD7A3, EastAsianWidth.Wide), (0xF900, 0xFAFF, EastAsianWidth.Wide), (0xFE10, 0xFE19, EastAsianWidth.Wide),
            (0xFE30, 0xFE6F, EastAsianWidth.Wide), (0xFF01, 0xFF60, EastAsianWidth.Fullwidth), (0xFF61, 0xFFDC, EastAsianWidth.Halfwidth),
            (0xFFE0, 0xFFE6, EastAsianWidth.Fullwidth), (0xFFE8, 0xFFEE, EastAsianWidth.Halfwidth), (0x16FE0, 0x18AFF, EastAsianWidth.Wide),
            (0x1B000, 0x1B2FF, EastAsianWidth.Wide), (0x1F300, 0x1F64F, EastAsianWidth.Wide), (0x1F900, 0x1F9FF, EastAsianWidth.Wide),
            (0x20000, 0x2FFFD, EastAsianWidth.Wide), (0x30000, 0x3FFFD, EastAsianWidth.Wide),
        };

        /// <summary>The East Asian width of a code point: Wide or Fullwidth in the blocks above, Narrow for ASCII, else Neutral.</summary>
        internal static EastAsianWidth GetEastAsianWidth(int codePoint)
        {
            if (codePoint >= 0x20 && codePoint <= 0x7E)
                return EastAsianWidth.Narrow;
            int lo = 0, hi = Blocks.Length - 1;
            while (lo <= hi)
            {
                int mid = (lo + hi) / 2;
                if (codePoint < Blocks[mid].first)
                    hi = mid - 1;
                else if (codePoint > Blocks[mid].last)
                    lo = mid + 1;
                else
                    return Blocks[mid].width;
            }
            return EastAsianWidth.Neutral;
        }

        internal static bool Evaluate(LayoutContext context, SvgElement element)
        {
            var ext = element.GetAttribute("requiredExtensions");
            if (ext != null)
                return false;
            var lang = element.GetAttribute("systemLanguage");
            if (lang != null)
            {
                var mine = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                bool any = false;
                foreach (var l in lang.Split(','))
                {
                    var t = l.Trim();
                    if (t.Length > 0 && (t.Equals(mine, StringComparison.OrdinalIgnoreCase) || t.StartsWith(mine + "-", StringComparison.OrdinalIgnoreCase)))
                        any = true;
                }
                return any;
            }
            return true;
        }
    }

    /// <summary>Takes the figures of a path and keeps their bounds (curves by their control points).</summary>
    internal sealed class SvgPathBounds : IPath
    {
        private float _x0 = float.MaxValue, _y0 = float.MaxValue, _x1 = float.MinValue, _y1 = float.MinValue;
        private FillMode _fillMode;

        public bool IsEmpty => _x0 > _x1;

        public RectangleF Bounds => IsEmpty ? RectangleF.Empty : RectangleF.FromLTRB(_x0, _y0, _x1, _y1);

        public bool FigureStarted { get; private set; }

        public bool FigureHasSegments { get; private set; }

        private void Take(PointF p)
        {
            _x0 = Math.Min(_x0, p.X);
            _y0 = Math.Min(_y0, p.Y);
            _x1 = Math.Max(_x1, p.X);
            _y1 = Math.Max(_y1, p.Y);
        }

        public void SetFillMode(FillMode fillMode) => _fillMode = fillMode;

        public FillMode GetFillMode() => _fillMode;

        public void BeginFigure(PointF point)
        {
            Take(point);
            FigureStarted = true;
            FigureHasSegments = false;
        }

        public void AddLine(PointF point)
        {
            Take(point);
            FigureHasSegments = true;
        }

        public void AddBezier(PointF controlPoint1, PointF controlPoint2, PointF endPoint)
        {
            Take(controlPoint1);
            Take(controlPoint2);
            AddLine(endPoint);
        }

        public void AddQuadraticBezier(PointF controlPoint, PointF endPoint)
        {
            Take(controlPoint);
            AddLine(endPoint);
        }

        /// <summary>An arc stays within its radii of its end point (the ellipse holds both ends).</summary>
        public void AddArc(ArcSegment arc)
        {
            float r = Math.Max(arc.Size.Width, arc.Size.Height);
            Take(new PointF(arc.Point.X - 2 * r, arc.Point.Y - 2 * r));
            Take(new PointF(arc.Point.X + 2 * r, arc.Point.Y + 2 * r));
            AddLine(arc.Point);
        }

        public void EndFigure(FigureEnd figureEnd) => FigureStarted = FigureHasSegments = false;

        public void CancelFigure() => FigureStarted = FigureHasSegments = false;

        public void Close()
        {
            FigureStarted = FigureHasSegments = false;
            IsClosed = true;
        }

        public bool IsClosed { get; private set; }

        public RectangleF GetBounds(Matrix3x2 transform) => IsEmpty ? RectangleF.Empty : Transform(Bounds, transform);

        /// <summary>The bounds of a rectangle's corners through a matrix.</summary>
        internal static RectangleF Transform(RectangleF r, Matrix3x2 m)
        {
            float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
            foreach (var v in new[] { new Vector2(r.Left, r.Top), new Vector2(r.Right, r.Top), new Vector2(r.Left, r.Bottom), new Vector2(r.Right, r.Bottom) })
            {
                var t = Vector2.Transform(v, m);
                x0 = Math.Min(x0, t.X);
                y0 = Math.Min(y0, t.Y);
                x1 = Math.Max(x1, t.X);
                y1 = Math.Max(y1, t.Y);
            }
            return RectangleF.FromLTRB(x0, y0, x1, y1);
        }

        public void Dispose() => FigureStarted = false;
    }
}
