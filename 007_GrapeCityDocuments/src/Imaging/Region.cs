using System;
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Imaging;

namespace GrapeCity.Documents.Drawing
{
    /// <summary>How a region takes in another shape.</summary>
    public enum RegionCombineMode
    {
        Union,
        Intersect,
    }

    /// <summary>
    /// An area for the rasteriser to fill or clip to: shapes (figures with their fill rule, each
    /// with its own transform) joined by union and intersection. MapToDevice(transform) maps it to device
    /// space and finds its bounds (DeviceLeft, DeviceRight, DeviceTop, DeviceBottom); then GetSpans and
    /// AddCoverage tell which parts of a scanline or pixel row are inside.
    /// </summary>
    public sealed class Region
    {
        // A node is a leaf (figures set) or an operation on two nodes.
        private sealed class Node
        {
            public IFigure[] Figures;
            public bool Winding;
            public Matrix3x2 Transform = Matrix3x2.Identity;
            public RegionCombineMode Op;
            public Node Left, Right;

            public Node Clone() => new Node
            {
                Figures = Figures,
                Winding = Winding,
                Transform = Transform,
                Op = Op,
                Left = Left?.Clone(),
                Right = Right?.Clone(),
            };
        }

        private Node _root;

        // Device-space edges of each leaf after MapToDevice(): x0, y0, x1, y1 with y0 < y1, and the direction.
        private readonly Dictionary<Node, List<(float x0, float y0, float x1, float y1, int dir)>> _edges =
            new Dictionary<Node, List<(float, float, float, float, int)>>();

        /// <summary>Device bounds after MapToDevice(): left, right, top, bottom.</summary>
        internal float DeviceLeft, DeviceRight, DeviceTop, DeviceBottom;

        /// <summary>Bounds of the region mapped back through the fill transform after MapToDeviceAndFill(): left, right, top, bottom.</summary>
        internal float FillLeft, FillRight, FillTop, FillBottom;

        /// <summary>True when MapToDeviceAndFill() found no bounds for a brush (the region is empty).</summary>
        internal bool FillBoundsEmpty;

        public Region(IFigure[] figures)
        {
            _root = new Node { Figures = figures ?? Array.Empty<IFigure>() };
        }

        /// <summary>The area of figures, by the winding rule when winding is true, else by the even-odd rule.</summary>
        internal Region(IFigure[] figures, bool winding)
        {
            _root = new Node { Figures = figures ?? Array.Empty<IFigure>(), Winding = winding };
        }

        public Region(RectangularFigure figure)
            : this(new IFigure[] { figure })
        {
        }

        /// <summary>
        /// The area of a path; with forceWinding it is filled by the winding rule whatever the
        /// path's fill mode.
        /// </summary>
        public Region(GraphicsPath path, bool forceWinding)
        {
            _root = Leaf(path, forceWinding, Matrix3x2.Identity);
        }

        private Region()
        {
        }

        private static Node Leaf(GraphicsPath path, bool forceWinding, Matrix3x2 transform)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            return new Node { Figures = path.Figures, Winding = forceWinding || path.FillMode == FillMode.Winding, Transform = transform };
        }

        public Region Clone()
        {
            return new Region { _root = _root.Clone() };
        }

        private Region Combine(Node other, RegionCombineMode mode)
        {
            _root = new Node { Op = mode, Left = _root, Right = other };
            _edges.Clear();
            return this;
        }

        public Region CombineWithPath(GraphicsPath path, RegionCombineMode mode, Matrix3x2 transform)
        {
            return Combine(Leaf(path, false, transform), mode);
        }

        public Region CombineWithPath(GraphicsPath path, RegionCombineMode mode, bool forceWinding)
        {
            return Combine(Leaf(path, forceWinding, Matrix3x2.Identity), mode);
        }

        /// <summary>Takes in other, whose shapes are first mapped through transform.</summary>
        public Region CombineWithRegion(Region other, RegionCombineMode mode, Matrix3x2 transform)
        {
            var copy = other._root.Clone();
            ApplyTransform(copy, transform);
            return Combine(copy, mode);
        }

        private static void ApplyTransform(Node n, Matrix3x2 m)
        {
            if (n == null)
                return;
            if (n.Figures != null)
                n.Transform *= m;
            ApplyTransform(n.Left, m);
            ApplyTransform(n.Right, m);
        }

