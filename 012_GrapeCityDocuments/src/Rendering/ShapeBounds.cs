/*
 * An immutable rectangle tagged with an integer Index. StartX and StartY are aliases of Left and
 * Top, while Right and Bottom are derived from position plus size.
 */
namespace GrapeCity.Documents.Rendering
{
  internal class ShapeBounds
  {
    private readonly int index;
    private readonly float x;
    private readonly float y;
    private readonly float width;
    private readonly float height;

    internal ShapeBounds(int index, float x, float y, float width, float height)
    {
      this.index = index;
      this.x = x;
      this.y = y;
      this.width = width;
      this.height = height;
    }

    internal int Index => index;

    internal float Left => x;

    internal float Top => y;

    internal float Width => width;

    internal float Height => height;

    internal float StartX => x;

    internal float StartY => y;

    /// <summary>
    /// For x 10 and width 5, Right is 15; Bottom is computed the same way from y and height.
    /// </summary>
    internal float Right => x + width;

    internal float Bottom => y + height;

    /// <summary>
    /// Converts to a System.Drawing.RectangleF holding the same four values.
    /// </summary>
    internal System.Drawing.RectangleF ToRectangle() => new System.Drawing.RectangleF(x, y, width, height);
  }
}
