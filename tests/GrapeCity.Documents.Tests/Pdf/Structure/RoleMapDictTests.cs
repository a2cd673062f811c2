/*
 * Checks that RoleMapDict exposes a role map as an IDictionary of strings that reads and writes
 * straight through to the PDF dictionary it was loaded from.
 */
using System.Collections.Generic;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Structure;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Structure
{
    public class RoleMapDictTests
    {
        [Fact]
        public void RoleMapReadsAndWritesNameEntries()
        {
            var dict = new PdfDict(PdfName.GetOrCreate("Heading"), PdfName.GetOrCreate("H1"),
                PdfName.GetOrCreate("Bad"), new PdfNumber(3));
            IDictionary<string, string> map = RoleMapDict.Load(null, dict);

            // Only entries whose value is a name are roles.
            Assert.Single(map);
            Assert.Equal("H1", map["Heading"]);
            Assert.False(map.ContainsKey("Bad"));
            // An entry that is not a role behaves as absent, so the indexer throws as a standard
            // dictionary does.
            Assert.Throws<KeyNotFoundException>(() => map["Bad"]);

            map["Para"] = "P";
            Assert.Same(PdfName.GetOrCreate("P"), dict.Dict[PdfName.GetOrCreate("Para")]);
            // Add keeps dictionary semantics: a key that is already present throws instead of
            // being overwritten.
            Assert.Throws<System.ArgumentException>(() => map.Add("Para", "Span"));
            Assert.True(map.Remove("Heading"));
            Assert.False(dict.Dict.ContainsKey(PdfName.GetOrCreate("Heading")));
        }
    }
}
