using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Drawing;

namespace GrapeCity.Documents.Imaging
{
    /// <summary>
    /// A closed figure the rasteriser fills: Flatten maps it to device space as a polygon
    /// (TransformedPoints, the last point joining the first) with its bounds.
    /// </summary>
    public interface IFigure
    {
        /// <summary>
        /// Maps the figure through the transform and flattens its curves; false when the result
        /// has no area to fill (fewer than three points, or all of them on one line).
        /// </summary>
        bool Flatten(Matrix3x2 transform);

        /// <summary>The polygon of the last Flatten.</summary>
        PointF[] TransformedPoints { get; }

        float TransformedMinX { get; }
        float TransformedMinY { get; }
        float TransformedMaxX { get; }
        float TransformedMaxY { get; }

        /// <summary>How many edges of the last Flatten a scanline can cross (0 when it failed).</summary>
        int MaxIntersections { get; }
    }

    /// <summary>
    /// The flattening both figure kinds share: the polygon, its bounds and its edge count.
    /// </summary>
    public abstract class FigureBase : IFigure
    {
        /// <summary>How far (in device pixels) a flattened curve may stray from the curve.</summary>
        internal const float Tolerance = 0.2f;

        private PointF[] _points = Array.Empty<PointF>();
        private int _maxIntersections;

        public PointF[] TransformedPoints => _points;
        public float TransformedMinX { get; private set; }
        public float TransformedMinY { get; private set; }
        public float TransformedMaxX { get; private set; }
        public float TransformedMaxY { get; private set; }
        public int MaxIntersections => _maxIntersections;

        /// <summary>Adds the figure's device-space polygon to points.</summary>
        protected abstract void AddPoints(List<PointF> points, Matrix3x2 transform);

        public bool Flatten(Matrix3x2 transform)
        {
            var pts = new List<PointF>();
            AddPoints(pts, transform);
            // Repeated points add nothing but zero-length edges.
            var clean = new List<PointF>(pts.Count);
            foreach (var p in pts)
                if (clean.Count == 0 || clean[clean.Count - 1] != p)
                    clean.Add(p);
            if (clean.Count > 1 && clean[0] == clean[clean.Count - 1])
                clean.RemoveAt(clean.Count - 1);
            _points = clean.ToArray();
            _maxIntersections = 0;
            if (_points.Length < 3)
                return false;
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            double area2 = 0;
            for (int i = 0; i < _points.Length; i++)
            {
                var p = _points[i];
                var q = _points[(i + 1) % _points.Length];
                if (float.IsNaN(p.X) || float.IsNaN(p.Y) || float.IsInfinity(p.X) || float.IsInfinity(p.Y))
                    return false;
                minX = Math.Min(minX, p.X); maxX = Math.Max(maxX, p.X);
                minY = Math.Min(minY, p.Y); maxY = Math.Max(maxY, p.Y);
                area2 += (double)p.X * q.Y - (double)q.X * p.Y;
            }
            TransformedMinX = minX; TransformedMinY = minY; TransformedMaxX = maxX; TransformedMaxY = maxY;
            // A figure whose points all lie on one line covers nothing. (Self-crossing figures
            // can sum to zero area and still cover pixels, so only a flat bounding box counts.)
            if (maxX - minX <= 0f || maxY - minY <= 0f || (area2 == 0 && IsCollinear(_points)))
                return false;
            _maxIntersections = _points.Length;
            return true;
        }

        private static bool IsCollinear(PointF[] p)
        {
            for (int i = 2; i < p.Length; i++)
            {
                double c = ((double)p[1].X - p[0].X) * ((double)p[i].Y - p[0].Y) - ((double)p[1].Y - p[0].Y) * ((double)p[i].X - p[0].X);
                if (Math.Abs(c) > 1e-9)
                    return false;
            }
            return true;
        }
    }

    /// <summary>
    /// An axis-aligned rectangle (before the transform).
    /// </summary>
    public sealed class RectangularFigure : FigureBase
    {
        private readonly RectangleF _rect;

        public RectangularFigure(RectangleF rect)
        {
            _rect = rect;
        }

        public RectangularFigure(float x, float y, float width, float height)
            : this(new RectangleF(x, y, width, height))
        {
        }

        public RectangularFigure(int x, int y, int width, int height)
            : this(new RectangleF(x, y, width, height))
        {
        }

