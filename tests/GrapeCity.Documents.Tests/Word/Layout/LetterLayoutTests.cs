using System.Drawing;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using GrapeCity.Documents.Rendering;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GrapeCity.Documents.Tests.Word.Layout
{
    /// <summary>
    /// Job 004's letter (004_part/ProcurementLetter.docx: two sections, each with its own header,
    /// a table of three fixed columns) laid out by BrabeVelLayout (the PDF/A save is the job test's).
    /// </summary>
    public class LetterLayoutTests
    {
        static string Letter([System.Runtime.CompilerServices.CallerFilePath] string path = null) =>
            Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path), "../../../../004_part/ProcurementLetter.docx"));

        static BrabeVelDocument Load()
        {
            var doc = new BrabeVelDocument();
            doc.Load(Letter());
            return doc;
        }

        static string FirstLine(BlockElement block)
        {
            var layout = ((TextFragment)block).TextLayout;
            var line = layout.Lines[0];
            return layout.GetText(line.CodePointIndex, line.CodePointCount).Trim('\u200F', ' ');
        }

        [Fact]
        public void EachSectionOnItsPageWithItsHeaderMarginsAndTableGrid()
        {
            using var layout = new BrabeVelLayout(Load());
            Assert.Equal(2, layout.Pages.Count);

            var first = layout.Pages[0];
            var blocks = first.Sections[0].Columns[0].Blocks;
            Assert.Equal("12 March 2026", FirstLine(blocks[0]));
            Assert.Equal("Daniel Moreau", FirstLine(blocks[^1]));
            // The body starts at the top margin (w:top 1647 twips), the header at its distance (1152).
            Assert.Equal(82.35f, blocks[0].Rect.ToRectangleF(null).Top, 2);
            Assert.Equal(57.6f, first.Header.Blocks[0].Rect.ToRectangleF(null).Top, 2);
            Assert.Contains("Purchasing Department", FirstLine(first.Header.Blocks[0]));
            // The table: three grid columns of 3120 twips, indented by -5 twips.
            var table = blocks.OfType<TableFragment>().Single();
            Assert.Equal(468f, table.ActualWidth, 1);
            Assert.Equal(71.75f, table.Rect.ToRectangleF(null).Left, 2);
            Assert.Equal(3, table.Columns.Count);

            // The second section starts a new page with its own header.
            var second = layout.Pages[1];
            Assert.Equal("Appendix: Terms of Delivery", FirstLine(second.Sections[0].Columns[0].Blocks[0]));
            Assert.Contains("Appendix", FirstLine(second.Header.Blocks[0]));
        }

        /// <summary>
        /// An auto-width table (w:tblW auto) added to the letter, as LibreOffice writes a plain
        /// table: its columns take the cells' widths (w:tcW 3000 twips), not the longest word.
        /// </summary>
        [Fact]
        public void AutoWidthTableColumnsTakeTheCellWidths()
        {
            var stream = new MemoryStream();
            using (var file = File.OpenRead(Letter()))
                file.CopyTo(stream);
            using (var docx = WordprocessingDocument.Open(stream, true))
            {
                W.TableCell Cell(string text) => new W.TableCell(
                    new W.TableCellProperties(new W.TableCellWidth { Width = "3000", Type = W.TableWidthUnitValues.Dxa }),
                    new W.Paragraph(new W.ParagraphProperties(new W.ParagraphStyleId { Val = "Normal" }), new W.Run(new W.Text(text))));
                var body = docx.MainDocumentPart.Document.Body;
                body.InsertAt(new W.Table(
                    new W.TableProperties(new W.TableWidth { Width = "0", Type = W.TableWidthUnitValues.Auto }),
                    new W.TableGrid(new W.GridColumn { Width = "3000" }, new W.GridColumn { Width = "3000" }, new W.GridColumn { Width = "3000" }),
                    new W.TableRow(Cell("Item"), Cell("Quantity"), Cell("Unit price")),
                    new W.TableRow(Cell("Standing desk"), Cell("6"), Cell("420.00"))), 1);
            }
            stream.Position = 0;
            var doc = new BrabeVelDocument();
            doc.Load(stream);

            using var layout = new BrabeVelLayout(doc);
            var table = layout.Pages[0].Sections[0].Columns[0].Blocks.OfType<TableFragment>().First();
            Assert.All(table.Columns, c => Assert.Equal(150f, c.ActualWidth, 1));
        }

        /// <summary>
        /// A square-wrapped shape added to the letter (distT 18pt, distR 72pt, distL and distB 0)
        /// keeps text 18pt away above it and 72pt to its right.
        /// </summary>
        [Fact]
        public void WrappedShapeKeepsItsTopAndRightDistances()
        {
            const string drawing =
                "<w:drawing xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\" xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\" xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:wps=\"http://schemas.microsoft.com/office/word/2010/wordprocessingShape\">" +
                "<wp:anchor distT=\"228600\" distB=\"0\" distL=\"0\" distR=\"914400\" simplePos=\"0\" relativeHeight=\"5\" behindDoc=\"0\" locked=\"0\" layoutInCell=\"1\" allowOverlap=\"1\">" +
                "<wp:simplePos x=\"0\" y=\"0\"/><wp:positionH relativeFrom=\"margin\"><wp:posOffset>0</wp:posOffset></wp:positionH>" +
                "<wp:positionV relativeFrom=\"paragraph\"><wp:posOffset>0</wp:posOffset></wp:positionV>" +
                "<wp:extent cx=\"1270000\" cy=\"1270000\"/><wp:wrapSquare wrapText=\"bothSides\"/><wp:docPr id=\"1\" name=\"Box\"/>" +
                "<a:graphic><a:graphicData uri=\"http://schemas.microsoft.com/office/word/2010/wordprocessingShape\"><wps:wsp>" +
                "<wps:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"1270000\" cy=\"1270000\"/></a:xfrm><a:prstGeom prst=\"rect\"/></wps:spPr>" +
                "<wps:bodyPr/></wps:wsp></a:graphicData></a:graphic></wp:anchor></w:drawing>";
            var stream = new MemoryStream();
            using (var file = File.OpenRead(Letter()))
                file.CopyTo(stream);
            using (var docx = WordprocessingDocument.Open(stream, true))
                docx.MainDocumentPart.Document.Body.InsertAt(new W.Paragraph(new W.Run(new W.Drawing(drawing)), new W.Run(new W.Text("Desks"))), 1);
            stream.Position = 0;
            var doc = new BrabeVelDocument();
            doc.Load(stream);

            using var layout = new BrabeVelLayout(doc);
            var shape = layout.Pages[0].Sections[0].Columns[0].Blocks.OfType<TextFragment>()
                .SelectMany(b => b.TextLayout.AnchoredObjects).Single();
            Assert.Equal(18f, shape.ContentObjectRect.Top - shape.ObjectRect.Top, 2);
            Assert.Equal(72f, shape.ObjectRect.Right - shape.ContentObjectRect.Right, 2);
        }

        /// <summary>
        /// Paragraphs without w:pStyle in a letter that declares no default paragraph style (no styles
        /// part, or one whose only style is a Heading1 not marked default) are laid out in the plain
        /// Normal style.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ParagraphsLaidOutWithoutADefaultParagraphStyle(bool headingStyleOnly)
        {
            var stream = new MemoryStream();
            using (var docx = WordprocessingDocument.Create(stream, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                var main = docx.AddMainDocumentPart();
                main.Document = new W.Document(new W.Body(
                    new W.Paragraph(new W.Run(new W.Text("Dear supplier, please quote the desks."))),
                    new W.Paragraph(new W.Run(new W.Text("Kind regards, the buyer.")))));
                if (headingStyleOnly)
                    main.AddNewPart<StyleDefinitionsPart>().Styles = new W.Styles(new W.Style(new W.StyleName { Val = "heading 1" })
                        { Type = W.StyleValues.Paragraph, StyleId = "Heading1" });
            }
            stream.Position = 0;
            var doc = new BrabeVelDocument();
            doc.Load(stream);

            using var layout = new BrabeVelLayout(doc);
            var blocks = layout.Pages[0].Sections[0].Columns[0].Blocks;
            Assert.Equal(new[] { "Dear supplier, please quote the desks.", "Kind regards, the buyer." }, blocks.Select(FirstLine));
        }

        /// <summary>
        /// A linked picture whose address is on this machine is laid out and saved without its image:
        /// no web server of the machine's own networks is asked.
        /// </summary>
        [Fact]
        public void LinkedPictureOnALocalHostIsNotFetched()
        {
            const string ns = "xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\" xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\" xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"";
            const string picture = "<w:drawing " + ns + "><wp:inline><wp:extent cx=\"952500\" cy=\"952500\"/><wp:docPr id=\"1\" name=\"Picture 1\"/>" +
                "<a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"><pic:pic xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\">" +
                "<pic:nvPicPr><pic:cNvPr id=\"0\" name=\"p.png\"/><pic:cNvPicPr/></pic:nvPicPr><pic:blipFill><a:blip r:link=\"rIdLinked\"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill>" +
                "<pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"952500\" cy=\"952500\"/></a:xfrm><a:prstGeom prst=\"rect\"/></pic:spPr></pic:pic></a:graphicData></a:graphic></wp:inline></w:drawing>";
            // A port nothing listens on: a fetch would fail the save.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var address = new System.Uri("http://localhost:" + ((System.Net.IPEndPoint)listener.LocalEndpoint).Port + "/p.png");
            listener.Stop();
            var stream = new MemoryStream();
            using (var docx = WordprocessingDocument.Create(stream, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                var main = docx.AddMainDocumentPart();
                main.AddExternalRelationship("http://schemas.openxmlformats.org/officeDocument/2006/relationships/image", address, "rIdLinked");
                main.Document = new W.Document(new W.Body(new W.Paragraph(new W.Run(new W.Drawing(picture)))));
            }
            stream.Position = 0;
            var doc = new BrabeVelDocument();
            doc.Load(stream);

            using (var layout = new BrabeVelLayout(doc))
            {
                Assert.Single(layout.Pages);
                layout.SaveAsPdf(new MemoryStream());
            }
        }

        /// <summary>
        /// A shading's pattern decides its one colour (text and cell backgrounds): the fill colour
        /// for Clear and light patterns, the pattern colour for Solid and dark ones, none for
        /// Background (the table's shading shows through).
        /// </summary>
        [Theory]
        [InlineData(PatternTexture.Clear, "Yellow")]
        [InlineData(PatternTexture.Percent25, "Yellow")]
        [InlineData(PatternTexture.Percent75, "Navy")]
        [InlineData(PatternTexture.Solid, "Navy")]
        [InlineData(PatternTexture.Background, "")]
        internal void ShadingColourByPattern(PatternTexture pattern, string colour)
        {
            var shading = new Shading2 { ForeColor = Color.Yellow, BackColor = Color.Navy, Pattern = pattern };
            Assert.Equal(colour == "" ? Color.Empty : Color.FromName(colour), shading.ResolveColor());
        }
    }
}