        /// <summary>
        /// Maps the region through transform to device space and finds its bounds; false when it
        /// covers nothing.
        /// </summary>
        internal bool MapToDevice(Matrix3x2 transform)
        {
            _edges.Clear();
            var b = Bounds(_root, transform);
            if (b == null)
                return false;
            DeviceLeft = b.Value.Left;
            DeviceRight = b.Value.Right;
            DeviceTop = b.Value.Top;
            DeviceBottom = b.Value.Bottom;
            return true;
        }

        /// <summary>
        /// As MapToDevice(transform), and also finds the bounds of the region mapped back through
        /// fillTransform (FillLeft, FillRight, FillTop, FillBottom), which brushes are laid out in.
        /// </summary>
        internal bool MapToDeviceAndFill(Matrix3x2 transform, Matrix3x2 fillTransform)
        {
            if (!MapToDevice(transform))
            {
                FillBoundsEmpty = true;
                return false;
            }
            FillBoundsEmpty = false;
            var corners = new[] { new Vector2(DeviceLeft, DeviceTop), new Vector2(DeviceRight, DeviceTop), new Vector2(DeviceRight, DeviceBottom), new Vector2(DeviceLeft, DeviceBottom) };
            FillLeft = FillTop = float.MaxValue;
            FillRight = FillBottom = float.MinValue;
            foreach (var c in corners)
            {
                var p = Vector2.Transform(c, fillTransform);
                FillLeft = Math.Min(FillLeft, p.X); FillRight = Math.Max(FillRight, p.X);
                FillTop = Math.Min(FillTop, p.Y); FillBottom = Math.Max(FillBottom, p.Y);
            }
            return true;
        }

        /// <summary>Flattens the leaves under n and returns the bounds of the area n covers.</summary>
        private RectangleF? Bounds(Node n, Matrix3x2 m)
        {
            if (n.Figures != null)
            {
                var edges = new List<(float, float, float, float, int)>();
                float l = float.MaxValue, tp = float.MaxValue, rt = float.MinValue, bt = float.MinValue;
                foreach (var f in n.Figures)
                {
                    if (!f.Flatten(n.Transform * m))
                        continue;
                    var p = f.TransformedPoints;
                    for (int i = 0; i < p.Length; i++)
                    {
                        var a = p[i];
                        var c = p[(i + 1) % p.Length];
                        if (a.Y < c.Y)
                            edges.Add((a.X, a.Y, c.X, c.Y, 1));
                        else if (a.Y > c.Y)
                            edges.Add((c.X, c.Y, a.X, a.Y, -1));
                    }
                    l = Math.Min(l, f.TransformedMinX); rt = Math.Max(rt, f.TransformedMaxX);
                    tp = Math.Min(tp, f.TransformedMinY); bt = Math.Max(bt, f.TransformedMaxY);
                }
                _edges[n] = edges;
                return edges.Count == 0 ? (RectangleF?)null : RectangleF.FromLTRB(l, tp, rt, bt);
            }
            var lb = Bounds(n.Left, m);
            var rb = Bounds(n.Right, m);
            if (n.Op == RegionCombineMode.Union)
            {
                if (lb == null) return rb;
                if (rb == null) return lb;
                return RectangleF.Union(lb.Value, rb.Value);
            }
            if (lb == null || rb == null)
                return null;
            var i2 = RectangleF.Intersect(lb.Value, rb.Value);
            return i2.Width > 0 && i2.Height > 0 ? i2 : (RectangleF?)null;
        }

        /// <summary>
        /// The parts of the horizontal line at device y that lie inside the region (after MapToDevice()),
        /// as sorted, disjoint [start, end) pairs of x.
        /// </summary>
        internal List<(float start, float end)> GetSpans(float yLine)
        {
            return Spans(_root, yLine);
        }

        private List<(float, float)> Spans(Node n, float yLine)
        {
            if (n.Figures != null)
            {
                var result = new List<(float, float)>();
                if (!_edges.TryGetValue(n, out var edges))
                    return result;
                var cross = new List<(float x, int dir)>();
                foreach (var e in edges)
                {
                    // Half-open in y, so a vertex shared by two edges counts once.
                    if (yLine >= e.y0 && yLine < e.y1)
                        cross.Add((e.x0 + (yLine - e.y0) * (e.x1 - e.x0) / (e.y1 - e.y0), e.dir));
                }
                cross.Sort((p, q) => p.x.CompareTo(q.x));
                int wind = 0;
                for (int i = 0; i < cross.Count; i++)
                {
                    bool wasIn = n.Winding ? wind != 0 : (wind & 1) != 0;
                    wind += n.Winding ? cross[i].dir : 1;
                    bool isIn = n.Winding ? wind != 0 : (wind & 1) != 0;
                    if (!wasIn && isIn)
                        result.Add((cross[i].x, cross[i].x));
                    else if (wasIn && !isIn)
                        result[result.Count - 1] = (result[result.Count - 1].Item1, cross[i].x);
                }
                result.RemoveAll(sp => sp.Item2 <= sp.Item1);
                return result;
            }
            var a = Spans(n.Left, yLine);
            var b = Spans(n.Right, yLine);
            return n.Op == RegionCombineMode.Union ? Union(a, b) : Intersect(a, b);
        }

