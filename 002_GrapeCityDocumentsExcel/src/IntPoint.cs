/*
 * Holds a pair of integer coordinates, compared field by field.
 */
using System;

namespace GrapeCity.Documents.Excel
{
  internal struct IntPoint : IEquatable<IntPoint>
  {
    public int X;
    public int Y;

    public IntPoint(int x, int y)
    {
      this.X = x;
      this.Y = y;
    }

    public bool Equals(IntPoint other) => this.X == other.X && this.Y == other.Y;
  }
}
