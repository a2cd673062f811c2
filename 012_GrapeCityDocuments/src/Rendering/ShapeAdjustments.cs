/*
 * Holds six float adjustment values, each starting at 0, exposed as Adjustment1 through
 * Adjustment6 with plain get and set.
 */
using GrapeCity.Documents.Word;

namespace GrapeCity.Documents.Rendering
{
  internal class ShapeAdjustments
  {
    /// <summary>
    /// Adjustment1 through Adjustment6 read and write these six fields in declaration order: left,
    /// top, width, height, right and bottom.
    /// </summary>
    private float left = 0;
    private float top = 0;
    private float width = 0;
    private float height = 0;
    private float right = 0;
    private float bottom = 0;

    internal float Adjustment1
    {
      get => this.left;
      set => this.left = value;
    }

    internal float Adjustment2
    {
      get => this.top;
      set => this.top = value;
    }

    internal float Adjustment3
    {
      get => this.width;
      set => this.width = value;
    }

    internal float Adjustment4
    {
      get => this.height;
      set => this.height = value;
    }

    internal float Adjustment5
    {
      get => this.right;
      set => this.right = value;
    }

    internal float Adjustment6
    {
      get => this.bottom;
      set => this.bottom = value;
    }
  }
}
