/*
 * Tracks the layout state of one page: the page and its layout context, the page number and a
 * settable sequence value, header/footer cursors, several layout rectangles, and several lists of
 * ObjectRect grouped by role. Each list stays null until its first add, so every reader here
 * checks for null first. Pending rects are collected and then appended to the placed list, and
 * deferred rects are later moved into the anchored list. Flow rects carry TableRowItem tags whose
 * IsRepeated flag decides which ones MoveUnflaggedToRemoved moves out. GetAllRects merges placed,
 * flow and anchored rects for a paragraph.
 */
using System.Collections.Generic;
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Word.Layout;

namespace GrapeCity.Documents.Fields
{
  internal class PageLayoutContext
  {
    private readonly Page page;
    private readonly LayoutContext context;
    private readonly int pageNumber;
    /// <summary>
    /// Unlike pageNumber, the sequence can be changed after construction through the Sequence
    /// property.
    /// </summary>
    private int sequence;
    /// <summary>
    /// All the lists below start as null and are created on their first add, or assigned directly
    /// through their setters.
    /// </summary>
    private List<ObjectRect> placedRects;
    private List<ObjectRect> pendingRects;
    private List<ObjectRect> anchoredRects;
    private List<ObjectRect> deferredRects;
    private List<ObjectRect> floatingRects;
    private List<ObjectRect> flowRects;
    private List<ObjectRect> removedRects;
    private HeaderFooterLayout startCursor;
    private HeaderFooterLayout endCursor;
    private LayoutRect contentRect;
    private LayoutRect borderRect;
    private LayoutRect marginRect;
    private LayoutRect headerRect;
    private LayoutRect footerRect;

    /// <summary>
    /// The constructor also writes pageNumber into page.PageNum, so the page carries the same
    /// number that this context reports.
    /// </summary>
    internal PageLayoutContext(Page page, LayoutContext context, int pageNumber, int sequence)
    {
      this.page = page;
      this.context = context;
      this.pageNumber = pageNumber;
      this.sequence = sequence;
      page.PageNum = pageNumber;
    }

    internal Page LayoutPage => this.page;

    internal LayoutContext PageInfo => this.context;

    internal int PageNumber => this.pageNumber;

    internal int Sequence
    {
      get => this.sequence;
      set => this.sequence = value;
    }

    internal HeaderFooterLayout StartCursor
    {
      get => this.startCursor;
      set => this.startCursor = value;
    }

    internal HeaderFooterLayout EndCursor
    {
      get => this.endCursor;
      set => this.endCursor = value;
    }

    internal LayoutRect ContentRect
    {
      get => this.contentRect;
      set => this.contentRect = value;
    }

    internal LayoutRect BorderRect
    {
      get => this.borderRect;
      set => this.borderRect = value;
    }

    internal LayoutRect MarginRect
    {
      get => this.marginRect;
      set => this.marginRect = value;
    }

    internal LayoutRect HeaderRect
    {
      get => this.headerRect;
      set => this.headerRect = value;
    }

    internal LayoutRect FooterRect
    {
      get => this.footerRect;
      set => this.footerRect = value;
    }

    /// <summary>
    /// Exposes the live list, not a copy, and it may be null.
    /// </summary>
    internal List<ObjectRect> FlowRects => this.flowRects;

    internal void ResetFlowFlags()
    {
      // Each flow rect's Tag is cast to TableRowItem, so a flow rect with any other Tag throws
      // InvalidCastException here and in MoveUnflaggedToRemoved.
      List<ObjectRect> flowRects = this.flowRects;
      if (flowRects == null)
        return;
      int count = flowRects.Count;
      for (int index = 0; index < count; ++index)
        ((TableRowItem) flowRects[index].Tag).IsRepeated = false;
    }

    internal void AddFlowRect(ObjectRect tr)
    {
      List<ObjectRect> objectRectList = this.flowRects;
      if (objectRectList == null)
      {
        objectRectList = new List<ObjectRect>();
        this.flowRects = objectRectList;
      }
      objectRectList.Add(tr);
    }

    /// <summary>
    /// Tags are matched by reference, and the method returns the first matching index or -1 when
    /// nothing matches or the list is null.
    /// </summary>
    internal int IndexOfFlowRect(TableRowItem item)
    {
      List<ObjectRect> flowRects = this.flowRects;
      if (flowRects != null)
      {
        int count = flowRects.Count;
        for (int index = 0; index < count; ++index)
        {
          if (flowRects[index].Tag == item)
            return index;
        }
      }
      return -1;
    }

    internal List<ObjectRect> RemovedRects
    {
      get => this.removedRects;
      set => this.removedRects = value;
    }

