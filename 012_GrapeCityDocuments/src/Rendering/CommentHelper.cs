/*
 * Paints simple layout elements: a gray-filled rectangle with a thin left rule, a red rounded
 * frame around an owned container of blocks, a container that draws its visible blocks in list
 * order, and a colored box drawn as an outline or a fill under a translate-and-rotate transform.
 * The frame and the container release the blocks they own before the base class detaches their own
 * rect from the page.
 */
namespace GrapeCity.Documents.Rendering
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using GrapeCity.Documents.Drawing;
    using GrapeCity.Documents.Text;
    using GrapeCity.Documents.Layout;
    using GrapeCity.Documents.Word.Layout;

    internal class BorderedFillElement : LayoutElement
    {
        internal BorderedFillElement()
        {
        }

        /// <summary>
        /// Skips rects whose area is below the base threshold; otherwise it fills the whole rect
        /// and draws a 0.3-wide rule down the left edge, at x P0X from P0Y to P2Y.
        /// </summary>
        internal override void Paint(GcGraphics g)
        {
            if (!IsVisible)
                return;

            var rect = Rect;
            float x0 = rect.P0X;
            float y0 = rect.P0Y;
            float y1 = rect.P2Y;
            var rr = new RectangleF(x0, y0, rect.Width, rect.Height);
            g.FillRectangle(rr, DocumentLayouter.LightGrayFill);
            Pen pen = new Pen(DocumentLayouter.BorderGray, 0.3f);
            g.DrawLine(new PointF(x0, y0), new PointF(x0, y1), pen);
        }
    }

    internal class RoundedFrameElement : LayoutElement
    {
        readonly BlockContainer _container;

        internal RoundedFrameElement()
        {
            _container = new BlockContainer();
        }

        /// <summary>
        /// Exposes the owned container under the name IsVisible, which hides the base boolean; code
        /// that needs the base area check must use base.IsVisible.
        /// </summary>
        internal new BlockContainer IsVisible
        {
            get { return _container; }
        }

        /// <summary>
        /// The container's blocks are released before this element detaches its own rect from the
        /// page.
        /// </summary>
        internal override void Release()
        {
            _container.Release();
            base.Release();
        }

        /// <summary>
        /// The 0.6-wide rounded outline with corner radius 6 is drawn first, so the container's
        /// blocks paint over it.
        /// </summary>
        internal override void Draw(GcGraphics g)
        {
            var rect = Rect;
            var pen = new Pen(DocumentLayouter.AccentRed, 0.6f);
            RectangleF rr = new RectangleF(rect.P0X, rect.P0Y, rect.Width, rect.Height);
            g.DrawRoundRect(rr, 6, pen);
            _container.Draw(g);
        }
    }

    internal class BlockContainer : LayoutElement
    {
        readonly List<BlockElement> _blocks;

        internal BlockContainer()
        {
            _blocks = new List<BlockElement>();
        }

        internal new List<BlockElement> IsVisible
        {
            get { return _blocks; }
        }

        internal override void Release()
        {
            var blocks = _blocks;
            for (int i = 0; i < blocks.Count; i++)
                blocks[i].Release();
            base.Release();
        }

        internal override void Draw(GcGraphics g)
        {
            // base is required here because this class's own IsVisible returns the block list.
            if (!base.IsVisible)
                return;

            var blocks = _blocks;
            for (int i = 0; i < blocks.Count; i++)
            {
                var block = blocks[i];
                if (block.IsVisible)
                    block.Draw(g);
            }
        }
    }


    internal class ColoredBoxElement : GrapeCity.Documents.Word.Layout.BlockElement
    {
        bool _drawAsRect;

        internal ColoredBoxElement()
        {
        }

        /// <summary>
        /// In Draw this flag chooses between a 1.0-wide outline (true) and a solid fill (false); it
        /// does not decide whether the box is drawn.
        /// </summary>
        public new bool IsVisible
        {
            get { return _drawAsRect; }
            set { _drawAsRect = value; }
        }

        Color _rectColor;

        /// <summary>
        /// Holds the box color, which is used for both the outline and the fill.
        /// </summary>
        public new Color HasMinimumSize
        {
            get { return _rectColor; }
            set { _rectColor = value; }
        }

        internal override void Draw(GcGraphics g)
        {
            var rect = Rect;
            var oldTr = g.Transform;
            // Matrix3x2 uses row vectors, so in rotation * translation * old the rotation applies
            // first: the box turns about its own top-left corner, then moves to P0, then takes the
            // caller's transform. RotationAngle is in degrees, so 90 becomes π/2 radians.
            var newTr = System.Numerics.Matrix3x2.CreateTranslation(rect.P0X, rect.P0Y) * oldTr;
            if (rect.RotationAngle != 0)
                newTr = System.Numerics.Matrix3x2.CreateRotation(rect.RotationAngle * (float)(Math.PI / 180)) * newTr;

            g.Transform = newTr;
            try
            {
                // The rect sits at the origin because the transform already carries its position
                // and rotation.
                var rr = new RectangleF(0, 0, rect.Width, rect.Height);
                if (IsVisible)
                    g.DrawRectangle(rr, HasMinimumSize, 1.0f);
                else
                    g.FillRectangle(rr, HasMinimumSize);
            }
            finally
            {
                // Restoring in finally keeps the caller's transform intact even if drawing throws.
                g.Transform = oldTr;
            }
        }
    }

}
