/*
 * Checks how a page returns its content through GetStream. With no Contents entry it returns null.
 * With an array of streams it returns one stream whose parts are joined by a line break. With a
 * single stream it returns that text unchanged.
 */
using System.IO;
using System.Text;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Document
{
    public class PageContentTests
    {
        static StreamPdfObject Stream(string text)
        {
            var s = new StreamPdfObject();
            s.SetData(new MemoryStream(Encoding.ASCII.GetBytes(text)));
            return s;
        }

        [Fact]
        public void ContentStreamsOfAPageAreJoinedWithALineBreak()
        {
            var dict = new PdfDict(PdfName.Std.Type, PdfName.Std.Page);
            var page = Page.CreateLoaded(null, dict);
            Assert.Null(page.GetStream());

            // Contents is replaced on the dictionary after the page was made, and the next
            // GetStream call sees the new value.
            dict.Set(PdfName.Std.Contents, new PdfArray(Stream("0 0 m"), Stream("10 10 l S")));
            using (var reader = new StreamReader(page.GetStream()))
                Assert.Equal("0 0 m\n10 10 l S", reader.ReadToEnd());

            dict.Set(PdfName.Std.Contents, Stream("BT ET"));
            using (var reader = new StreamReader(page.GetStream()))
                Assert.Equal("BT ET", reader.ReadToEnd());
        }
    }
}
