/*
 * Builds a one-page tagged PDF as text, loads it through EldeRaDocument.Load and checks the
 * structure tree it reads: the element hierarchy from K, the parent links, the page from Pg, the
 * MCIDs from K and the element found by ID. Offsets collected while appending build the
 * cross-reference table. An object's position in the array fixes its number, 1 to 6.
 */
using System.IO;
using System.Linq;
using System.Text;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Structure;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Structure
{
    public class StructureLoadTests
    {
        [Fact]
        public void TheStructureTreeOfAFileIsReadWithItsPagesAndIds()
        {
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R /StructTreeRoot 4 0 R /MarkInfo << /Marked true >> >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /StructParents 0 >>",
                "<< /Type /StructTreeRoot /K [5 0 R] /IDTree << /Names [(p1) 6 0 R] >> /ParentTree << /Nums [0 [6 0 R 6 0 R]] >> >>",
                "<< /Type /StructElem /S /Document /P 4 0 R /K [6 0 R] >>",
                "<< /Type /StructElem /S /P /ID (p1) /P 5 0 R /Pg 3 0 R /K [0 1] >>",
            };
            var sb = new StringBuilder("%PDF-1.7\n");
            // Each object is numbered by its index plus one, and the offset where it starts is
            // recorded before it is appended.
            var offsets = objects.Select((o, i) => { int at = sb.Length; sb.Append($"{i + 1} 0 obj\n{o}\nendobj\n"); return at; }).ToList();
            int xref = sb.Length;
            sb.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (var o in offsets)
                sb.Append($"{o:D10} 00000 n \n");
            sb.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");

            var doc = new EldeRaDocument();
            doc.Load(new MemoryStream(Encoding.ASCII.GetBytes(sb.ToString())));
            var root = doc.StructTreeRoot;
            var document = Assert.IsType<StructElement>(Assert.Single(root.Items));
            var p = Assert.Single(document.Children);
            Assert.Same(document, p.Parent);
            // Pg 3 0 R on the P element becomes its DefaultPage.
            Assert.Same(doc.Pages[0], p.DefaultPage);
            Assert.Equal(new[] { 0, 1 }, p.ContentItems.Cast<McidContentItemLink>().Select(l => l.Mcid));
            Assert.Same(p, root.IDTree.Find("p1"));
        }
    }
}
