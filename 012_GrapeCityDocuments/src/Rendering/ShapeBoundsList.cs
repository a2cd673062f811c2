/*
 * A named collection of ShapeBounds. It finds the smallest Index among its boxes, and the smallest
 * Left and Top among only the boxes that share that Index.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Rendering
{
  internal class ShapeBoundsList
  {
    private readonly string id;
    private List<ShapeBounds> list;
    private int smallestOrder;
    private float minLeft;
    private float minTop;

    internal ShapeBoundsList(string id)
    {
      this.id = id;
    }

    internal string Name => id;

    internal List<ShapeBounds> Items => list;

    internal int MinIndex => smallestOrder;

    internal float MinLeft => minLeft;

    internal float MinTop => minTop;

    internal void Add(ShapeBounds box)
    {
      // The list is created on the first Add, so Items stays null until a box has been added.
      List<ShapeBounds> boundingBoxList = list;
      if (boundingBoxList == null)
      {
        boundingBoxList = new List<ShapeBounds>();
        list = boundingBoxList;
      }
      boundingBoxList.Add(box);
    }

    /// <summary>
    /// Returns false when no box was ever added, and in that case leaves the minimums unchanged.
    /// </summary>
    internal bool UpdateMinimums()
    {
      var convexBoxes = list;
      if (convexBoxes == null)
        return false;

      ShapeBounds b = convexBoxes[0];
      smallestOrder = b.Index;
      minLeft = b.Left;
      minTop = b.Top;

      for (int i = 1; i < convexBoxes.Count; i++)
      {
        b = convexBoxes[i];
        // A smaller Index resets both minimums to that box, and an equal Index lowers them. For
        // boxes (Index 2, Left 10, Top 5), (1, 30, 40) and (1, 20, 50), the result is MinIndex 1,
        // MinLeft 20 and MinTop 40.
        if (b.Index < this.smallestOrder)
        {
          smallestOrder = b.Index;
          minLeft = b.Left;
          minTop = b.Top;
        }
        else if (b.Index == this.smallestOrder)
        {
          minLeft = System.Math.Min(minLeft, b.Left);
          minTop = System.Math.Min(minTop, b.Top);
        }
      }
      return true;
    }
  }
}
