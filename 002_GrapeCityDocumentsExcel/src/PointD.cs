/*
 * Holds a point with double coordinates, compared by exact equality, that can be moved or scaled
 * in place. Being a struct, it must be changed through a variable rather than a copy.
 */
using System;

namespace GrapeCity.Documents.Excel
{
  internal struct PointD : IEquatable<PointD>
  {
    public double X;
    public double Y;

    public PointD(double x, double y)
    {
      this.X = x;
      this.Y = y;
    }

    public bool Equals(PointD other) => this.X == other.X && this.Y == other.Y;

    public void Translate(double dx, double dy)
    {
      this.X += dx;
      this.Y += dy;
    }

    public void Scale(double scaleX, double scaleY)
    {
      this.X *= scaleX;
      this.Y *= scaleY;
    }
  }
}
