using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using GrapeCity.Documents.Word;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GrapeCity.Documents.Tests.Word.Model
{
    /// <summary>
    /// What the layout (job 004) reads of the Word model: fields and marks in paragraphs, shading,
    /// underlines, line spacing rules, page borders and embedded fonts.
    /// </summary>
    public class LayoutModelTests
    {
        /// <summary>
        /// The callback must set `Document` on the part it receives. Otherwise the saved package
        /// has no main document for `Load` to read.
        /// </summary>
        private static BrabeVelDocument Load(Action<MainDocumentPart> build)
        {
            // The package is disposed, and so written, before the stream is rewound and reloaded.
            var stream = new MemoryStream();
            using (var doc = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document))
                build(doc.AddMainDocumentPart());
            stream.Position = 0;
            var word = new BrabeVelDocument();
            word.Load(stream);
            return word;
        }

        /// <summary>
        /// Wraps one fldChar of the given kind in its own run, as Word stores it.
        /// </summary>
        private static W.Run Char(W.FieldCharValues type) => new W.Run(new W.FieldChar { FieldCharType = type });

        /// <summary>
        /// Preserve is set so the leading and trailing spaces of the instruction survive the write,
        /// because the asserted codes include them.
        /// </summary>
        private static W.Run Code(string code) => new W.Run(new W.FieldCode(code) { Space = SpaceProcessingModeValues.Preserve });

        // A complex field's characters find their field across runs, nested fields included; the
        // code is the field's own; simple fields and bookmark marks are content of the paragraph.
        [Fact]
        public void FieldsAndMarksAreParagraphContent()
        {
            // The IF field's code is split by a complete nested PAGE field. The run sequence is
            // Begin(IF), " IF ", Begin(PAGE), " PAGE ", Separate, result "1", End(PAGE), then " =
            // 1 \"one\" ", Separate, result "one", End(IF). The bookmark marks and the simple
            // field sit directly in the paragraph.
            var word = Load(main => main.Document = new W.Document(new W.Body(new W.Paragraph(
                new W.BookmarkStart { Id = "0", Name = "here" },
                Char(W.FieldCharValues.Begin), Code(" IF "), Char(W.FieldCharValues.Begin), Code(" PAGE "), Char(W.FieldCharValues.Separate),
                new W.Run(new W.Text("1")), Char(W.FieldCharValues.End), Code(" = 1 \"one\" "), Char(W.FieldCharValues.Separate),
                new W.Run(new W.Text("one")), Char(W.FieldCharValues.End),
                new W.BookmarkEnd { Id = "0" },
                new W.SimpleField(new W.Run(new W.Text("3"))) { Instruction = " NUMPAGES " }))));

            var paragraph = word.Body.Paragraphs.First;
            var chars = paragraph.Children.OfType<Run>().SelectMany(r => r.Children).OfType<FieldChar>().ToList();
            // Six field characters are expected: three from each complex field, and none from the
            // simple field.
            Assert.Equal(6, chars.Count);
            Assert.Equal(new[] { FieldCharType.Begin, FieldCharType.Begin, FieldCharType.Separator, FieldCharType.End, FieldCharType.Separator, FieldCharType.End },
                chars.Select(c => c.Type));
            // chars[5] ends the outer field. Its code joins only its own instruction runs, " IF "
            // and " = 1 \"one\" ", and skips the nested PAGE code, which leaves two spaces after
            // IF.
            Assert.Equal(" IF  = 1 \"one\" ", chars[5].Field.Code);
            // chars[3] is the End of the nested field, so its code is only " PAGE ".
            Assert.Equal(" PAGE ", chars[3].Field.Code);
            // chars[0] and chars[4] are the outer Begin and Separate, which belong to one field.
            Assert.Equal(chars[0].Field, chars[4].Field);

            var marks = paragraph.Children.ToList();
            // Start and end marks are separate children, and each resolves through `Owner` to the
            // same named bookmark.
            Assert.Equal("here", marks.OfType<BookmarkStart>().Single().Owner.Name);
            Assert.Equal("here", marks.OfType<BookmarkEnd>().Single().Owner.Name);
            var field = marks.OfType<SimpleField>().Single();
            Assert.Equal(" NUMPAGES ", field.Code);
            // The simple field keeps both its instruction and its cached result run, "3".
            Assert.Equal("3", field.Children.OfType<Run>().Single().Text);
        }

        // A section's children are its paragraphs and tables, section by section.
        [Fact]
        public void SectionChildrenAreItsContent()
        {
            // The second paragraph carries a sectPr in its properties, so the first section ends
            // with it. The table forms the last section, which the body's closing sectPr ends.
            var word = Load(main => main.Document = new W.Document(new W.Body(
                new W.Paragraph(new W.Run(new W.Text("a"))),
                new W.Paragraph(new W.ParagraphProperties(new W.SectionProperties()), new W.Run(new W.Text("b"))),
                new W.Table(new W.TableRow(new W.TableCell(new W.Paragraph()))),
                new W.SectionProperties())));

            var sections = word.Body.Sections;
            // The first section holds paragraphs "a" and "b", including the one that carries the
            // break.
            Assert.Equal(new[] { typeof(Paragraph), typeof(Paragraph) }, sections.First.Children.Select(c => c.GetType()));
            // The last section's only child is the table. The trailing body sectPr does not appear
            // as content.
            Assert.Equal(new[] { typeof(Table) }, sections.Last.Children.Select(c => c.GetType()));
        }

        // Formatting the layout reads from the format's values.
        [Fact]
        public void ShadingUnderlineSpacingAndPageBordersAreRead()
        {
            var word = Load(main =>
            {
                // The settings element `BordersDoNotSurroundFooter` is what makes
                // `SurroundsFooter` false later on; `SurroundsHeader` has no such element and
                // stays true.
                main.AddNewPart<DocumentSettingsPart>().Settings = new W.Settings(new W.BordersDoNotSurroundFooter());
                main.Document = new W.Document(new W.Body(
                    new W.Paragraph(
                        new W.ParagraphProperties(new W.SpacingBetweenLines { Line = "300", LineRule = W.LineSpacingRuleValues.Exact },
                            new W.Shading { Val = W.ShadingPatternValues.Percent25, Fill = "FFFF00", Color = "auto" }),
                        new W.Run(new W.RunProperties(new W.Underline { Val = W.UnderlineValues.DotDash }), new W.Text("x"))),
                    new W.SectionProperties(new W.PageBorders(new W.TopBorder { Val = W.BorderValues.Double, Size = 8 })
                    { OffsetFrom = W.PageBorderOffsetValues.Page, Display = W.PageBorderDisplayValues.NotFirstPage })));
            });

            var paragraph = word.Body.Paragraphs.First;
            // `Line="300"` is in twentieths of a point, so an exact spacing of 300 reads as 15
            // points.
            Assert.Equal(LineSpacingRule.Exactly, paragraph.Format.Spacing.LineSpacingRule);
            Assert.Equal(15f, paragraph.Format.Spacing.LineSpacing);
            Assert.Equal(TexturePattern.Percent25, paragraph.Format.Shading.Texture);
            // The shading `Fill` value becomes the background pattern colour.
            Assert.Equal(System.Drawing.Color.FromArgb(255, 255, 0).ToArgb(), paragraph.Format.Shading.BackgroundPatternColor.RGB.ToArgb());
            // The shading `Color` value "auto" becomes an automatic foreground pattern colour.
            Assert.True(paragraph.Format.Shading.ForegroundPatternColor.IsAuto);
            Assert.Equal(Underline.DotDash, paragraph.GetRange().Runs.First.Font.Underline);

            var borders = word.Body.Sections.First.PageSetup.Borders;
            // `NotFirstPage` maps to `OtherPages`, and an offset from `Page` maps to `PageEdge`.
            Assert.Equal(PageBorderAppliesTo.OtherPages, borders.AppliesTo);
            Assert.Equal(PageBorderOffsetFrom.PageEdge, borders.OffsetFrom);
            Assert.True(borders.Top.IsSet);
            // Only the top border was written, so the left border reads as unset rather than as a
            // default line.
            Assert.False(borders.Left.IsSet);
            Assert.True(borders.SurroundsHeader);
            Assert.False(borders.SurroundsFooter);
        }

        // An embedded font part is read back as the font file: the format's key is XORed out of
        // its first 32 bytes.
        [Fact]
        public void EmbeddedFontsAreReadWithTheirKey()
        {
            var font = Enumerable.Range(0, 40).Select(i => (byte)i).ToArray();
            const string key = "{00112233-4455-6677-8899-AABBCCDDEEFF}";
            // Removing the braces and dashes leaves 32 hex digits, which are 16 key bytes.
            var hex = key.Replace("{", "").Replace("}", "").Replace("-", "");
            var stored = (byte[])font.Clone();
            for (int i = 0; i < 32; i++)
                stored[i] ^= Convert.ToByte(hex.Substring(30 - 2 * (i % 16), 2), 16);

            var word = Load(main =>
            {
                var table = main.AddNewPart<FontTablePart>();
                var part = table.AddFontPart(FontPartType.FontOdttf);
                part.FeedData(new MemoryStream(stored));
                // The embed element links the font part by relationship id and carries the key.
                // Being an EmbedBold element, it sets which variant the font is read as.
                table.Fonts = new W.Fonts(new W.Font(new W.EmbedBoldFont { Id = table.GetIdOfPart(part), FontKey = key }) { Name = "Demo" });
                main.Document = new W.Document(new W.Body(new W.Paragraph()));
            });

            var embedded = word.Fonts.Single(f => f.Name == "Demo").Embedded;
            // Only the bold variant was embedded, so it is the only key in the dictionary.
            Assert.Equal(new[] { EmbeddedFontType.Bold }, embedded.Keys);
            Assert.Equal(font, embedded[EmbeddedFontType.Bold].FontData);
        }
    }
}
