using System;
using System.Drawing;

namespace GrapeCity.Documents.Layout
{
    /// <summary>
    /// A 2D affine transformation, used to map the coordinates of a <see cref="LayoutView"/> to
    /// the coordinates it is drawn in. Points are row vectors: (x, y) maps to
    /// (x * M11 + y * M21 + DX, x * M12 + y * M22 + DY).
    /// </summary>
    public struct Matrix : IEquatable<Matrix>
    {
        public float M11;
        public float M12;
        public float M21;
        public float M22;
        public float DX;
        public float DY;

        public Matrix(float m11, float m12, float m21, float m22, float dx, float dy)
        {
            M11 = m11;
            M12 = m12;
            M21 = m21;
            M22 = m22;
            DX = dx;
            DY = dy;
        }

        /// <summary>Gets the transformation that leaves every point where it is.</summary>
        public static Matrix Identity => new Matrix(1f, 0f, 0f, 1f, 0f, 0f);

        /// <summary>Gets whether this is the identity.</summary>
        public bool IsIdentity => M11 == 1f && M12 == 0f && M21 == 0f && M22 == 1f && DX == 0f && DY == 0f;

        /// <summary>Creates a translation by the point's coordinates.</summary>
        public static Matrix CreateTranslation(PointF offset) => new Matrix(1f, 0f, 0f, 1f, offset.X, offset.Y);

        /// <summary>
        /// Returns the transformation that first moves a point by <paramref name="offset"/> and then
        /// applies this transformation.
        /// </summary>
        public Matrix Translate(PointF offset) => Multiply(CreateTranslation(offset), this);

        /// <summary>Maps a point.</summary>
        public PointF Transform(PointF point)
            => new PointF(point.X * M11 + point.Y * M21 + DX, point.X * M12 + point.Y * M22 + DY);

        /// <summary>Returns the transformation that applies <paramref name="first"/>, then <paramref name="second"/>.</summary>
        public static Matrix Multiply(Matrix first, Matrix second)
        {
            return new Matrix(
                first.M11 * second.M11 + first.M12 * second.M21,
                first.M11 * second.M12 + first.M12 * second.M22,
                first.M21 * second.M11 + first.M22 * second.M21,
                first.M21 * second.M12 + first.M22 * second.M22,
                first.DX * second.M11 + first.DY * second.M21 + second.DX,
                first.DX * second.M12 + first.DY * second.M22 + second.DY);
        }

        /// <summary>
        /// Returns the inverse transformation. A transformation that flattens the plane (its
        /// determinant is 0) has none, and the identity is returned.
        /// </summary>
        public Matrix Invert()
        {
            float det = M11 * M22 - M12 * M21;
            if (det == 0f)
                return Identity;
            float i11 = M22 / det;
            float i12 = -M12 / det;
            float i21 = -M21 / det;
            float i22 = M11 / det;
            return new Matrix(i11, i12, i21, i22, -(DX * i11 + DY * i21), -(DX * i12 + DY * i22));
        }

        public bool Equals(Matrix other)
            => M11 == other.M11 && M12 == other.M12 && M21 == other.M21 && M22 == other.M22 && DX == other.DX && DY == other.DY;

        public override bool Equals(object obj) => obj is Matrix m && Equals(m);

        public override int GetHashCode() => HashCode.Combine(M11, M12, M21, M22, DX, DY);

        public static bool operator ==(Matrix a, Matrix b) => a.Equals(b);

        public static bool operator !=(Matrix a, Matrix b) => !a.Equals(b);
    }
}
