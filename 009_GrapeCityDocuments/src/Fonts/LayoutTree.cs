/*
 * Groups the recognition results of one page. The constructor fills Lines with one LineEntry per
 * TextLine2 of the page, while Segments and Blocks start empty here. Clone deep-copies all three
 * lists through an ObjectBag, registering the new tree before copying its children.
 */
using System.Collections.Generic;
using L = GrapeCity.Documents.Pdf.Localization;
using GrapeCity.Documents.Pdf;

namespace GrapeCity.Documents.Fonts
{
    /// <summary>
    /// 对于Root部分的识别
    /// </summary>
    internal class LayoutTree
    {
        public readonly List<LineEntry> Lines = new List<LineEntry>();
        public readonly List<LineSegment> Segments = new List<LineSegment>();
        public readonly List<TextBlock2> Blocks = new List<TextBlock2>();
        public PageLayout2 Page;

        private LayoutTree()
        {
        }

        public LayoutTree(PageLayout2 page)
        {
            this.Page = page;

            foreach (var firstSubNode in page.Lines)
            {
                this.Lines.Add(new LineEntry(firstSubNode));
            }
        }

        public LayoutTree Clone(RecognitionLayoutBuilder.ObjectBag bag)
        {
            if (bag.GetAs(this, out LayoutTree clone))
            {
                return clone;
            }

            clone = new LayoutTree();
            clone.Page = this.Page;
            // Added to the bag before the lists are copied because a TextBlock2 clone reaches back
            // through its Layout, and that lookup must find this copy instead of building a second
            // tree.
            bag.Add(this, clone);

            foreach (var firstLevelNode in this.Lines)
            {
                clone.Lines.Add(firstLevelNode.Clone(bag));
            }
            foreach (var multiLineNode in this.Segments)
            {
                clone.Segments.Add(multiLineNode.Clone(bag));
            }
            foreach (var multiGroupNode in this.Blocks)
            {
                clone.Blocks.Add((TextBlock2)multiGroupNode.Clone(bag));
            }

            return clone;
        }
    }
}
