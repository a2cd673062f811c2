using System.Xml.Linq;
using GrapeCity.Documents.Pdf;
using Xunit;

namespace GrapeCity.Documents.Tests.Programs
{
    /// <summary>Programs 010, 013 and 005 run from their Main on the inputs in their folders.</summary>
    [Collection("programs")]
    public class PdfProgramTests : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("jobs").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void HelloWorld_WritesOnePageWithTheTextAnInchFromTheTopLeft()
        {
            ProgramRunner.Run("HelloWorld", "010_part", _dir);

            var doc = new EldeRaDocument();
            using var fs = File.OpenRead(Path.Combine(_dir, "HelloWorld.pdf"));
            doc.Load(fs);
            var page = Assert.Single(doc.Pages);
            // With no licence key the trial notice stands on the page too, in Helvetica.
            var lines = page.GetText().Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            Assert.Equal(new[] { "Hello World", "Unlicensed copy: created for evaluation only." }, lines.OrderBy(l => l));
            Assert.Equal(new[] { "Helvetica", "Times-Roman" }, doc.GetFonts().Select(f => f.BaseFont).OrderBy(n => n));
            Assert.All(doc.GetFonts(), f => Assert.False(f.IsEmbedded));
            // The first letter's box starts one inch from the left, its top about an inch down.
            var map = page.GetTextMap(72f, 72f);
            var hit = map.HitTest(73f, 78f);
            Assert.True(hit.IsInside);
            Assert.Equal(0, hit.Pos.CharIndex);
            Assert.False(map.HitTest(73f, 70f).IsInside);
        }

        [Fact]
        public void ExtractText_AnswersEachOptionUntilZero()
        {
            var output = ProgramRunner.Run("ExtractText", "013_part", _dir, "1\n2\n3\n4\n7\n0\n", "Consulting_Agreement.pdf");

            Assert.Contains("PDF Text: \n \nConsulting Agreement\nThis Consulting Agreement is made on 1 February 2026", output.Replace("\r\n", "\n"));
            Assert.Contains("PDF Page Text: \nConsulting Agreement", output.Replace("\r\n", "\n"));
            // The bold heading between two gaps is a paragraph of its own.
            Assert.Contains("(the \"Consultant\").\n1. Services\nA will agreed provide", output.Replace("\r\n", "\n"));
            var bounds = output.Substring(output.IndexOf("Text extracted from specific bounds:", StringComparison.Ordinal));
            // From the hit at (7.1 in, 2 in), in "Delaware" at the end of the second line, on to the one at (3.1 in, 4 in).
            bounds = bounds.Substring(0, bounds.IndexOf("Choose an option:", StringComparison.Ordinal));
            Assert.StartsWith("aware corporation", bounds.Substring(bounds.IndexOf(':') + 1).Trim());
            Assert.Contains("1. Services", bounds);
            Assert.Contains("Total of 2 fonts found in PDF file:", output);
            Assert.Contains("1. BaseFont: BAAAAA+LiberationSans-Bold; IsEmbedded: True.", output);
            Assert.Contains("2. BaseFont: CAAAAA+LiberationSerif; IsEmbedded: True.", output);
            Assert.Contains("Invalid option. Please choose a valid option.", output);
            Assert.EndsWith("Exiting application. Goodbye!", output.TrimEnd());
        }

        [Fact]
        public void ConvertFormDataToXml_WritesEachFieldsValue()
        {
            ProgramRunner.Run("Convertpdfformdatatoxml", "005_Convertpdfformdatatoxml", _dir, "", "FillForms_5.pdf");

            var fields = XDocument.Load(Path.Combine(_dir, "sampleFormData.xml")).Root.Elements()
                .Select(e => (e.Name.LocalName, e.Value)).ToList();
            Assert.Equal(new[]
            {
                ("FullName", "Jane Smith"), ("Email", ""), ("Phone", "555-0199"), ("Newsletter", "Yes"),
                ("AcceptTerms", "Off"), ("ContactBy", "Phone"), ("Country", "Canada"), ("Interests", ""),
            }, fields);
        }
    }
}
