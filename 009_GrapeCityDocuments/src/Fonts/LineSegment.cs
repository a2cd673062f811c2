/*
 * Holds a run of consecutive LineEntry items inside a TextBlock2 and measures it. Height
 * estimates, bounding rectangles and outlines all read each entry's TextLine2, and entries flagged
 * LineFlags.Aligned widen a rectangle horizontally but never change its top or bottom. The outline
 * methods first cut each line into a quadrilateral whose left edge is the previous one's right
 * edge. They then walk those corners forward along one side and backward along the other, which
 * gives a closed point list. Clone registers its copy in the ObjectBag before copying Parent and
 * the entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using GrapeCity.Documents.Pdf.Recognition.Core;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Common;

namespace GrapeCity.Documents.Fonts
{
    internal class LineSegment : List<LineEntry>
    {
        /// <summary>
        /// Back link to the owning block, cloned through the bag so that it resolves to that
        /// block's single copy.
        /// </summary>
        public TextBlock2 Parent;

        public LineSegment Clone(RecognitionLayoutBuilder.ObjectBag bag)
        {
            if (bag.GetAs(this, out LineSegment clone))
            {
                return clone;
            }

            clone = new LineSegment();
            // Registered before Parent is cloned: the parent block's clone clones its runs in
            // turn, and it must get this copy back.
            bag.Add(this, clone);

            clone.Parent = (TextBlock2)this.Parent?.Clone(bag);
            foreach (var line in this)
            {
                clone.Add(line.Clone(bag));
            }
            return clone;
        }

        /// <summary>
        /// 一段中的第一行
        /// </summary>
        public LineEntry First => base[0];

        /// <summary>
        /// 一段中的最后一行
        /// </summary>
        public LineEntry Last => base[Count - 1];

        /// <summary>
        /// Taken from the first line, so like First it throws on an empty segment.
        /// </summary>
        public int Order => this.First.Line.Order;

        /// <summary>
        /// One group of similar line heights: Height is the height of the line that opened the
        /// group, and Count adds up the glyph counts of the lines that fell into it, so groups are
        /// weighed by amount of text rather than by number of lines.
        /// </summary>
        private class SizeBucket
        {
            public float Height;
            public int Count;
        }

        /// <summary>
        /// Returns the typical line height: 0 when there are no entries, and the FullBounds height
        /// when there is one entry. Entries flagged with LineFlags.Aligned are skipped.
        /// </summary>
        public float EstimateSpacing(float maskMax)
        {
            if (this.Count <= 0)
            {
                return 0f;
            }
            if (this.Count <= 1)
            {
                return base[0].Line.FullBounds.Height;
            }

            var lineHeightList = new List<SizeBucket>();
            var sum = 0f;
            foreach (LineEntry aQ2 in this)
            {
                if ((aQ2.Flags & LineFlags.Aligned) == 0)
                {
                    // A height joins the first bucket whose height differs from it by less than
                    // maskMax times the smaller of the two; e.g. with maskMax 0.2, height 11 joins
                    // a bucket of 10 (1 < 2) but 13 does not (3 is not below 2).
                    float height = aQ2.Line.FullBounds.Height;

                    //一行的高度应该与已有的某一个高度类似
                    var result = lineHeightList.FirstOrDefault(item => Math.Abs(item.Height - height) < maskMax * Math.Min(height, item.Height));

                    if (result == null)
                    {
                        result = new SizeBucket
                        {
                            Height = height
                        };
                        lineHeightList.Add(result);
                    }
                    // The bucket is weighted by the line's glyph count, while sum collects plain
                    // heights for the tie fallback below.
                    result.Count += aQ2.Line.Count;
                    sum += height;
                }
            }

            // If every entry is flagged, the list is empty and there is no height to report.
            if (lineHeightList.Count == 0)
            {
                return 0f;
            }
            if (lineHeightList.Count <= 1)
            {
                return lineHeightList[0].Height;
            }

            // Sorts by glyph count, largest first; Math.Sign keeps the comparer's result in -1..1.
            lineHeightList.Sort(((x, y) => Math.Sign(y.Count - x.Count))); //降序
            // A single leading bucket wins outright; e.g. counts 40 and 12 return the first
            // bucket's height.
            if (lineHeightList[0].Count != lineHeightList[1].Count) //字符个数较多者优先
            {
                return lineHeightList[0].Height;
            }

            // Ties fall back to a mean; e.g. two unflagged entries with heights 10 and 20, 5
            // glyphs each and maskMax 0.1, form two buckets tied at 5, so the result is 30 / 2 =
            // 15.
            return sum / this.Count;
        }

        /// <summary>
        /// 返回行在水平方向中间垂直走的Rectangle
        /// </summary>
        public RectangleF GetBounds()
        {
            // Starts from inverted extremes so the first entry sets every edge. An empty segment
            // returns a rectangle built from float.MaxValue and float.MinValue, and so do the top
            // and bottom when every entry is Aligned.
            float left = float.MaxValue;
            float top = float.MaxValue;
            float right = float.MinValue;
            float bottom = float.MinValue;
            for (int i = 0; i < this.Count; i++)
            {
                var line = base[i];
                var re = line.Line.FullBounds;

                left = Math.Min(left, re.Left);
                right = Math.Max(right, re.Right);

                // Aligned lines still stretch the width but are kept out of the vertical extent.
                if ((line.Flags & LineFlags.Aligned) == 0)
                {
                    top = Math.Min(top, re.Top);
                    bottom = Math.Max(bottom, re.Bottom);
                }
            }
            return RectangleF.FromLTRB(left, top, right, bottom);
        }

        /// <summary>
        /// The same union as GetBounds, taken over each line's LineBounds, which Slice fits to the
        /// glyph extents, instead of FullBounds.
        /// </summary>
        public RectangleF GetLineBounds()
        {
            float left = float.MaxValue;
            float top = float.MaxValue;
            float right = float.MinValue;
            float bottom = float.MinValue;
            for (int i = 0; i < this.Count; i++)
            {
                var line = base[i];
                var re = line.Line.LineBounds;

                left = Math.Min(left, re.Left);
                right = Math.Max(right, re.Right);

                if ((line.Flags & LineFlags.Aligned) == 0)
                {
                    top = Math.Min(top, re.Top);
                    bottom = Math.Max(bottom, re.Bottom);
                }
            }
            return RectangleF.FromLTRB(left, top, right, bottom);
        }

        /// <summary>
        /// The same union over GetPaddedBounds, which spans FullBounds horizontally and spans
        /// LineBounds, grown by a tenth of its height on each side, vertically.
        /// </summary>
        public RectangleF GetGlyphBounds()
        {
            float left = float.MaxValue;
            float top = float.MaxValue;
            float right = float.MinValue;
            float bottom = float.MinValue;
            for (int i = 0; i < this.Count; i++)
            {
                var line = base[i];
                var re = line.Line.GetPaddedBounds();
                left = Math.Min(left, re.Left);
                right = Math.Max(right, re.Right);

                if ((line.Flags & LineFlags.Aligned) == 0)
                {
                    top = Math.Min(top, re.Top);
                    bottom = Math.Max(bottom, re.Bottom);
                }
            }
            return RectangleF.FromLTRB(left, top, right, bottom);
        }

        /// <summary>
        /// 这段文本。主要用于Debug
        /// </summary>
        public string GetText()
        {
            // Lines are joined with no separator; on an empty segment First throws.
            StringBuilder builder = new StringBuilder(this.First.Line.GetText());
            for (int i = 1; i < this.Count; i++)
            {
                builder.Append((base[i]).Line.GetText());
            }
            return builder.ToString();
        }

        public override string ToString()
        {
            return this.GetText();
        }

        /// <summary>
        /// 将Tunit转为Quadrilateral列表
        /// </summary>
        public Quadrilateral[] GetOutlineQuads()
        {
            //算左（这个在后面的在这里被重复计算了，就是上一个的右边）
            float left = this.First.Line.FullBounds.X;
            
            // Each quad runs from the previous quad's right edge to its own right edge, so
            // neighbours share an edge and leave no gap. When a line is not taller than the next
            // one, its right edge is pulled to the next line's left; e.g. heights 10 then 12 with
            // next Left 80 end this quad at x 80 even if its text ends at 75.
            int count = this.Count;
            Quadrilateral[] backlist = new Quadrilateral[count];

            for (int i = 0; i < count; i++)
            {
                var oneline = base[i];//这一行

                RectangleF rec = oneline.Line.FullBounds;//这一行的文本框
                float right;//右边

                if (i == count - 1)
                {
                    right = rec.Right;
                }
                else
                {
                    //如果这一行比下一行文本矩形高，肯定在判断；如果比下一行矩形矮，那么在下一行判定
                    RectangleF rec2 = base[i + 1].Line.FullBounds;
                    if (rec.Height > rec2.Height)
                        right = rec.Right;
                    else
                        right = rec2.Left;
                }

                // The rectangle is still in layout space; ToQuadrilateral maps it through the
                // line's scales and Transform.
                var newRec = RectangleF.FromLTRB(left, rec.Top, right, rec.Bottom);
                backlist[i] = oneline.Line.ToQuadrilateral(newRec);

                left = right;
            }
            return backlist;
        }

        /// <summary>
        /// Wraps the point list so AddOutlinePoint can take it by ref.
        /// </summary>
        private struct OutlineBuilder
        {
            public List<PointF> Points;
        }

        /// <summary>
        /// 得到连续的多边形列表
        /// </summary>
        public IList<PointF> GetLeftOutline()
        {
            // Walks B then C of each quad forward, then D then A of each quad backward, so the
            // points trace one side of the run and come back along the other; a point equal to the
            // one just added is dropped.
            var backlist = this.GetOutlineQuads();

            var z = new OutlineBuilder()
            {
                Points = new List<PointF>()
            };

            for (int i = 0; i < backlist.Length; i++)
            {
                AddOutlinePoint(backlist[i].B, ref z);
                AddOutlinePoint(backlist[i].C, ref z);
            }
            for (int i = backlist.Length - 1; i >= 0; i--)
            {
                AddOutlinePoint(backlist[i].D, ref z);
                AddOutlinePoint(backlist[i].A, ref z);
            }
            return z.Points;
        }

        /// <summary>
        /// 将Tunit转为Quadrilateral列表
        /// </summary>
        public Quadrilateral[] GetLineQuads()
        {
            // Mirrors GetOutlineQuads over LineBounds, so the quads follow the glyph extents
            // rather than the full line boxes; base[0] throws on an empty segment.
            int count = this.Count;
            var backlist = new Quadrilateral[count];

            //算左（这个在后面的在这里被重复计算了，就是上一个的右边）
            float left = base[0].Line.LineBounds.X;

            for (int i = 0; i < count; i++)
            {
                var oneline = base[i];//这一行

                RectangleF rec = oneline.Line.LineBounds;//这一行的文本框
                float right;//右边

                if (i == count - 1)
                {
                    right = rec.Right;
                }
                else
                {
                    //如果这一行比下一行文本矩形高，肯定在判断；如果比下一行矩形矮，那么在下一行判定
                    RectangleF rec2 = base[i + 1].Line.LineBounds;
                    if (rec.Height > rec2.Height)
                        right = rec.Right;
                    else
                        right = rec2.Left;
                }

                var newRec = RectangleF.FromLTRB(left, rec.Top, right, rec.Bottom);
                backlist[i] = oneline.Line.ToQuadrilateral(newRec);

                left = right;
            }
            return backlist;
        }

        private struct BottomOutlineBuilder
        {
            public List<PointF> Points;
        }

        /// <summary>
        /// 得到连续的多边形列表
        /// </summary>
        public IList<PointF> GetLineOutline()
        {
            // The same forward-then-backward walk as GetLeftOutline, over the LineBounds quads.
            var backlist = this.GetLineQuads();

            var z = new BottomOutlineBuilder() { Points = new List<PointF>() };

            for (int i = 0; i < backlist.Length; i++)
            {
                AddBottomOutlinePoint(backlist[i].B, ref z);
                AddBottomOutlinePoint(backlist[i].C, ref z);
            }
            for (int i = backlist.Length - 1; i >= 0; i--)
            {
                AddBottomOutlinePoint(backlist[i].D, ref z);
                AddBottomOutlinePoint(backlist[i].A, ref z);
            }
            return z.Points;
        }

        /// <summary>
        /// Compares only with the last point added, using FloatComparer, so a corner shared by
        /// neighbouring quads appears once.
        /// </summary>
        private static void AddOutlinePoint(PointF point, ref OutlineBuilder builder)
        {
            if (builder.Points.Count > 0)
            {
                PointF pointf = builder.Points[builder.Points.Count - 1];
                if (FloatComparer.AreEqual(pointf.X, point.X) && FloatComparer.AreEqual(pointf.Y, point.Y))
                {
                    return;
                }
            }
            builder.Points.Add(point);
        }

        /// <summary>
        /// Follows the same rule as AddOutlinePoint, for the other builder type.
        /// </summary>
        private static void AddBottomOutlinePoint(PointF point, ref BottomOutlineBuilder builder)
        {
            if (builder.Points.Count > 0)
            {
                PointF pointf = builder.Points[builder.Points.Count - 1];
                if (FloatComparer.AreEqual(pointf.X, point.X) && FloatComparer.AreEqual(pointf.Y, point.Y))
                {
                    return;
                }
            }
            builder.Points.Add(point);
        }
    }
}
