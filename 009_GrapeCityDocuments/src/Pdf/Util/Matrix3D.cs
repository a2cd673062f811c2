using System;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.Util
{
    /// <summary>
    /// A 3D affine transformation as PDF writes it (a 3D view's C2W, a 3D annotation's matrices,
    /// PDF 32000-1, 13.6.4): twelve numbers, the 3x3 linear part by rows (M11..M33) then the
    /// translation (M41..M43). A point (x, y, z) maps to (x*M11 + y*M21 + z*M31 + M41, ...).
    /// </summary>
    public readonly struct Matrix3D : IEquatable<Matrix3D>
    {
        public readonly float M11, M12, M13;
        public readonly float M21, M22, M23;
        public readonly float M31, M32, M33;
        public readonly float M41, M42, M43;

        /// <summary>Initializes a matrix from its twelve numbers in PDF order.</summary>
        public Matrix3D(float m11, float m12, float m13, float m21, float m22, float m23,
            float m31, float m32, float m33, float m41, float m42, float m43)
        {
            M11 = m11; M12 = m12; M13 = m13;
            M21 = m21; M22 = m22; M23 = m23;
            M31 = m31; M32 = m32; M33 = m33;
            M41 = m41; M42 = m42; M43 = m43;
        }

        /// <summary>The identity transformation.</summary>
        public static Matrix3D Identity => new Matrix3D(1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0);

        /// <summary>Gets whether the matrix is the identity.</summary>
        public bool IsIdentity => Equals(Identity);

        /// <summary>The twelve numbers in PDF order.</summary>
        public float[] ToArray() => new[] { M11, M12, M13, M21, M22, M23, M31, M32, M33, M41, M42, M43 };

        /// <summary>A matrix from twelve numbers in PDF order.</summary>
        public static Matrix3D FromArray(float[] a)
        {
            if (a == null || a.Length != 12)
                throw new ArgumentException("A 3D matrix has 12 numbers.", nameof(a));
            return new Matrix3D(a[0], a[1], a[2], a[3], a[4], a[5], a[6], a[7], a[8], a[9], a[10], a[11]);
        }

        /// <summary>The transformation of this matrix followed by that of another.</summary>
        public static Matrix3D operator *(Matrix3D a, Matrix3D b) => new Matrix3D(
            a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31,
            a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32,
            a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33,
            a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31,
            a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32,
            a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33,
            a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31,
            a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32,
            a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33,
            a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + b.M41,
            a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + b.M42,
            a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + b.M43);

        public bool Equals(Matrix3D o) =>
            M11 == o.M11 && M12 == o.M12 && M13 == o.M13 && M21 == o.M21 && M22 == o.M22 && M23 == o.M23 &&
            M31 == o.M31 && M32 == o.M32 && M33 == o.M33 && M41 == o.M41 && M42 == o.M42 && M43 == o.M43;

        public override bool Equals(object obj) => obj is Matrix3D m && Equals(m);

        public override int GetHashCode() => HashCode.Combine(HashCode.Combine(M11, M12, M13, M21, M22, M23), HashCode.Combine(M31, M32, M33, M41, M42, M43));

        public static bool operator ==(Matrix3D a, Matrix3D b) => a.Equals(b);

        public static bool operator !=(Matrix3D a, Matrix3D b) => !a.Equals(b);

        public override string ToString() => string.Join(" ", ToArray());
    }

    /// <summary>Reading and writing 3D matrices as entries of dictionaries.</summary>
    internal static class Matrix3DExt
    {
        /// <summary>The entry as a 3D matrix; false (and the identity) when it is missing or not twelve numbers.</summary>
        internal static bool TryGetMatrix3D(this IPdfDict dict, PdfName key, out Matrix3D value)
        {
            var a = dict.GetFloatArray(key, true);
            if (a == null || a.Length != 12)
            {
                value = Matrix3D.Identity;
                return false;
            }
            value = Matrix3D.FromArray(a);
            return true;
        }

        /// <summary>Sets the entry to a 3D matrix (an array of twelve numbers).</summary>
        internal static void SetMatrix3D(this IPdfDict dict, PdfName key, in Matrix3D value)
        {
            var arr = new PdfArray();
            foreach (var f in value.ToArray())
                arr.Add(new PdfNumber(f));
            dict.Set(key, arr);
        }
    }
}
