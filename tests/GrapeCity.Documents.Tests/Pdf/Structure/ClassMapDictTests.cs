/*
 * Checks that ClassMapDict reads a class map whose entries are either one attribute dictionary or
 * an array of them. It presents each entry as a list of attribute objects keyed by class name, and
 * the lists it returns replace the entries in the underlying dictionary.
 */
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Structure;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Structure
{
    public class ClassMapDictTests
    {
        [Fact]
        public void ClassesHoldOneAttributeObjectOrAnArray()
        {
            var layout = new PdfDict(PdfName.GetOrCreate("O"), PdfName.GetOrCreate("Layout"));
            var dict = new PdfDict(
                PdfName.GetOrCreate("One"), layout,
                PdfName.GetOrCreate("Two"), new PdfArray(new PdfDict(), new PdfDict()));
            var map = ClassMapDict.Load(null, dict);

            Assert.Equal(2, map.Count);
            Assert.Single(map["One"]);
            Assert.Same(layout, map["One"][0].PdfObject);
            Assert.Equal(2, map["Two"].Count);
            // The collection takes the entry's place: what is added to it is in the dictionary.
            map["One"].Add(new Attr());
            // After the Add, the entry holds the layout dictionary and the new Attr, a count of 2.
            Assert.Equal(2, Assert.IsType<AttrCollection>(dict.Dict[PdfName.GetOrCreate("One")]).Count);
            Assert.False(map.ContainsKey("Three"));
        }
    }
}
