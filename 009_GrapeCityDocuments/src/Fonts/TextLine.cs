/*
 * Holds a line's tokens in placement order and derives geometry and text from them. The three
 * bounds methods differ only in which word rectangle they union. GetQuads and GetLayoutQuads tile
 * the line into adjacent cells, and the outline methods walk those cells into one loop of points.
 * Clone shares a CloneContext with TextToken.Clone, so the line and its tokens' back-references
 * resolve to the same copies.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using GrapeCity.Documents.Common;
namespace GrapeCity.Documents.Fonts
{
    internal class TextLine : List<TextToken>
    {
        /// <summary>
        /// The group this line belongs to, set by LineBuilder when the line is created.
        /// </summary>
        public TextLineGroup Block;

        /// <summary>
        /// Registers the clone in context before cloning Block and the tokens, so a token whose
        /// Line points back here gets this clone instead of recursing without end.
        /// </summary>
        public TextLine Clone(LineBuilder.CloneContext context)
        {
            TextLine clone;
            if (context.TryGet<TextLine>(this, out clone))
            {
                return clone;
            }
            clone = new TextLine();
            context.Add(this, clone);
            clone.Block = Block?.Clone(context);
            foreach (TextToken token in this)
            {
                clone.Add(token.Clone(context));
            }
            return clone;
        }

        /// <summary>
        /// Returns the smallest Word.StartIndex over all tokens, which can differ from the first
        /// token's; throws on an empty line.
        /// </summary>
        public int GetMinOrder()
        {
            int min = base[0].Word.StartIndex;
            for (int i = 1; i < Count; i++)
            {
                min = System.Math.Min(min, base[i].Word.StartIndex);
            }
            return min;
        }

        public TextToken First => base[0];
        public TextToken Last => base[Count - 1];

        /// <summary>
        /// Uses the Order of the first token's word, not a minimum over the line.
        /// </summary>
        public int StartOffset => First.Word.Order;

        /// <summary>
        /// The horizontal extent covers every token's full bounds, but top and bottom come only
        /// from tokens without TokenFlags.b. If every token has that flag, top and bottom keep
        /// their float.MaxValue and float.MinValue starting values.
        /// </summary>
        public RectangleF GetGlyphBounds()
        {
            float left = float.MaxValue;
            float top = float.MaxValue;
            float right = float.MinValue;
            float bottom = float.MinValue;
            for (int i = 0; i < Count; i++)
            {
                TextToken token = base[i];
                RectangleF bounds = token.Word.FullBounds;
                left = System.Math.Min(left, bounds.Left);
                right = System.Math.Max(right, bounds.Right);
                if ((token.Flags & TokenFlags.b) == 0)
                {
                    top = System.Math.Min(top, bounds.Top);
                    bottom = System.Math.Max(bottom, bounds.Bottom);
                }
            }
            return RectangleF.FromLTRB(left, top, right, bottom);
        }

        /// <summary>
        /// Applies the same rule to each word's LineBounds.
        /// </summary>
        public RectangleF GetLayoutBounds()
        {
            float left = float.MaxValue;
            float top = float.MaxValue;
            float right = float.MinValue;
            float bottom = float.MinValue;
            for (int i = 0; i < Count; i++)
            {
                TextToken token = base[i];
                RectangleF bounds = token.Word.LineBounds;
                left = System.Math.Min(left, bounds.Left);
                right = System.Math.Max(right, bounds.Right);
                if ((token.Flags & TokenFlags.b) == 0)
                {
                    top = System.Math.Min(top, bounds.Top);
                    bottom = System.Math.Max(bottom, bounds.Bottom);
                }
            }
            return RectangleF.FromLTRB(left, top, right, bottom);
        }

        /// <summary>
        /// Applies the same rule to each word's padded bounds.
        /// </summary>
        public RectangleF GetTokenBounds()
        {
            float left = float.MaxValue;
            float top = float.MaxValue;
            float right = float.MinValue;
            float bottom = float.MinValue;
            for (int i = 0; i < Count; i++)
            {
                TextToken token = base[i];
                RectangleF bounds = token.Word.GetPaddedBounds();
                left = System.Math.Min(left, bounds.Left);
                right = System.Math.Max(right, bounds.Right);
                if ((token.Flags & TokenFlags.b) == 0)
                {
                    top = System.Math.Min(top, bounds.Top);
                    bottom = System.Math.Max(bottom, bounds.Bottom);
                }
            }
            return RectangleF.FromLTRB(left, top, right, bottom);
        }

        /// <summary>
        /// Joins the word texts with no separator; throws on an empty line.
        /// </summary>
        public string GetText()
        {
            StringBuilder text = new StringBuilder(First.Word.GetText());
            for (int i = 1; i < Count; i++)
            {
                text.Append(base[i].Word.GetText());
            }
            return text.ToString();
        }

        public override string ToString()
        {
            return GetText();
        }

        /// <summary>
        /// Tiles the line into cells, each starting where the previous one ended. A cell ends at
        /// the next token's left edge, unless this token is taller than the next, in which case it
        /// ends at its own right edge. Example: equal-height tokens at 0 to 10 and 14 to 20 give
        /// cells 0 to 14 and 14 to 20; if the first is taller, the cells are 0 to 10 and 10 to 20.
        /// </summary>
        public Quadrilateral[] GetQuads()
        {
            float left = base[0].Word.FullBounds.X;
            int count = Count;
            Quadrilateral[] quads = new Quadrilateral[count];
            for (int i = 0; i < count; i++)
            {
                TextToken token = base[i];
                RectangleF bounds = token.Word.FullBounds;
                float right;
                RectangleF cell;
                if (i == count - 1)
                {
                    right = bounds.Right;
                }
                else
                {
                    RectangleF next = base[i + 1].Word.FullBounds;
                    if (bounds.Height > next.Height)
                    {
                        right = bounds.Right;
                    }
                    else
                    {
                        right = next.Left;
                    }
                }
                // Each cell takes its own token's top and bottom, so cells can differ in height.
                cell = RectangleF.FromLTRB(left, bounds.Top, right, bounds.Bottom);
                quads[i] = token.Word.ToQuadrilateral(cell);
                left = right;
            }
            return quads;
        }

        /// <summary>
        /// Takes B then C of each quad going forward, then D then A of each quad going backward,
        /// giving one loop around all the cells.
        /// </summary>
        public IList<PointF> GetOutlinePoints()
        {
            UpperOutline outline;
            Quadrilateral[] quads = GetQuads();
            outline.Points = new List<PointF>();
            for (int i = 0; i < quads.Length; i++)
            {
                AddPoint(quads[i].B, ref outline);
                AddPoint(quads[i].C, ref outline);
            }
            for (int i = quads.Length - 1; i >= 0; i--)
            {
                AddPoint(quads[i].D, ref outline);
                AddPoint(quads[i].A, ref outline);
            }
            return outline.Points;
        }

        /// <summary>
        /// Works like GetQuads, but over LineBounds instead of FullBounds.
        /// </summary>
        public Quadrilateral[] GetLayoutQuads()
        {
            int count = Count;
            Quadrilateral[] quads = new Quadrilateral[count];
            float left = base[0].Word.LineBounds.X;
            for (int i = 0; i < count; i++)
            {
                TextToken token = base[i];
                RectangleF bounds = token.Word.LineBounds;
                float right;
                RectangleF cell;
                if (i == count - 1)
                {
                    right = bounds.Right;
                }
                else
                {
                    RectangleF next = base[i + 1].Word.LineBounds;
                    if (bounds.Height > next.Height)
                    {
                        right = bounds.Right;
                    }
                    else
                    {
                        right = next.Left;
                    }
                }
                cell = RectangleF.FromLTRB(left, bounds.Top, right, bounds.Bottom);
                quads[i] = token.Word.ToQuadrilateral(cell);
                left = right;
            }
            return quads;
        }

        /// <summary>
        /// Builds the outline of GetLayoutQuads the same way GetOutlinePoints does.
        /// </summary>
        public IList<PointF> GetLayoutOutlinePoints()
        {
            LowerOutline outline;
            Quadrilateral[] quads = GetLayoutQuads();
            outline.Points = new List<PointF>();
            for (int i = 0; i < quads.Length; i++)
            {
                AddPoint(quads[i].B, ref outline);
                AddPoint(quads[i].C, ref outline);
            }
            for (int i = quads.Length - 1; i >= 0; i--)
            {
                AddPoint(quads[i].D, ref outline);
                AddPoint(quads[i].A, ref outline);
            }
            return outline.Points;
        }

        /// <summary>
        /// Skips a point equal to the last added one under FloatComparer.AreEqual, so shared corners of
        /// adjacent quads appear once.
        /// </summary>
        private static void AddPoint(PointF point, ref UpperOutline outline)
        {
            if (outline.Points.Count > 0)
            {
                PointF last = outline.Points[outline.Points.Count - 1];
                if (FloatComparer.AreEqual(last.X, point.X) && FloatComparer.AreEqual(last.Y, point.Y))
                {
                    return;
                }
            }
            outline.Points.Add(point);
        }

        /// <summary>
        /// Skips duplicates the same way as the UpperOutline overload.
        /// </summary>
        private static void AddPoint(PointF point, ref LowerOutline outline)
        {
            if (outline.Points.Count > 0)
            {
                PointF last = outline.Points[outline.Points.Count - 1];
                if (FloatComparer.AreEqual(last.X, point.X) && FloatComparer.AreEqual(last.Y, point.Y))
                {
                    return;
                }
            }
            outline.Points.Add(point);
        }

        private struct UpperOutline
        {
            public List<PointF> Points;
        }

        private struct LowerOutline
        {
            public List<PointF> Points;
        }
    }
}
