using System;
using System.Drawing;

namespace GrapeCity.Documents.Buffers
{
    /// <summary>
    /// Scanline crossings of flattened figures, for the renderer's sub-row sampling.
    /// </summary>
    internal static unsafe partial class ContourFlags
    {
        /// <summary>
        /// The x where the edges of the polygons (each closed, its last point joining its first)
        /// cross the line at y, sorted into edges (which the caller sizes from the figures'
        /// MaxIntersections); returns their count. Pairs of them bound the parts inside by the
        /// even-odd rule. Edges are half-open in y, so a shared vertex counts once.
        /// </summary>
        internal static int FindCrossings(PointF[][] points, float[] edges, float y)
        {
            int count = 0;
            foreach (var poly in points)
            {
                if (poly == null)
                    continue;
                for (int i = 0; i < poly.Length; i++)
                {
                    var a = poly[i];
                    var b = poly[(i + 1) % poly.Length];
                    if ((a.Y <= y && y < b.Y) || (b.Y <= y && y < a.Y))
                        edges[count++] = a.X + (y - a.Y) * (b.X - a.X) / (b.Y - a.Y);
                }
            }
            Array.Sort(edges, 0, count);
            return count;
        }

        /// <summary>
        /// Cuts the start, end pairs in edges to [clipLeft, clipRight], dropping those left
        /// empty and packing the rest to the front; returns the new count.
        /// </summary>
        internal static int ClipSpans(float[] edges, int count, float clipLeft, float clipRight)
        {
            int n = 0;
            for (int k = 0; k + 1 < count; k += 2)
            {
                float lo = Math.Max(edges[k], clipLeft), hi = Math.Min(edges[k + 1], clipRight);
                if (lo < hi)
                {
                    edges[n++] = lo;
                    edges[n++] = hi;
                }
            }
            return n;
        }
            /// <summary>
        /// As FindCrossings, but only the figures whose flag is set take part (flags holds one entry a figure;
        /// a cleared one is left out of the fill).
        /// </summary>
        internal static int FindCrossingsFlagged(PointF[][] points, float[] edges, bool[] flags, float y)
        {
            int count = 0;
            for (int f = 0; f < points.Length; f++)
            {
                var poly = points[f];
                if (poly == null || (flags != null && f < flags.Length && !flags[f]))
                    continue;
                for (int i = 0; i < poly.Length; i++)
                {
                    var a = poly[i];
                    var b = poly[(i + 1) % poly.Length];
                    if ((a.Y <= y && y < b.Y) || (b.Y <= y && y < a.Y))
                        edges[count++] = a.X + (y - a.Y) * (b.X - a.X) / (b.Y - a.Y);
                }
            }
            Array.Sort(edges, 0, count);
            return count;
        }
            /// <summary>
        /// Checks a transform set on the renderer: its entries must be finite and it must be
        /// invertible, since the renderer maps device pixels back through its inverse.
        /// </summary>
        internal static void CheckTransform(System.Numerics.Matrix3x2 m)
        {
            if (!float.IsFinite(m.M11) || !float.IsFinite(m.M12) || !float.IsFinite(m.M21) || !float.IsFinite(m.M22)
                || !float.IsFinite(m.M31) || !float.IsFinite(m.M32) || m.GetDeterminant() == 0f)
                throw new ArgumentException("The transform must be finite and invertible.", nameof(m));
        }

        /// <summary>A point mapped by a transform.</summary>
        internal static PointF TransformPoint(PointF p, System.Numerics.Matrix3x2 m) =>
            new PointF(p.X * m.M11 + p.Y * m.M21 + m.M31, p.X * m.M12 + p.Y * m.M22 + m.M32);
    }
}
