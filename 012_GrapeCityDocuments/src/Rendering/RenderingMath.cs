using System;
using System.Drawing;

namespace GrapeCity.Documents.Rendering
{
  /// <summary>
  /// Byte-to-weight lookup of the colour blending: entry i is i / 255, the weight of an 8-bit
  /// channel or alpha value i.
  /// </summary>
  internal static class AlphaTable
  {
    internal static readonly float[] Weights = Build();

    static float[] Build()
    {
      var table = new float[256];
      for (int i = 0; i < table.Length; i++)
        table[i] = i / 255f;
      return table;
    }
  }

  /// <summary>
  /// Plane geometry of the line and arrow drawing: lengths of vectors and distances of points.
  /// </summary>
  internal static class GeometryUtil
  {
    /// <summary>The length of the vector (dx, dy).</summary>
    internal static float Length(double dx, double dy)
    {
      return (float) Math.Sqrt(dx * dx + dy * dy);
    }

    /// <summary>The distance between two points.</summary>
    internal static float Distance(PointF a, PointF b)
    {
      return Length(b.X - a.X, b.Y - a.Y);
    }
  }
}
