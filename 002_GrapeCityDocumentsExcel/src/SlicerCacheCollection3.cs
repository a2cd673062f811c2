/*
 * Stores a workbook's slicer caches in a private list and hands them out through SlicerCacheList
 * views. RemoveCache drops the cache that a removed table slicer used, once no sheet still holds a
 * table slicer with that field.
 */
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel
{
  /// <summary>
  /// 表示带 Slicer 对象的缓存管理器。
  /// </summary>
  internal class SlicerCacheCollection3 : ITimelineCacheList
  {
    public IWorkbook2 Workbook;
    private List<DrawingObject> caches = new List<DrawingObject>();

    /// <summary>
    /// Each read wraps the same list in a new view, so changes made through Caches reach the stored
    /// caches.
    /// </summary>
    public ISlicerCacheList Caches => (ISlicerCacheList) new SlicerCacheList((IList<DrawingObject>) this.caches);

    ISlicerCacheList ITimelineCacheList.qe => this.Caches;

    public SlicerCacheCollection3(IWorkbook2 workbook) => this.Workbook = workbook;

    public string BuildName(ISlicerCacheList caches, string name, string sourceName) => SlicerNameGenerator.CreateTimelineName((SlicerCacheList) caches, name, sourceName);

    string ITimelineCacheList.ahy(ISlicerCacheList caches, string name, string sourceName) => this.BuildName(caches, name, sourceName);

    public void RemoveCache(IShape2 shape)
    {
      foreach (DrawingObject cache in (IEnumerable<DrawingObject>) this.Caches)
      {
        // Only the first cache with a matching FieldName is checked. The break right after Remove
        // stops enumeration once the list has changed.
        if (cache is SlicerCache4 slicerCache && slicerCache.FieldName == shape.qm)
        {
          if (slicerCache.SourceItems.Count == 0)
            this.Caches.Remove(cache);
          break;
        }
      }
    }
  }
}
