/*
 * Collects, for one page column, the horizontal extent covered by laid-out lines and a list of
 * object rectangles, alongside the owning page layout context. Extend widens a left and right pair
 * line by line, and AddObjectRect appends to a list created on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Word.Layout;

namespace GrapeCity.Documents.Fields
{
    internal class PageColumnBounds
    {
        private readonly PageColumn column;

        internal PageColumn Column { get { return column; } }

        internal LayoutRect ColumnRect { get { return column.Rect; } }

        private readonly PageLayoutContext parent;
        internal PageLayoutContext Parent { get { return parent; } }

        internal Page Page { get { return parent.LayoutPage; } }

        /// <summary>
        /// These two fields are not read or written by this class's own methods.
        /// </summary>
        internal LayoutRect bounds;
        internal GrapeCity.Documents.Word.Layout.TextFragment fragment;

        internal PageColumnBounds(PageLayoutContext owner, PageColumn pageColumn)
        {
            parent = owner;
            column = pageColumn;
        }

        /// <summary>
        /// False until the first Extend, and MinLeft and MaxRight read 0 until then.
        /// </summary>
        private bool hasBounds;
        internal bool HasBounds { get { return hasBounds; } }

        private float minLeft;
        private float maxRight;

        internal float MinLeft { get { return minLeft; } }
        internal float MaxRight { get { return maxRight; } }

        private List<ObjectRect> objectRects;
        internal List<ObjectRect> ObjectRects { get { return objectRects; } }

        /// <summary>
        /// Update as line increment
        /// Include both drawn and reserved line text.
        /// </summary>
        internal void Extend(float left, float right)
        {
            // The first call seeds both edges rather than comparing with the zero defaults, which
            // would pin minLeft at 0. For example, Extend(50, 200) then Extend(30, 180) gives 30
            // and 200.
            if (!hasBounds)
            {
                minLeft = left;
                maxRight = right;
                hasBounds = true;
            }
            else
            {
                minLeft = Math.Min(minLeft, left);
                maxRight = Math.Max(maxRight, right);
            }
        }

        internal void AddObjectRect(ObjectRect rct)
        {
            var list = this.objectRects;
            // ObjectRects stays null until the first call, so readers must handle null.
            if (list == null)
            {
                list = new List<ObjectRect>();
                this.objectRects = list;
            }

            list.Add(rct);
        }
    }
}