    /// <summary>
    /// If ResetFlowFlags runs first and nothing sets IsRepeated in between, every flow rect is
    /// moved, because all flags are then false.
    /// </summary>
    internal bool MoveUnflaggedToRemoved()
    {
      List<ObjectRect> flowRects = this.flowRects;
      bool flag = false;
      if (flowRects != null)
      {
        // Walking backward keeps RemoveAt from shifting entries not yet visited, so removed rects
        // arrive in reverse order. For flow [A,B,C] with B and C unflagged, removed gets C then B,
        // flow becomes [A], and the result is true.
        for (int index = flowRects.Count - 1; index >= 0; --index)
        {
          if (!((TableRowItem) flowRects[index].Tag).IsRepeated)
          {
            List<ObjectRect> objectRectList = this.removedRects;
            if (objectRectList == null)
            {
              objectRectList = new List<ObjectRect>();
              this.removedRects = objectRectList;
            }
            objectRectList.Add(flowRects[index]);
            flowRects.RemoveAt(index);
            flag = true;
          }
        }
      }
      return flag;
    }

    internal bool ContainsRemovedRect(TableRowItem item)
    {
      List<ObjectRect> removedRects = this.removedRects;
      if (removedRects != null)
      {
        int count = removedRects.Count;
        for (int index = 0; index < count; ++index)
        {
          if (removedRects[index].Tag == item)
            return true;
        }
      }
      return false;
    }

    internal List<ObjectRect> PendingRects => this.pendingRects;

    /// <summary>
    /// Drops the pending list without committing it. CommitPending does not clear the list, so
    /// calling it twice before ClearPending appends the same rects to placed again.
    /// </summary>
    internal void ClearPending() => this.pendingRects = (List<ObjectRect>) null;

    internal void AddPendingRect(ObjectRect tr)
    {
      List<ObjectRect> objectRectList = this.pendingRects;
      if (objectRectList == null)
      {
        objectRectList = new List<ObjectRect>();
        this.pendingRects = objectRectList;
      }
      objectRectList.Add(tr);
    }

    internal List<ObjectRect> PlacedRects => this.placedRects;

    internal void CommitPending() => this.AppendPlaced(this.pendingRects);

    /// <summary>
    /// Only references are copied. Null or empty input returns early, so placedRects is not created
    /// in that case.
    /// </summary>
    internal void AppendPlaced(List<ObjectRect> objectRects)
    {
      if (objectRects == null)
        return;
      int count = objectRects.Count;
      if (count <= 0)
        return;
      List<ObjectRect> objectRectList = this.placedRects;
      if (objectRectList == null)
      {
        objectRectList = new List<ObjectRect>();
        this.placedRects = objectRectList;
      }
      for (int index = 0; index < count; ++index)
        objectRectList.Add(objectRects[index]);
    }

    /// <summary>
    /// For each given rect, only the last matching occurrence in placedRects is removed, matched by
    /// reference. Rects that are not present are ignored.
    /// </summary>
    internal void RemovePlaced(List<ObjectRect> objectRects)
    {
      List<ObjectRect> placedRects = this.placedRects;
      if (objectRects == null || placedRects == null)
        return;
      for (int index1 = objectRects.Count - 1; index1 >= 0; --index1)
      {
        ObjectRect objectRect = objectRects[index1];
        for (int index2 = placedRects.Count - 1; index2 >= 0; --index2)
        {
          if (placedRects[index2] == objectRect)
          {
            placedRects.RemoveAt(index2);
            break;
          }
        }
      }
    }

    /// <summary>
    /// With nothing stored, the method returns ColorConverter.cmp. With only placed rects, it
    /// returns the placedRects list itself, so callers get the live list rather than a copy.
    /// Otherwise it builds a new list of placed, then flow, then anchored rects, leaving out
    /// anchored rects tagged with one of the paragraph's AnchoredItems. For example, with 2 placed,
    /// 0 flow and 3 anchored rects, one of them belonging to the paragraph, it returns 4 rects.
    /// </summary>
    internal List<ObjectRect> GetAllRects(ParagraphItem paragraph)
    {
      int num1 = this.placedRects != null ? this.placedRects.Count : 0;
      int num2 = this.anchoredRects != null ? this.anchoredRects.Count : 0;
      int num3 = this.flowRects != null ? this.flowRects.Count : 0;
      int num4 = num2 + num1 + num3;
      if (num4 == 0)
        return ColorConverter.cmp;
      if (num2 + num3 == 0)
        return this.placedRects;
      List<ObjectRect> objectRectList = new List<ObjectRect>(num4);
      if (num1 > 0)
        objectRectList.AddRange((IEnumerable<ObjectRect>) this.placedRects);
      if (num3 > 0)
        objectRectList.AddRange((IEnumerable<ObjectRect>) this.flowRects);
      if (num2 > 0)
      {
        // A null paragraph, or one without anchored items, leaves num5 at 0, so every anchored
        // rect is added.
        List<AnchoredObject> anchoredObjectList = paragraph?.AnchoredItems;
        int num5 = anchoredObjectList != null ? anchoredObjectList.Count : 0;
        if (num5 == 0)
        {
          objectRectList.AddRange((IEnumerable<ObjectRect>) this.anchoredRects);
        }
        else
        {
          // Each check is a nested linear search, so the cost is anchored count times the
          // paragraph's anchored-item count.
          for (int index1 = 0; index1 < num2; ++index1)
          {
            ObjectRect objectRect = this.anchoredRects[index1];
            bool flag = false;
            for (int index2 = 0; index2 < num5; ++index2)
            {
              if (objectRect.Tag == anchoredObjectList[index2])
              {
                flag = true;
                break;
              }
            }
            if (!flag)
              objectRectList.Add(objectRect);
          }
        }
      }
      return objectRectList;
    }

