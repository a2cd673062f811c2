/*
 * Draws a rounded-corner border around its rect, then the blocks held in its inner BlockList,
 * which is released together with this element.
 */
using System.Drawing;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Layout;

namespace GrapeCity.Documents.Fields
{
    internal class RoundedContainer: GrapeCity.Documents.Word.Layout.LayoutElement
    {
        private readonly BlockList shape;

        internal RoundedContainer()
        {
            shape = new BlockList();
        }

        /// <summary>
        /// Hides the inherited bool HasArea and returns the inner list; base.HasArea still tests
        /// this element's rect.
        /// </summary>
        internal new BlockList HasArea => shape;

        internal override void ReleaseLayout()
        {
            // Inner blocks give up their rects before this element's own rect is released.
            shape.ReleaseLayout();
            base.ReleaseLayout();
        }

        internal override void DrawContent(GcGraphics g)
        {
            LayoutRect r = Rect;

            Pen borderPen = new Pen(FlowLayouter.AlertRedText, 0.6f);
            RectangleF borderRect = new RectangleF(r.P0X, r.P0Y, r.Width, r.Height);
            g.DrawRoundRect(borderRect, 6, borderPen);

            // The border is drawn regardless of area, but the inner list draws only when its own
            // rect has area.
            shape.DrawContent(g);
        }
    }
}
