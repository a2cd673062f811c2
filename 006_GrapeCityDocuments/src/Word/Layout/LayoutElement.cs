/*
 * Base of the layout elements: it ties an element to one page and to a rect obtained from that
 * page, and gives subclasses empty draw hooks to override. AllocateRect and ReleaseLayout keep
 * rect and page set or cleared together.
 */
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Layout;
using System;
using System.Drawing;

namespace GrapeCity.Documents.Word.Layout
{
    public abstract class LayoutElement
    {
        LayoutRect rect;
        Page page;

        internal LayoutElement()
        {
        }

        public LayoutRect Rect => rect;

        /// <summary>
        /// If layout element has a valid area.
        /// </summary>
        internal bool HasArea => this.rect is object &&
        this.rect.Width * this.rect.Height >= 0.010000001f;

        /// <summary>
        /// Needs width plus height of at least 0.1, so a 0 by 0.2 rect has extent, but with area 0
        /// it fails HasArea.
        /// </summary>
        internal bool HasExtent => this.rect is object && this.rect.Width + this.rect.Height >= 0.1f;

        public Page Page => page;

        public void ShowDebugRect(Color color, bool drawBorders = false)
        {
            var r = this.rect;
            // A non-null rect implies a page, since both are set and cleared together.
            if (r is object)
            {
                var r2 = this.page.CreateDebugRect(color, drawBorders);
                r2.SetLeft(r, AnchorParam.Left, 0);
                r2.SetRight(r, AnchorParam.Right, 0);
                r2.SetTop(r, AnchorParam.Top, 0);
                r2.SetBottom(r, AnchorParam.Bottom, 0);
                r2.SetAngle(r, 0);
            }
        }

        internal virtual void DrawBackground(GcGraphics g)
        {
        }

        internal virtual void DrawContent(GcGraphics g)
        {
        }

        /// <summary>
        /// Asking again for the same page returns the existing rect, and a different page first
        /// releases the old rect. A null page throws.
        /// </summary>
        internal virtual LayoutRect AllocateRect(Page p)
        {
            if (p == null)
                throw new ArgumentNullException("page");

            if (page is object)
            {
                // Pages are compared by reference, so any other page instance causes a release.
                if ((object)page == (object)p)
                    return rect;

                ReleaseLayout();
            }

            // The page creates the rect from the element's runtime type.
            rect = p.c(this.GetType());
            page = p;
            return rect;
        }

        /// <summary>
        /// Hands the rect back through page.d and clears both fields, so a second call does
        /// nothing.
        /// </summary>
        internal virtual void ReleaseLayout()
        {
            if (page is object)
            {
                page.d(rect);
                rect = null;
                page = null;
            }
        }


    }
}
