/*
 * Forms a tree of view items that tracks what needs refreshing and renders itself into rich-text
 * nodes. Each item's position is relative to its parent. ViewModelItemList keeps parent links in
 * step with the child list and marks its owner's children dirty on each change. Marking an item
 * dirty also marks every ancestor's children dirty, so Update from the root reaches the changed
 * item. Build runs Update before assembling content, and HitTest and TransformToRoot use the same
 * parent-relative offsets.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace GrapeCity.Documents.Excel.ViewModel
{
  internal abstract partial class ViewModelItem
  {
    protected ViewModelItem() { }

    private ViewModelItem _parent;
    private ViewModelItemList _childList;

    double _x, _y, _width, _height;
    int _zIndex;

    /// <summary>
    /// Both flags start true, so the first Update runs OnUpdate on every item.
    /// </summary>
    protected bool isDirty = true, areChildrenDirty = true;
    bool _visible = true, _enabled = true;

    public int ZOrder
    {
      get { return _zIndex; }
      set { _zIndex = value; }
    }

    public bool HitTestVisible
    {
      get { return _enabled; }
      set { _enabled = value; }
    }

    public bool IsVisible
    {
      get { return _visible; }
      // A visibility change sets only the parent's children flag, not this item's own dirty flag.
      set
      {
        if (_visible != value)
        {
          _visible = value;
          Parent?.MarkChildrenDirty();
        }
      }
    }

    public RectD Bounds
    {
      get { return new RectD(_x, _y, _width, _height); }
      set
      {
        _x = value.X; _y = value.Y; _width = value.Width; _height = value.Height;
        OnBoundsChanged();
      }
    }

    public RectD LocalBounds
    {
      get { return new RectD(0, 0, Width, Height); }
    }
    public bool IsGrouped { get; set; }

    protected RichTextNode ModelContent { get; set; }

    public ViewModelItem Parent => _parent;

    public ViewModelItemList Children
    {
      get
      {
        // Created on first access; code that only asks whether children exist checks _childList
        // directly so no list is created.
        if (_childList == null)
          _childList = new ViewModelItemList(this);
        return _childList;
      }
    }

    public double Left
    {
      get { return _x; }
      // Left and Top only store the value. Unlike Width, Height, Size and Bounds, they do not call
      // OnBoundsChanged.
      set
      {
        if (_x != value)
          _x = value;
      }
    }

    public double Top
    {
      get { return _y; }
      set
      {
        if (_y != value)
          _y = value;
      }
    }

    public double Width
    {
      get { return _width; }
      set
      {
        if (_width != value)
        {
          _width = value;
          OnBoundsChanged();
        }
      }
    }

    public double Height
    {
      get { return _height; }
      set
      {
        if (_height != value)
        {
          _height = value;
          OnBoundsChanged();
        }
      }
    }

    public SizeD Size
    {
      get { return new SizeD(_width, _height); }
      set
      {
        _width = value.Width;
        _height = value.Height;
        OnBoundsChanged();
      }
    }

    public RichTextNode Build()
    {
      Update();

      return BuildContent();
    }

    /// <summary>
    /// Gathers this item's own rendered content and each visible child's built node, offset by the
    /// child's Left and Top. A single node on an ungrouped item is taken out of the group and
    /// returned alone. A grouped item keeps the group and clips it to its local size, and an item
    /// with nothing to show gives null.
    /// </summary>
    protected virtual RichTextNode BuildContent()
    {
      ClippedGroupShape content3D = new ClippedGroupShape();

      if (this.ModelContent != null)
      {
        content3D.Shapes.Add(ModelContent.Render());
      }

      if (_childList != null)
      {
        foreach (var item in Children)
        {
          if (item.IsVisible)
          {
            var childContent = item.Build();
            if (childContent != null)
            {
              childContent.Offset(item.Left, item.Top);
              content3D.Shapes.Add(childContent);
            }
          }
        }
      }

      if (content3D.Shapes.Count > 0)
      {
        if (content3D.Shapes.Count == 1 && !IsGrouped)
        {
          RichTextNode renderer = content3D.Shapes[0];
          content3D.Shapes.RemoveAt(0);
          return renderer;
        }
        else
        {
          if (IsGrouped)
          {
            content3D.Clip = new RectD(0, 0, Width, Height);
          }
          return content3D;
        }
      }
      return null;
    }

    protected virtual void OnMarkDirty()
    {

    }

    protected virtual void OnMarkChildrenDirty()
    {

    }

    /// <summary>
    /// Sets this item's flag and marks the parent's children dirty, which carries up to the root so
    /// an Update started there reaches this item.
    /// </summary>
    public void MarkDirty()
    {
      isDirty = true;

      if (Parent != null)
        Parent.MarkChildrenDirty();

      OnMarkDirty();
    }

    public void MarkChildrenDirty()
    {
      areChildrenDirty = true;

      if (Parent != null)
        Parent.MarkChildrenDirty();

      OnMarkChildrenDirty();
    }

    /// <summary>
    /// OnUpdate runs before the children update. When the children flag is set, every child is
    /// visited, visible or not, and each child skips its own work if neither of its flags is set.
    /// </summary>
    public void Update()
    {
      if (isDirty || areChildrenDirty)
      {
        if (isDirty)
        {
          OnUpdate();
          isDirty = false;
        }
        if (areChildrenDirty)
        {
          foreach (ViewModelItem child in Children)
          {
            child.Update();
          }
          areChildrenDirty = false;
        }
      }
    }

    protected virtual void OnUpdate()
    {

    }

    /// <summary>
    /// clipRect is in this item's coordinates, and each overlapping child gets the overlap moved
    /// into its own coordinates. A child at (10, 20) hit by (15, 25, 5, 5) receives (5, 5, 5, 5).
    /// Unlike MarkDirty, this does not mark ancestors.
    /// </summary>
    public void InvalidateRegion(RectD clipRect)
    {
      isDirty = true;
      foreach (ViewModelItem child in Children)
      {
        if (child.Bounds.Overlaps(clipRect))
        {
          RectD childRect = child.Bounds.Intersect(clipRect);
          childRect.Move(-child.Left, -child.Top);
          child.InvalidateRegion(childRect);
        }
      }
      OnMarkDirty();
    }

    protected virtual void OnBoundsChanged()
    {
      MarkDirty();
    }

    public bool IsDescendantOf(ViewModelItem parent)
    {
      // The walk starts at the parent, so an item is not counted as its own descendant.
      for (ViewModelItem current = Parent; current != null; current = current.Parent)
      {
        if (current == parent)
          return true;
      }
      return false;
    }

    public void SetParent(ViewModelItem parent)
    {
      _parent = parent;
    }

    public T FindAncestor<T>() where T : ViewModelItem
    {
      for (ViewModelItem current = this.Parent; current != null; current = current.Parent)
      {
        T tTarget = current as T;
        if (tTarget != null)
          return tTarget;
      }
      return null;
    }

    /// <summary>
    /// Pre-order: the item itself comes first when it is a T, then each child's subtree in list
    /// order.
    /// </summary>
    public IEnumerable<T> Descendants<T>() where T : ViewModelItem
    {
      T tTarget = this as T;
      if (tTarget != null)
        yield return tTarget;

      if (_childList == null || _childList.Count <= 0)
        yield break;

      foreach (ViewModelItem child in _childList)
      {
        foreach (T descendant in child.Descendants<T>())
          yield return descendant;
      }
    }

    /// <summary>
    /// Adds the offsets of this item and each ancestor except the root, whose own Left and Top are
    /// not applied. A rect at (1, 1) in a child placed at (10, 10) under the root ends at (11, 11).
    /// </summary>
    public RectD TransformToRoot(RectD rect)
    {
      for (ViewModelItem item = this; item.Parent != null; item = item.Parent)
      {
        rect.Move(item.Left, item.Top);
      }
      return rect;
    }

    /// <summary>
    /// A childless item returns itself without checking the point, because parents descend only
    /// into a child whose Bounds contain it. Children are tried from last to first in list order,
    /// not by ZOrder, with the point shifted into each child's frame. If no child answers, the item
    /// returns itself when the point lies within its local size, else null.
    /// </summary>
    public virtual object HitTest(double x, double y)
    {
      if (_childList == null || _childList.Count == 0)
      {
        return this;
      }
      for (int i = Children.Count - 1; i >= 0; i--)
      {
        ViewModelItem item = Children[i];
        if (item.IsVisible && item.HitTestVisible)
        {
          if (item.Bounds.ContainsXY(x, y))
          {
            object hitItem = item.HitTest(x - item.Left, y - item.Top);
            if (hitItem != null)
              return hitItem;
          }
        }
      }

      if (x >= 0 && x < Width && y >= 0 && y < Height)
        return this;
      return null;
    }
  }

  internal class ViewModelItemList : System.Collections.Generic.IList<ViewModelItem>
  {
    private static readonly ILogger logger = AppLogger.CreateLogger<ViewModelItemList>();
    readonly ViewModelItem _owner;
    readonly List<ViewModelItem> _list = new List<ViewModelItem>();

    public ViewModelItemList(ViewModelItem owner)
    {
      _owner = owner;
    }

    public int Count
    {
      get { return _list.Count; }
    }

    public bool IsReadOnly
    {
      get { return false; }
    }

    public ViewModelItem this[int index]
    {
      get { return _list[index]; }
      // Replacing detaches the old item and attaches the new one; assigning the same item again
      // does nothing.
      set
      {
        ViewModelItem oldValue = _list[index];
        if (oldValue != value)
        {
          _list[index] = value;
          OnChildRemoved(oldValue);
          OnChildAdded(value);
        }
      }
    }

    protected void OnChildAdded(ViewModelItem item)
    {
      item.SetParent(_owner);
      if (_owner != null)
        _owner.MarkChildrenDirty();
    }

    protected void OnChildRemoved(ViewModelItem item)
    {
      item.SetParent(null);
      if (_owner != null)
        _owner.MarkChildrenDirty();
    }

    public int IndexOf(ViewModelItem item)
    {
      return _list.IndexOf(item);
    }

    public void Insert(int index, ViewModelItem item)
    {
      // Null, or an item that already has a parent, is logged and then thrown, so Insert and Add
      // never attach an item under a second owner.
      if (item == null)
      {
        ArgumentNullException ex = new ArgumentNullException("item", "The item can not be null!");
        logger.LogError(ex, "List.Insert failed");
        throw ex;
      }

      if (item.Parent != null)
      {
        ArgumentException ex = new ArgumentException("The item is already a child of another ViewModelItem!");
        logger.LogError(ex, "List.Insert failed");
        throw ex;
      }

      _list.Insert(index, item);
      OnChildAdded(item);
    }

    public void RemoveAt(int index)
    {
      var removedItem = _list[index];
      _list.RemoveAt(index);
      OnChildRemoved(removedItem);
    }

    public void Add(ViewModelItem item)
    {
      this.Insert(_list.Count, item);
    }

    public void Clear()
    {
      if (this.Count > 0)
      {
        // Items are copied out first so each can be detached after the list is already empty.
        ViewModelItem[] oldItems = _list.ToArray();
        _list.Clear();

        foreach (var item in oldItems)
        {
          OnChildRemoved(item);
        }
      }
    }

    public bool Contains(ViewModelItem item)
    {
      return _list.Contains(item);
    }

    public void CopyTo(ViewModelItem[] array, int arrayIndex)
    {
      _list.CopyTo(array, arrayIndex);
    }

    public bool Remove(ViewModelItem item)
    {
      // Only an item that was found and removed is detached.
      if (_list.Remove(item))
      {
        OnChildRemoved(item);
        return true;
      }
      return false;
    }

    public IEnumerator<ViewModelItem> GetEnumerator()
    {
      return _list.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return _list.GetEnumerator();
    }
  }
}
