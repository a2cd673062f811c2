/*
 * Keeps one worksheet's table slicer cache objects in a ShapeList. RemoveSlicerItem takes one out
 * of that list and asks the workbook's Pictures, as ITimelineCacheList, to remove its cache. When
 * asked, it also deletes the matching shape from the sheet.
 */
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel
{
  /// <summary>
  /// 表示切片器缓存对象管理器。
  /// </summary>
  internal class TableSlicerHolder : SlicerOwnerBase, ITableSlicerHolder
  {
    private readonly Worksheet3 worksheet;
    private readonly ShapeList tableSlicers;

    /// <summary>
    /// 获取切片器缓存对象集合。
    /// </summary>
    public ShapeList TableSlicers => this.tableSlicers;

    IShapeContainer ITableSlicerHolder.qj => (IShapeContainer) this.TableSlicers;

    public TableSlicerHolder(Worksheet3 worksheet)
    {
      this.worksheet = worksheet;
      this.tableSlicers = new ShapeList();
    }

    /// <summary>
    /// 从工作表中删除切片器缓存对象。
    /// </summary>
    /// <param name="slicerCacheObject">切片器缓存对象。</param>
    /// <param name="deleteSlicer">指示删除切片器缓存对象时是否一并删除对应的切片器对象。</param>
    public void RemoveSlicerItem(IShape2 slicerCacheObject, bool deleteSlicer)
    {
      // Removing from TableSlicers first matters for a cache list such as SlicerCacheCollection3,
      // whose RemoveCache keeps a cache while SourceItems still finds a table slicer with its
      // field.
      this.TableSlicers.Remove((object) slicerCacheObject as ShapeItem);
      ((ITimelineCacheList) this.worksheet.Workbook.Pictures).RemoveCache((object) slicerCacheObject as ShapeItem);
      if (!deleteSlicer)
        return;
      ShapeCollection shapes = this.worksheet.Shapes as ShapeCollection;
      foreach (Shape2 shape in shapes)
      {
        TableSlicerShape slicerShape = (object) shape as TableSlicerShape;
        // Only the first TableSlicerShape whose SlicerCache is this same object is removed, and
        // the loop stops before the changed collection is enumerated again.
        if (slicerShape != null && (object) slicerShape.SlicerCache == (object) slicerCacheObject)
        {
          shapes.RemoveShape(shape);
          break;
        }
      }
    }
  }
}
