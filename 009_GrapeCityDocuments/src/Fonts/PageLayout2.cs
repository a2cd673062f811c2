/*
 * Holds the text lines and images of one page in a frame rotated by Angle, and caches the sine and
 * cosine for RotatePoint and RotateRectangle. ClipTo builds a new layout holding the lines and
 * images that fall inside a rectangle, cutting partly covered lines down to one run of glyphs.
 * Clone copies the whole layout. Both set each copied line's Block to the new layout; Clone also
 * re-points each copied image's Page, while ClipTo adds the same image objects. GetTextLength
 * counts Unicode characters over all glyphs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Drawing;
using System.Linq;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.TextMap;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Pdf.Text;

using L = GrapeCity.Documents.Pdf.Localization;
using GrapeCity.Documents.Common;

namespace GrapeCity.Documents.Fonts
{
    internal class PageLayout2
    {
        /// <summary>
        /// Rotation in radians, as Math.Sin, Math.Cos and AngleDegrees treat it.
        /// </summary>
        public readonly float Angle;

        /// <summary>
        /// 角度的正弦值
        /// </summary>
        public readonly float Sin;

        /// <summary>
        /// 角度的余弦值
        /// </summary>
        public readonly float Cos;

        /// <summary>
        /// 组成结构中最大的一级
        /// </summary>
        public readonly List<TextLine2> Lines = new List<TextLine2>();

        public readonly List<ImageElement> Images = new List<ImageElement>();

        public PageLayout2(float angle)
        {
            Angle = angle;
            // Computed once so that each rotation call reuses them.
            Sin = (float)Math.Sin(Angle);
            Cos = (float)Math.Cos(Angle);
        }
        
        /// <summary>
        /// 将默认状态下的坐标旋转到当前Template的位置，并移动到正确的坐标上
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public PointF RotatePoint(float x, float y)
        {
            float sin = Sin;
            float cos = Cos;
            return BitFlags.Rotate(x, y, cos, sin);
        }

        /// <summary>
        /// 将默认状态下的矩形转为当前Template状态下的4个点
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Quadrilateral RotateRectangle(RectangleF rect)
        {
            float sin = Sin;
            float cos = Cos;
            // Corners are taken in the order left-bottom, left-top, right-top, right-bottom, each
            // rotated with the cached cosine and sine.
            return new Quadrilateral(
                 BitFlags.Rotate(rect.Left, rect.Bottom, cos, sin),
                 BitFlags.Rotate(rect.Left, rect.Top, cos, sin),
                 BitFlags.Rotate(rect.Right, rect.Top, cos, sin),
                 BitFlags.Rotate(rect.Right, rect.Bottom, cos, sin)
                            );
        }

        /// <summary>
        /// 计算文本量
        /// </summary>
        public int GetTextLength()
        {
            int num = 0;
            if (Lines != null)
            {
                foreach (var line in Lines)
                {
                    foreach (var glyph in line)
                    {
                        // Glyphs with no glyph info or no Unicode string add nothing, and a glyph
                        // mapped to several characters adds the full length of its string.
                        if (glyph.Glyph != null && glyph.Glyph.Unicode != null)
                        {
                            num += glyph.Glyph.Unicode.Length;
                        }
                    }
                }
            }
            return num;
        }

        /// <param name="tolerance">角度容差</param>
        public PageLayout2 ClipTo(RectangleF rect, float tolerance)
        {
            // The clip keeps the source angle, so its rotation methods give the same results as
            // the source's.
            PageLayout2 clip = new PageLayout2(this.Angle);

            // rect serves the Contains and Overlaps tests, and rectQuad is its quadrilateral form
            // for OverlapRatio.
            Quadrilateral rectQuad = new Quadrilateral(rect);

            if (this.Lines != null && this.Lines.Count > 0)
            {
                //循环遍历字符、字段
                foreach (var firstLevelNode in this.Lines)
                {
                    TextLine2 node;//返回的子节点
                    // A line falls into one of three cases. Fully inside, or overlapping by more
                    // than the tolerance, keeps a whole copy; merely overlapping keeps one run of
                    // glyphs; no overlap drops the line.
                    var four = firstLevelNode.GetLineQuad();
                    if (FloatComparer.Contains(rect, four))
                    {
                        // Slice copies the glyphs, so the clip shares no TextGlyph objects with
                        // the source, and Block is then re-pointed at the clip.
                        node = firstLevelNode.Slice(0, firstLevelNode.Count);
                        node.Block = clip;
                        clip.Lines.Add(node); //外部矩形包含此内部矩形
                    }
                    else if (FloatComparer.IsGreater(FloatComparer.OverlapRatio(rectQuad, four), tolerance))
                    {
                        //如果包含矩形的单词（或域）外边10%的范围(以范围内至多余10%)则说明这个矩形在单词（或域）的位置内
                        node = firstLevelNode.Slice(0, firstLevelNode.Count);
                        node.Block = clip;
                        clip.Lines.Add(node);
                    }
                    ///<summary>
                    ///外部的词组分两种情况
                    ///包含至少一个整行（子节点可能存在某些小于指定mask的）
                    ///包含不完整的一行
                    ///超出范围的则过滤掉（包含情况下）
                    /// </summary>
                    else if (FloatComparer.Overlaps(rect, four))
                    {
                        // Finds the first glyph that lies inside rect or overlaps it by more than
                        // the tolerance; if no glyph qualifies, the line is dropped.
                        int firstLine = 0;//每行首部的索引值
                        for (; firstLine < firstLevelNode.Count; firstLine++)
                        {
                            var line = firstLevelNode.GetGlyphQuad(firstLine);
                            if (FloatComparer.Contains(rect, line) || FloatComparer.IsGreater(FloatComparer.OverlapRatio(rectQuad, line), tolerance)) //当前节点直接包含 或 相似
                            {
                                break;
                            }
                        }
                        if (firstLine < firstLevelNode.Count)
                        {
                            // The run extends while glyphs stay inside the rect; it stops at the
                            // first glyph outside it, or at one whose overlap test with IsLess fails
                            // the tolerance.
                            int lineEnd = firstLine + 1;//每行最后的索引值
                            for (; lineEnd < firstLevelNode.Count; lineEnd++)
                            {
                                var line = firstLevelNode.GetGlyphQuad(lineEnd);
                                if (!FloatComparer.Contains(rect, line) || FloatComparer.IsLess(FloatComparer.OverlapRatio(rectQuad, line), tolerance))
                                {
                                    break;
                                }
                            }
                            // Keeps glyphs firstLine through lineEnd - 1; e.g. in glyphs 0..9
                            // where 3..6 lie inside, the result is Slice(3, 4).
                            node = firstLevelNode.Slice(firstLine, lineEnd - firstLine);
                            node.Block = clip;
                            clip.Lines.Add(node);//创建一个新的下级元素
                        }
                    }
                }
            }

            if (this.Images != null && this.Images.Count > 0)
            {
                foreach (var image in this.Images)
                {
                    // Images are tested by their Bounds quad alone. Partly overlapping images at
                    // or under the tolerance are dropped, and kept images are the same objects, so
                    // their Page still points at the source.
                    var four = image.Bounds;
                    if (FloatComparer.Contains(rect, four))
                    {
                        clip.Images.Add(image);
                    }
                    else if (FloatComparer.IsGreater(FloatComparer.OverlapRatio(rectQuad, four), tolerance))
                    {
                        clip.Images.Add(image);
                    }
                }
            }

            //新的子节点是否为空
            if (clip.Lines.Count <= 0 && clip.Images.Count <= 0)
            {
                // When nothing falls in the rectangle, callers get null rather than an empty
                // layout.
                return null;
            }
            return clip;
        }

        /// <summary>
        /// 由模板产生一个对象
        /// </summary>
        public PageLayout2 Clone()
        {
            // Unlike ClipTo, every line and image is copied and re-parented to the new layout.
            PageLayout2 data = new PageLayout2(this.Angle);

            foreach (var firstLevelNode in this.Lines)
            {
                var node = firstLevelNode.Clone();
                node.Block = data;
                data.Lines.Add(node);
            }

            foreach (var image in this.Images)
            {
                ImageElement newSubNode = image.Clone();
                newSubNode.Page = data;
                data.Images.Add(newSubNode);
            }
            return data;
        }

        public float AngleDegrees
        {
            get
            {
                // Converts radians to degrees; e.g. π/2 gives 90.
                return (float)(Angle * 180 / Math.PI);
            }
        }
    }
}
