/*
 * Holds the block elements of a table cell and paints them in two passes. Paint walks the text
 * fragments in list order and groups consecutive fragments into runs. It fills each run's band
 * with the fragment line's pattern and draws top, bottom and diagonal borders across the cell
 * width, widened by the left and right insets. Other visible blocks then paint their own
 * backgrounds. Draw renders every visible block, text fragments included. The ascent and descent
 * stretch the first band above the cell rect and the last band below it.
 */
namespace GrapeCity.Documents.Word.Layout
{
    using System.Collections.Generic;
    using System.Drawing;
    using GrapeCity.Documents.Drawing;
    using GrapeCity.Documents.Layout;
    using GrapeCity.Documents.Rendering;
    using GrapeCity.Documents.Text;

    /// <summary>
    /// Represents the content of a table cell.
    /// </summary>
    public class CellContent : LayoutElement
    {
        #region fields

        /// <summary>
        /// Paint reads these in list order and treats index 0 and the last index specially.
        /// </summary>
        readonly List<BlockElement> _blocks;

        /// <summary>
        /// Extra height added above the cell rect for the first band (_ascent) and below it for the
        /// last band (_descent).
        /// </summary>
        float _ascent;
        float _descent;
        float _left;
        float _right;

        #endregion fields

        #region object model

        internal CellContent()
        {
            _blocks = new List<BlockElement>();
        }

        public List<BlockElement> Blocks
        {
            get { return _blocks; }
        }

        /// <summary>
        /// Under the name IsVisible this stores the ascent and hides the base boolean, so
        /// visibility checks in this class must use base.IsVisible.
        /// </summary>
        internal new float IsVisible
        {
            get { return _ascent; }
            set { _ascent = value; }
        }

        /// <summary>
        /// HasMinimumSize likewise stores the descent rather than the base size check.
        /// </summary>
        internal new float HasMinimumSize
        {
            get { return _descent; }
            set { _descent = value; }
        }

        internal float LeftInset
        {
            get { return _left; }
            set { _left = value; }
        }
        internal float RightInset
        {
            get { return _right; }
            set { _right = value; }
        }

        #endregion object model

        #region internals

        internal override void Release()
        {
            var blocks = _blocks;
            for (int i = 0; i < blocks.Count; i++)
                blocks[i].Release();
            base.Release();
        }

        internal override void Paint(GcGraphics g)
        {
            if (!base.IsVisible)
                return;

            var blocks = _blocks;
            int lastBlock = blocks.Count - 1;
            var rect = Rect;
            // The band spans the cell rect widened by both insets; for example, P0X 50, P1X 150
            // and insets of 5 give x0 45 and x1 155.
            float x0 = rect.P0X - _left;
            float x1 = rect.P1X + _right;
            float y0 = 0;
            // imInTheMiddle stays true from the start of a run until a non-hidden fragment ends
            // it; firstLineFound is false when the next fragment with lines must set a new band
            // top.
            bool imInTheMiddle = false;
            bool firstLineFound = false;
            for (int iBlock = 0; iBlock < blocks.Count; iBlock++)
            {
                BlockElement block = blocks[iBlock];
                if (!(block is TextFragment tf) || block.Rect == null)
                    continue;

                // A hidden fragment followed by a fragment with no rect, no area or no lines is
                // turned into a normal, non-break fragment, so it closes the run and fills its own
                // band. This changes fragment state while painting.
                if (tf.IsHidden && iBlock < lastBlock)
                {
                    // check if following fragment is empty
                    if (blocks[iBlock + 1] is TextFragment tfNext)
                    {
                        var r = tfNext.Rect;
                        if (r == null || !r.HasArea || tfNext.TextLayout.Lines.Count == 0)
                        {
                            tf.IsHidden = false;
                            tf.IsBreak = false;
                        }
                    }
                }

                var lines = tf.TextLayout.Lines;
                if (lines.Count > 0 && block.Rect.HasArea)
                {
                    var ss = tf.LayoutInfo;
                    if (!imInTheMiddle)
                    {
                        firstLineFound = true;
                        imInTheMiddle = true;
                        if (iBlock == 0)
                        {
                            // The first block's band starts at the cell top, raised by the ascent.
                            y0 = rect.P0Y - _ascent;
                        }
                        else
                        {
                            // A later run starts at its first line's top minus the top inset, and
                            // the top border is drawn half its length above that y.
                            y0 = block.Rect.P0Y + lines[0].Position - ss.TopInset;
                            if (ss.HasTop)
                                ss.Top.DrawHorizontalEnd(g, y0 - ss.Top.HalfLength, x0, x1);
                        }
                    }
                    else
                    {
                        float t = block.Rect.P0Y + lines[0].Position;

                        // firstLineFound is false here when the previous fragment in the run
                        // already filled its band, so this fragment starts a new band at its first
                        // line.
                        if (!firstLineFound)
                        {
                            firstLineFound = true;
                            y0 = t;
                        }

                        if (ss.HasDiagonal)
                            ss.Diagonal.DrawHorizontalEnd(g, t - ss.Diagonal.HalfLength, x0, x1);
                    }

                    if (iBlock == lastBlock)
                    {
                        // The last block always closes the run, filling down to the cell bottom
                        // plus the descent.
                        float ye = rect.P2Y + _descent;
                        RectangleF rr = new RectangleF(x0, y0, x1 - x0, ye - y0);
                        tf.Line.FillPattern(g, rr);
                    }
                    else
                    {
                        TextLine lastLine = lines[lines.Count - 1];
                        float paraSpace = 0;
                        // Paragraph spacing is taken off the band bottom unless the fragment is
                        // both last in its line and hidden. For example, top 100, line position
                        // 20, height 12, spacing 3 and paragraph spacing 6 give y1 = 129.
                        if (lastLine.LastLineInParagraph)
                        {
                            if (!tf.IsLastInLine || !tf.IsHidden)
                                paraSpace = tf.TextLayout.ParagraphSpacing;
                        }
                        float y1 = block.Rect.P0Y + lastLine.Position + lastLine.Height + lastLine.Spacing - paraSpace;
                        // A non-hidden fragment ends the run; with a bottom border, the band grows
                        // by the border's padding and the border is drawn half its length below.
                        if (!tf.IsHidden)
                        {
                            imInTheMiddle = false;
                            firstLineFound = false;
                            if (ss.HasBottom)
                            {
                                y1 += ss.Bottom.Padding;
                                ss.Bottom.DrawHorizontalEnd(g, y1 + ss.Bottom.HalfLength, x0, x1);
                            }
                        }
                        // A break without a diagonal border is not filled here, so a later fill in
                        // the same run covers it from the same y0.
                        if (!tf.IsBreak || ss.HasDiagonal)
                        {
                            firstLineFound = false;
                            RectangleF rr = new RectangleF(x0, y0, x1 - x0, y1 - y0);
                            tf.Line.FillPattern(g, rr);
                        }
                    }
                }
            }

            // draw children background and stuff outside of the text fragments
            for (int i = 0; i < blocks.Count; i++)
            {
                var block = blocks[i];
                // Text fragments are skipped because the first loop already painted their bands.
                if (block is TextFragment || !block.IsVisible)
                    continue;

                block.Paint(g);
            }
        }

        internal override void Draw(GcGraphics g)
        {
            // base is required because this class's own IsVisible returns the ascent.
            if (!base.IsVisible)
                return;

            var blocks = _blocks;
            for (int iBlock = 0; iBlock < blocks.Count; iBlock++)
            {
                var block = blocks[iBlock];
                if (!block.IsVisible)
                    continue;

                block.Draw(g);
            }
        }
        #endregion Draw

    }


}
