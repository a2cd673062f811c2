/*
 * Paints a background-only element. Its rect is filled with FlowLayouter.PaleGrayFill, and a thin
 * vertical line in SilverGrayFill runs down the left edge from the top corner to the P2Y bottom.
 */
using System.Drawing;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;

namespace GrapeCity.Documents.Fields
{
    internal class FillRectElement:LayoutElement
    {
        internal FillRectElement()
        {
        }
        
        internal override void DrawBackground(GcGraphics g)
        {
            // Elements with no rect or with near-zero area draw nothing.
            if (!HasArea) return;

            LayoutRect rect = Rect;

            float left = rect.P0X, top = rect.P0Y, bottom = rect.P2Y;
            RectangleF marginHighlight = new RectangleF(left, top, rect.Width, rect.Height);
            g.FillRectangle(marginHighlight, FlowLayouter.PaleGrayFill);
            Pen pen = new Pen(FlowLayouter.SilverGrayFill, 0.3f);
            g.DrawLine(new PointF(left,top), new PointF(left, bottom), pen);
           
        }



    }
}
