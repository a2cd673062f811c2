using System;
using System.Drawing;
using GrapeCity.Documents.Common;

namespace GrapeCity.Documents.Fonts
{
    /// <summary>
    /// Compares layout coordinates with a small tolerance, so values that differ only by rounding
    /// (text positions computed through different matrices) count as equal; and tests how areas on
    /// the page meet.
    /// </summary>
    internal static class FloatComparer
    {
        /// <summary>
        /// Values closer than this are equal.
        /// </summary>
        public const float Epsilon = 0.001f;

        public static bool AreEqual(float a, float b) => Math.Abs(a - b) < Epsilon;

        public static bool IsGreater(float a, float b) => a - b >= Epsilon;

        public static bool IsGreaterOrEqual(float a, float b) => a - b > -Epsilon;

        public static bool IsLess(float a, float b) => b - a >= Epsilon;

        public static bool IsLessOrEqual(float a, float b) => b - a > -Epsilon;

        public static bool AreEqual(double a, double b) => Math.Abs(a - b) < Epsilon;

        /// <summary>
        /// Arrays of the same length with equal items (a dash pattern, for example); null equals
        /// only null.
        /// </summary>
        public static bool AreEqual(float[] a, float[] b)
        {
            if (a == null || b == null)
                return a == b;
            if (a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
                if (!AreEqual(a[i], b[i]))
                    return false;
            return true;
        }

        /// <summary>
        /// Rectangles with equal edges.
        /// </summary>
        public static bool AreEqual(RectangleF a, RectangleF b)
        {
            return AreEqual(a.Left, b.Left) && AreEqual(a.Top, b.Top) && AreEqual(a.Right, b.Right) && AreEqual(a.Bottom, b.Bottom);
        }

        /// <summary>
        /// Rectangles that share some area.
        /// </summary>
        public static bool Overlaps(RectangleF a, RectangleF b)
        {
            return IsLess(a.Left, b.Right) && IsLess(b.Left, a.Right) && IsLess(a.Top, b.Bottom) && IsLess(b.Top, a.Bottom);
        }

        /// <summary>
        /// All four corners of the quadrilateral lie in the rectangle (edges included, with tolerance).
        /// </summary>
        public static bool Contains(RectangleF rect, Quadrilateral quad)
        {
            return ContainsPoint(rect, quad.A) && ContainsPoint(rect, quad.B) && ContainsPoint(rect, quad.C) && ContainsPoint(rect, quad.D);
        }

        private static bool ContainsPoint(RectangleF rect, PointF p)
        {
            return IsGreaterOrEqual(p.X, rect.Left) && IsLessOrEqual(p.X, rect.Right) && IsGreaterOrEqual(p.Y, rect.Top) && IsLessOrEqual(p.Y, rect.Bottom);
        }

        /// <summary>
        /// The inner quadrilateral lies in the outer one (edges included, with tolerance).
        /// </summary>
        public static bool Contains(Quadrilateral outer, Quadrilateral inner)
        {
            return ContainsPoint(outer, inner.A) && ContainsPoint(outer, inner.B) && ContainsPoint(outer, inner.C) && ContainsPoint(outer, inner.D);
        }

        private static bool ContainsPoint(Quadrilateral q, PointF p)
        {
            if (q.Contains(p))
                return true;
            var pts = q.ToArray();
            for (int i = 0; i < 4; i++)
            {
                PointF a = pts[i], b = pts[(i + 1) & 3];
                float dx = b.X - a.X, dy = b.Y - a.Y;
                float len2 = dx * dx + dy * dy;
                float t = len2 > 0 ? Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2)) : 0;
                float ex = a.X + t * dx - p.X, ey = a.Y + t * dy - p.Y;
                if (ex * ex + ey * ey < Epsilon * Epsilon)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The two areas share some part (touching boxes of zero-height text count too).
        /// </summary>
        public static bool Overlaps(Quadrilateral a, Quadrilateral b)
        {
            RectangleF ra = a.ToRect(), rb = b.ToRect();
            if (ra.Left > rb.Right + Epsilon || rb.Left > ra.Right + Epsilon || ra.Top > rb.Bottom + Epsilon || rb.Top > ra.Bottom + Epsilon)
                return false;
            if (IsAxisAligned(a) && IsAxisAligned(b))
                return true;
            if (ra.Width <= Epsilon || ra.Height <= Epsilon || rb.Width <= Epsilon || rb.Height <= Epsilon)
                return true;
            return a.Intersects(b) || a.Contains(b.A) || b.Contains(a.A);
        }

        public static bool Overlaps(RectangleF rect, Quadrilateral quad) => Overlaps(new Quadrilateral(rect), quad);

        public static bool Intersects(Quadrilateral a, Quadrilateral b) => Overlaps(a, b);

        /// <summary>
        /// The part of b's area that lies in a: 1 when b is inside a, 0 when they do not meet.
        /// </summary>
        public static float OverlapRatio(Quadrilateral a, Quadrilateral b)
        {
            float area = Math.Abs(b.GetArea());
            if (area <= 0)
                return Overlaps(a, b) ? 1 : 0;
            var common = a.IntersectTo(b);
            if (common == null)
                return 0;
            return Math.Min(1f, Math.Abs(common.GetArea()) / area);
        }

        private static bool IsAxisAligned(Quadrilateral q)
        {
            return AreEqual(q.A.X, q.B.X) && AreEqual(q.C.X, q.D.X) && AreEqual(q.A.Y, q.D.Y) && AreEqual(q.B.Y, q.C.Y)
                || AreEqual(q.A.Y, q.B.Y) && AreEqual(q.C.Y, q.D.Y) && AreEqual(q.A.X, q.D.X) && AreEqual(q.B.X, q.C.X);
        }
    }
}