        public RectangleF Rectangle => _rect;

        protected override void AddPoints(List<PointF> points, Matrix3x2 m)
        {
            points.Add(Map(_rect.Left, _rect.Top, m));
            points.Add(Map(_rect.Right, _rect.Top, m));
            points.Add(Map(_rect.Right, _rect.Bottom, m));
            points.Add(Map(_rect.Left, _rect.Bottom, m));
        }

        internal static PointF Map(float x, float y, Matrix3x2 m)
        {
            var v = Vector2.Transform(new Vector2(x, y), m);
            return new PointF(v.X, v.Y);
        }
    }

    /// <summary>
    /// A figure of lines and quadratic and cubic Bezier curves from a start point, closed by a
    /// line back to the start.
    /// </summary>
    public sealed class PathFigure : FigureBase
    {
        // Each segment: kind (1 line, 2 quadratic, 3 cubic) and its points, the last being the
        // end point.
        private readonly List<(int kind, PointF a, PointF b, PointF c)> _segments = new List<(int, PointF, PointF, PointF)>();

        public PathFigure(PointF start)
        {
            Start = start;
        }

        public PointF Start { get; }

        public int SegmentCount => _segments.Count;

        /// <summary>False for a figure ended open: it is filled as if closed, but its stroke has ends.</summary>
        public bool IsClosed { get; internal set; } = true;

        internal PointF CurrentPoint => _segments.Count == 0 ? Start : _segments[_segments.Count - 1].kind switch
        {
            1 => _segments[_segments.Count - 1].a,
            2 => _segments[_segments.Count - 1].b,
            _ => _segments[_segments.Count - 1].c,
        };

        internal void AddLine(PointF p) => _segments.Add((1, p, default, default));
        internal void AddQuadratic(PointF c, PointF p) => _segments.Add((2, c, p, default));
        internal void AddCubic(PointF c1, PointF c2, PointF p) => _segments.Add((3, c1, c2, p));

        /// <summary>A copy with the points in reverse order (the opposite winding).</summary>
        internal PathFigure Reversed()
        {
            var f = new PathFigure(CurrentPoint);
            var starts = new List<PointF> { Start };
            foreach (var s in _segments)
                starts.Add(s.kind == 1 ? s.a : s.kind == 2 ? s.b : s.c);
            for (int i = _segments.Count - 1; i >= 0; i--)
            {
                var s = _segments[i];
                var to = starts[i];
                if (s.kind == 1) f.AddLine(to);
                else if (s.kind == 2) f.AddQuadratic(s.a, to);
                else f.AddCubic(s.b, s.a, to);
            }
            return f;
        }

        /// <summary>The figure flattened in user space (for stroking).</summary>
        internal List<PointF> Polyline(float tolerance)
        {
            var pts = new List<PointF>();
            AddPoints(pts, Matrix3x2.Identity, tolerance);
            return pts;
        }

        protected override void AddPoints(List<PointF> points, Matrix3x2 m)
        {
            AddPoints(points, m, Tolerance);
        }

