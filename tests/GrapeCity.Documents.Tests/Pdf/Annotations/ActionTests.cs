/*
 * Checks that an action dictionary is wrapped according to its S name, with URI giving a URI
 * action and an unhandled type an unknown one, and that a newly made action writes its Type and S
 * entries.
 */
using System.Text;
using GrapeCity.Documents.Pdf.Actions;
using GrapeCity.Documents.Pdf.Spec;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Annotations
{
    public class ActionTests
    {
        [Fact]
        public void ActionsAreMadeByTheirType()
        {
            var uri = new PdfDict();
            uri.Set(PdfName.Std.S, PdfName.GetOrCreate("URI"));
            uri.Set(PdfName.GetOrCreate("URI"), new PdfString(Encoding.ASCII.GetBytes("http://www.example.com")));
            // No document is passed; the URI is read from the dictionary's byte string.
            var a = Assert.IsType<ActionURI>(ActionBase.FromPdfDict(null, uri));
            Assert.Equal("http://www.example.com", a.URI);

            var other = new PdfDict();
            other.Set(PdfName.Std.S, PdfName.GetOrCreate("Launch"));
            // Launch is not handled, so it gets the unknown wrapper rather than a failure.
            Assert.IsType<ActionUnknown>(ActionBase.FromPdfDict(null, other));

            // A new action is a dictionary of Type Action that can be used as one.
            var created = new ActionURI("http://a.b");
            var dict = (IPdfDict)created;
            Assert.Equal("Action", dict.GetName(PdfName.Std.Type).Value);
            Assert.Equal("URI", dict.GetName(PdfName.Std.S).Value);
        }
    }
}
