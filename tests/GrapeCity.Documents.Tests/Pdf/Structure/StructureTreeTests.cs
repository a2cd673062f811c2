/*
 * Builds a structure element from hand-made dictionaries and checks how StructTreeItemCollection
 * turns its K array into items. Bare numbers and MCR dictionaries become MCID content links, a
 * dictionary with S becomes a child element, and items are cached per dictionary.
 * StructParentTree.Parse then walks a root collection, gives each page a StructParents key and
 * maps each MCID to its element.
 */
using System.Linq;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Structure;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Structure
{
    public class StructureTreeTests
    {
        static PdfName N(string s) => PdfName.GetOrCreate(s);

        /// <summary>
        /// Gives a dictionary object that carries object number id with generation 0.
        /// </summary>
        static PdfDictObject Dict(int id)
        {
            var d = new PdfDictObject();
            d.ObjID = new PdfObjID(id, 0);
            return d;
        }

        [Fact]
        public void ItemsOfKAreReadAndTheParentTreeIsBuiltFromThem()
        {
            var doc = new EldeRaDocument();
            var pageDict = Dict(5);
            pageDict.Set(N("Type"), N("Page"));
            var page = Page.CreateLoaded(doc, pageDict);
            // Registering the page dictionary lets entries that point at it, such as Pg, resolve
            // to this Page object.
            doc.AddParsedObject(pageDict, page);

            // <</S /P /Pg 5 0 R /K [0 <</Type /MCR /Pg 5 0 R /MCID 1>> <</S /Span /K 2>>]>>
            var mcr = new PdfDict();
            mcr.Set(N("Type"), N("MCR"));
            mcr.Set(N("Pg"), pageDict);
            mcr.Set(N("MCID"), new PdfNumber(1));
            var span = Dict(7);
            span.Set(N("S"), N("Span"));
            span.Set(N("K"), new PdfNumber(2));
            var p = Dict(6);
            p.Set(N("S"), N("P"));
            p.Set(N("Pg"), pageDict);
            p.Set(N("K"), new PdfArray(new PdfNumber(0), mcr, span));

            var element = Assert.IsType<StructElement>(StructTreeItemCollection.NewStructTreeItem(doc, p));
            // A second call for the same dictionary returns the same element rather than a new
            // one.
            Assert.Same(element, StructTreeItemCollection.NewStructTreeItem(doc, p));
            Assert.Same(page, element.DefaultPage);
            Assert.Equal(3, element.Items.Count);
            var links = element.ContentItems.Cast<McidContentItemLink>().ToList();
            Assert.Equal(new[] { 0, 1 }, links.Select(l => l.Mcid));
            // A bare MCID has no page of its own and relies on the element's Pg, while the MCR
            // names its page.
            Assert.Null(links[0].Page);
            Assert.Same(page, links[1].Page);
            var child = Assert.Single(element.Children);
            Assert.Same(element, child.Parent);
            Assert.True(element.Items.GetPageContentByObjID(5, 1) != null && element.Items.GetMCR(0) != null);

            // The parent tree gives the page the next key and maps each MCID to its element; the
            // span's content is on the page of its parent.
            var root = new StructTreeItemCollection();
            root.Add(element);
            var tree = StructParentTree.Parse(root);
            Assert.Equal(0, pageDict.GetInt(N("StructParents"), -1));
            // There is a single page, so a single value; its array index is the MCID: 0 and 1 from
            // the P, and 2 from the span.
            var value = Assert.Single(tree.Values).Value;
            Assert.Same(element, value[0]);
            Assert.Same(element, value[1]);
            Assert.Same(child, value[2]);
            Assert.True(tree.ContentEquals(StructParentTree.Parse(root)));
            // Clearing the span's K removes MCID 2, so a fresh parse no longer matches the first
            // one.
            child.Items.Clear();
            Assert.False(tree.ContentEquals(StructParentTree.Parse(root)));
        }
    }
}
