using System;
using System.Drawing;

namespace GrapeCity.Documents.Fields
{
    /// <summary>
    /// Lengths in the plane, for drawing lines and their ends.
    /// </summary>
    internal static class GeometryUtil
    {
        /// <summary>The length of the vector (dx, dy).</summary>
        internal static float Length(float dx, float dy) => (float)Math.Sqrt(dx * dx + dy * dy);

        /// <summary>The distance between two points.</summary>
        internal static float Distance(PointF a, PointF b) => Length(b.X - a.X, b.Y - a.Y);
    }
}
