/*
 * Checks that FontDescriptor turns dictionary entries into stretch, weight and metrics. It also
 * checks that setting FontProgram stores the program under the key its kind calls for.
 */
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Text;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Fonts
{
    public class FontDescriptorTests
    {
        [Fact]
        public void EntriesMapToStylesAndProgramsToTheirKeys()
        {
            var dict = new PdfDict();
            dict.Set(PdfName.GetOrCreate("FontStretch"), PdfName.GetOrCreate("Condensed"));
            dict.Set(PdfName.GetOrCreate("FontWeight"), new PdfNumber(650));
            dict.Set(PdfName.GetOrCreate("Ascent"), new PdfNumber(891));
            dict.Set(PdfName.GetOrCreate("Descent"), new PdfNumber(-216));
            var fd = new FontDescriptor(dict);
            Assert.Equal(FontStretch.Condensed, fd.FontStretch);
            // Weights between the hundreds round to the nearest hundred.
            Assert.Equal(FontWeight.Bold, fd.FontWeight);
            fd.GetMetrics(out float ascent, out float descent, out float capHeight);
            // Metrics are in thousandths: 891 becomes 0.891 and -216 becomes -0.216. With no
            // CapHeight entry, the cap height equals the ascent.
            Assert.Equal((0.891f, -0.216f, 0.891f), (ascent, descent, capHeight));
            Assert.False(fd.HasFontProgram);

            // A CFF program (with a Subtype) goes to FontFile3, a TrueType one to FontFile2.
            var cff = new PdfDict();
            cff.Set(PdfName.Std.Subtype, PdfName.GetOrCreate("Type1C"));
            fd.FontProgram = new GrapeCity.Documents.Fonts.ContentStreamSet(cff);
            Assert.True(dict.ContainsKey(PdfName.GetOrCreate("FontFile3")));
            fd.FontProgram = new GrapeCity.Documents.Fonts.ContentStreamSet(new PdfDict());
            // Assigning a program without a Subtype removes FontFile3 and writes FontFile2.
            Assert.False(dict.ContainsKey(PdfName.GetOrCreate("FontFile3")));
            Assert.True(dict.ContainsKey(PdfName.GetOrCreate("FontFile2")));
        }
    }
}
