using System;
using System.Collections.Generic;
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Word.Layout;

namespace GrapeCity.Documents.Rendering
{
  /// <summary>
  /// The state of one column while blocks are fitted into it (a header or footer band): the
  /// last placed block and its rect, the wrapped objects placed so far, which later blocks flow
  /// around, and the vertical span those objects cover.
  /// </summary>
  internal class LayoutState2
  {
    private readonly PageAnchorState anchorState;
    private readonly PageColumn column;
    private List<ObjectRect> objectRects;
    private bool hasSpan;
    private float spanTop;
    private float spanBottom;

    /// <summary>The rect of the last placed block, null while nothing is placed.</summary>
    internal LayoutRect PreviousRect;

    /// <summary>The last placed text fragment, null while none is placed.</summary>
    internal TextFragment PreviousFragment;

    internal LayoutState2(PageAnchorState anchorState, PageColumn column)
    {
      this.anchorState = anchorState;
      this.column = column;
    }

    internal PageAnchorState AnchorState => this.anchorState;

    internal PageColumn Column => this.column;

    internal LayoutRect ColumnRect => this.column.Rect;

    internal Page Page => this.anchorState.Page;

    /// <summary>
    /// Whether the page being filled is the last page laid out so far; a band of such a page is
    /// kept even when it holds nothing.
    /// </summary>
    internal bool IsLastPage
    {
      get
      {
        List<Page> pages = this.anchorState.Page.WordLayout.Pages;
        return pages.Count == 0 || pages[pages.Count - 1] == this.anchorState.Page;
      }
    }

    /// <summary>The wrapped objects placed in the column so far, null while there are none.</summary>
    internal List<ObjectRect> ObjectRects => this.objectRects;

    /// <summary>Adds an object that the blocks placed after it flow around.</summary>
    internal void AddToLastGroup(ObjectRect rect)
    {
      if (this.objectRects == null)
        this.objectRects = new List<ObjectRect>();
      this.objectRects.Add(rect);
    }

    /// <summary>Whether any object was placed in the column.</summary>
    internal bool HasSpan => this.hasSpan;

    /// <summary>The top of the highest object placed in the column.</summary>
    internal float SpanTop => this.spanTop;

    /// <summary>The bottom of the lowest object placed in the column.</summary>
    internal float SpanBottom => this.spanBottom;

    /// <summary>Widens the vertical span of the placed objects to take in top..bottom.</summary>
    internal void SetNearest(float top, float bottom)
    {
      if (!this.hasSpan)
      {
        this.spanTop = top;
        this.spanBottom = bottom;
        this.hasSpan = true;
      }
      else
      {
        this.spanTop = Math.Min(this.spanTop, top);
        this.spanBottom = Math.Max(this.spanBottom, bottom);
      }
    }
  }
}
