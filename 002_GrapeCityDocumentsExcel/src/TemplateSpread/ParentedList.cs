/*
 * Keeps a list of T and links each item that implements IParentNode back to the list. Add and
 * Insert set the item's Parent to this list. Remove and RemoveAt clear it only when it still
 * points here, and Clear clears it for every such item. The list is itself an IParentNode, so a
 * bag held in it can reach an enclosing bag's InvalidateCache through the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.TemplateSpread
{
  internal class ParentedList<T> : ListValueBase, IParentNode, IList<T>, ICollection<T>, IEnumerable<T>, IEnumerable, ICloneable
  {
    private readonly List<T> items = new List<T>();
    private IParentNode parent;

    public Type ItemType => typeof (T);

    public IParentNode Parent
    {
      get => this.parent;
      set => this.parent = value;
    }

    private void Attach(object item)
    {
      if (!(item is IParentNode node))
        return;
      node.Parent = (IParentNode) this;
    }

    private void Detach(object item)
    {
      if (!(item is IParentNode node))
        return;
      if (node.Parent != (IParentNode) this)
        return;
      node.Parent = (IParentNode) null;
    }

    public T this[int index]
    {
      get => this.items[index];
      set => this.items[index] = value;
    }

    /// <summary>
    /// The cast throws InvalidCastException for an item that is not a T, before anything is added.
    /// </summary>
    public void Add(object item)
    {
      this.items.Add((T) item);
      this.Attach(item);
    }

    public void Add(T item)
    {
      this.items.Add(item);
      this.Attach((object) item);
    }

    public void Clear()
    {
      foreach (T item in this.items)
      {
        if (item is IParentNode node)
          node.Parent = (IParentNode) null;
      }
      this.items.Clear();
    }

    object ICloneable.Clone() => this.CloneList();

    /// <summary>
    /// Cloneable items are cloned and the rest are shared. Because Add sets Parent unconditionally,
    /// a shared IParentNode item is re-parented to the copy. The copy itself starts with no Parent.
    /// </summary>
    public object CloneList()
    {
      ParentedList<T> copy = new ParentedList<T>();
      foreach (T item in this)
      {
        if (item is ICloneable)
          copy.Add((T) (item as ICloneable).Clone());
        else
          copy.Add(item);
      }
      return (object) copy;
    }

    public bool Contains(T item) => this.items.Contains(item);

    public void CopyTo(T[] array, int arrayIndex) => this.items.CopyTo(array, arrayIndex);

    public int Count => this.items.Count;

    public bool IsReadOnly => false;

    public IEnumerator<T> GetEnumerator() => (IEnumerator<T>) this.items.GetEnumerator();

    public int IndexOf(T item) => this.items.IndexOf(item);

    public void Insert(int index, T item)
    {
      this.items.Insert(index, item);
      this.Attach((object) item);
    }

    public bool Remove(T item)
    {
      // Detach runs first, even when the item is not in the list; it clears only a Parent that
      // points to this list.
      this.Detach((object) item);
      return this.items.Remove(item);
    }

    public void RemoveAt(int index)
    {
      this.Detach((object) this.items[index]);
      this.items.RemoveAt(index);
    }

    IEnumerator IEnumerable.GetEnumerator() => (IEnumerator) this.items.GetEnumerator();
  }
}
