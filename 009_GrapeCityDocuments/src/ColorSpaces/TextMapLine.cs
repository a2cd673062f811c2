namespace GrapeCity.Documents.ColorSpaces
{
    using Common;
    using Drawing;
    using Pdf.TextMap;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Numerics;

    /// <summary>
    /// One line of a page text map: its run fragments left to right in the line's own (unrotated)
    /// layout space, and the span [StartIndex, StartIndex + Length) of the page text it covers.
    /// Character positions count across all fragments of the line.
    /// </summary>
    internal class TextLine : List<TextRunFragment>, ITextLine
    {
        public TextParagraph Paragraph;
        public int StartIndex;
        public int Length;

        public PageTextMap TextMap => Paragraph?.TextMap;

        /// <summary>
        /// The rotation shared by the lines of the paragraph: it maps the layout space back to the page.
        /// </summary>
        public LineTransform Transform => Paragraph?.Transform;

        public TextRunFragment First => this[0];

        public TextRunFragment Last => this[Count - 1];

        /// <summary>
        /// The number of characters in all fragments.
        /// </summary>
        public int CharCount
        {
            get
            {
                int n = 0;
                foreach (var f in this)
                    n += f.Count;
                return n;
            }
        }

        /// <summary>
        /// The top of the line in layout space; a line above the previous one begins a new column.
        /// </summary>
        public float Top
        {
            get
            {
                float top = float.MaxValue;
                foreach (var f in this)
                    top = Math.Min(top, f.Bounds.Top);
                return top;
            }
        }

        /// <summary>
        /// The box of all fragments in layout space.
        /// </summary>
        public RectangleF GetBounds()
        {
            float left = float.MaxValue, top = float.MaxValue, right = float.MinValue, bottom = float.MinValue;
            foreach (var f in this)
            {
                left = Math.Min(left, f.Bounds.Left);
                top = Math.Min(top, f.Bounds.Top);
                right = Math.Max(right, f.Bounds.Right);
                bottom = Math.Max(bottom, f.Bounds.Bottom);
            }
            return RectangleF.FromLTRB(left, top, right, bottom);
        }

        /// <summary>
        /// Finds the fragment holding the character at a line position and the position in it.
        /// </summary>
        private bool Locate(int index, out TextRunFragment fragment, out int indexInFragment)
        {
            foreach (var f in this)
            {
                if (index < f.Count)
                {
                    fragment = f;
                    indexInFragment = index;
                    return index >= 0;
                }
                index -= f.Count;
            }
            fragment = null;
            indexInFragment = -1;
            return false;
        }

        /// <summary>
        /// Finds the fragment (by index) holding the character at a line position and the position
        /// in it; past the end gives the last character.
        /// </summary>
        public void FindChar(int index, out int fragmentIndex, out int indexInFragment)
        {
            for (fragmentIndex = 0; fragmentIndex < Count; fragmentIndex++)
            {
                if (index < this[fragmentIndex].Count)
                {
                    indexInFragment = Math.Max(index, 0);
                    return;
                }
                index -= this[fragmentIndex].Count;
            }
            fragmentIndex = Count - 1;
            indexInFragment = fragmentIndex >= 0 ? this[fragmentIndex].Count - 1 : -1;
        }

        /// <summary>
        /// Gets the character at a line position.
        /// </summary>
        public TextChar GetChar(int index)
        {
            if (!Locate(index, out var f, out var i))
                throw new ArgumentOutOfRangeException(nameof(index));
            return f[i];
        }

        /// <summary>
        /// Clamps a range of characters to the line; a negative length runs to the end.
        /// </summary>
        private void ClampRange(ref int startIndex, ref int length)
        {
            int count = CharCount;
            if (startIndex < 0)
                startIndex = 0;
            if (length < 0 || startIndex + length > count)
                length = count - startIndex;
            if (length < 0)
                length = 0;
        }

        /// <summary>
        /// The box, in layout space, of a range of characters.
        /// </summary>
        private RectangleF GetRangeBounds(int startIndex, int length)
        {
            float left = float.MaxValue, top = float.MaxValue, right = float.MinValue, bottom = float.MinValue;
            int pos = 0;
            foreach (var f in this)
            {
                int from = Math.Max(startIndex - pos, 0);
                int to = Math.Min(startIndex + length - pos, f.Count);
                if (from < to)
                {
                    var r = f.GetRangeRect(from, to - from);
                    left = Math.Min(left, r.Left);
                    top = Math.Min(top, r.Top);
                    right = Math.Max(right, r.Right);
                    bottom = Math.Max(bottom, r.Bottom);
                }
                pos += f.Count;
            }
            if (left > right)
                return RectangleF.Empty;
            return RectangleF.FromLTRB(left, top, right, bottom);
        }

        public string GetText()
        {
            TextMap.ThrowIfInvalid();
            return TextMap.Text.Substring(StartIndex, Length);
        }

        /// <summary>
        /// The page text from the lowest to the highest offset of the chosen characters (visual and
        /// text order can differ within a line).
        /// </summary>
        public string GetText(int startIndex, int length)
        {
            TextMap.ThrowIfInvalid();
            ClampRange(ref startIndex, ref length);
            if (length <= 0)
                return string.Empty;
            int min = int.MaxValue, max = int.MinValue;
            for (int i = 0; i < length; i++)
            {
                var c = GetChar(startIndex + i);
                min = Math.Min(min, c.Start);
                max = Math.Max(max, c.End);
            }
            return TextMap.Text.Substring(min, max - min);
        }

        public Quadrilateral GetCoords()
        {
            TextMap.ThrowIfInvalid();
            return Transform.ToPage(GetBounds());
        }

        /// <summary>
        /// Within one fragment the box follows the fragment's text matrix (skew, scale); across
        /// fragments it is the layout box of the range turned back onto the page.
        /// </summary>
        public Quadrilateral GetCoords(int startIndex, int length)
        {
            TextMap.ThrowIfInvalid();
            ClampRange(ref startIndex, ref length);
            if (Locate(startIndex, out var f, out var i) && i + length <= f.Count)
                return f.GetRangeQuad(i, length);
            return Transform.ToPage(GetRangeBounds(startIndex, length));
        }

        public Quadrilateral GetCoords(int index, TextMapCoordinateKind kind)
        {
            TextMap.ThrowIfInvalid();
            if (!Locate(index, out var f, out var i))
                throw new ArgumentOutOfRangeException(nameof(index));
            return f.GetCharQuad(i);
        }

        public PointF[] GetPoints(int startIndex, int length)
        {
            return GetCoords(startIndex, length).ToArray();
        }

        /// <summary>
        /// Tests a point given in the line's layout space. A point inside the box returns true;
        /// otherwise the line is noted in state as a candidate: the nearest line ending left of the
        /// point or starting right of it on the same height, the nearest line by any distance
        /// (fallback), and the last line starting above the point.
        /// </summary>
        public bool HitTest(int lineIndex, PointF point, ref PageTextMap.HitTestState state)
        {
            if (Count == 0)
                return false;
            var b = GetBounds();
            if (point.Y >= b.Top && point.Y <= b.Bottom)
            {
                if (point.X >= b.Left && point.X <= b.Right)
                    return true;
                if (point.X > b.Right)
                {
                    float d = point.X - b.Right;
                    if (state.LeftIndex < 0 || d < state.LeftDistance)
                    {
                        state.LeftIndex = lineIndex;
                        state.LeftDistance = d;
                    }
                }
                else
                {
                    float d = b.Left - point.X;
                    if (state.RightIndex < 0 || d < state.RightDistance)
                    {
                        state.RightIndex = lineIndex;
                        state.RightDistance = d;
                    }
                }
                return false;
            }

            float dx = point.X < b.Left ? b.Left - point.X : point.X > b.Right ? point.X - b.Right : 0;
            float dy = point.Y < b.Top ? b.Top - point.Y : point.Y - b.Bottom;
            float dist = (float)Math.Sqrt(dx * dx + dy * dy);
            if (state.FallbackIndex < 0 || dist < state.FallbackDistance)
            {
                state.FallbackIndex = lineIndex;
                state.FallbackDistance = dist;
            }
            if (b.Top < point.Y)
                state.LastIndex = lineIndex;
            return false;
        }

        /// <summary>
        /// Finds the character nearest to a point given in the line's layout space: the one under
        /// the point, or the first or last one. A point in the right half of a character, or past
        /// the end of the line, gives a trailing position.
        /// </summary>
        public void HitTestChar(PointF point, out int charIndex, out bool isTrailing, out Quadrilateral bounds)
        {
            int pos = 0;
            int best = -1;
            float bestDist = float.MaxValue;
            bool bestTrailing = false;
            TextRunFragment bestFragment = null;
            int bestInFragment = 0;
            foreach (var f in this)
            {
                float x = f.Bounds.X;
                for (int k = 0; k < f.Count; k++)
                {
                    float w = f[k].Width;
                    float left = Math.Min(x, x + w), right = Math.Max(x, x + w);
                    float d = point.X < left ? left - point.X : point.X > right ? point.X - right : 0;
                    if (d < bestDist)
                    {
                        bestDist = d;
                        best = pos + k;
                        bestTrailing = point.X > (left + right) / 2;
                        bestFragment = f;
                        bestInFragment = k;
                    }
                    x += w;
                }
                pos += f.Count;
            }
            if (best < 0)
            {
                charIndex = 0;
                isTrailing = false;
                bounds = default(Quadrilateral);
                return;
            }
            charIndex = best;
            isTrailing = bestTrailing;
            bounds = bestFragment.GetCharQuad(bestInFragment);
        }

        int ITextLine.Count => CharCount;

        IReadOnlyList<ITextRunFragment> ITextLine.RunFragments => this;
    }

    /// <summary>
    /// One character (or the text of one glyph, or a space put between words) of a text map: its
    /// advance in layout space and its span [Start, End) in the page text.
    /// </summary>
    internal class TextChar : ITextChar
    {
        public float Width;
        public int Start;
        public int Length;

        public int End => Start + Length;
    }

    /// <summary>
    /// The rotation of a group of lines: layout space is the page turned by -Angle, so text of that
    /// angle runs along the x axis.
    /// </summary>
    internal class LineTransform
    {
        public readonly float Angle;

        /// <summary>
        /// The cosine and sine of -Angle, which turn page points into layout space.
        /// </summary>
        public readonly float InverseCos;
        public readonly float InverseSin;

        public LineTransform(float angle)
        {
            Angle = angle;
            InverseCos = (float)Math.Cos(-angle);
            InverseSin = (float)Math.Sin(-angle);
        }

        /// <summary>
        /// Turns a layout rectangle back onto the page.
        /// </summary>
        public Quadrilateral ToPage(RectangleF r)
        {
            return Matrix3x2.CreateRotation(Angle).Transform(r);
        }

        /// <summary>
        /// Turns a page point into layout space.
        /// </summary>
        public PointF ToLayout(float x, float y)
        {
            return new PointF(x * InverseCos - y * InverseSin, x * InverseSin + y * InverseCos);
        }
    }
}
