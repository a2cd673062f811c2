using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Common;

namespace GrapeCity.Documents.Drawing
{
    /// <summary>
    /// Applying a <see cref="Matrix3x2"/> to points, rectangles and quadrilaterals.
    /// </summary>
    public static class Extensions
    {
        public static PointF Transform(this Matrix3x2 m, PointF p)
        {
            return Transform(m, p.X, p.Y);
        }

        public static PointF Transform(this Matrix3x2 m, float x, float y)
        {
            return new PointF(x * m.M11 + y * m.M21 + m.M31, x * m.M12 + y * m.M22 + m.M32);
        }

        /// <summary>The rectangle's corners transformed, in the order of <see cref="Quadrilateral(RectangleF)"/>.</summary>
        public static Quadrilateral Transform(this Matrix3x2 m, RectangleF r)
        {
            return new Quadrilateral(r).Transform(m);
        }

        public static Quadrilateral Transform(this Matrix3x2 m, Quadrilateral q)
        {
            return q.Transform(m);
        }
    }
}
