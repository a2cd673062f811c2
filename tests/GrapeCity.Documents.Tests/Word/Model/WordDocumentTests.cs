/*
 * Runs the end-to-end scenarios that the class summary describes. Each test instance gets its own
 * temporary directory, which `Dispose` removes. `MakeLetter` and `MakeFlyer` build the input
 * packages with the OpenXML SDK. The tests then load them into BrabeVelDocument, apply edits,
 * save, reload, and assert on both the model and the raw package XML. `AssertValid` then checks
 * each saved file against the schema. The small helpers build paragraphs, collect paragraph texts,
 * and produce inline picture and image-filled shape XML.
 */
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using GrapeCity.Documents.Word;
using Xunit;
using Range = GrapeCity.Documents.Word.Range;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GrapeCity.Documents.Tests.Word.Model
{
    /// <summary>
    /// Programs 003 and 014 through BrabeVelDocument: documents made here with DocumentFormat.OpenXml,
    /// changed by the programs' calls, saved, read again and checked, and checked against the schema.
    /// </summary>
    public class WordDocumentTests : IDisposable
    {
        /// <summary>
        /// The relationships namespace, used for the r:embed attribute in the drawing XML below.
        /// </summary>
        private const string RelNs = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        /// <summary>
        /// Both image parts in the flyer start with these same bytes. They are compared byte for
        /// byte after the round trip.
        /// </summary>
        private static readonly byte[] OldPng = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3, 4 };
        /// <summary>
        /// The replacement image bytes, compared byte for byte against the shape's fill after
        /// saving.
        /// </summary>
        private static readonly byte[] NewJpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 0, 16, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0xFF, 0xD9 };
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test writes into a fresh
        /// temporary directory.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("WordDocument").FullName;

        /// <summary>
        /// Deletes recursively, so every file a test wrote is removed along with the directory.
        /// </summary>
        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// With a style given, the paragraph properties are prepended because they must come before
        /// the runs in a paragraph.
        /// </summary>
        private static W.Paragraph Para(string text, string style = null)
        {
            var p = new W.Paragraph(new W.Run(new W.Text(text)));
            if (style != null)
                p.PrependChild(new W.ParagraphProperties(new W.ParagraphStyleId { Val = style }));
            return p;
        }

        /// <summary>
        /// Lists the text of every paragraph in the range, in order. Table cell paragraphs are
        /// included only if the range's Paragraphs collection includes them.
        /// </summary>
        private static List<string> Texts(Range range) => range.Paragraphs.Select(p => p.GetText()).ToList();

        /// <summary>
        /// Opens the file read-only. A validation failure message then lists each error's
        /// description with its XPath, which makes it easy to find.
        /// </summary>
        private static void AssertValid(string path)
        {
            using var doc = WordprocessingDocument.Open(path, false);
            var errors = new OpenXmlValidator(FileFormatVersions.Microsoft365).Validate(doc)
                .Select(e => e.Description + " @ " + e.Path?.XPath).ToList();
            Assert.Empty(errors);
        }

        /// <summary>
        /// Builds a two-section letter. The first section ends with "Yours sincerely,", whose
        /// sectPr holds the default header reference and a portrait page of 12240 by 15840
        /// twentieths of a point. The body's final sectPr starts a landscape second section with no
        /// header reference.
        /// </summary>
        private string MakeLetter()
        {
            var path = Path.Combine(_dir, "letter.docx");
            using var doc = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document);
            var main = doc.AddMainDocumentPart();
            var styles = main.AddNewPart<StyleDefinitionsPart>();
            // Heading1 is based on Normal and adds bold at size 32, which is in half-points and
            // reads as 16 points.
            styles.Styles = new W.Styles(
                new W.Style(new W.StyleName { Val = "Normal" }) { Type = W.StyleValues.Paragraph, StyleId = "Normal", Default = true },
                new W.Style(new W.StyleName { Val = "heading 1" }, new W.BasedOn { Val = "Normal" },
                    new W.StyleRunProperties(new W.Bold(), new W.FontSize { Val = "32" }))
                { Type = W.StyleValues.Paragraph, StyleId = "Heading1" });
            var header = main.AddNewPart<HeaderPart>();
            header.Header = new W.Header(Para("ACME Procurement"));
            // The relationship id is what the section's header reference must carry for the header
            // part to be found.
            var headerId = main.GetIdOfPart(header);
            var firstBreak = Para("Yours sincerely,");
            firstBreak.PrependChild(new W.ParagraphProperties(new W.SectionProperties(
                new W.HeaderReference { Type = W.HeaderFooterValues.Default, Id = headerId },
                new W.PageSize { Width = 12240U, Height = 15840U })));
            // The table sits inside the first section, between the greeting and the paragraph that
            // ends the section.
            main.Document = new W.Document(new W.Body(
                Para("Procurement Letter", "Heading1"),
                Para("Dear Supplier,"),
                new W.Table(new W.TableProperties(), new W.TableGrid(new W.GridColumn { Width = "4000" }),
                    new W.TableRow(new W.TableCell(Para("Item: paper")))),
                firstBreak,
                Para("Appendix", "Heading1"),
                Para("Terms apply."),
                new W.SectionProperties(new W.PageSize { Width = 15840U, Height = 12240U, Orient = W.PageOrientationValues.Landscape })));
            return path;
        }

        [Fact]
        public void Program003_AddsParagraphsAtEndOfFirstSectionAndOfBody_KeepingTheRest()
        {
            var input = MakeLetter();
            var output = Path.Combine(_dir, "letter_Modified.docx");

            var doc = new BrabeVelDocument();
            doc.Load(input);
            // Both sections' texts are taken before editing, so each can be compared with the same
            // list plus one added paragraph.
            var before0 = Texts(doc.Body.Sections.First.GetRange());
            var before1 = Texts(doc.Body.Sections.Last.GetRange());
            // Adds to the end of the first section's range, which is after the paragraph that
            // holds the section break.
            doc.Body.Sections.First.GetRange().Paragraphs.Add("Hello World!");
            // Adds at the end of the body, which must still keep the body's sectPr as its last
            // child.
            doc.Body.AddParagraph("Hello World!");
            doc.Save(output);

            var again = new BrabeVelDocument();
            again.Load(output);
            // Still two sections, so neither addition created or merged a section.
            Assert.Equal(2, again.Body.Sections.Count);
            Assert.Equal(before0.Append("Hello World!"), Texts(again.Body.Sections.First.GetRange()));
            Assert.Equal(before1.Append("Hello World!"), Texts(again.Body.Sections.Last.GetRange()));
            Assert.Equal("Item: paper", again.Body.Tables[0].Rows[0].Cells[0].GetRange().Paragraphs[0].GetText());
            Assert.Equal("Heading1", again.Body.Paragraphs[0].Style.Id);
            Assert.True(again.Body.Paragraphs[0].Style.Font.Bold);
            Assert.Equal(16f, again.Body.Paragraphs[0].Style.Font.Size);
            // The landscape flag comes from the body-level sectPr, which the addition must not
            // have disturbed.
            Assert.True(again.Body.Sections.Last.PageSetup.Landscape);
            // The second section has no header of its own: it shows the first section's.
            Assert.Equal("ACME Procurement", again.Body.Sections.Last.Headers[HeaderFooterType.Primary].Body.Paragraphs[0].GetText());
            // `LinkToPrevious` is true because this section has no header reference of its own.
            Assert.True(again.Body.Sections.Last.Headers[HeaderFooterType.Primary].LinkToPrevious);

            string stylesBefore, headerBefore;
            // The input's styles and header XML are captured here to compare with the output after
            // saving.
            using (var pkg = WordprocessingDocument.Open(input, false))
            {
                stylesBefore = pkg.MainDocumentPart.StyleDefinitionsPart.Styles.OuterXml;
                headerBefore = pkg.MainDocumentPart.HeaderParts.Single().Header.OuterXml;
            }
            using (var pkg = WordprocessingDocument.Open(output, false))
            {
                // Parts the program does not touch are written back as they were read.
                Assert.Equal(stylesBefore, pkg.MainDocumentPart.StyleDefinitionsPart.Styles.OuterXml);
                Assert.Equal(headerBefore, pkg.MainDocumentPart.HeaderParts.Single().Header.OuterXml);
                var body = pkg.MainDocumentPart.Document.Body;
                // The new paragraph took over the section break, with its header reference.
                var breakParagraph = body.Elements<W.Paragraph>().Single(p => p.ParagraphProperties?.SectionProperties != null);
                Assert.Equal("Hello World!", breakParagraph.InnerText);
                // The header reference is followed by its relationship id, so the moved sectPr
                // must still point at the same header part.
                var headerId = breakParagraph.ParagraphProperties.SectionProperties.GetFirstChild<W.HeaderReference>().Id.Value;
                Assert.Equal("ACME Procurement", ((HeaderPart)pkg.MainDocumentPart.GetPartById(headerId)).Header.InnerText);
                // Confirms that the body-level addition went before the closing sectPr rather than
                // after it.
                Assert.IsType<W.SectionProperties>(body.LastChild);
            }
            AssertValid(output);
        }

        /// <summary>
        /// An inline picture, 952500 EMU square, whose image comes from the relationship `relId`.
        /// The `id` value keeps each docPr id distinct.
        /// </summary>
        private static string Picture(int id, string relId) =>
            "<w:drawing xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\">" +
            "<wp:inline xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\">" +
            "<wp:extent cx=\"952500\" cy=\"952500\"/><wp:docPr id=\"" + id + "\" name=\"Picture " + id + "\"/>" +
            "<a:graphic xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\">" +
            "<a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\">" +
            "<pic:pic xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\">" +
            "<pic:nvPicPr><pic:cNvPr id=\"0\" name=\"p.png\"/><pic:cNvPicPr/></pic:nvPicPr>" +
            "<pic:blipFill><a:blip xmlns:r=\"" + RelNs + "\" r:embed=\"" + relId + "\"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill>" +
            "<pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"952500\" cy=\"952500\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></pic:spPr>" +
            "</pic:pic></a:graphicData></a:graphic></wp:inline></w:drawing>";

        /// <summary>
        /// An inline rectangle shape whose fill is an image from the relationship `relId`, so it is
        /// a shape with an image fill rather than a picture.
        /// </summary>
        private static string ImageFilledShape(int id, string relId) =>
            "<w:drawing xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\">" +
            "<wp:inline xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\">" +
            "<wp:extent cx=\"1905000\" cy=\"952500\"/><wp:docPr id=\"" + id + "\" name=\"Shape " + id + "\"/>" +
            "<a:graphic xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\">" +
            "<a:graphicData uri=\"http://schemas.microsoft.com/office/word/2010/wordprocessingShape\">" +
            "<wps:wsp xmlns:wps=\"http://schemas.microsoft.com/office/word/2010/wordprocessingShape\"><wps:cNvSpPr/>" +
            "<wps:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"1905000\" cy=\"952500\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom>" +
            "<a:blipFill><a:blip xmlns:r=\"" + RelNs + "\" r:embed=\"" + relId + "\"/><a:stretch><a:fillRect/></a:stretch></a:blipFill></wps:spPr>" +
            "<wps:bodyPr/></wps:wsp></a:graphicData></a:graphic></wp:inline></w:drawing>";

        /// <summary>
        /// Builds the flyer. Its first paragraph holds six pictures that share one image part, and
        /// its second holds one shape filled from another image part with identical bytes. Two
        /// price paragraphs follow, then filler paragraphs, then a final two-run paragraph.
        /// </summary>
        private string MakeFlyer()
        {
            var path = Path.Combine(_dir, "flyer.docx");
            using var doc = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document);
            var main = doc.AddMainDocumentPart();
            // The explicit relationship ids are the ones the drawing XML refers to.
            var shared = main.AddNewPart<ImagePart>("image/png", "rIdLogo");
            shared.FeedData(new MemoryStream(OldPng));
            var house = main.AddNewPart<ImagePart>("image/png", "rIdHouse");
            house.FeedData(new MemoryStream(OldPng));
            var body = new W.Body();
            var pictures = new W.Paragraph();
            for (int i = 1; i <= 6; i++)
                pictures.AppendChild(new W.Run(new W.Drawing(Picture(i, "rIdLogo"))));
            body.AppendChild(pictures);
            body.AppendChild(new W.Paragraph(new W.Run(new W.Drawing(ImageFilledShape(7, "rIdHouse")))));
            // The price runs over two runs; a price with a comma is only replaced up to the comma.
            body.AppendChild(new W.Paragraph(new W.Run(new W.Text("Listed at $245")), new W.Run(new W.RunProperties(new W.Bold()), new W.Text("000 only"))));
            body.AppendChild(Para("Garage from $1,200 extra."));
            // Fills the body up to 18 paragraphs, so the final paragraph added below has index 18.
            // Each filler's number is the paragraph count when it is added, from 4 to 17.
            while (body.Elements<W.Paragraph>().Count() < 18)
                body.AppendChild(Para("Feature " + body.Elements<W.Paragraph>().Count()));
            // The final paragraph's first run, "Call now! ", is deleted by the test, which leaves
            // "More at ".
            body.AppendChild(new W.Paragraph(new W.Run(new W.Text("Call now! ")), new W.Run(new W.Text("More at "))));
            body.AppendChild(new W.SectionProperties());
            main.Document = new W.Document(body);
            return path;
        }

        [Fact]
        public void Program014_ReplacesPictureFillPriceAndAddsLink()
        {
            var input = MakeFlyer();
            var output = Path.Combine(_dir, "Updated.docx");
            var jpg = Path.Combine(_dir, "NewHouse.jpg");
            File.WriteAllBytes(jpg, NewJpeg);

            var doc = new BrabeVelDocument();
            doc.Load(input);
            var file = new FileStream(jpg, FileMode.Open);
            // The six pictures come first, so index 6 is the image-filled shape.
            var toReplace = doc.Body.Shapes[6];
            ((EmbeddedImageData)toReplace.Fill.ImageFill).SetImage(file, "image/jpg");
            file.Close();
            var findReplaceOptions = new FindReplaceOptions(doc);
            findReplaceOptions.RegularExpressions = true;
            // In regular expression mode, "$245" and "000" match across the run boundary as
            // "$245000", and in "$1,200" only "$1" matches. That makes two replacements.
            Assert.Equal(2, doc.Body.Replace("\\$[0-9]+", "$50000", findReplaceOptions));
            // Index 18 is the final paragraph, given how `MakeFlyer` pads the body.
            var lastParagraph = doc.Body.Paragraphs[18];
            lastParagraph.GetRange().Runs[0].Delete();
            // An external link with an empty anchor and the given display text, added at the end
            // of the remaining run.
            lastParagraph.GetRange().Hyperlinks.Add(new Uri("http://www.example.com"), "", "Click to go to website.");
            doc.Save(output, DocumentType.Document);

            var again = new BrabeVelDocument();
            again.Load(output);
            Assert.Equal(7, again.Body.Shapes.Count);
            var fill = Assert.IsType<EmbeddedImageData>(again.Body.Shapes[6].Fill.ImageFill);
            Assert.Equal(NewJpeg, fill.ImageBytes);
            // The content type was set as "image/jpg" but reads back as "image/jpeg".
            Assert.Equal("image/jpeg", fill.ContentType);
            // The pictures sharing the other image keep it.
            Assert.Equal(OldPng, Assert.IsType<Picture>(again.Body.Shapes[0]).ImageData is EmbeddedImageData e ? e.ImageBytes : null);
            Assert.Equal("Listed at $50000 only", again.Body.Paragraphs[2].GetText());
            // Matching stopped at the comma, so the ",200" after it stays in the text.
            Assert.Equal("Garage from $50000,200 extra.", again.Body.Paragraphs[3].GetText());
            var last = again.Body.Paragraphs[18];
            Assert.Equal("More at Click to go to website.", last.GetText());
            var link = last.GetRange().Hyperlinks.Single();
            Assert.Equal(new Uri("http://www.example.com"), link.Address);
            // An external address leaves `Anchor` null.
            Assert.Null(link.Anchor);
            // The link's run is given the Hyperlink character style.
            Assert.Equal("Hyperlink", link.GetRange().Runs[0].Style.Id);

            using (var pkg = WordprocessingDocument.Open(output, false))
            {
                // The replaced image is gone from the package; the shared one stays.
                Assert.Equal(2, pkg.MainDocumentPart.ImageParts.Count());
                // Saving with `DocumentType.Document` keeps the package a normal document.
                Assert.Equal(WordprocessingDocumentType.Document, pkg.DocumentType);
            }
            AssertValid(output);
        }

        [Fact]
        public void PlainTextReplaceFindAndDelete_TakePatternLiterally()
        {
            var doc = new BrabeVelDocument();
            // A new document with no loaded file already has a body and a first section for these
            // calls to use.
            doc.Body.AddParagraph("a.b a+b a.b");
            var section = doc.Body.Sections.First;
            section.AddParagraph("second");
            // Without regular expressions, '.' matches only itself.
            Assert.Equal(2, doc.Body.Replace("a.b", "x", new FindReplaceOptions(doc)));
            Assert.Equal("x a+b x", doc.Body.Paragraphs[0].GetText());
            var found = doc.Body.Find("A+B", new FindReplaceOptions(doc) { IgnoreCase = true }).Single();
            // After the replacement the text is "x a+b x". The case-insensitive match of "A+B"
            // starts at offset 2.
            Assert.Equal(2, found.Start);
            doc.Body.Paragraphs[0].GetRange().Delete();
            // Deleting the paragraph's range clears its content but keeps the paragraph, so its
            // text becomes empty.
            Assert.Equal(new[] { "", "second" }, Texts(doc.Body));
            doc.Body.Paragraphs[1].GetRange().Bookmarks.Add("here");
            // An internal link to the bookmark "here", with "jump" as its text, placed in the
            // emptied paragraph.
            doc.Body.Paragraphs[0].GetRange().Hyperlinks.Add("here", "jump");
            var ms = new MemoryStream();
            doc.Save(ms);
            ms.Position = 0;
            var again = new BrabeVelDocument();
            again.Load(ms);
            Assert.Equal(new[] { "jump", "second" }, Texts(again.Body));
            Assert.Equal("here", again.Body.Hyperlinks[0].Anchor);
            // The bookmark set on paragraph 1 before saving is still attached to paragraph 1 after
            // reloading.
            Assert.Equal(again.Body.Paragraphs[1], again.Body.Bookmarks["here"].ParentContent);
        }
    
        [Fact]
        public void NewHeaderGetsAPartAndAReferenceOnSave()
        {
            var doc = new BrabeVelDocument();
            doc.Body.AddParagraph("text");
            // The first-page header is reached through the section's collection even though the
            // document has no header yet.
            var header = doc.Body.Sections.First.Headers[HeaderFooterType.FirstPage];
            // Turning off the link to the previous section is what makes the header the section's
            // own, to be written on save.
            header.LinkToPrevious = false;
            header.Body.AddParagraph("Top");
            var path = Path.Combine(_dir, "header.docx");
            doc.Save(path);

            var again = new BrabeVelDocument();
            again.Load(path);
            var read = again.Body.Sections.First.Headers[HeaderFooterType.FirstPage];
            Assert.False(read.LinkToPrevious);
            // Header text stays in the header and does not leak into the body, as the next check
            // confirms.
            Assert.Equal(new[] { "Top" }, Texts(read.Body));
            Assert.Equal(new[] { "text" }, Texts(again.Body));
            AssertValid(path);
        }
    
        [Fact]
        public void GeometryNumbersFollowTheFormatsPresetList()
        {
            // The geometry checks test the enum's numbers: lines and connectors have no text frame.
            Assert.True(GeometryType.Line.IsLineGeometry());
            Assert.False(GeometryType.StraightConnector1.TextFrameSupported());
            Assert.True(GeometryType.CurvedConnector5.IsLineGeometry());
            Assert.False(GeometryType.Rectangle.IsLineGeometry());
            // An ellipse, being a closed shape, supports a text frame.
            Assert.True(GeometryType.Ellipse.TextFrameSupported());
        }
    
        [Fact]
        public void ListsTabStopsAndBordersResolveThroughStyles()
        {
            var path = Path.Combine(_dir, "lists.docx");
            using (var pkg = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
            {
                var main = pkg.AddMainDocumentPart();
                // Instance 3 uses abstract definition 7 and overrides level 0 to start at 5. Level
                // 1 keeps its own start of 1.
                main.AddNewPart<NumberingDefinitionsPart>().Numbering = new W.Numbering(
                    new W.AbstractNum(
                        new W.Level(new W.StartNumberingValue { Val = 1 }, new W.NumberingFormat { Val = W.NumberFormatValues.Decimal }, new W.LevelText { Val = "%1." }) { LevelIndex = 0 },
                        new W.Level(new W.StartNumberingValue { Val = 1 }, new W.NumberingFormat { Val = W.NumberFormatValues.LowerLetter }, new W.LevelText { Val = "%2)" }) { LevelIndex = 1 })
                    { AbstractNumberId = 7 },
                    new W.NumberingInstance(new W.AbstractNumId { Val = 7 },
                        new W.LevelOverride(new W.StartOverrideNumberingValue { Val = 5 }) { LevelIndex = 0 }) { NumberID = 3 });
                // The ListPara style supplies the numbering instance without a level, which means
                // level 0, plus a left stop at 720 and a centre stop at 1440 twentieths of a
                // point. The Grid table style sets a single top border of size 8.
                main.AddNewPart<StyleDefinitionsPart>().Styles = new W.Styles(
                    new W.Style(new W.StyleName { Val = "List Para" },
                        new W.StyleParagraphProperties(new W.NumberingProperties(new W.NumberingId { Val = 3 }),
                            new W.Tabs(new W.TabStop { Val = W.TabStopValues.Left, Position = 720 }, new W.TabStop { Val = W.TabStopValues.Center, Position = 1440 })))
                    { Type = W.StyleValues.Paragraph, StyleId = "ListPara" },
                    new W.Style(new W.StyleName { Val = "Grid" }, new W.StyleTableProperties(new W.TableBorders(
                        new W.TopBorder { Val = W.BorderValues.Single, Size = 8U })))
                    { Type = W.StyleValues.Table, StyleId = "Grid" });
                var inList = Para("by style", "ListPara");
                var second = Para("direct");
                second.PrependChild(new W.ParagraphProperties(new W.NumberingProperties(new W.NumberingLevelReference { Val = 1 }, new W.NumberingId { Val = 3 })));
                // The cleared stop removes the style's stop at 720. The centre stop at 1440
                // survives, which is 72 points.
                inList.ParagraphProperties.Tabs = new W.Tabs(new W.TabStop { Val = W.TabStopValues.Clear, Position = 720 },
                    new W.TabStop { Val = W.TabStopValues.Right, Position = 2880, Leader = W.TabStopLeaderCharValues.Dot });
                var outOfList = Para("taken out", "ListPara");
                // numId 0 on the paragraph overrides the numbering that its style supplies.
                outOfList.ParagraphProperties.NumberingProperties = new W.NumberingProperties(new W.NumberingId { Val = 0 });
                // The cell sets only a double left border, and the table style Grid supplies the
                // top border.
                var table = new W.Table(new W.TableProperties(new W.TableStyle { Val = "Grid" }),
                    new W.TableGrid(new W.GridColumn { Width = "2000" }),
                    new W.TableRow(new W.TableCell(new W.TableCellProperties(new W.TableCellBorders(
                        new W.LeftBorder { Val = W.BorderValues.Double, Size = 4U })), Para("cell"))));
                main.Document = new W.Document(new W.Body(inList, second, outOfList, table));
            }
            var doc = new BrabeVelDocument();
            doc.Load(path);
            var byStyle = doc.Body.Paragraphs[0].ListFormat;
            Assert.Equal(3, byStyle.Template.Id);
            // The start value of 5 comes from the instance's override, not from the abstract
            // level.
            Assert.Equal(5, byStyle.Level.StartAt);
            Assert.Equal("%1.", byStyle.Level.NumberFormat);
            var direct = doc.Body.Paragraphs[1].ListFormat;
            Assert.Equal(1, direct.LevelNumber);
            Assert.Equal(NumberStyle.LowerLetter, direct.Level.NumberStyle);
            // The override applies only to level 0, so level 1 still starts at 1.
            Assert.Equal(1, direct.Level.StartAt);
            Assert.Null(doc.Body.Paragraphs[2].ListFormat.Template);
            // The paragraph clears the style's stop at 0.5 in and adds one at 2 in.
            var tabs = doc.Body.Paragraphs[0].Format.TabStops.Select(t => (t.Position, t.Alignment, t.Leader));
            Assert.Equal(new[] { (72f, TabStopAlignment.Center, TabStopLeader.None), (144f, TabStopAlignment.Right, TabStopLeader.Dot) }, tabs);
            // A cell's own border wins; the sides it leaves unset come from the table's style.
            var borders = doc.Body.Cells[0].Format.Borders;
            Assert.Equal(LineStyle.Double, borders.Left.LineStyle);
            // The style's border size 8 is in eighths of a point, which is a width of 1 point.
            Assert.Equal((LineStyle.Single, 1f), (borders.Top.LineStyle, borders.Top.LineWidth));
            // Neither the cell nor the table style sets a bottom border, so it reads as unset.
            Assert.False(borders.Bottom.IsSet);
        }
    }
}
