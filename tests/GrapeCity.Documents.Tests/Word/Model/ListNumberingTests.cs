/*
 * Checks list numbering. A two-level decimal/lower-roman list is built in memory and reloaded.
 * `ListNumberFormatter` then produces each list paragraph's label in document order. A theory also
 * checks single number styles through `StyleFormatters`. `Level` builds one level that starts at
 * 1, and `Item` builds a paragraph that points at numbering instance 1 and a given level.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using GrapeCity.Documents.Fields;
using GrapeCity.Documents.Word;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GrapeCity.Documents.Tests.Word.Model
{
    public class ListNumberingTests
    {
        /// <summary>
        /// Each level starts at 1. Its level text uses %n for the counter of level n, as shaped by
        /// that level's format.
        /// </summary>
        private static W.Level Level(int index, W.NumberFormatValues format, string text) =>
            new W.Level(new W.StartNumberingValue { Val = 1 }, new W.NumberingFormat { Val = format }, new W.LevelText { Val = text })
            { LevelIndex = index };

        /// <summary>
        /// Every item refers to numbering instance 1, which the test maps to abstract definition 0.
        /// </summary>
        private static W.Paragraph Item(string text, int level) =>
            new W.Paragraph(new W.ParagraphProperties(new W.NumberingProperties(
                new W.NumberingLevelReference { Val = level }, new W.NumberingId { Val = 1 })), new W.Run(new W.Text(text)));

        // List labels in document order: counters go up per level, deeper levels restart under a
        // new parent, and each level's number style and %n text are applied.
        [Fact]
        public void ListParagraphsGetTheirLabelsInDocumentOrder()
        {
            var stream = new MemoryStream();
            using (var doc = WordprocessingDocument.Create(stream, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                var main = doc.AddMainDocumentPart();
                var numbering = main.AddNewPart<NumberingDefinitionsPart>();
                // Level 0 is decimal "%1." and level 1 is lower roman "%1.%2)", so a nested label
                // repeats its parent's number.
                numbering.Numbering = new W.Numbering(
                    new W.AbstractNum(Level(0, W.NumberFormatValues.Decimal, "%1."), Level(1, W.NumberFormatValues.LowerRoman, "%1.%2)")) { AbstractNumberId = 0 },
                    new W.NumberingInstance(new W.AbstractNumId { Val = 0 }) { NumberID = 1 });
                main.Document = new W.Document(new W.Body(
                    Item("a", 0), Item("b", 0), Item("b1", 1), Item("b2", 1), Item("c", 0), Item("c1", 1),
                    new W.Paragraph(new W.Run(new W.Text("plain")))));
            }
            stream.Position = 0;
            var word = new BrabeVelDocument();
            word.Load(stream);

            var formatter = new ListNumberFormatter(CultureInfo.InvariantCulture);
            // Filtering on `Template` drops the "plain" paragraph, which has no numbering. The
            // same formatter instance is used for every paragraph, in order, and the counts come
            // from that order.
            var labels = word.Body.Paragraphs.Where(p => p.ListFormat.Template != null).Select(p => formatter.GetNumberText(p)).ToList();

            // "b1" and "b2" count up as i and ii under parent 2. "c1" starts again at i under
            // parent 3.
            Assert.Equal(new[] { "1.", "2.", "2.i)", "2.ii)", "3.", "3.i)" }, labels);
        }

        [Theory]
        [InlineData(NumberStyle.UpperRoman, "14", "XIV")]
        [InlineData(NumberStyle.LowerLetter, "28", "bb")]
        [InlineData(NumberStyle.OrdinalText, "21", "twenty-first")]
        [InlineData(NumberStyle.Chicago, "6", "\u2020\u2020")]
        public void NumberStylesFormatCounters(NumberStyle style, string value, string expected)
        {
            // `FormatHandler` returns a function of the counter text and a culture. For example,
            // 28 in lower letters gives "bb" because letters double after z.
            Assert.Equal(expected, StyleFormatters.FormatHandler(style)(value, CultureInfo.InvariantCulture));
        }
    }
}
