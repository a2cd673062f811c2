/*
 * Describes a rectangle by its top-left corner and size in doubles, with right and bottom derived
 * from them. It supports moving, scaling, inflating, intersecting and hit tests against points or
 * rectangles. Mutating members change the struct in place.
 */
using System;

namespace GrapeCity.Documents.Excel
{
  internal struct RectD
  {
    public double X;
    public double Y;
    public double Width;
    public double Height;

    public double Left => this.X;

    public double Right => this.X + this.Width;

    public double Top => this.Y;

    public double Bottom => this.Y + this.Height;

    public PointD Location => new PointD(this.X, this.Y);

    public SizeD Size => new SizeD(this.Width, this.Height);

    public RectD(double x, double y, double width, double height)
    {
      this.X = x;
      this.Y = y;
      this.Width = width;
      this.Height = height;
    }

    public void Move(double dx, double dy)
    {
      this.X += dx;
      this.Y += dy;
    }

    /// <summary>
    /// Scales about the origin, so the position changes along with the size.
    /// </summary>
    public void Scale(double scaleX, double scaleY)
    {
      this.X *= scaleX;
      this.Width *= scaleX;
      this.Y *= scaleY;
      this.Height *= scaleY;
    }

    /// <summary>
    /// Works like Overlaps but is inclusive on any axis where other has zero extent, so a line or
    /// point on this rectangle's edge counts. Example: this at 0,0 sized 10 by 10 and a zero-width
    /// other at x 10 spanning y 2 to 5 give true here but false from Overlaps.
    /// </summary>
    public bool IntersectsEdges(RectD other)
    {
      if (other.Width == 0.0 && other.Height == 0.0)
        return this.Right >= other.Left && this.Bottom >= other.Top && this.Left <= other.Right && this.Top <= other.Bottom;
      if (other.Width == 0.0)
        return this.Right >= other.Left && this.Bottom > other.Top && this.Left <= other.Right && this.Top < other.Bottom;
      if (other.Height == 0.0)
        return this.Right > other.Left && this.Bottom >= other.Top && this.Left < other.Right && this.Top <= other.Bottom;
      return this.Right > other.Left && this.Bottom > other.Top && this.Left < other.Right && this.Top < other.Bottom;
    }

    public bool Overlaps(RectD other)
    {
      return this.Right > other.Left && this.Bottom > other.Top && this.Left < other.Right && this.Top < other.Bottom;
    }

    /// <summary>
    /// Returns an all-zero rectangle when the overlap is empty in either direction, which includes
    /// rectangles that only touch.
    /// </summary>
    public RectD Intersect(RectD other)
    {
      double left = Math.Max(this.Left, other.Left);
      double right = Math.Min(this.Right, other.Right);
      if (left >= right)
        return new RectD();
      double top = Math.Max(this.Top, other.Top);
      double bottom = Math.Min(this.Bottom, other.Bottom);
      return top >= bottom ? new RectD() : new RectD(left, top, right - left, bottom - top);
    }

    public void Offset(double dx, double dy) => this.Move(dx, dy);

    /// <summary>
    /// Inflate and InflateXY push each side outward by the amount, so the width grows by twice dx.
    /// </summary>
    public void Inflate(double amount) => this.InflateBy(amount, amount, amount, amount);

    public void InflateXY(double dx, double dy) => this.InflateBy(dx, dy, dx, dy);

    /// <summary>
    /// Positive values move sides outward and negative values move them inward. If the width or
    /// height ends at zero or below, the whole rectangle collapses to zero at the origin. Example:
    /// width 4 with left and right of -3 gives width -2, so it resets.
    /// </summary>
    public void InflateBy(double left, double top, double right, double bottom)
    {
      this.X -= left;
      this.Y -= top;
      this.Width += left + right;
      this.Height += top + bottom;
      if (this.Width > 0.0 && this.Height > 0.0)
        return;
      this.X = 0.0;
      this.Y = 0.0;
      this.Width = 0.0;
      this.Height = 0.0;
    }

    /// <summary>
    /// The test is half-open, so points on the right or bottom edge lie outside.
    /// </summary>
    public bool ContainsXY(double x, double y) => x >= this.Left && x < this.Right && y >= this.Top && y < this.Bottom;

    public bool Contains(PointD point) => this.ContainsXY(point.X, point.Y);

    /// <summary>
    /// Inclusive on all edges, so a rectangle contains itself.
    /// </summary>
    public bool ContainsRect(RectD other)
    {
      return this.Left <= other.Left && this.Right >= other.Right && this.Top <= other.Top && this.Bottom >= other.Bottom;
    }
  }
}