    internal List<ObjectRect> AnchoredRects
    {
      get => this.anchoredRects;
      set => this.anchoredRects = value;
    }

    internal bool HasAnchoredRects => this.anchoredRects != null && this.anchoredRects.Count != 0;

    internal void AddAnchoredRect(ObjectRect tr)
    {
      List<ObjectRect> objectRectList = this.anchoredRects;
      if (objectRectList == null)
      {
        objectRectList = new List<ObjectRect>();
        this.anchoredRects = objectRectList;
      }
      objectRectList.Add(tr);
    }

    /// <summary>
    /// Removes and returns only the first rect whose Tag is this object, matched by reference. It
    /// returns null when there is no match or no list.
    /// </summary>
    internal ObjectRect TakeAnchoredRect(AnchoredObject anchoredObject)
    {
      List<ObjectRect> anchoredRects = this.anchoredRects;
      if (anchoredRects != null)
      {
        int count = anchoredRects.Count;
        for (int index = 0; index < count; ++index)
        {
          if (anchoredRects[index].Tag == anchoredObject)
          {
            ObjectRect objectRect = anchoredRects[index];
            anchoredRects.RemoveAt(index);
            return objectRect;
          }
        }
      }
      return (ObjectRect) null;
    }

    internal List<ObjectRect> DeferredRects
    {
      get => this.deferredRects;
      set => this.deferredRects = value;
    }

    internal void AddDeferredRect(ObjectRect tr)
    {
      List<ObjectRect> objectRectList = this.deferredRects;
      if (objectRectList == null)
      {
        objectRectList = new List<ObjectRect>();
        this.deferredRects = objectRectList;
      }
      objectRectList.Add(tr);
    }

    /// <summary>
    /// Deferred rects are appended after any existing anchored rects. The deferred list object is
    /// kept but emptied, so later AddDeferredRect calls reuse it.
    /// </summary>
    internal void MoveDeferredToAnchored()
    {
      if (this.deferredRects == null)
        return;
      int count = this.deferredRects.Count;
      if (count == 0)
        return;
      List<ObjectRect> objectRectList = this.anchoredRects;
      if (objectRectList == null)
      {
        // Sized to the deferred count, because the list is created only to receive those rects.
        objectRectList = new List<ObjectRect>(count);
        this.anchoredRects = objectRectList;
      }
      objectRectList.AddRange((IEnumerable<ObjectRect>) this.deferredRects);
      this.deferredRects.Clear();
    }

    internal List<ObjectRect> FloatingRects
    {
      get => this.floatingRects;
      set => this.floatingRects = value;
    }

    /// <summary>
    /// Returns true if any anchored object of textLayout is the Tag of a floating rect, compared by
    /// reference. When floatingRects is null, textLayout is never read, so only a non-null floating
    /// list requires a non-null textLayout.
    /// </summary>
    internal bool ContainsAnchoredObject(TextLayout textLayout)
    {
      if (this.floatingRects != null)
      {
        if (textLayout.AnchoredObjects.Count > 0)
        {
          int count = this.floatingRects.Count;
          IReadOnlyList<AnchoredObject> anchoredObjects = textLayout.AnchoredObjects;
          for (int index1 = 0; index1 < anchoredObjects.Count; ++index1)
          {
            AnchoredObject anchoredObject = anchoredObjects[index1];
            for (int index2 = 0; index2 < count; ++index2)
            {
              if (this.floatingRects[index2].Tag == anchoredObject)
                return true;
            }
          }
          return false;
        }
      }
      return false;
    }
  }
}
