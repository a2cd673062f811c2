using System.IO;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Text;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Parser
{
    /// <summary>
    /// The document's save and load paths (jobs 010, 013, 005): a new document with a page of text
    /// is written as a file the parser reads back, and a loaded document saves back whole.
    /// </summary>
    public class DocumentSaveLoadTests
    {
        private static MemoryStream NewDocument(params string[] pageTexts)
        {
            var doc = new EldeRaDocument(null);
            foreach (var text in pageTexts)
            {
                var format = new TextFormat { Font = StandardFonts.Times, FontSize = 12 };
                doc.NewPage().Graphics.DrawString(text, format, new System.Drawing.PointF(72, 72));
            }
            var ms = new MemoryStream();
            doc.Save(ms);
            ms.Position = 0;
            return ms;
        }

        [Fact]
        public void NewDocumentWithTextSavesAndReadsBack()
        {
            var ms = NewDocument("Hello World");
            var bytes = ms.ToArray();
            var tail = System.Text.Encoding.ASCII.GetString(bytes, bytes.Length - 40, 40);
            Assert.StartsWith("%PDF-", System.Text.Encoding.ASCII.GetString(bytes, 0, 5));
            Assert.Contains("startxref", tail);

            var loaded = new EldeRaDocument();
            loaded.Load(ms);
            Assert.Single(loaded.Pages);
            Assert.Contains("Hello World", loaded.Pages[0].GetText());
        }

        [Fact]
        public void LoadedDocumentSavesBackWithItsPages()
        {
            var first = new EldeRaDocument();
            first.Load(NewDocument("First page", "Second page"));
            var saved = new MemoryStream();
            first.Save(saved);
            saved.Position = 0;

            var again = new EldeRaDocument();
            again.Load(saved);
            Assert.Equal(2, again.Pages.Count);
            Assert.Contains("First page", again.Pages[0].GetText());
            Assert.Contains("Second page", again.Pages[1].GetText());
        }

        [Fact]
        public void LoadedDocumentGrownToOneFullPageNodeSaves()
        {
            // 8191 pages is exactly one full node of the rebuilt page tree.
            var doc = new EldeRaDocument(null);
            for (int i = 0; i < 8190; i++)
                doc.NewPage();
            var ms = new MemoryStream();
            doc.Save(ms);
            ms.Position = 0;
            var loaded = new EldeRaDocument();
            loaded.Load(ms);
            loaded.NewPage();
            var saved = new MemoryStream();
            loaded.Save(saved);
            saved.Position = 0;

            var again = new EldeRaDocument();
            again.Load(saved);
            Assert.Equal(8191, again.Pages.Count);
        }

        [Fact]
        public void StreamedDocumentWritesEveryPage()
        {
            // StartDoc/EndDoc (job 004's writer) writes each page as the next one is added.
            var doc = new EldeRaDocument(null);
            var ms = new MemoryStream();
            doc.StartDoc(ms);
            foreach (var text in new[] { "Page one", "Page two" })
            {
                var format = new TextFormat { Font = StandardFonts.Times, FontSize = 12 };
                using (var g = doc.NewPage().Graphics)
                    g.DrawString(text, format, new System.Drawing.PointF(72, 72));
            }
            doc.EndDoc();
            ms.Position = 0;

            var loaded = new EldeRaDocument();
            loaded.Load(ms);
            Assert.Equal(2, loaded.Pages.Count);
            Assert.Contains("Page one", loaded.Pages[0].GetText());
            Assert.Contains("Page two", loaded.Pages[1].GetText());
        }

        [Fact]
        public void DrawnImageIsWrittenAsAnImageXObject()
        {
            // A picture drawn on a page (job 008's header logo) is an image of the page's
            // resources, its transparency a soft mask, and the content paints it.
            var bitmap = new GrapeCity.Documents.Imaging.GcBitmap(4, 3, false);
            bitmap[1, 1] = 0x80FF0000;
            var doc = new EldeRaDocument(null);
            doc.NewPage().Graphics.DrawImage(bitmap, new System.Drawing.RectangleF(72, 72, 40, 30), null, GrapeCity.Documents.Drawing.ImageAlign.StretchImage);
            var ms = new MemoryStream();
            doc.Save(ms);

            var text = System.Text.Encoding.Latin1.GetString(ms.ToArray());
            Assert.Contains("/Subtype /Image /Width 4 /Height 3", text);
            Assert.Contains("/SMask", text);
            Assert.Contains("/Im1 Do", text);
            var loaded = new EldeRaDocument();
            loaded.Load(new MemoryStream(ms.ToArray()));
            Assert.Single(loaded.Pages);
        }

        [Fact]
        public void PdfA1bDocumentCarriesItsOutputIntent()
        {
            // Job 004 saves PDF/A-1b: the catalog must name the sRGB output intent the save adds.
            var doc = new EldeRaDocument(null) { ConformanceLevel = PdfAConformanceLevel.PdfA1b };
            doc.NewPage();
            var ms = new MemoryStream();
            doc.Save(ms);

            var text = System.Text.Encoding.Latin1.GetString(ms.ToArray());
            Assert.Matches(@"/OutputIntents\s*\[\s*<<[^>]*/S /GTS_PDFA1[^>]*/DestOutputProfile \d+ 0 R", text);
        }

        [Fact]
        public void LinearizedDocumentWithoutPagesSaves()
        {
            var doc = new EldeRaDocument(null);
            var ms = new MemoryStream();
            doc.Save(ms, SaveMode.Linearized);

            var text = System.Text.Encoding.Latin1.GetString(ms.ToArray());
            Assert.Matches(@"/Linearized 1\.0 .*/N 0 ", text);
        }

        [Fact]
        public void LinearizedDocumentEndsWithItsTrailer()
        {
            // The last trailer points at the first-page cross-reference table, right after the
            // linearization dictionary, and ends the file.
            var doc = new EldeRaDocument();
            doc.Load(NewDocument("First page", "Second page"));
            var ms = new MemoryStream();
            doc.Save(ms, SaveMode.Linearized);

            var text = System.Text.Encoding.Latin1.GetString(ms.ToArray());
            Assert.EndsWith("startxref\n" + text.IndexOf("xref\n") + "\n%%EOF\n", text);
        }

        [Fact]
        public void MergingADocumentWithoutPagesKeepsTheTarget()
        {
            var target = new EldeRaDocument();
            target.Load(NewDocument("One", "Two"));
            target.MergeWithDocument(new EldeRaDocument(null));
            Assert.Equal(2, target.Pages.Count);
        }

        [Fact]
        public void MergedPageLabelsKeepTheirFirstNumber()
        {
            // Appended after the target's two pages, the source's range starts at page 2 and still counts from 1.
            var target = new EldeRaDocument();
            target.Load(NewDocument("One", "Two"));
            var source = new EldeRaDocument(null);
            source.Catalog.PageLabels.RangeMap.Add(0, new PageLabelingRange("A-", NumberingStyle.Decimal, 1));
            target.MergeWithDocument(source);
            Assert.Equal("A-1", target.Catalog.PageLabels.GetPageLabel(2));
        }
    }
}