        private static List<(float, float)> Union(List<(float, float)> a, List<(float, float)> b)
        {
            var all = new List<(float, float)>(a.Count + b.Count);
            all.AddRange(a);
            all.AddRange(b);
            all.Sort((p, q) => p.Item1.CompareTo(q.Item1));
            var result = new List<(float, float)>();
            foreach (var sp in all)
            {
                if (result.Count > 0 && sp.Item1 <= result[result.Count - 1].Item2)
                    result[result.Count - 1] = (result[result.Count - 1].Item1, Math.Max(result[result.Count - 1].Item2, sp.Item2));
                else
                    result.Add(sp);
            }
            return result;
        }

        private static List<(float, float)> Intersect(List<(float, float)> a, List<(float, float)> b)
        {
            var result = new List<(float, float)>();
            int i = 0, j = 0;
            while (i < a.Count && j < b.Count)
            {
                float lo = Math.Max(a[i].Item1, b[j].Item1), hi = Math.Min(a[i].Item2, b[j].Item2);
                if (lo < hi)
                    result.Add((lo, hi));
                if (a[i].Item2 < b[j].Item2) i++; else j++;
            }
            return result;
        }

        /// <summary>The scanline spans of this region, for the renderer's sub-row sampling (after MapToDevice()).</summary>
        internal ScanlineSpans GetScanlineSpans() => new ScanlineSpans(this);

        /// <summary>
        /// Answers, line after line, which parts of a horizontal line the region covers, as a
        /// flat array of span ends reused from call to call.
        /// </summary>
        internal sealed class ScanlineSpans
        {
            private readonly Region _region;
            private float[] _edges = new float[16];

            internal ScanlineSpans(Region region)
            {
                _region = region;
            }

            /// <summary>
            /// The spans at device y cut to [clipLeft, clipRight], as start, end pairs in edges;
            /// returns the number of values (twice the number of spans).
            /// </summary>
            internal int GetEdges(out float[] edges, float yLine, float clipLeft, float clipRight)
            {
                int n = 0;
                foreach (var (x0, x1) in _region.GetSpans(yLine))
                {
                    float lo = Math.Max(x0, clipLeft), hi = Math.Min(x1, clipRight);
                    if (lo >= hi)
                        continue;
                    if (n + 2 > _edges.Length)
                        Array.Resize(ref _edges, _edges.Length * 2);
                    _edges[n++] = lo;
                    _edges[n++] = hi;
                }
                edges = _edges;
                return n;
            }
        }

        /// <summary>
        /// Adds, for pixel row yRow, the share of each pixel from left (index 0 of coverage) that
        /// the region covers, from 0 to 1, sampled on subRows lines across the row; aliased takes
        /// one line through the row's middle and whole pixels whose centres are inside.
        /// </summary>
        internal void AddCoverage(int yRow, int left, float[] coverage, int subRows, bool aliased)
        {
            int n = aliased ? 1 : Math.Max(1, subRows);
            float weight = 1f / n;
            for (int k = 0; k < n; k++)
            {
                float yl = yRow + (k + 0.5f) / n;
                foreach (var (x0, x1) in GetSpans(yl))
                {
                    if (aliased)
                    {
                        // Pixels whose centres lie in [x0, x1).
                        int first = (int)Math.Ceiling(x0 - 0.5f), last = (int)Math.Ceiling(x1 - 0.5f);
                        for (int px = Math.Max(first, left); px < Math.Min(last, left + coverage.Length); px++)
                            coverage[px - left] = 1f;
                        continue;
                    }
                    float a = Math.Max(x0, left), b = Math.Min(x1, left + coverage.Length);
                    if (a >= b)
                        continue;
                    int ia = (int)Math.Floor(a), ib = (int)Math.Floor(b);
                    if (ia == ib)
                    {
                        coverage[ia - left] += (b - a) * weight;
                        continue;
                    }
                    coverage[ia - left] += (ia + 1 - a) * weight;
                    for (int px = ia + 1; px < ib; px++)
                        coverage[px - left] += weight;
                    if (ib - left < coverage.Length)
                        coverage[ib - left] += (b - ib) * weight;
                }
            }
        }
    }
}
