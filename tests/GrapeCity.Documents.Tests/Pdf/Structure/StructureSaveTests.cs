/*
 * Builds a structure tree on a new document, asks the root to save its parent tree, and checks the
 * P links, the page's StructParents key and the Nums array. It then checks that a saved file
 * contains the tree. These entries are read only after SaveParentTree has run.
 */
using System.IO;
using System.Text;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Structure;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Structure
{
    public class StructureSaveTests
    {
        [Fact]
        public void TaggedContentGetsItsParentTreeAndIsWritten()
        {
            var doc = new EldeRaDocument();
            var page = doc.Pages.Add();
            // As job 004 tags its paragraphs: a Part with a P whose MCID 0 is on the page.
            var part = new StructElement("Part");
            doc.StructTreeRoot.Children.Add(part);
            var p = new StructElement("P") { DefaultPage = page };
            part.Children.Add(p);
            p.ContentItems.Add(new McidContentItemLink(0));

            doc.StructTreeRoot.SaveParentTree();

            var pDict = (IPdfDict)p.PdfObject;
            Assert.Same(part, pDict.Dict[PdfName.Std.P]);
            Assert.Same(doc.StructTreeRoot, ((IPdfDict)part.PdfObject).Dict[PdfName.Std.P]);
            Assert.Equal(0, ((IPdfDict)page.PdfObject).GetInt(PdfName.GetOrCreate("StructParents"), -1));
            var parentTree = ((IPdfDict)doc.StructTreeRoot.PdfObject).Get<IPdfDict>(PdfName.Std.ParentTree);
            var nums = parentTree.Get<IPdfArray>(PdfName.Std.Nums);
            // Nums holds key and value pairs: page key 0 and the array of elements for its MCIDs,
            // so two items.
            Assert.Equal(2, nums.Array.Count);

            var ms = new MemoryStream();
            doc.Save(ms);
            var text = Encoding.ASCII.GetString(ms.ToArray());
            Assert.Contains("/StructTreeRoot", text);
            Assert.Contains("/ParentTree", text);
            // The writer may leave out the space between /S and /P, so both spellings are
            // accepted.
            Assert.Contains("/S /P", text.Replace("/S/P", "/S /P"));
        }
    }
}
