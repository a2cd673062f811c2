/*
 * Keeps the slicers of one worksheet in a SlicerList created for that sheet's workbook.
 * RemoveShape takes a slicer out of the list and out of the workbook's slicer name map, and
 * removes its shape from the sheet when asked. CloneForWorksheet builds a holder for another
 * sheet, renaming the copies where names could clash.
 */
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel
{
  internal class ShapeHolder : ShapeOwnerBase, ISlicerShapeOwner
  {
    private readonly Worksheet3 worksheet;

    private readonly SlicerList slicers;

    public SlicerList Slicers => this.slicers;

    ISlicerItemSource ISlicerShapeOwner.qa => (ISlicerItemSource) this.slicers;

    public Worksheet3 Worksheet => this.worksheet;

    public ShapeHolder(Worksheet3 worksheet)
    {
      this.worksheet = worksheet;
      this.slicers = new SlicerList(worksheet.Workbook);
    }

    /// <summary>
    /// Removing from the list also detaches a slicer that still has a Connection. The shape scan
    /// stops at the first SlicerShape whose SlicerCache is this same object, so enumeration ends as
    /// soon as the collection changes.
    /// </summary>
    public void RemoveShape(IDrawingSlicer slicer, bool deleteShape)
    {
      this.Slicers.Remove((object) slicer as Slicer3);
      ((ISlicerCacheNameMap) this.worksheet.Workbook.Charts).RemoveSlicer((object) slicer as Slicer3);
      if (!deleteShape)
        return;
      ShapeCollection shapes = this.worksheet.Shapes as ShapeCollection;
      foreach (Shape2 shape in shapes)
      {
        SlicerShape slicerShape = (object) shape as SlicerShape;
        if (slicerShape != null && (object) slicerShape.SlicerCache == (object) slicer)
        {
          shapes.RemoveShape(shape);
          break;
        }
      }
    }

    public ShapeHolder CloneForWorksheet(Worksheet3 targetSheet)
    {
      bool sameWorkbook = (object) this.worksheet.Workbook == (object) targetSheet.Workbook;
      IDrawingAnchor anchor = (IDrawingAnchor) targetSheet.lg;
      ShapeHolder holder = new ShapeHolder(targetSheet);
      for (int i = 0; i < this.Slicers.Count; ++i)
      {
        Slicer3 slicer = (Slicer3) ((Slicer3) this.Slicers[i]).CloneForSheet(anchor);
        // Within one workbook every copy gets a fresh name. Across workbooks the name is kept
        // unless the target sheet already has a shape by that name. The new holder's
        // SlicerList.Add throws on a duplicate name.
        if (sameWorkbook)
          slicer.Name = anchor.Shapes.GenerateSlicerName();
        else if (anchor.Shapes.FindShapeByName(slicer.Name) != null)
          slicer.Name = anchor.Shapes.GenerateSlicerName();
        holder.Slicers.Add(slicer);
      }
      return holder;
    }
  }
}
