/*
 * Defines a run fragment: a list of chars laid out along one baseline, with bounds in layout units
 * and a matrix to page coordinates. Coordinates are shifted to the left edge of Bounds and
 * measured from Baseline, then divided by the run attributes' horizontal and vertical scales. Only
 * then is Matrix applied. Char ranges are measured by adding up char widths from the fragment's
 * left edge.
 */
namespace GrapeCity.Documents.ColorSpaces
{
    using Common;
    using Drawing;
    using Fonts;
    using Pdf;
    using Pdf.TextMap;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Numerics;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Text span (StartIndex, Length) is set by TextParagraph.UpdateRunBounds.
    /// </summary>
    internal class TextRunFragment : List<TextChar>, ITextRunFragment, IReadOnlyList<ITextChar>
    {
        public TextLine Line;
        public TextRun Run;
        public float Baseline;
        public RectangleF Bounds;
        public Matrix3x2 Matrix;
        public int StartIndex;
        public int Length;

        public PageTextMap TextMap => Line?.TextMap;

        /// <summary>
        /// Taken from the owning run; the coordinate methods below read its scales, so they need
        /// Run to be set.
        /// </summary>
        public TextAttributes Attrs => Run?.Attrs;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string GetText()
        {
            this.TextMap.ThrowIfInvalid();
            return this.TextMap.Text.Substring(StartIndex, Length);
        }

        /// <summary>
        /// Maps a rectangle in layout units into the fragment's space. x is taken from Bounds.X and
        /// divided by Attrs.HorizontalScale; y is measured down from Baseline and divided by Attrs.VerticalScale, with the
        /// height negated. Bounds.X 100, r.X 110 and Attrs.HorizontalScale 2 give x 5.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Quadrilateral ToQuadrilateral(RectangleF r)
        {
            r.X = (r.X - Bounds.X) / Attrs.HorizontalScale;
            r.Width /= Attrs.HorizontalScale;
            r.Y = (Baseline - r.Top) / Attrs.VerticalScale;
            r.Height /= -Attrs.VerticalScale;
            return Drawing.Extensions.Transform(Matrix, r);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public PointF ToPoint(PointF p)
        {
            return ToPointXY(p.X, p.Y);
        }

        /// <summary>
        /// Uses the same mapping as ToQuadrilateral, applied to a single point.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public PointF ToPointXY(float x, float y)
        {
            x = (x - Bounds.X) / Attrs.HorizontalScale;
            y = (Baseline - y) / Attrs.VerticalScale;
            return Drawing.Extensions.Transform(Matrix, x, y);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Quadrilateral GetBoundsQuad()
        {
            return ToQuadrilateral(Bounds);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Quadrilateral GetCharQuad(int startPosInRun)
        {
            return this.GetRangeQuad(startPosInRun, 1);
        }

        /// <summary>
        /// Builds the layout rectangle for cou chars from index ind. X is Bounds.X plus the widths
        /// of the chars before ind, and the height is the whole fragment's. With widths 2, 3 and 4,
        /// ind 1 and cou 2 give X = Bounds.X + 2 and Width 7.
        /// </summary>
        public RectangleF GetRangeRect(int ind, int cou)
        {
            RectangleF r = default(RectangleF);
            r.X = Bounds.X;
            for (int k = 0; k < ind; k++)
            {
                r.X += this[k].Width;
            }
            for (int k = 0; k < cou; k++)
            {
                r.Width += this[k + ind].Width;
            }
            r.Y = Bounds.Y;
            r.Height = Bounds.Height;
            return r;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Quadrilateral GetRangeQuad(int ind, int cou)
        {
            return ToQuadrilateral(GetRangeRect(ind, cou));
        }

        ITextLine ITextRunFragment.Line => Line;

        ITextRun ITextRunFragment.Run => Run;

        IEnumerator<ITextChar> IEnumerable<ITextChar>.GetEnumerator() => GetEnumerator();
        int IReadOnlyCollection<ITextChar>.Count => this.Count;
        ITextChar IReadOnlyList<ITextChar>.this[int index] => this[index];
    }
}
