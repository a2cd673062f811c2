/*
 * Holds the blocks of a table cell and draws their backgrounds and content. DrawBackground walks
 * the TextFragments once and groups consecutive ones into runs that share one shaded rectangle,
 * widened over the cell margins, and it passes run edges to the fragments' BorderSet lines. Other
 * blocks then draw their own backgrounds. DrawContent draws each block that has area.
 */
using System.Collections.Generic;
using System.Drawing;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Fields;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Word.Layout
{
    public class CellContent : LayoutElement
    {
        private readonly List<BlockElement> blocks;

        private float marginTop, marginBottom, marginLeft, marginRight;

        internal CellContent()
        {
            blocks = new List<BlockElement>();
        }

        public List<BlockElement> Blocks => blocks;

        /// <summary>
        /// HasArea and HasExtent hide the inherited bools and hold the top and bottom margins;
        /// base.HasArea is still the area test.
        /// </summary>
        internal new float HasArea { get => marginTop; set => marginTop = value; }
        internal new float HasExtent { get => marginBottom; set => marginBottom = value; }
        internal float LeftMargin { get => marginLeft; set => marginLeft = value; }
        internal float RightMargin { get => marginRight; set => marginRight = value; }

        internal override void ReleaseLayout()
        {
            var list = blocks;
            for (int i = 0; i < list.Count; i++)
            {
                list[i].ReleaseLayout();
            }

            base.ReleaseLayout();
        }

         internal override void DrawBackground(GcGraphics g)
        {
            if (!base.HasArea) return;

            var list = blocks;
            int cnt = list.Count - 1;
            LayoutRect r = Rect;
            // Shading spans the cell margins horizontally: P0X 50, P1X 150 and margins of 5 give
            // left 45 and right 155.
            float left = r.P0X - marginLeft, right = r.P1X + marginRight;
            float top = 0;
            // firstTrackedChange means a run is open; startHighglight means the pending shaded
            // rectangle already has a top.
            bool firstTrackedChange = false, startHighglight = false;
            for (int i = 0; i < list.Count; i++)
            {
                BlockElement block = list[i];
                TextFragment f = block as TextFragment;

                if (f != null && block.Rect != null)
                {
                    // A set f.h keeps the run open into the next fragment. If that next fragment
                    // has no rect, no area or no lines, it will never close the run, so f.h and
                    // f.g are cleared here, and the change stays on the fragment.
                    if(f.h && i < cnt)
                    {
                        if (list[i + 1] is TextFragment f2 && (f2.Rect == null
                            || !f2.Rect.HasArea || f2.TextLayout.Lines.Count == 0))
                        {
                            f.h = false;
                            f.g = false;
                        }
                    }

                    var lines = f.TextLayout.Lines;
                    if (lines.Count > 0 && block.Rect.HasArea)
                    {
                        BorderSet state = f.hy_;
                        // When a run opens on the first block, its top is the cell top minus the
                        // top margin, so P0Y 100 with marginTop 5 gives 95. A later block starts
                        // at its first line minus state.BottomSpacing.
                        if (!firstTrackedChange)
                        {
                            startHighglight = true;
                            firstTrackedChange = true;
                            if (i == 0)
                            {
                                top = r.P0Y - marginTop;
                            }
                            else
                            {
                                top = block.Rect.P0Y + lines[0].Position - state.BottomSpacing;
                                if (state.HasBottom) state.Bottom.d(g, top - state.Bottom.hj_, left, right);
                            }
                        }
                        else
                        {
                            // Inside an open run, the next rectangle starts at this fragment's
                            // first line, but only if the previous rectangle was already emitted.
                            float deletedLineTop = block.Rect.P0Y + lines[0].Position;
                            if (!startHighglight)
                            {
                                startHighglight = true;
                                top = deletedLineTop;
                            }
                            if (state.HasCenter)
                                state.Center.d(g, deletedLineTop - state.Center.hj_, left, right);
                        }

                        // The last block's rectangle always reaches the cell bottom plus the
                        // bottom margin: P2Y 200 with marginBottom 5 gives 205, so with top 95 the
                        // height is 110.
                        if (i == cnt)
                        {
                            float bottom = r.P2Y + marginBottom;
                            RectangleF marginHighlight = new RectangleF(left, top, right - left, bottom - top);
                            f.Shading.b(g, marginHighlight);
                        }
                        else
                        {
                            TextLine line = lines[lines.Count - 1];
                            float pSpacing = 0;
                            // ParagraphSpacing is subtracted from the bottom unless both f.f and
                            // f.h are set.
                            if(line.LastLineInParagraph)
                            {
                                if(!f.f || !f.h)
                                {
                                    pSpacing = f.TextLayout.ParagraphSpacing;
                                }
                            }
                            float bottom = block.Rect.P0Y + line.Position + line.Height + line.Spacing - pSpacing;
                            // A clear f.h closes the run, so the next fragment starts a new top;
                            // when state.HasRight is set, the bottom grows by state.Right.w before
                            // that line is drawn.
                            if (!f.h)
                            {
                                firstTrackedChange = false;
                                startHighglight = false;
                                if (state.HasRight)
                                {
                                    bottom += state.Right.w;
                                    state.Right.d(g, bottom + state.Right.hj_, left, right);
                                }
                            }
                            // A rectangle is emitted when f.g is clear or a center line exists;
                            // otherwise top is kept and a later fragment extends the same
                            // rectangle.
                            if(!f.g || state.HasCenter)
                            {
                                startHighglight = false;
                                RectangleF marginHighlight = new RectangleF(left, top, right - left, bottom - top);
                                f.Shading.b(g, marginHighlight);
                            }
                        }
                    }
                }
            }


            // Non-text blocks draw their backgrounds after all shading, so they are painted over
            // it.
            for (int i = 0; i < list.Count; i++)
            {
                var b = list[i];
                if (!(b is TextFragment) && b.HasArea)
                {
                    b.DrawBackground(g);
                }
            }
        }

        internal override void DrawContent(GcGraphics g)
        {
            // Nothing is drawn when the cell's own rect lacks area.
            if (!base.HasArea) return;

            var list = blocks;
            for (int i = 0; i < list.Count; i++)
            {
                var b = list[i];
                if (b.HasArea)
                {
                    b.DrawContent(g);
                }
            }
        }
    }
}
