/*
 * Runs three document programs through ProgramRunner in a temporary folder and checks their
 * outputs with the Open XML SDK and the PDF reader. Each test instance gets its own folder, which
 * Dispose deletes with everything in it, and the collection attribute keeps these tests from
 * running in parallel with the others in the same collection. The Word checks compare each output
 * with its input: paragraph texts, replaced text and image, a hyperlink relationship, and only
 * those schema errors the input did not already have.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using GrapeCity.Documents.Pdf;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GrapeCity.Documents.Tests.Programs
{
    /// <summary>Programs 003 and 014 run from their Main on the inputs in their folders.</summary>
    [Collection("programs")]
    public class WordProgramTests : IDisposable
    {
        /// <summary>
        /// CreateTempSubdirectory makes a new, uniquely named folder with the given prefix.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("jobs").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// Only paragraphs directly under the body are listed, so paragraphs inside tables are not
        /// counted.
        /// </summary>
        private static List<string> Paragraphs(WordprocessingDocument doc) =>
            doc.MainDocumentPart.Document.Body.Elements<W.Paragraph>().Select(p => p.InnerText).ToList();

        /// <summary>The output has no schema errors that its input did not have.</summary>
        private void AssertNoNewSchemaErrors(WordprocessingDocument output, string input)
        {
            using var doc = WordprocessingDocument.Open(Path.Combine(_dir, input), false);
            var validator = new OpenXmlValidator(FileFormatVersions.Microsoft365);
            // Errors are compared by description as a set difference, so a description found in
            // both files does not count, however often it occurs.
            Assert.Empty(validator.Validate(output).Select(e => e.Description).Except(validator.Validate(doc).Select(e => e.Description)));
        }

        [Fact]
        public void AddParagraphs_AddsHelloWorldAtTheEndOfTheFirstSectionAndOfTheBody()
        {
            // The input is read from _dir and the output written there, where the test opens both.
            ProgramRunner.Run("AddParagraphs", "003_part", _dir, "", "ProcurementLetter.docx");

            using var before = WordprocessingDocument.Open(Path.Combine(_dir, "ProcurementLetter.docx"), false);
            using var after = WordprocessingDocument.Open(Path.Combine(_dir, "ProcurementLetter_Modified.docx"), false);
            var old = Paragraphs(before);
            var now = Paragraphs(after);
            // Two paragraphs are added: one after the paragraph that ends the first section, and
            // one at the end of the body.
            Assert.Equal(old.Count + 2, now.Count);
            Assert.Equal("Hello World!", now[^1]);
            // firstSectionEnd is the index of the first body paragraph holding section properties;
            // if it is 5, the added paragraph must be at 6 in the output.
            var firstSectionEnd = before.MainDocumentPart.Document.Body.Elements<W.Paragraph>()
                .Select((p, i) => (p, i)).First(x => x.p.Descendants<W.SectionProperties>().Any()).i;
            Assert.Equal("Hello World!", now[firstSectionEnd + 1]);
            // With every Hello World paragraph removed, the original texts must remain in the same
            // order.
            Assert.Equal(old.Where(t => t != "Hello World!"), now.Where(t => t != "Hello World!"));
            AssertNoNewSchemaErrors(after, "ProcurementLetter.docx");
        }

        [Fact]
        public void UpdateFlyer_ReplacesPictureAndPriceAndLinksTheLastParagraph()
        {
            ProgramRunner.Run("UpdateFlyer", "014_part", _dir, "", "Flyer.docx", "NewHouse.jpg");

            using var doc = WordprocessingDocument.Open(Path.Combine(_dir, "Updated.docx"), false);
            var main = doc.MainDocumentPart;
            var text = main.Document.Body.InnerText;
            Assert.Contains("$50000", text);
            Assert.DoesNotContain("$245000", text);
            // The last picture in the body is taken as the replaced one; its embed id leads to the
            // image part, whose bytes must equal the new image file.
            var blip = main.Document.Body.Descendants<DocumentFormat.OpenXml.Drawing.Blip>().Last();
            using (var image = main.GetPartById(blip.Embed.Value).GetStream())
            using (var copy = new MemoryStream())
            {
                image.CopyTo(copy);
                Assert.Equal(File.ReadAllBytes(Path.Combine(_dir, "NewHouse.jpg")), copy.ToArray());
            }
            // The hyperlink is expected in the body paragraph at index 18, and its relationship id
            // gives the target address.
            var link = main.Document.Body.Elements<W.Paragraph>().ElementAt(18).Descendants<W.Hyperlink>().Single();
            Assert.Equal("http://www.example.com/", main.HyperlinkRelationships.Single(r => r.Id == link.Id).Uri.ToString());
            Assert.Equal("Click to go to website.", link.InnerText);
            AssertNoNewSchemaErrors(doc, "Flyer.docx");
        }

        [Fact]
        public void WordToPdfA_LaysTheLetterOutOnPdfA1bPagesWithEmbeddedFonts()
        {
            ProgramRunner.Run("WordToPdfA", "004_part", _dir, "", "ProcurementLetter.docx");

            var pdf = new EldeRaDocument();
            using var fs = File.OpenRead(Path.Combine(_dir, "ProcurementLetter.pdf"));
            pdf.Load(fs);
            // The first section on page 1, the appendix section on page 2.
            Assert.Equal(2, pdf.Pages.Count);
            Assert.Contains("Procurement Letter", pdf.Pages[0].GetText());
            Assert.Contains("Height-adjustable desk", pdf.Pages[0].GetText());
            Assert.Contains("Appendix: Terms of Delivery", pdf.Pages[1].GetText());
            // PDF/A-1b is checked both in the metadata and by an output intent of the PDF/A-1
            // subtype.
            Assert.Equal(PdfAConformanceLevel.PdfA1b, pdf.Metadata.PdfA);
            Assert.Contains(pdf.OutputIntents, oi => oi.Subtype == OutputIntent.GTS_PDFA1);
            // The base font name serves as the failure message, so the font that is not embedded
            // is named.
            Assert.All(pdf.GetFonts(), f => Assert.True(f.IsEmbedded, f.BaseFont));
        }
    }
}
