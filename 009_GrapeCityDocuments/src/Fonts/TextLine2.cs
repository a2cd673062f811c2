/*
 * Represents one line of glyphs with shared attributes, together with its baseline, two rectangles
 * in the line's layout space and a transform that places that space on the page. FullBounds spans
 * the line's full height, while LineBounds is fitted to the glyphs. ToQuadrilateral turns either
 * of them, or any rectangle in that space, into a page quadrilateral. Slice and Clone build new
 * lines whose glyphs are copies and recompute both rectangles from the glyphs they keep.
 * PageLayout2 uses them to clip and copy lines, and LineSegment uses them to build outlines.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Graphics;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Pdf.Text;
using L = GrapeCity.Documents.Pdf.Localization;

namespace GrapeCity.Documents.Fonts
{
    /// <summary>
    /// 将会构成一个行。通常情况下一直到行边界前都满足：同页面Rotation，fontSize相同，有相同颜色，字符方向一致等条件。
    /// </summary>
    internal class TextLine2 : List<TextGlyph>
    {
        public PageLayout2 Block;
        /// <summary>
        /// TextBlock2.GetOrder takes the minimum of StartIndex; Slice copies both indexes
        /// unchanged, even for a partial slice.
        /// </summary>
        public int StartIndex;
        public int EndIndex;

        public TextAttributes Attributes;
        public float Baseline;

        /// <summary>
        /// 文字边界矩形，没有处理旋转（横排为上下行的中心坐标连线的矩形，竖排为左右行的中线连线）
        /// </summary>
        public RectangleF FullBounds;

        /// <summary>
        /// 行信息，四框的坐标是相对行而言
        /// </summary>
        public RectangleF LineBounds;
        public int Order;

        /// <summary>
        /// 转换矩阵
        /// </summary>
        public Matrix3x2 Transform;

        public bool HasHyphen;
        public bool IsRightToLeft;

        /// <summary>
        /// 略大一些的一行
        /// </summary>
        public RectangleF GetPaddedBounds()
        {
            // Pads by a tenth of the glyph height on each side; e.g. LineBounds with Y 100 and
            // height 20 give Y 98 and height 24, with the horizontal extent taken from FullBounds.
            float c = this.LineBounds.Height * 0.1f;
            return new RectangleF
            {
                X = this.FullBounds.X,
                Width = this.FullBounds.Width,
                Y = this.LineBounds.Y - c,
                Height = this.LineBounds.Height + c * 2
            };
        }

        public string GetText()
        {
            StringBuilder builder = new StringBuilder(base.Count);
            foreach (var glyph in this)
            {
                // Unlike TextGlyph.GetText, there is no "?" fallback here, so a null Unicode
                // string appends nothing.
                builder.Append(glyph.Glyph.Unicode);
            }
            return builder.ToString();
        }

        public override string ToString()
        {
            return this.GetText();
        }

        /// <summary>
        /// 构成一个linenode的一部分
        /// </summary>
        public TextLine2 Slice(int start, int count)
        {
            TextLine2 line = new TextLine2();

            line.Block = this.Block;
            line.StartIndex = this.StartIndex;
            line.EndIndex = this.EndIndex;
            line.Attributes = this.Attributes;
            line.Baseline = this.Baseline;
            line.Order = this.Order;
            line.Transform = this.Transform;
            line.IsRightToLeft = this.IsRightToLeft;
            line.HasHyphen = this.HasHyphen;


            // Copies all line-level fields, then rebuilds LineBounds from the vertical extent of
            // the kept glyphs and from the first glyph's left to the last glyph's right.
            // FullBounds takes the same horizontal span but keeps the source's top and height.
            // count must be at least 1, because line[0] is read.
            float minTop = float.MaxValue;
            float maxBottom = float.MinValue;
            for (int i = 0; i < count; i++)
            {
                TextGlyph glyph = base[start + i].Clone();
                minTop = Math.Min(minTop, glyph.Bounds.Y);
                maxBottom = Math.Max(maxBottom, glyph.Bounds.Bottom);
                line.Add(glyph);
            }
            line.LineBounds.X = line[0].Bounds.X;
            line.LineBounds.Y = minTop;
            line.LineBounds.Width = line[line.Count - 1].Bounds.Right - line.LineBounds.X;
            line.LineBounds.Height = maxBottom - minTop;

            line.FullBounds.X = line[0].Bounds.X;
            line.FullBounds.Y = this.FullBounds.Y;
            line.FullBounds.Width = line[line.Count - 1].Bounds.Right - line.FullBounds.X;
            line.FullBounds.Height = this.FullBounds.Height;

            return line;
        }

        public TextLine2 Clone()
        {
            return this.Slice(0, base.Count);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public PointF GetOrigin()
        {
            return GrapeCity.Documents.Drawing.Extensions.Transform(Transform, 0, 0);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Quadrilateral ToQuadrilateral(RectangleF rect)
        {
            float hScale = this.Attributes.HorizontalScale;
            float vScale = this.Attributes.VerticalScale;
            // Maps layout space into the transform's input space. x is measured from FullBounds.X
            // and divided by the horizontal scale, and y is measured down from Baseline and
            // divided by the vertical scale, with the height negated; e.g. with hScale 10,
            // FullBounds.X 50 and rect.X 70, x becomes 2.
            rect.X = (rect.X - this.FullBounds.X) / hScale;
            rect.Width = rect.Width / hScale;

            rect.Y = (this.Baseline - rect.Top) / vScale;
            rect.Height = rect.Height / -vScale;

            return GrapeCity.Documents.Drawing.Extensions.Transform(Transform, rect);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Quadrilateral GetFullQuad()
        {
            return ToQuadrilateral(FullBounds);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Quadrilateral GetLineQuad()
        {
            return ToQuadrilateral(LineBounds);
        }

        public void GetFullEdgeMidpoints(out PointF ab, out PointF bc, out PointF cd, out PointF da)
        {
            Quadrilateral four = GetFullQuad();
            // Midpoints of the four edges of the full quad, each named after the corners its edge
            // joins.
            ab = new PointF((four.A.X + four.B.X) / 2, (four.A.Y + four.B.Y) / 2);
            bc = new PointF((four.B.X + four.C.X) / 2, (four.B.Y + four.C.Y) / 2);
            cd = new PointF((four.C.X + four.D.X) / 2, (four.C.Y + four.D.Y) / 2);
            da = new PointF((four.D.X + four.A.X) / 2, (four.D.Y + four.A.Y) / 2);
        }

        public void GetLineEdgeMidpoints(out PointF ab, out PointF bc, out PointF cd, out PointF da)
        {
            Quadrilateral four = GetLineQuad();
            ab = new PointF((four.A.X + four.B.X) / 2, (four.A.Y + four.B.Y) / 2);
            bc = new PointF((four.B.X + four.C.X) / 2, (four.B.Y + four.C.Y) / 2);
            cd = new PointF((four.C.X + four.D.X) / 2, (four.C.Y + four.D.Y) / 2);
            da = new PointF((four.D.X + four.A.X) / 2, (four.D.Y + four.A.Y) / 2);
        }

        public Quadrilateral GetGlyphQuad(int index)
        {
            return this.ToQuadrilateral(base[index].Bounds);
        }
    }
}
