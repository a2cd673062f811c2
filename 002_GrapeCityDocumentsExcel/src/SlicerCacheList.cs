/*
 * Wraps a list of DrawingObject supplied by its owner and passes list operations straight to it,
 * so every change lands in the owner's list. Lookups by string match SlicerCache4 entries on
 * FieldName.
 */
using System.Collections;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel
{
  /// <summary>
  /// 表示带 Slicer 对象的缓存的集合。
  /// </summary>
  internal class SlicerCacheList : ISlicerCacheList, IList<DrawingObject>, ICollection<DrawingObject>, IEnumerable<DrawingObject>, IEnumerable
  {
    private IList<DrawingObject> items;

    public SlicerCacheList(IList<DrawingObject> items) => this.items = items;

    /// <summary>
    /// The getter looks caches up by FieldName and skips items that are not SlicerCache4; the
    /// setter matches the same way.
    /// </summary>
    public DrawingObject this[string name]
    {
      // Returns the first match, or null when none exists.
      get
      {
        SlicerCache4 found = (SlicerCache4) null;
        foreach (DrawingObject item in (IEnumerable<DrawingObject>) this.items)
        {
          if (item is SlicerCache4 cache && cache.FieldName == name)
          {
            found = cache;
            break;
          }
        }
        return (DrawingObject) found;
      }
      // Replaces the first match only. With no match nothing is stored, and the new value need not
      // be a SlicerCache4.
      set
      {
        for (int index = 0; index < this.items.Count; ++index)
        {
          if (this.items[index] is SlicerCache4 cache && cache.FieldName == name)
          {
            this.items[index] = value;
            break;
          }
        }
      }
    }

    public DrawingObject this[int index]
    {
      get => this.items[index];
      set => this.items[index] = value;
    }

    public int Count => this.items.Count;

    /// <summary>
    /// Always reports writable, whatever the wrapped list allows.
    /// </summary>
    public bool IsReadOnly => false;

    public void Add(DrawingObject item) => this.items.Add(item);

    public void Clear() => this.items.Clear();

    /// <summary>
    /// Matches on FieldName like the string indexer, unlike the overload below, which compares
    /// objects through the wrapped list.
    /// </summary>
    public bool Contains(string name)
    {
      foreach (DrawingObject item in (IEnumerable<DrawingObject>) this.items)
      {
        if (item is SlicerCache4 cache && cache.FieldName == name)
          return true;
      }
      return false;
    }

    public bool Contains(DrawingObject item) => this.items.Contains(item);

    public void CopyTo(DrawingObject[] array, int arrayIndex) => this.items.CopyTo(array, arrayIndex);

    /// <summary>
    /// Enumerates the wrapped list directly. A List enumerator throws if the list changes mid-loop,
    /// which is why RemoveCache breaks after removing.
    /// </summary>
    public IEnumerator<DrawingObject> GetEnumerator() => this.items.GetEnumerator();

    public int IndexOf(DrawingObject item) => this.items.IndexOf(item);

    public void Insert(int index, DrawingObject item) => this.items.Insert(index, item);

    public bool Remove(DrawingObject item) => this.items.Remove(item);

    public void RemoveAt(int index) => this.items.RemoveAt(index);

    IEnumerator IEnumerable.GetEnumerator() => (IEnumerator) this.items.GetEnumerator();
  }
}
