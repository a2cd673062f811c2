using System;
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Drawing;

namespace GrapeCity.Documents.Common
{
    /// <summary>
    /// Four points that bound an area, such as a rectangle after a rotation or skew. For a
    /// rectangle made from <see cref="RectangleF"/> the points go A = top left, B = top right,
    /// C = bottom right, D = bottom left.
    /// </summary>
    public struct Quadrilateral
    {
        public PointF A;
        public PointF B;
        public PointF C;
        public PointF D;

        public Quadrilateral(PointF a, PointF b, PointF c, PointF d)
        {
            A = a;
            B = b;
            C = c;
            D = d;
        }

        public Quadrilateral(RectangleF rect)
        {
            A = new PointF(rect.Left, rect.Top);
            B = new PointF(rect.Right, rect.Top);
            C = new PointF(rect.Right, rect.Bottom);
            D = new PointF(rect.Left, rect.Bottom);
        }

        public static explicit operator Quadrilateral(RectangleF rect) => new Quadrilateral(rect);

        /// <summary>The four points in order.</summary>
        public PointF[] ToArray() => new[] { A, B, C, D };

        /// <summary>The smallest axis-aligned rectangle that holds the four points.</summary>
        public RectangleF ToRect()
        {
            float minX = Math.Min(Math.Min(A.X, B.X), Math.Min(C.X, D.X));
            float minY = Math.Min(Math.Min(A.Y, B.Y), Math.Min(C.Y, D.Y));
            float maxX = Math.Max(Math.Max(A.X, B.X), Math.Max(C.X, D.X));
            float maxY = Math.Max(Math.Max(A.Y, B.Y), Math.Max(C.Y, D.Y));
            return new RectangleF(minX, minY, maxX - minX, maxY - minY);
        }

        /// <summary>The area enclosed by the four points (shoelace formula).</summary>
        public float GetArea() => Polygon.Area(ToArray());

        /// <summary>
        /// The part of this quadrilateral that lies within the other one, or null when they do
        /// not overlap. Both are taken as convex.
        /// </summary>
        public Polygon IntersectTo(Quadrilateral other)
        {
            var pts = Polygon.Clip(ToArray(), other.ToArray());
            if (pts.Count < 3)
                return null;
            var p = new Polygon(pts.ToArray());
            return p.GetArea() > 0f ? p : null;
        }

        /// <summary>Tells whether the two quadrilaterals share some area.</summary>
        public bool Intersects(Quadrilateral other) => IntersectTo(other) != null;

        /// <summary>Tells whether the point lies inside (or on the edge of) this convex quadrilateral.</summary>
        public bool Contains(PointF p)
        {
            var pts = ToArray();
            int sign = 0;
            for (int i = 0; i < 4; i++)
            {
                var a = pts[i];
                var b = pts[(i + 1) & 3];
                float cross = (b.X - a.X) * (p.Y - a.Y) - (b.Y - a.Y) * (p.X - a.X);
                if (cross == 0f)
                    continue;
                int s = cross > 0f ? 1 : -1;
                if (sign == 0)
                    sign = s;
                else if (s != sign)
                    return false;
            }
            return true;
        }

        /// <summary>The quadrilateral with each point transformed by the matrix.</summary>
        public Quadrilateral Transform(Matrix3x2 m)
        {
            return new Quadrilateral(m.Transform(A), m.Transform(B), m.Transform(C), m.Transform(D));
        }

        public override string ToString() => $"{{A={A}, B={B}, C={C}, D={D}}}";
    }

    /// <summary>
    /// A closed polygon given by its points in order.
    /// </summary>
    public class Polygon
    {
        public Polygon(PointF[] points)
        {
            Points = points;
        }

        public PointF[] Points { get; }

        public float GetArea() => Area(Points);

        public RectangleF GetBounds()
        {
            if (Points.Length == 0)
                return RectangleF.Empty;
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            foreach (var p in Points)
            {
                minX = Math.Min(minX, p.X);
                minY = Math.Min(minY, p.Y);
                maxX = Math.Max(maxX, p.X);
                maxY = Math.Max(maxY, p.Y);
            }
            return new RectangleF(minX, minY, maxX - minX, maxY - minY);
        }

        internal static float Area(PointF[] pts)
        {
            double s = 0;
            for (int i = 0, n = pts.Length; i < n; i++)
            {
                var a = pts[i];
                var b = pts[(i + 1) % n];
                s += (double)a.X * b.Y - (double)b.X * a.Y;
            }
            return (float)Math.Abs(s / 2);
        }

        /// <summary>
        /// Clips the subject polygon by the convex clip polygon (Sutherland-Hodgman); works for
        /// either winding of the clip polygon.
        /// </summary>
        internal static List<PointF> Clip(PointF[] subject, PointF[] clip)
        {
            var output = new List<PointF>(subject);
            double orient = 0;
            for (int i = 0; i < clip.Length; i++)
            {
                var a = clip[i];
                var b = clip[(i + 1) % clip.Length];
                orient += (double)a.X * b.Y - (double)b.X * a.Y;
            }
            if (orient == 0)
                return new List<PointF>();
            double sign = orient > 0 ? 1 : -1;
            for (int i = 0; i < clip.Length && output.Count > 0; i++)
            {
                var a = clip[i];
                var b = clip[(i + 1) % clip.Length];
                var input = output;
                output = new List<PointF>();
                for (int j = 0; j < input.Count; j++)
                {
                    var p = input[j];
                    var q = input[(j + 1) % input.Count];
                    double sp = Side(a, b, p) * sign, sq = Side(a, b, q) * sign;
                    if (sp >= 0)
                        output.Add(p);
                    if ((sp >= 0) != (sq >= 0))
                    {
                        double t = sp / (sp - sq);
                        output.Add(new PointF((float)(p.X + (q.X - p.X) * t), (float)(p.Y + (q.Y - p.Y) * t)));
                    }
                }
            }
            return output;
        }

        static double Side(PointF a, PointF b, PointF p) => ((double)b.X - a.X) * ((double)p.Y - a.Y) - ((double)b.Y - a.Y) * ((double)p.X - a.X);
    }
}