        private void AddPoints(List<PointF> points, Matrix3x2 m, float tolerance)
        {
            var cur = RectangularFigure.Map(Start.X, Start.Y, m);
            points.Add(cur);
            foreach (var s in _segments)
            {
                switch (s.kind)
                {
                    case 1:
                        cur = RectangularFigure.Map(s.a.X, s.a.Y, m);
                        points.Add(cur);
                        break;
                    case 2:
                        {
                            // A quadratic is the cubic with control points 2/3 of the way to its control.
                            var c = RectangularFigure.Map(s.a.X, s.a.Y, m);
                            var e = RectangularFigure.Map(s.b.X, s.b.Y, m);
                            var c1 = new PointF(cur.X + 2f / 3f * (c.X - cur.X), cur.Y + 2f / 3f * (c.Y - cur.Y));
                            var c2 = new PointF(e.X + 2f / 3f * (c.X - e.X), e.Y + 2f / 3f * (c.Y - e.Y));
                            FlattenCubic(points, cur, c1, c2, e, tolerance);
                            cur = e;
                            break;
                        }
                    default:
                        {
                            var c1 = RectangularFigure.Map(s.a.X, s.a.Y, m);
                            var c2 = RectangularFigure.Map(s.b.X, s.b.Y, m);
                            var e = RectangularFigure.Map(s.c.X, s.c.Y, m);
                            FlattenCubic(points, cur, c1, c2, e, tolerance);
                            cur = e;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Adds the cubic from p0 as straight pieces (not p0 itself): as many as make each piece
        /// stray less than the tolerance, from the bound on the curve's second differences.
        /// </summary>
        internal static void FlattenCubic(List<PointF> points, PointF p0, PointF p1, PointF p2, PointF p3, float tolerance)
        {
            double ddx = Math.Max(Math.Abs(p0.X - 2 * p1.X + p2.X), Math.Abs(p1.X - 2 * p2.X + p3.X));
            double ddy = Math.Max(Math.Abs(p0.Y - 2 * p1.Y + p2.Y), Math.Abs(p1.Y - 2 * p2.Y + p3.Y));
            double dd = Math.Sqrt(ddx * ddx + ddy * ddy);
            int n = (int)Math.Ceiling(Math.Sqrt(3.0 * dd / (4.0 * tolerance)));
            n = Math.Clamp(n, 1, 1000);
            for (int i = 1; i <= n; i++)
            {
                float t = (float)i / n, u = 1 - t;
                float a = u * u * u, b = 3 * u * u * t, c = 3 * u * t * t, d = t * t * t;
                points.Add(new PointF(a * p0.X + b * p1.X + c * p2.X + d * p3.X, a * p0.Y + b * p1.Y + c * p2.Y + d * p3.Y));
            }
        }
    }

    /// <summary>
    /// A polygon given by its points.
    /// </summary>
    public sealed class PolygonFigure : FigureBase
    {
        private readonly PointF[] _points;

        public PolygonFigure(PointF[] points)
        {
            _points = points ?? Array.Empty<PointF>();
        }

        protected override void AddPoints(List<PointF> points, Matrix3x2 m)
        {
            foreach (var p in _points)
                points.Add(RectangularFigure.Map(p.X, p.Y, m));
        }
    }

    /// <summary>
    /// Figures the rasteriser fills, with the rule that decides what is inside where they overlap.
    /// </summary>
    public sealed class GraphicsPath
    {
        public GraphicsPath(IFigure[] figures)
            : this(FillMode.Alternate, figures)
        {
        }

        public GraphicsPath(FillMode fillMode, IFigure[] figures)
        {
            FillMode = fillMode;
            Figures = figures ?? Array.Empty<IFigure>();
        }

        public FillMode FillMode { get; set; }

        public IFigure[] Figures { get; }

        /// <summary>
        /// The area the pen covers when it strokes the figures, as a path filled by the winding
        /// rule: a quadrilateral for each straight piece, the pen's joins between them, its caps
        /// at the ends of open figures, and its dashes. A pen of no width strokes 1 unit wide.
        /// </summary>
        public GraphicsPath Widen(Pen pen)
        {
            if (pen == null)
                throw new ArgumentNullException(nameof(pen));
            float w = pen.Width > 0f ? pen.Width / 2f : 0.5f;
            var result = new List<IFigure>();
            foreach (var f in Figures)
            {
                var (pts, closed) = Outline(f);
                if (pts.Count < 2)
                    continue;
                var pattern = pen.DashStyle != DashStyle.Solid ? pen.DashPattern : null;
                if (pattern != null && pattern.Length > 0 && Array.Exists(pattern, d => d > 0f))
                {
                    if (closed)
                        pts.Add(pts[0]);
                    foreach (var dash in Stroker.Dashes(pts, pattern, pen.DashOffset, 2 * w))
                        Stroker.Stroke(result, dash, false, w, pen);
                }
                else
                {
                    Stroker.Stroke(result, pts, closed, w, pen);
                }
            }
            return new GraphicsPath(FillMode.Winding, result.ToArray());
        }

        /// <summary>
        /// The extremes of the figures' points through the transform (curves flattened): the least x with the
        /// least and greatest y of the points at it, the greatest x with its least and greatest y, the least y
        /// with the least and greatest x at it, and the greatest y with its least and greatest x; all 0 when
        /// there are no points.
        /// </summary>
        internal void GetExtremes(Matrix3x2 transform, out float minX, out float minXLowY, out float minXHighY,
            out float maxX, out float maxXLowY, out float maxXHighY, out float minY, out float minYLowX, out float minYHighX,
            out float maxY, out float maxYLowX, out float maxYHighX)
        {
            const float tolerance = 0.01f;
            var points = new List<PointF>();
            foreach (var f in Figures)
            {
                f.Flatten(transform);
                if (f.TransformedPoints != null)
                    points.AddRange(f.TransformedPoints);
            }
            minX = minXLowY = minXHighY = maxX = maxXLowY = maxXHighY = 0f;
            minY = minYLowX = minYHighX = maxY = maxYLowX = maxYHighX = 0f;
            if (points.Count == 0)
                return;
            minX = points.Min(p => p.X); maxX = points.Max(p => p.X);
            minY = points.Min(p => p.Y); maxY = points.Max(p => p.Y);
            float x0 = minX, x1 = maxX, y0 = minY, y1 = maxY;
            var atMinX = points.Where(p => p.X - x0 <= tolerance).Select(p => p.Y).ToList();
            var atMaxX = points.Where(p => x1 - p.X <= tolerance).Select(p => p.Y).ToList();
            var atMinY = points.Where(p => p.Y - y0 <= tolerance).Select(p => p.X).ToList();
            var atMaxY = points.Where(p => y1 - p.Y <= tolerance).Select(p => p.X).ToList();
            minXLowY = atMinX.Min(); minXHighY = atMinX.Max();
            maxXLowY = atMaxX.Min(); maxXHighY = atMaxX.Max();
            minYLowX = atMinY.Min(); minYHighX = atMinY.Max();
            maxYLowX = atMaxY.Min(); maxYHighX = atMaxY.Max();
        }

        /// <summary>A figure's points in user space, and whether its stroke is closed.</summary>
        private static (List<PointF>, bool) Outline(IFigure f)
        {
            switch (f)
            {
                case PathFigure pf:
                    return (pf.Polyline(FigureBase.Tolerance / 4f), pf.IsClosed);
                case LineFigure lf:
                    return (lf.Polyline(), false);
                case PathBuilder.TransformedFigure tf:
                    {
                        var pts = tf._figure.Polyline(FigureBase.Tolerance / 4f);
                        for (int i = 0; i < pts.Count; i++)
                            pts[i] = RectangularFigure.Map(pts[i].X, pts[i].Y, tf._transform);
                        return (pts, tf._figure.IsClosed);
                    }
                default:
                    f.Flatten(Matrix3x2.Identity);
                    return (new List<PointF>(f.TransformedPoints), true);
            }
        }
    }

    /// <summary>
    /// Turns polylines into the polygons a pen covers.
    /// </summary>
    internal static class Stroker
    {
        public static void Stroke(List<IFigure> output, List<PointF> pts, bool closed, float w, Pen pen)
        {
            // Drop repeated points: they have no direction.
            var p = new List<PointF>(pts.Count);
            foreach (var q in pts)
                if (p.Count == 0 || p[p.Count - 1] != q)
                    p.Add(q);
            if (closed && p.Count > 1 && p[0] == p[p.Count - 1])
                p.RemoveAt(p.Count - 1);
            if (p.Count == 1)
            {
                // A dot: only caps show it.
                if (pen.LineCap == PenLineCap.Round)
                    Add(output, Circle(p[0], w));
                else if (pen.LineCap == PenLineCap.Square)
                    Add(output, new[] { new PointF(p[0].X - w, p[0].Y - w), new PointF(p[0].X + w, p[0].Y - w), new PointF(p[0].X + w, p[0].Y + w), new PointF(p[0].X - w, p[0].Y + w) });
                return;
            }
            int n = p.Count, segs = closed ? n : n - 1;
            for (int i = 0; i < segs; i++)
            {
                var a = p[i];
                var b = p[(i + 1) % n];
                var (nx, ny) = Normal(a, b, w);
                float ax = a.X, ay = a.Y, bx = b.X, by = b.Y;
                if (!closed && pen.LineCap == PenLineCap.Square)
                {
                    // Square caps lengthen the first and the last piece by half the width.
                    float dx = ny, dy = -nx;
                    if (i == 0) { ax -= dx; ay -= dy; }
                    if (i == segs - 1) { bx += dx; by += dy; }
                }
                Add(output, new[] { new PointF(ax + nx, ay + ny), new PointF(bx + nx, by + ny), new PointF(bx - nx, by - ny), new PointF(ax - nx, ay - ny) });
            }
            // Joins at the inner points (and at the start of a closed figure).
            for (int i = closed ? 0 : 1; i < (closed ? n : n - 1); i++)
                Join(output, p[(i - 1 + n) % n], p[i], p[(i + 1) % n], w, pen);
            if (!closed && pen.LineCap == PenLineCap.Round)
            {
                Add(output, Circle(p[0], w));
                Add(output, Circle(p[n - 1], w));
            }
        }

        private static (float, float) Normal(PointF a, PointF b, float w)
        {
            float dx = b.X - a.X, dy = b.Y - a.Y;
            float len = MathF.Sqrt(dx * dx + dy * dy);
            return (-dy / len * w, dx / len * w);
        }

        private static void Join(List<IFigure> output, PointF a, PointF b, PointF c, float w, Pen pen)
        {
            var (n1x, n1y) = Normal(a, b, w);
            var (n2x, n2y) = Normal(b, c, w);
            float cross = (b.X - a.X) * (c.Y - b.Y) - (b.Y - a.Y) * (c.X - b.X);
            if (Math.Abs(cross) < 1e-6f && (b.X - a.X) * (c.X - b.X) + (b.Y - a.Y) * (c.Y - b.Y) > 0)
                return; // straight on: the pieces already meet
            if (pen.LineJoin == PenLineJoin.Round)
            {
                Add(output, Circle(b, w));
                return;
            }
            // The outer side is the one the path turns away from.
            float s = cross > 0 ? -1f : 1f;
            var o1 = new PointF(b.X + s * n1x, b.Y + s * n1y);
            var o2 = new PointF(b.X + s * n2x, b.Y + s * n2y);
            if (pen.LineJoin == PenLineJoin.Miter || pen.LineJoin == PenLineJoin.MiterClipped)
            {
                // The miter tip lies where the two outer edges meet; its length over the half width
                // is 1 / cos(theta / 2).
                float mx = s * (n1x + n2x), my = s * (n1y + n2y);
                float cosHalf = MathF.Sqrt(Math.Max(0f, (1f + (n1x * n2x + n1y * n2y) / (w * w)) / 2f));
                float limit = pen.MiterLimit > 0f ? pen.MiterLimit : 10f;
                if (cosHalf > 1e-6f && 1f / cosHalf <= limit)
                {
                    float ml = MathF.Sqrt(mx * mx + my * my);
                    float d = w / cosHalf;
                    var tip = new PointF(b.X + mx / ml * d, b.Y + my / ml * d);
                    Add(output, new[] { b, o1, tip, o2 });
                    return;
                }
            }
            Add(output, new[] { b, o1, o2 });
        }

        private static PointF[] Circle(PointF c, float r)
        {
            int n = Math.Clamp((int)MathF.Ceiling(MathF.PI / MathF.Acos(Math.Max(-1f, 1f - FigureBase.Tolerance / Math.Max(r, 0.01f)))), 8, 256);
            var pts = new PointF[n];
            for (int i = 0; i < n; i++)
            {
                double t = 2 * Math.PI * i / n;
                pts[i] = new PointF(c.X + r * (float)Math.Cos(t), c.Y + r * (float)Math.Sin(t));
            }
            return pts;
        }

        /// <summary>
        /// Adds a polygon with a positive signed area, so that every piece winds the same way and
        /// the winding rule fills their union.
        /// </summary>
        private static void Add(List<IFigure> output, PointF[] poly)
        {
            double a = 0;
            for (int i = 0; i < poly.Length; i++)
            {
                var p = poly[i];
                var q = poly[(i + 1) % poly.Length];
                a += (double)p.X * q.Y - (double)q.X * p.Y;
            }
            if (a < 0)
                Array.Reverse(poly);
            if (a != 0)
                output.Add(new PolygonFigure(poly));
        }

        /// <summary>
        /// The "on" pieces of a polyline under a dash pattern (lengths in pen widths, from
        /// offset).
        /// </summary>
        public static List<List<PointF>> Dashes(List<PointF> pts, float[] pattern, float offset, float width)
        {
            var result = new List<List<PointF>>();
            float total = 0f;
            foreach (var d in pattern)
                total += Math.Max(0f, d) * width;
            int k = 0;
            float left = Math.Max(0f, pattern[0]) * width;
            bool on = true;
            // Skip the offset into the pattern.
            float skip = total > 0 ? (offset * width) % total : 0f;
            while (skip > 0f)
            {
                if (skip < left) { left -= skip; break; }
                skip -= left;
                k = (k + 1) % pattern.Length;
                on = k % 2 == 0;
                left = Math.Max(0f, pattern[k]) * width;
            }
            List<PointF> cur = on ? new List<PointF> { pts[0] } : null;
            for (int i = 0; i + 1 < pts.Count; i++)
            {
                var a = pts[i];
                var b = pts[i + 1];
                float len = MathF.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
                float pos = 0f;
                while (len - pos > left)
                {
                    pos += left;
                    var q = new PointF(a.X + (b.X - a.X) * pos / len, a.Y + (b.Y - a.Y) * pos / len);
                    if (on)
                    {
                        cur.Add(q);
                        result.Add(cur);
                        cur = null;
                    }
                    else
                    {
                        cur = new List<PointF> { q };
                    }
                    k = (k + 1) % pattern.Length;
                    on = k % 2 == 0;
                    left = Math.Max(0f, pattern[k]) * width;
                }
                left -= len - pos;
                if (on)
                    cur.Add(b);
            }
            if (on && cur != null && cur.Count > 1)
                result.Add(cur);
            return result;
        }
    }

    /// <summary>
    /// Builds figures of lines and curves into a GraphicsPath.
    /// </summary>
    public sealed class PathBuilder
    {
        private readonly List<PathFigure> _figures;
        private readonly bool _reverseWinding;
        private PathFigure _current;

        /// <summary>
        /// A builder with room for figureCapacity figures; with reverseWinding every figure is
        /// given its points in reverse order.
        /// </summary>
        public PathBuilder(int figureCapacity = 16, bool reverseWinding = false)
        {
            _figures = new List<PathFigure>(Math.Max(0, figureCapacity));
            _reverseWinding = reverseWinding;
        }

        public bool FigureStarted => _current != null;

        public bool FigureHasSegments => _current != null && _current.SegmentCount > 0;

        public void BeginFigure(float x, float y)
        {
            if (_current != null)
                throw new InvalidOperationException("A figure is already started.");
            _current = new PathFigure(new PointF(x, y));
        }

        public void AddLine(float x, float y)
        {
            Current.AddLine(new PointF(x, y));
        }

        public void AddQuadraticBezier(PointF control, PointF end)
        {
            Current.AddQuadratic(control, end);
        }

        public void AddCubicBezier(PointF control1, PointF control2, PointF end)
        {
            Current.AddCubic(control1, control2, end);
        }

        private PathFigure Current => _current ?? throw new InvalidOperationException("No figure is started.");

        /// <summary>
        /// Ends the figure. Filled figures are always closed; closed says whether the figure's
        /// outline closes too (a figure left open is still filled as if closed).
        /// </summary>
        public void EndFigure(bool closed)
        {
            var f = Current;
            if (closed && f.SegmentCount > 0 && f.CurrentPoint != f.Start)
                f.AddLine(f.Start);
            if (_reverseWinding)
                f = f.Reversed();
            f.IsClosed = closed;
            _figures.Add(f);
            _current = null;
        }

        public void CancelFigure()
        {
            _current = null;
        }

        public void Clear()
        {
            _figures.Clear();
            _current = null;
        }

        /// <summary>
        /// The figures ended so far as a path, with the transform applied to their points.
        /// </summary>
        public GraphicsPath ToPath(FillMode fillMode, Matrix3x2 transform)
        {
            var figures = new IFigure[_figures.Count];
            for (int i = 0; i < figures.Length; i++)
                figures[i] = transform.IsIdentity ? _figures[i] : new TransformedFigure(_figures[i], transform);
            return new GraphicsPath(fillMode, figures);
        }

        /// <summary>A figure whose points go through a transform before the one Flatten gets.</summary>
        internal sealed class TransformedFigure : FigureBase
        {
            internal readonly PathFigure _figure;
            internal readonly Matrix3x2 _transform;

            public TransformedFigure(PathFigure figure, Matrix3x2 transform)
            {
                _figure = figure;
                _transform = transform;
            }

            protected override void AddPoints(List<PointF> points, Matrix3x2 m)
            {
                _figure.Flatten(_transform * m);
                points.AddRange(_figure.TransformedPoints);
            }
        }
    }
}
