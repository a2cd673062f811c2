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
        internal static int n(PointF[][] points, float[] edges, float y)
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
        internal static int i(float[] edges, int count, float clipLeft, float clipRight)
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
    }
}
