/*
 * Lays out a group or canvas shape as a shape item. Each constructor wraps the source in a
 * SharedGroupShape and then runs the inherited LoadFormat on it. BuildChildren walks a content
 * list and turns each visible picture, canvas, group or plain shape into its own layout, reaching
 * nested groups and canvases through these same constructors. It places each child with
 * SetChildPosition.
 */
using System.Collections.Generic;

using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;

#nullable disable
namespace GrapeCity.Documents.Rendering
{
  internal class GroupShapeLayout : ShapeLayout
  {
    internal GroupShapeLayout(GroupShape groupShape, RunLayout layoutData, Fill layoutFloatingShait)
      : base(groupShape, layoutData)
    {
      // SharedObject has to be assigned before LoadFormat, because LoadFormat reads and writes it.
      this.SharedObject = new SharedGroupShape(groupShape);
      this.LoadFormat(layoutFloatingShait);
    }

    internal GroupShapeLayout(CanvasShape canvasShape, RunLayout layoutData, Fill layoutFloatingShait)
      : base(canvasShape, layoutData)
    {
      this.SharedObject = new SharedGroupShape(canvasShape);
      this.LoadFormat(layoutFloatingShait);
    }

    private List<ShapeLayout> BuildChildren(IEnumerable<ContentObject> shapeDocumentContents, RunLayout layoutData, Fill floatingShapes)
    {
      List<ShapeLayout> objectList = new List<ShapeLayout>();
      foreach (ContentObject shapeDocumentContent in shapeDocumentContents)
      {
        // The first matching case wins. Hidden items and content of any other type are skipped, so
        // the returned list can be empty.
        switch (shapeDocumentContent)
        {
          case Picture picture:
            if (!picture.Hidden)
            {
              PictureLayout pictureLayout = new PictureLayout(picture, layoutData, floatingShapes);
              GroupShapeLayout.SetChildPosition(pictureLayout.SharedObject, picture);
              objectList.Add(pictureLayout);
              continue;
            }
            continue;
          case CanvasShape canvasShape:
            if (!canvasShape.Hidden)
            {
              GroupShapeLayout canvasLayout = new GroupShapeLayout(canvasShape, layoutData, floatingShapes);
              GroupShapeLayout.SetChildPosition(canvasLayout.SharedObject, canvasShape);
              objectList.Add(canvasLayout);
              continue;
            }
            continue;
          case GroupShape groupShape:
            if (!groupShape.Hidden)
            {
              GroupShapeLayout groupLayout = new GroupShapeLayout(groupShape, layoutData, floatingShapes);
              GroupShapeLayout.SetChildPosition(groupLayout.SharedObject, groupShape);
              objectList.Add(groupLayout);
              continue;
            }
            continue;
          case Shape shape:
            if (!shape.Hidden)
            {
              ShapeLayout2 shapeLayout = new ShapeLayout2(shape, layoutData, floatingShapes);
              GroupShapeLayout.SetChildPosition(shapeLayout.SharedObject, shape);
              objectList.Add(shapeLayout);
              continue;
            }
            continue;
          default:
            continue;
        }
      }
      return objectList;
    }

    /// <summary>
    /// Copies the child's z-order and raw horizontal and vertical offsets straight from its
    /// position and always marks it above text. It skips the anchor mapping that ApplyPosition
    /// performs for a single shape.
    /// </summary>
    private static void SetChildPosition(SharedObject sharedObject, ShapeBase shape)
    {
      ShapePosition position = shape.Position;
      sharedObject.ZOrder = position.ZOrder;
      sharedObject.OffsetX = position.Horizontal.Offset;
      sharedObject.OffsetY = position.Vertical.Offset;
      sharedObject.AboveText = true;
    }
  }
}
