/*
 * Keeps per-page layout state: the page, its section context and index, header and footer boxes,
 * layout rectangles, and several ObjectRect lists that are each created on first add. Objects move
 * between lists by explicit calls: staged objects join the floating list through
 * MoveStagedToFloating, and pending objects are copied into the flow list through
 * MergePendingObjects. Inline objects carry an IsRepeated flag on their TableFragmentItem tag.
 * ResetInlineFlags clears that flag, and RetireUnflaggedObjects moves every object still unflagged
 * into the retired list. CollectFlowObjects merges the flow, inline and floating lists into the
 * set that a paragraph lays out against. PlacedFragment is a separate read-only record of a
 * source, an owner and bounds.
 */
using System.Collections.Generic;

using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Word.Layout;

namespace GrapeCity.Documents.Rendering
{
    #region ExPage

    /// <summary>
    /// 页面的扩展，包括锚定对象的排版状态。
    /// </summary>
    class PageAnchorState
    {
        #region constructing
        private readonly Page _page;
        /// <summary>
        /// Stores the page, section and index in readonly fields; every object list starts as null.
        /// </summary>
        internal PageAnchorState(Page page, DocumentLayoutContext section, int pageIndex)
        {
            _page = page;
            _pageSection = section;
            _pageIndex = pageIndex;
        }

        private readonly DocumentLayoutContext _pageSection;
        private readonly int _pageIndex;

        internal Page Page
        {
            get { return _page; }
        }
        internal DocumentLayoutContext Section
        {
            get { return _pageSection; }
        }
        internal int PageIndex
        {
            get { return _pageIndex; }
        }

        #endregion

        #region layout state

        internal HeaderFooterLayout LeadingBox { get; set; }
        internal HeaderFooterLayout TrailingBox { get; set; }

        /// <summary>
        /// Each rectangle is set independently, and nothing in this class keeps them consistent
        /// with one another.
        /// </summary>
        internal LayoutRect MarginRect { get; set; }
        internal LayoutRect ContentRect { get; set; }
        internal LayoutRect BorderRect { get; set; }
        internal LayoutRect PaddingRect { get; set; }
        internal LayoutRect ClipRect { get; set; }

        #endregion

        #region shape support
        /// <summary>
        /// Backs InlineObjects and stays null until the first AddInlineObject. ResetInlineFlags and
        /// RetireUnflaggedObjects cast each entry's Tag to TableFragmentItem, so an entry with any
        /// other Tag type makes those calls throw.
        /// </summary>
        List<ObjectRect> _footnotes;
        internal List<ObjectRect> InlineObjects
        {
            get { return _footnotes; }
        }

        /// <summary>
        /// If RetireUnflaggedObjects follows this call with no re-flagging in between, every inline
        /// object is retired.
        /// </summary>
        internal void ResetInlineFlags()
        {
            var footnotes = _footnotes;
            if (footnotes != null)
            {
                int n = footnotes.Count;
                for (int i = 0; i < n; i++)
                {
                    var fn = (TableFragmentItem)footnotes[i].Tag;
                    fn.IsRepeated = false;
                }
            }
        }

        internal void AddInlineObject(ObjectRect objectRect)
        {
            var footnotes = _footnotes;
            if (footnotes == null)
            {
                footnotes = new List<ObjectRect>();
                _footnotes = footnotes;
            }
            footnotes.Add(objectRect);
        }

