/*
 * Represents a block of text made of LineSegment runs and belonging to a LayoutTree. Its bounds
 * are the union of its runs' bounds, and its region is that union rotated into page space through
 * the tree's PageLayout2. GetOrder returns the smallest StartIndex of any line it holds, while
 * Order reads the first run's first line. Clone goes through the ObjectBag, so in the copy the
 * block, its runs and its layout refer to each other just as they do in the source.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Text;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.TextMap;
using L = GrapeCity.Documents.Pdf.Localization;
using GrapeCity.Documents.Pdf.Text;
using GrapeCity.Documents.Pdf.Recognition.Core;
using GrapeCity.Documents.Common;

namespace GrapeCity.Documents.Fonts
{
    internal class TextBlock2 : LayoutItem
    {
        public readonly List<LineSegment> Runs = new List<LineSegment>();
        public LayoutTree Layout;

        public LineSegment FirstRun => Runs[0];

        public override LayoutItem Clone(RecognitionLayoutBuilder.ObjectBag bag)
        {
            if (bag.GetAs(this, out TextBlock2 clone))
            {
                return clone;
            }

            // Registered before Layout and Runs are cloned, since each run clones its Parent back
            // to this block and must find this copy.
            clone = new TextBlock2();
            bag.Add(this, clone);

            clone.Layout = this.Layout?.Clone(bag);
            foreach (var line in this.Runs)
            {
                clone.Runs.Add(line.Clone(bag));
            }
            return clone;
        }

        public int Order => this.FirstRun.Order;
  
        /// <summary>
        /// 计算属性：层级
        /// </summary>
        public override int GetOrder()
        {
            // Starts at Int32.MaxValue, which is returned unchanged when the block has no lines.
            int hno = Int32.MaxValue;
            foreach (var bPgroup in Runs)
            {
                foreach (var bPline in bPgroup)
                {
                    hno = Math.Min(hno, bPline.Line.StartIndex);
                }
            }
            return hno;
        }

        public void ResetRuns()
        {
            foreach (var segment in Runs)
            {
                foreach (var entry in segment)
                {
                    entry.ResetFlags();
                }
            }
        }

        public RectangleF GetBounds()
        {
            // Seeded from the first run, so an empty Runs list throws here; each run's bounds
            // already leave Aligned lines out of the vertical extent.
            RectangleF re = this.FirstRun.GetBounds();
            float left = re.Left;
            float top = re.Top;
            float right = re.Right;
            float bottom = re.Bottom;
            for (int i = 1; i < this.Runs.Count; i++)
            {
                re = this.Runs[i].GetBounds();
                left = Math.Min(left, re.Left);
                top = Math.Min(top, re.Top);
                right = Math.Max(right, re.Right);
                bottom = Math.Max(bottom, re.Bottom);
            }
            return RectangleF.FromLTRB(left, top, right, bottom);
        }

        /// <summary>
        /// 计算属性：区域
        /// </summary>
        public override Quadrilateral GetQuad()
        {
            // Relies on the layout's rotation, so Layout and its Page must be set.
            return this.Layout.Page.RotateRectangle(this.GetBounds());
        }

        /// <summary>
        /// 这部分所有的文字。主要用于Debug
        /// </summary>
        public string GetText()
        {
            if (Runs.Count <= 0)
            {
                return string.Empty;
            }
            StringBuilder builder = new StringBuilder(this.FirstRun.GetText());
            for (int i = 1; i < Runs.Count; i++)
            {
                builder.Append(Runs[i].GetText());
            }
            return builder.ToString();
        }
    }
}
