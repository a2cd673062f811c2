/*
 * Builds a two-level outline, prepares it for writing and checks the links and counts written into
 * its dictionaries. It reads them back into a tree, collects the dictionaries, then removes an
 * item and writes again.
 */
using System.Collections.Generic;
using System.Drawing;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Document
{
    public class OutlineTests
    {
        /// <summary>
        /// Nodes added to the outline get linked dictionaries (First, Last, Prev, Next, Parent)
        /// and counts (open: the items showing under them; closed: negative); the dictionaries
        /// read back into the same tree, and the collector finds every item dictionary.
        /// </summary>
        [Fact]
        public void OutlineLinksCountsAndReadsBack()
        {
            var tree = new OutlineTree(null);
            var chapter1 = new OutlineNode { Title = "Chapter 1", Expanded = true, Color = Color.Red, Bold = true };
            chapter1.Children.Add(new OutlineNode { Title = "1.1" });
            chapter1.Children.Add(new OutlineNode { Title = "1.2" });
            var chapter2 = new OutlineNode { Title = "Chapter 2" };
            chapter2.Children.Add(new OutlineNode { Title = "2.1" });
            tree.Items.Add(chapter1);
            tree.Items.Add(chapter2);
            // PrepareForWrite builds the First, Last, Prev, Next, Parent and Count entries from
            // the node tree.
            tree.PrepareForWrite();

            var root = (IPdfDict)tree.PdfObject;
            Assert.Equal(4, root.GetInt(PdfName.Std.Count, 0)); // 2 chapters + 2 open children
            var first = root.Get<IPdfDict>(PdfName.Std.First);
            Assert.Equal("Chapter 1", first.GetString(PdfName.Std.Title));
            // Chapter 1 is open with two children, so its Count is 2.
            Assert.Equal(2, first.GetInt(PdfName.Std.Count, 0));
            var last = root.Get<IPdfDict>(PdfName.Std.Last);
            Assert.Same(last, first.Get<IPdfDict>(PdfName.Std.Next));
            Assert.Same(first, last.Get<IPdfDict>(PdfName.Std.Prev));
            // Chapter 2 is closed with one child, so its Count is -1.
            Assert.Equal(-1, last.GetInt(PdfName.Std.Count, 0));
            Assert.Same(root, last.Get<IPdfDict>(PdfName.Std.Parent));
            // Each child's Parent goes back to its own chapter.
            Assert.Same(chapter1, chapter1.Children[0].Parent.Children[0].Parent);

            var read = OutlineTree.Read(null, root);
            Assert.Equal(2, read.Items.Count);
            Assert.Equal("Chapter 1", read.Items[0].Title);
            Assert.True(read.Items[0].Expanded);
            Assert.True(read.Items[0].Bold);
            Assert.False(read.Items[0].Italic);
            // Colour is compared by ARGB value.
            Assert.Equal(Color.Red.ToArgb(), read.Items[0].Color.ToArgb());
            Assert.Equal(new[] { "1.1", "1.2" }, new[] { read.Items[0].Children[0].Title, read.Items[0].Children[1].Title });
            Assert.False(read.Items[1].Expanded);
            Assert.Equal("2.1", read.Items[1].Children[0].Title);

            var all = new HashSet<IPdfDict>();
            OutlineTree.CollectObjects(root, all);
            // The five items and the root make 6.
            Assert.Equal(6, all.Count);

            read.Items.RemoveAt(1);
            read.PrepareForWrite();
            // After Chapter 2 is removed, 1 chapter + 2 open children = 3, written into the same
            // root dictionary.
            Assert.Equal(3, root.GetInt(PdfName.Std.Count, 0));
            // Chapter 1 is now the only item, so it has no Next.
            Assert.Null(root.Get<IPdfDict>(PdfName.Std.First).Get<IPdfDict>(PdfName.Std.Next));
        }
    }
}