        /// <summary>
        /// Matches on Tag by reference and returns the first hit. Returns -1 both when nothing
        /// matches and when the list was never created.
        /// </summary>
        internal int IndexOfInlineObject(TableFragmentItem item)
        {
            var footnotes = _footnotes;
            if (footnotes != null)
            {
                int n = footnotes.Count;
                for (int i = 0; i < n; i++)
                {
                    if (footnotes[i].Tag == item)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        List<ObjectRect> _oldfootnotes;
        /// <summary>
        /// The setter replaces the whole retired list, which is the list IsRetired searches.
        /// </summary>
        internal List<ObjectRect> RetiredObjects { get { return _oldfootnotes; } set { _oldfootnotes = value; } }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift entries that are still unvisited, which also
        /// puts retired items in reverse order. For example, inline [A,B,C] with A and C unflagged
        /// leaves inline [B], appends [C,A] to retired, and returns true.
        /// </summary>
        internal bool RetireUnflaggedObjects()
        {
            var footnotes = _footnotes;
            bool r = false;
            if (footnotes != null)
            {
                for (int i = footnotes.Count - 1; i >= 0; i--)
                {
                    var f = (TableFragmentItem)footnotes[i].Tag;
                    if (!f.IsRepeated)
                    {
                        var oldFootnotes = _oldfootnotes;
                        if (oldFootnotes == null)
                        {
                            oldFootnotes = new List<ObjectRect>();
                            _oldfootnotes = oldFootnotes;
                        }
                        oldFootnotes.Add(footnotes[i]);
                        footnotes.RemoveAt(i);
                        r = true;
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// Compares Tags by reference. Returns false when no object has ever been retired.
        /// </summary>
        internal bool IsRetired(TableFragmentItem item)
        {
            var oldFootnotes = _oldfootnotes;
            if (oldFootnotes != null)
            {
                int n = oldFootnotes.Count;
                for (int i = 0; i < n; i++)
                {
                    if (oldFootnotes[i].Tag == item)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion

        #region old ObjectRect list

        /// <summary>
        /// ClearPendingObjects sets this field to null rather than emptying the list, so a list
        /// already obtained through PendingObjects keeps its items.
        /// </summary>
        List<ObjectRect> _oldObjects;
        internal List<ObjectRect> PendingObjects { get { return _oldObjects; } }

        internal void ClearPendingObjects()
        {
            _oldObjects = null;
        }

        internal void AddPendingObject(ObjectRect objectRect)
        {
            var oldObjects = _oldObjects;
            if (oldObjects == null)
            {
                oldObjects = new List<ObjectRect>();
                _oldObjects = oldObjects;
            }
            oldObjects.Add(objectRect);
        }

        #endregion

        #region new ObjectRect list
        List<ObjectRect> _objects;

        internal List<ObjectRect> FlowObjects
        {
            get { return _objects; }
        }

        /// <summary>
        /// Copies the pending objects without clearing them. A second call without
        /// ClearPendingObjects in between appends the same objects to the flow list again.
        /// </summary>
        internal void MergePendingObjects()
        {
            this.AppendObjects(_oldObjects);
        }

        /// <summary>
        /// A null or empty argument leaves _objects untouched, and it stays null if it was never
        /// created.
        /// </summary>
        internal void AppendObjects(List<ObjectRect> objectRects)
        {
            if (objectRects != null)
            {
                int n = objectRects.Count;
                if (n > 0)
                {
                    var sa = _objects;
                    if (sa == null)
                    {
                        sa = new List<ObjectRect>();
                        _objects = sa;
                    }
                    for (int i = 0; i < n; i++)
                    {
                        sa.Add(objectRects[i]);
                    }
                }
            }
        }

        /// <summary>
        /// For each object to remove, only the last reference-equal occurrence in the flow list is
        /// deleted. For example, flow [X,Y,X] minus [X] leaves [X,Y].
        /// </summary>
        internal void RemoveFlowObjects(List<ObjectRect> objectRects)
        {
            var objects = _objects;
            if (objectRects != null && objects != null)
            {
                for (int i = objectRects.Count - 1; i >= 0; i--)
                {
                    var or = objectRects[i];
                    for (int j = objects.Count - 1; j >= 0; j--)
                    {
                        if (objects[j] == or)
                        {
                            objects.RemoveAt(j);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When only flow objects exist, the internal _objects list itself is returned, so a caller
        /// that changes it changes this page's state. Otherwise a new list is built in the order
        /// flow, inline, floating.
        /// </summary>
        internal List<ObjectRect> CollectFlowObjects(ParagraphLayoutItem paragraph)
        {
            int n1 = _objects != null ? _objects.Count : 0;
            int n2 = _autoShapes != null ? _autoShapes.Count : 0;
            int n3 = _footnotes != null ? _footnotes.Count : 0;
            int n = n2 + n1 + n3;
            if (n == 0)
            {
                // With no objects at all, returns Licensing.objectRects instead of allocating a
                // new list.
                return Licensing.objectRects;
            }
            if (n2 + n3 == 0)
            {
                return _objects;
            }

            var list = new List<ObjectRect>(n);
            if (n1 > 0)
            {
                list.AddRange(_objects);
            }
            if (n3 > 0)
            {
                list.AddRange(_footnotes);
            }
            // A floating object is left out when its Tag is one of the paragraph's own
            // AnchoredObjects; a null paragraph includes them all. For example, floating [F1,F2]
            // with F2's Tag anchored in the paragraph adds only F1.
            if (n2 > 0)
            {
                var aos = paragraph?.AnchoredObjects;
                int n0 = aos != null ? aos.Count : 0;
                if (n0 == 0)
                {
                    list.AddRange(_autoShapes);
                }
                else
                {
                    for (int i = 0; i < n2; i++)
                    {
                        var or = _autoShapes[i];
                        bool found = false;
                        for (int j = 0; j < n0; j++)
                        {
                            if (or.Tag == aos[j])
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            list.Add(or);
                        }
                    }
                }
            }
            return list;
        }

        #endregion

        #region autoShape

        /// <summary>
        /// The setter accepts null, which HasFloatingObjects treats the same as an empty list.
        /// </summary>
        List<ObjectRect> _autoShapes;
        internal List<ObjectRect> FloatingObjects
        {
            get { return _autoShapes; }
            set { _autoShapes = value; }
        }

        internal bool HasFloatingObjects
        {
            get { return _autoShapes != null && _autoShapes.Count != 0; }
        }

        internal void AddFloatingObject(ObjectRect objectRect)
        {
            var autoShapes = _autoShapes;
            if (autoShapes == null)
            {
                autoShapes = new List<ObjectRect>();
                _autoShapes = autoShapes;
            }
            autoShapes.Add(objectRect);
        }

        /// <summary>
        /// Removes and returns the first floating object whose Tag is anchoredObject by reference,
        /// or returns null when there is none.
        /// </summary>
        internal ObjectRect TakeFloatingObject(AnchoredObject anchoredObject)
        {
            var autoShapes = _autoShapes;
            if (autoShapes != null)
            {
                int n = autoShapes.Count;
                for (int i = 0; i < n; i++)
                {
                    if (autoShapes[i].Tag == anchoredObject)
                    {
                        var s = autoShapes[i];
                        autoShapes.RemoveAt(i);
                        return s;
                    }
                }
            }
            return null;
        }

        #endregion

        #region newSection

        /// <summary>
        /// Holds objects staged through StageObject until MoveStagedToFloating transfers them.
        /// </summary>
        List<ObjectRect> _sectionBegin;
        internal List<ObjectRect> StagedObjects
        {
            get { return _sectionBegin; }
            set { _sectionBegin = value; }
        }

        internal void StageObject(ObjectRect objectRect)
        {
            var sa = _sectionBegin;
            if (sa == null)
            {
                sa = new List<ObjectRect>();
                _sectionBegin = sa;
            }
            sa.Add(objectRect);
        }

        /// <summary>
        /// Appends every staged object to the floating list in order, then clears the staged list
        /// in place; the list instance is kept, not set to null.
        /// </summary>
        internal void MoveStagedToFloating()
        {
            var sa = _sectionBegin;
            if (sa != null)
            {
                int n = sa.Count;
                if (n != 0)
                {
                    var autoShapes = _autoShapes;
                    if (autoShapes == null)
                    {
                        // Sizes a newly created floating list to the staged count, since it
                        // receives exactly that many objects.
                        autoShapes = new List<ObjectRect>(n);
                        _autoShapes = autoShapes;
                    }
                    autoShapes.AddRange(sa);
                    sa.Clear();
                }
            }
        }

        #endregion

        #region AnchoredObject

        List<ObjectRect> _anchoredObjects;
        internal List<ObjectRect> AnchoredLayoutObjects
        {
            get { return _anchoredObjects; }
            set { _anchoredObjects = value; }
        }

        /// <summary>
        /// Returns true if any Tag in the anchored layout list equals any of textLayout's
        /// AnchoredObjects. When the anchored list is null, textLayout is never dereferenced.
        /// </summary>
        internal bool ContainsAnchoredObject(TextLayout textLayout)
        {
            if (_anchoredObjects != null && textLayout.AnchoredObjects.Count > 0)
            {
                int n = _anchoredObjects.Count;
                var objs = textLayout.AnchoredObjects;
                for (int j = 0; j < objs.Count; j++)
                {
                    var o = objs[j];
                    for(int i=0;i<n;i++)
                        if (_anchoredObjects[i].Tag == o)
                        {
                            return true;
                        }
                }
            }
            return false;
        }

        #endregion
    }

    #endregion

    #region ex cell

    /// <summary>
    /// All three values are set once in the constructor and exposed read-only, so an instance never
    /// changes after construction.
    /// </summary>
    class PlacedFragment
    {
        #region new column
        private readonly HyperlinkInfo _cell;
        private readonly ShapeBoundsList _row;
        private readonly System.Drawing.RectangleF _contentBounds;

        internal PlacedFragment(HyperlinkInfo source, ShapeBoundsList owner, System.Drawing.RectangleF bounds)
        {
            _cell = source;
            _row = owner;
            _contentBounds = bounds;
        }

        internal HyperlinkInfo Source => this._cell;
        internal ShapeBoundsList Owner => this._row;
        internal System.Drawing.RectangleF Bounds => this._contentBounds;

        #endregion
    }

    #endregion

}
