/*
 * Keeps the slicers of one sheet in a private list and checks for unique names when adding.
 * Removal detaches a slicer from its Connection. The ISlicerItemSource members forward to the
 * typed overloads with casts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel
{
  internal class SlicerList : IList<Slicer3>, ICollection<Slicer3>, IEnumerable<Slicer3>, IEnumerable, ISlicerItemSource
  {
    private readonly IWorkbook2 workbook;
    private readonly List<Slicer3> items = new List<Slicer3>();

    public SlicerList(IWorkbook2 workbook) => this.workbook = workbook;

    public Slicer3 this[int index]
    {
      get => this.items[index];
      set => this.items[index] = value;
    }

    public Slicer3 this[string name]
    {
      // Scans the whole list without stopping, so if names repeat the last match wins; returns
      // null when none matches.
      get
      {
        Slicer3 found = (Slicer3) null;
        foreach (Slicer3 slicer in this.items)
        {
          if (slicer.Name == name)
            found = slicer;
        }
        return found;
      }
      // Replaces only the first match and does nothing when the name is absent; no duplicate check
      // runs here.
      set
      {
        for (int index = 0; index < this.items.Count; ++index)
        {
          if (this.items[index].Name == name)
          {
            this.items[index] = value;
            break;
          }
        }
      }
    }

    public int Count => this.items.Count;

    public bool IsReadOnly => false;

    /// <summary>
    /// Throws ArgumentException when any stored slicer has the same name, compared case-sensitively
    /// with Equals.
    /// </summary>
    public void Add(Slicer3 item)
    {
      foreach (Slicer3 existing in this.items)
      {
        if (existing.Name.Equals(item.Name))
          throw new ArgumentException(LocalizedMessages.ExceptionSlicerDulicateName);
      }
      this.items.Add(item);
    }

    void ISlicerItemSource.Add(IDrawingSlicer slicer) => this.Add((Slicer3) slicer);

    public Slicer3 Add(string name, string caption, string cacheName)
    {
      // A null name or caption throws, naming name first when both are null; cacheName may be
      // null.
      if (name == null || caption == null)
        throw new ArgumentNullException(name == null ? nameof (name) : nameof (caption));
      Slicer3 slicer = new Slicer3();
      foreach (Slicer3 existing in this.items)
      {
        if (existing.Name.Equals(name))
          throw new ArgumentException(LocalizedMessages.ExceptionSlicerDulicateName);
      }
      slicer.Name = name;
      slicer.Caption = caption;
      slicer.CacheName = cacheName;
      slicer.Id = 225425L;
      // StyleName is read from the workbook context reached through Events cast to
      // WorkbookContext.
      slicer.StyleName = ((WorkbookContext) this.workbook.Events).sr.uh.vk.SlicerStyleName;
      this.items.Add(slicer);
      return slicer;
    }

    IDrawingSlicer ISlicerItemSource.Add(string name, string caption, string cacheName) => (IDrawingSlicer) this.Add(name, caption, cacheName);

    public void Clear() => this.items.Clear();

    public bool Contains(Slicer3 item) => this.items.Contains(item);

    public void CopyTo(Slicer3[] array, int arrayIndex) => this.items.CopyTo(array, arrayIndex);

    public IEnumerator<Slicer3> GetEnumerator() => this.items.GetEnumerator();

    public int IndexOf(Slicer3 item) => this.items.IndexOf(item);

    public void Insert(int index, Slicer3 item) => this.items.Insert(index, item);

    /// <summary>
    /// The slicer is detached from its Connection even when it was not in the list.
    /// Slicer3.RemoveFromSheet clears Connection first, so that path skips DetachShape.
    /// </summary>
    public bool Remove(Slicer3 item)
    {
      bool removed = this.items.Remove(item);
      if (item.Connection != null)
        item.Connection.DetachShape();
      return removed;
    }

    bool ISlicerItemSource.Remove(IDrawingSlicer slicer) => this.Remove(slicer as Slicer3);

    /// <summary>
    /// Goes through Remove so the slicer is also detached; an out-of-range index throws from the
    /// indexer.
    /// </summary>
    public void RemoveAt(int index) => this.Remove(this[index]);

    IEnumerator IEnumerable.GetEnumerator() => (IEnumerator) this.items.GetEnumerator();
  }
}
