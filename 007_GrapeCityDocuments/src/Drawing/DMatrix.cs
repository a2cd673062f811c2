using System;
using System.Numerics;

namespace GrapeCity.Documents.Drawing
{
    /// <summary>
    /// A <see cref="Matrix3x2"/> taken apart into scale, skew, rotation and translation, so that
    /// the matrix equals scale(ScaleX, ScaleY) * skewX(SkewX) * rotation(Rotation) * translation.
    /// </summary>
    public struct DMatrix
    {
        /// <summary>Horizontal scale; negative when the matrix mirrors.</summary>
        public float ScaleX;

        /// <summary>Vertical scale.</summary>
        public float ScaleY;

        /// <summary>Shear of the y axis towards x, as an angle in radians.</summary>
        public float SkewX;

        /// <summary>Rotation in radians, counter-clockwise in a y-up space.</summary>
        public float Rotation;

        public float TranslateX;

        public float TranslateY;

        /// <summary>
        /// Decomposes the matrix; returns false when it is singular (it flattens the plane) or
        /// holds non-finite values.
        /// </summary>
        public static bool TryCreate(Matrix3x2 m, out DMatrix result)
        {
            result = default;
            float a = m.M11, b = m.M12, c = m.M21, d = m.M22;
            float det = a * d - b * c;
            if (det == 0f || float.IsNaN(det) || float.IsInfinity(det))
                return false;
            // Row vector convention: the first row is the image of the x axis.
            float sx = (float)Math.Sqrt(a * a + b * b);
            float rotation = (float)Math.Atan2(b, a);
            // The y axis image, expressed in the rotated frame, gives skew and y scale.
            float cos = a / sx, sin = b / sx;
            float cy = c * cos + d * sin;      // component along the x axis image
            float dy = -c * sin + d * cos;     // component across it
            float sy = dy;
            float skew = (float)Math.Atan2(cy, dy);
            if (sy < 0f)
            {
                // Keep the rotation and put the mirror into the x scale.
                sx = -sx;
                sy = -sy;
                rotation += (float)Math.PI;
                if (rotation > Math.PI)
                    rotation -= (float)(2 * Math.PI);
                skew = (float)Math.Atan2(-cy, sy);
            }
            result.ScaleX = sx;
            result.ScaleY = sy;
            result.SkewX = skew;
            result.Rotation = rotation;
            result.TranslateX = m.M31;
            result.TranslateY = m.M32;
            return true;
        }

        /// <summary>Builds the matrix back from its parts.</summary>
        public Matrix3x2 ToMatrix()
        {
            var scale = Matrix3x2.CreateScale(ScaleX, ScaleY);
            var skew = new Matrix3x2(1f, 0f, (float)Math.Tan(SkewX), 1f, 0f, 0f);
            var rotation = Matrix3x2.CreateRotation(Rotation);
            return scale * skew * rotation * Matrix3x2.CreateTranslation(TranslateX, TranslateY);
        }
    }
}
