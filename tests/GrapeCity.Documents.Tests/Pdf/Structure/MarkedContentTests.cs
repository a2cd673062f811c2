/*
 * Checks both halves of tagging. EldeRaGraphics writes a BDC operator with an MCID property list
 * and a closing EMC into the content stream. A StructElement with an MCID content item writes its
 * K and P entries when the tree is saved. MCID 0 in the content and in the McidContentItemLink is
 * what ties the text to the element.
 */
using System.Drawing;
using System.IO;
using System.Text;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.MarkedContent;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Structure;
using GrapeCity.Documents.Text;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Structure
{
    public class MarkedContentTests
    {
        [Fact]
        public void TaggedTextLinksToItsStructureElement()
        {
            var ms = new MemoryStream();
            // The content writer writes into ms, which is read only after the graphics is
            // disposed.
            using (var g = new EldeRaGraphics(new ContentWriter(null, ms, null, false), new SizeF(612, 792)))
            {
                g.BeginMarkedContent(new TagMcid("P", 0));
                g.DrawString("Hi", new TextFormat { Font = StandardFonts.Times, FontSize = 12 }, new PointF(72, 72));
                g.EndMarkedContent();
            }
            var content = Encoding.ASCII.GetString(ms.ToArray());
            Assert.Matches(@"/P\s*<<\s*/MCID 0\s*>>\s*BDC", content);
            Assert.Contains("EMC", content);

            var part = new StructElement("Part");
            var p = new StructElement("P");
            part.Children.Add(p);
            p.ContentItems.Add(new McidContentItemLink(0));
            Assert.True(p.HasContentItems);
            // SaveTag is called on the root of the subtree, yet the child's K and P are read back
            // afterwards, so saving reaches the child too.
            part.SaveTag();
            // K is written as the array of the items: the MCID, and the child element by reference.
            var k = (IPdfArray)((GrapeCity.Documents.Pdf.Wrappers.PdfWrapperBase)((IPdfDict)p.PdfObject).Dict[PdfName.Std.K]).PdfObject;
            Assert.Equal(0, (int)((IPdfNumber)((GrapeCity.Documents.Pdf.Wrappers.PdfWrapperBase)k.Array[0]).PdfObject).Number);
            var partK = (IPdfArray)((GrapeCity.Documents.Pdf.Wrappers.PdfWrapperBase)((IPdfDict)part.PdfObject).Dict[PdfName.Std.K]).PdfObject;
            Assert.Same(p, partK.Array[0]);
            Assert.Same(part, ((IPdfDict)p.PdfObject).Dict[PdfName.Std.P]);
        }
    }
}
