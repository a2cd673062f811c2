using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Svg
{
    // The steps of text: a text element draws (or measures) its runs through a TextRunRenderer.
    public abstract partial class SvgElement
    {
        /// <summary>Draws the element's text when it is visible (the step under the name text elements override).</summary>
        internal virtual void RenderIfVisible(PaintContext g)
        {
            // Visibility hides what an element draws itself (text); a group passes it on to its children.
            if (!(this is SvgTextContentElement) || IsVisible())
                RenderTextRuns(g);
        }

        /// <summary>Draws the runs of text (or, for other elements, the children).</summary>
        internal virtual void RenderTextRuns(PaintContext p)
        {
            PaintFirstValidChild(p);
        }

        /// <summary>Measures the runs of text (or, for other elements, the children).</summary>
        internal virtual void CollectTextRuns(RenderContext p)
        {
            RenderFirstValidChild(p);
        }

        /// <summary>Whether the element's x and y lists give a position (absent lists count as 0; an empty list gives none).</summary>
        internal bool HasXY()
        {
            var x = GetAttribute(SvgAttributeType.TextX) as LengthListAttribute;
            var y = GetAttribute(SvgAttributeType.TextY) as LengthListAttribute;
            return (x == null || x.Values.Count > 0) && (y == null || y.Values.Count > 0);
        }
    }

    /// <summary>
    /// Lays out and draws (or measures) the text of a text element: the pieces of its text (collapsed by xml:space)
    /// in document order, each in the font and fill of the element it stands in, at the current text position, moved
    /// by the x, y, dx, dy and rotate lists of the text and its tspans; chunks (text begun at an absolute x) are
    /// aligned by their text-anchor; a textPath's text follows its path.
    /// </summary>
    internal sealed class TextRunRenderer
    {
        private readonly LayoutContext _context;
        private readonly SvgTextElement _text;
        private readonly List<string> _texts;
        private readonly SvgGraphicsElement _parentGraphics;
        private readonly List<Frame> _frames = new List<Frame>();
        private readonly List<Placed> _chunk = new List<Placed>();
        private int _index;
        private float _x, _y;
        private string _anchor;

        /// <summary>An element whose position lists apply to its characters, and how many of them were placed.</summary>
        private sealed class Frame
        {
            public SvgElement Element;
            public List<SvgLength> X, Y, DX, DY;
            public List<float> Rotate;
            public int Count;
        }

        /// <summary>Text placed at its baseline origin, waiting for its chunk's anchor.</summary>
        private struct Placed
        {
            public string Text;
            public TextFormat Format;
            public PointF Origin;
            public float Angle, Width;
            public bool OwnAngle;
        }

        internal TextRunRenderer(LayoutContext context, SvgTextElement text, List<string> texts, SvgGraphicsElement parentGraphics)
        {
            _context = context;
            _text = text;
            _texts = texts;
            _parentGraphics = parentGraphics;
            _frames.Add(FrameOf(text));
            _anchor = Inherited(text, "text-anchor") ?? "start";
        }

        private static Frame FrameOf(SvgElement e) => new Frame
        {
            Element = e,
            X = (e.GetAttribute(SvgAttributeType.TextX) as LengthListAttribute)?.Values,
            Y = (e.GetAttribute(SvgAttributeType.TextY) as LengthListAttribute)?.Values,
            DX = (e.GetAttribute(SvgAttributeType.TextDX) as LengthListAttribute)?.Values,
            DY = (e.GetAttribute(SvgAttributeType.TextDY) as LengthListAttribute)?.Values,
            Rotate = (e.GetAttribute(SvgAttributeType.TextRotate) as NumberListAttribute)?.Values,
        };

        /// <summary>Lays out the next piece of text, of the text element itself.</summary>
        internal void Render() => Lay(_text, NextPiece());

        /// <summary>Lays out the pieces of a tspan (its own content, nested tspans and links), in its position lists.</summary>
        internal void RenderTSpan(SvgTSpanElement tspan)
        {
            _frames.Add(FrameOf(tspan));
            LayChildren(tspan, true);
            _frames.RemoveAt(_frames.Count - 1);
        }

        /// <summary>Lays out the pieces of a link in text.</summary>
        internal void RenderAnchor(SvgAnchorElement anchor) => LayChildren(anchor, true);

        private void LayChildren(SvgElement parent, bool withAnchors)
        {
            foreach (var c in (parent.GetChildren() ?? parent.Children).ToArray())
            {
                if (c is SvgContentElement ce)
                {
                    if (!string.IsNullOrEmpty(ce.Content))
                        Lay(parent, NextPiece());
                }
                else if (c is SvgTSpanElement ts)
                {
                    if (ts.IsDisplayed())
                        RenderTSpan(ts);
                }
                else if (withAnchors && c is SvgAnchorElement a && a.IsDisplayed())
                    LayChildren(a, false);
            }
        }

        private string NextPiece() => _index < _texts.Count ? _texts[_index++] : null;

        /// <summary>
        /// Lays the text of a textPath along its path (its path attribute, else the shape its href names), from its
        /// startOffset; false when it has no path (the text after it is not laid out then).
        /// </summary>
        internal bool RenderTextPath(SvgTextPathElement textPath)
        {
            var data = textPath.Path;
            if (data == null && textPath.Href is SvgReference href && href.ReferenceType == SvgReferenceType.ID)
                data = (textPath.Document?.GetElementByID(href.ID) as SvgGeometryElement)?.BuildPathData(_context, false);
            if (data == null)
            {
                foreach (var c in textPath.Children)
                    if (c is SvgContentElement ce && !string.IsNullOrEmpty(ce.Content))
                        NextPiece();
                return false;
            }
            Flush();
            var line = new SvgPolyline();
            data.AddTo(line);
            float total = line.Length;
            var start = textPath.StartOffset ?? SvgLength.Zero;
            float s = start.Units == SvgLengthUnits.Percentage ? start.Value * total / 100f : start.GetPixelLength(_context, LengthAxis.X);
            foreach (var c in textPath.Children)
            {
                if (!(c is SvgContentElement ce) || string.IsNullOrEmpty(ce.Content))
                    continue;
                var piece = NextPiece();
                if (piece == null)
                    continue;
                var format = FormatOf(textPath);
                foreach (var ch in Characters(piece))
                {
                    float w = Measure(ch, format);
                    float mid = s + w / 2f;
                    if (mid >= 0f && mid <= total)
                    {
                        var (p, angle) = line.At(mid);
                        var dir = new Vector2(MathF.Cos(angle), MathF.Sin(angle));
                        var origin = new PointF(p.X - dir.X * w / 2f, p.Y - dir.Y * w / 2f);
                        Draw(new Placed { Text = ch, Format = format, Origin = origin, Angle = angle * 180f / MathF.PI, Width = w, OwnAngle = true });
                        _x = origin.X + dir.X * w;
                        _y = origin.Y + dir.Y * w;
                    }
                    s += w;
                }
            }
            return true;
        }

        /// <summary>Draws the chunk laid out last.</summary>
        internal void Finish() => Flush();

        /// <summary>Lays out a piece of text of an element: character by character where position lists apply, else in runs.</summary>
        private void Lay(SvgElement owner, string text)
        {
            if (string.IsNullOrEmpty(text))
                return;
            var format = FormatOf(owner);
            string run = string.Empty;
            float runAngle = 0f;
            foreach (var ch in Characters(text))
            {
                var (x, y, dx, dy, rotate) = NextPosition();
                bool moves = x.HasValue || y.HasValue || dx != 0f || dy != 0f;
                if (run.Length > 0 && (moves || rotate != runAngle))
                {
                    Place(run, format, runAngle);
                    run = string.Empty;
                }
                if (x.HasValue)
                {
                    Flush();
                    _anchor = Inherited(owner, "text-anchor") ?? "start";
                    _x = x.Value;
                }
                if (y.HasValue)
                    _y = y.Value;
                _x += dx;
                _y += dy;
                run += ch;
                runAngle = rotate;
            }
            if (run.Length > 0)
                Place(run, format, runAngle);
        }

        /// <summary>
        /// The position values of the next character: of each list, the innermost element's that has one for its
        /// character count (rotate keeps its last value).
        /// </summary>
        private (float? x, float? y, float dx, float dy, float rotate) NextPosition()
        {
            float? x = null, y = null, rotate = null;
            float dx = 0f, dy = 0f;
            bool dxSet = false, dySet = false;
            for (int i = _frames.Count - 1; i >= 0; i--)
            {
                var f = _frames[i];
                int k = f.Count;
                if (!x.HasValue && f.X != null && k < f.X.Count)
                    x = f.X[k].GetPixelLength(_context, LengthAxis.X);
                if (!y.HasValue && f.Y != null && k < f.Y.Count)
                    y = f.Y[k].GetPixelLength(_context, LengthAxis.Y);
                if (!dxSet && f.DX != null && k < f.DX.Count)
                {
                    dx = f.DX[k].GetPixelLength(_context, LengthAxis.X);
                    dxSet = true;
                }
                if (!dySet && f.DY != null && k < f.DY.Count)
                {
                    dy = f.DY[k].GetPixelLength(_context, LengthAxis.Y);
                    dySet = true;
                }
                if (!rotate.HasValue && f.Rotate != null && f.Rotate.Count > 0)
                    rotate = f.Rotate[Math.Min(k, f.Rotate.Count - 1)];
                f.Count++;
            }
            return (x, y, dx, dy, rotate ?? 0f);
        }

        private void Place(string run, TextFormat format, float angle)
        {
            float w = Measure(run, format);
            _chunk.Add(new Placed { Text = run, Format = format, Origin = new PointF(_x, _y), Angle = angle, Width = w });
            _x += w;
        }

        /// <summary>Draws the chunk, moved by its text-anchor (middle: half its advance back, end: all of it).</summary>
        private void Flush()
        {
            if (_chunk.Count == 0)
                return;
            float left = float.MaxValue, right = float.MinValue;
            foreach (var p in _chunk)
            {
                left = Math.Min(left, p.Origin.X);
                right = Math.Max(right, p.Origin.X + p.Width);
            }
            float shift = _anchor == "middle" ? -(right - left) / 2f : _anchor == "end" ? -(right - left) : 0f;
            foreach (var p in _chunk)
            {
                var q = p;
                q.Origin = new PointF(p.Origin.X + shift, p.Origin.Y);
                Draw(q);
            }
            _chunk.Clear();
        }

        /// <summary>Draws (or measures) text with its baseline origin at its point, turned by its angle about that point.</summary>
        private void Draw(Placed p)
        {
            var tl = new TextLayout(_context is PaintContext pc0 ? pc0.Graphics.Resolution : SvgLength.PixelsPerInch);
            tl.Append(p.Text, p.Format);
            tl.PerformLayout(true);
            if (tl.Lines.Count == 0)
                return;
            var line = tl.Lines[0];
            var m = Matrix3x2.CreateTranslation(0f, 0f);
            if (p.Angle != 0f)
                m = Matrix3x2.CreateRotation(p.Angle * MathF.PI / 180f);
            m = m * Matrix3x2.CreateTranslation(p.Origin.X, p.Origin.Y) * _context.Transform;
            var top = new PointF(0f, -(line.Position + line.Baseline));
            if (_context is PaintContext pc)
            {
                pc.Graphics.Transform = m;
                pc.Graphics.DrawTextLayout(tl, top);
                pc.Graphics.Transform = _context.Transform;
            }
            else if (_context is RenderContext rc)
            {
                rc.Save();
                rc.SetTransform(m);
                rc.AddRect(new RectangleF(top.X, top.Y, p.Width, line.Height));
                rc.Restore();
            }
        }

        /// <summary>The advance of text in a format (its blanks at the end counted).</summary>
        private float Measure(string text, TextFormat format)
        {
            var tl = new TextLayout(SvgLength.PixelsPerInch);
            tl.Append(text + "|", format);
            tl.PerformLayout(true);
            var bar = new TextLayout(SvgLength.PixelsPerInch);
            bar.Append("|", format);
            bar.PerformLayout(true);
            return Math.Max(0f, tl.ContentWidth - bar.ContentWidth);
        }

        /// <summary>The characters of text (a surrogate pair is one).</summary>
        private static IEnumerable<string> Characters(string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                if (char.IsHighSurrogate(text[i]) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                {
                    yield return text.Substring(i, 2);
                    i++;
                }
                else
                    yield return text[i].ToString();
            }
        }

        /// <summary>The format of the text of an element: its font (family, weight, style), size and fill colour.</summary>
        private TextFormat FormatOf(SvgElement e)
        {
            bool bold = Inherited(e, "font-weight") is string weight && (weight == "bold" || weight == "bolder"
                || int.TryParse(weight, NumberStyles.Integer, CultureInfo.InvariantCulture, out int w) && w >= 600);
            bool italic = Inherited(e, "font-style") is string style && (style == "italic" || style == "oblique");
            var format = new TextFormat
            {
                Font = FindFont(Inherited(e, "font-family"), bold, italic),
                FontSize = FontSize(e),
                FontSizeInGraphicUnits = true,
                FontBold = bold,
                FontItalic = italic,
                ForeColor = FillOf(e),
            };
            return format;
        }

        /// <summary>The fill colour of an element's text, with its fill-opacity (a paint server's one colour; transparent for none).</summary>
        private Color FillOf(SvgElement e)
        {
            var fill = Inherited(e, "fill") ?? "black";
            if (fill == "currentColor")
                fill = Inherited(e, "color") ?? "black";
            float opacity = SvgRenderer.Num(Inherited(e, "fill-opacity"), 1f);
            if (fill.StartsWith("url(", StringComparison.Ordinal))
                return SvgRenderer.ServerColor(e, fill, opacity) ?? Color.Transparent;
            if (fill == "none" || !SvgColor.TryParse(fill, out var c) || c.IsCurrentColor)
                return Color.Transparent;
            return Color.FromArgb((int)Math.Round(c.Rgb.A * Math.Clamp(opacity, 0f, 1f)), c.Rgb);
        }

        /// <summary>The font size of an element in user units: em and percentages of its parent's (16 at the top).</summary>
        private float FontSize(SvgElement e)
        {
            if (e == null)
                return _context.FontSize > 0f ? _context.FontSize : 16f;
            var fs = SvgRenderer.Get(e, "font-size");
            float parent = FontSize(e.Parent);
            if (fs == null || !SvgLength.TryParse(fs, out var l) || l.Units == SvgLengthUnits.Auto)
                return parent;
            return l.ToPixels(parent, parent);
        }

        /// <summary>A property of the element, else of the first of its parents that has it.</summary>
        private static string Inherited(SvgElement e, string name)
        {
            for (; e != null; e = e.Parent)
            {
                var v = SvgRenderer.Get(e, name);
                if (v != null && v != "inherit")
                    return v;
            }
            return null;
        }

        private static readonly Dictionary<string, string[]> Generic = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            ["serif"] = new[] { "Liberation Serif", "DejaVu Serif", "Times New Roman" },
            ["sans-serif"] = new[] { "Liberation Sans", "DejaVu Sans", "Arial" },
            ["monospace"] = new[] { "Liberation Mono", "DejaVu Sans Mono", "Courier New" },
        };

        /// <summary>The first font of the family list the machine has (generic families by their usual fonts), else a sans-serif one.</summary>
        private static Font FindFont(string families, bool bold, bool italic)
        {
            var names = new List<string>();
            foreach (var part in (families ?? string.Empty).Split(','))
            {
                var n = part.Trim().Trim('\'', '"');
                if (n.Length == 0)
                    continue;
                if (Generic.TryGetValue(n, out var list))
                    names.AddRange(list);
                else
                    names.Add(n);
            }
            names.AddRange(Generic["sans-serif"]);
            return FontCollection.SystemFonts.FindFamilyName(names.ToArray(), bold, italic);
        }
    }

    /// <summary>Takes the figures of a path as polylines (curves flattened) and finds points along them by length.</summary>
    internal sealed class SvgPolyline : IPath
    {
        private readonly List<PointF> _points = new List<PointF>();
        private readonly List<float> _lengths = new List<float>();
        private readonly List<bool> _starts = new List<bool>();
        private PointF _current;
        private FillMode _fillMode;

        /// <summary>The length of all figures.</summary>
        public float Length => _lengths.Count == 0 ? 0f : _lengths[_lengths.Count - 1];

        /// <summary>The point at a length along the figures, and the direction there (radians).</summary>
        public (PointF point, float angle) At(float s)
        {
            for (int i = 1; i < _points.Count; i++)
            {
                if (_starts[i] || _lengths[i] < s && i < _points.Count - 1)
                    continue;
                var a = _points[i - 1];
                var b = _points[i];
                float seg = _lengths[i] - _lengths[i - 1];
                float t = seg <= 0f ? 0f : Math.Clamp((s - _lengths[i - 1]) / seg, 0f, 1f);
                return (new PointF(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t), MathF.Atan2(b.Y - a.Y, b.X - a.X));
            }
            return (_points.Count > 0 ? _points[_points.Count - 1] : PointF.Empty, 0f);
        }

        public bool FigureStarted { get; private set; }

        public bool FigureHasSegments { get; private set; }

        public void SetFillMode(FillMode fillMode) => _fillMode = fillMode;

        public FillMode GetFillMode() => _fillMode;

        public void BeginFigure(PointF point)
        {
            _current = point;
            _points.Add(point);
            _lengths.Add(Length);
            _starts.Add(true);
            FigureStarted = true;
            FigureHasSegments = false;
        }

        public void AddLine(PointF point)
        {
            float d = MathF.Sqrt((point.X - _current.X) * (point.X - _current.X) + (point.Y - _current.Y) * (point.Y - _current.Y));
            _lengths.Add(Length + d);
            _points.Add(point);
            _starts.Add(false);
            _current = point;
            FigureHasSegments = true;
        }

        public void AddBezier(PointF controlPoint1, PointF controlPoint2, PointF endPoint)
        {
            var p0 = _current;
            for (int i = 1; i <= 16; i++)
            {
                float t = i / 16f, u = 1f - t;
                AddLine(new PointF(
                    u * u * u * p0.X + 3 * u * u * t * controlPoint1.X + 3 * u * t * t * controlPoint2.X + t * t * t * endPoint.X,
                    u * u * u * p0.Y + 3 * u * u * t * controlPoint1.Y + 3 * u * t * t * controlPoint2.Y + t * t * t * endPoint.Y));
            }
        }

        public void AddQuadraticBezier(PointF controlPoint, PointF endPoint)
        {
            var p0 = _current;
            AddBezier(new PointF(p0.X + 2f / 3f * (controlPoint.X - p0.X), p0.Y + 2f / 3f * (controlPoint.Y - p0.Y)),
                new PointF(endPoint.X + 2f / 3f * (controlPoint.X - endPoint.X), endPoint.Y + 2f / 3f * (controlPoint.Y - endPoint.Y)), endPoint);
        }

        public void AddArc(ArcSegment arc)
        {
            var pts = arc.ToBeziers(_current);
            if (pts == null || pts.Count < 3)
            {
                AddLine(arc.Point);
                return;
            }
            for (int i = 0; i + 2 < pts.Count; i += 3)
                AddBezier(pts[i], pts[i + 1], pts[i + 2]);
        }

        public void EndFigure(FigureEnd figureEnd)
        {
            if (figureEnd == FigureEnd.Closed)
            {
                for (int i = _starts.Count - 1; i >= 0; i--)
                    if (_starts[i])
                    {
                        AddLine(_points[i]);
                        break;
                    }
            }
            FigureStarted = FigureHasSegments = false;
        }

        public void CancelFigure() => FigureStarted = FigureHasSegments = false;

        public void Close()
        {
            FigureStarted = FigureHasSegments = false;
            IsClosed = true;
        }

        public bool IsClosed { get; private set; }

        public RectangleF GetBounds(Matrix3x2 transform)
        {
            var b = new SvgPathBounds();
            foreach (var p in _points)
                b.AddLine(p);
            return b.GetBounds(transform);
        }

        public void Dispose() => FigureStarted = false;
    }
}
