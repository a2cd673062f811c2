/*
 * Checks AttrRevisionCollection and AttrClsRevisionCollection, which read the A and C entries of a
 * structure element, where each attribute object or class name may be followed by a revision
 * number. Both track whether they were edited, and both choose the shortest PDF form when written
 * back.
 */
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Structure;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Structure
{
    public class StructureAttributesTests
    {
        [Fact]
        public void AttributesWithRevisionsReadAndWriteBack()
        {
            var a1 = new PdfDict();
            var a2 = new PdfDict();
            var elem = new PdfDict();
            // The first attribute object carries revision 2, the second none.
            elem.Set(PdfName.Std.A, new PdfArray(a1, new PdfNumber(2), a2));
            elem.Set(PdfName.Std.C, PdfName.GetOrCreate("Red"));
            var se = new StructElement("P");
            var read = AttrRevisionCollection.FromDict(null, elem, PdfName.Std.A);
            Assert.Equal(2, read.Count);
            Assert.Equal(2, read[0].Revision);
            // An object with no number after it gets revision 0.
            Assert.Equal(0, read[1].Revision);
            Assert.False(read.Changed);
            var written = (IPdfArray)read.ToPdfObject();
            // Written back unchanged, the array keeps its three items: a1, 2, a2.
            Assert.Equal(3, written.Count());

            var classes = AttrClsRevisionCollection.FromDict(null, elem, PdfName.Std.C);
            Assert.Equal("Red", classes[0].AttrClsName);
            // One class without a revision is written as the bare name.
            Assert.Equal("Red", ((IPdfName)classes.ToPdfObject()).AsString());
            classes[0].Revision = 1;
            Assert.True(classes.Changed);
            // With revision 1 the class is written as the two-item array of the name and the
            // number.
            Assert.Equal(2, ((IPdfArray)classes.ToPdfObject()).Count());
            // FromDict gives null when the entry is absent.
            Assert.Null(AttrRevisionCollection.FromDict(null, new PdfDict(), PdfName.Std.A));
            Assert.Equal("P", se.Type);
        }
    }
}
