using System.IO;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Text;
using Xunit;

namespace GrapeCity.Documents.Tests.p009f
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
    }
}
