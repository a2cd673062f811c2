/*
 * Checks that a form XObject's Layer and TransparencyGroupInfo are read from its own dictionary
 * each time they are asked for. Setting OC or Group after the form is created therefore changes
 * what they return.
 */
using System.Drawing;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Layers;
using GrapeCity.Documents.Pdf.Spec;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Graphics
{
    public class FormXObjectGroupTests
    {
        [Fact]
        public void LayerAndTransparencyGroupComeFromTheFormDictionary()
        {
            var form = new FormXObject(null, new RectangleF(0, 0, 10, 10));
            var dict = (IPdfDict)form.PdfObject;
            Assert.Null(form.Layer);
            Assert.Null(form.TransparencyGroupInfo);

            // The Type of the OC dictionary picks the class: OCMD gives a membership dictionary
            // and OCG a group.
            dict.Set(PdfName.GetOrCreate("OC"), new PdfDict(PdfName.Std.Type, PdfName.Std.OCMD));
            Assert.IsType<OptionalContentMembership>(form.Layer);
            dict.Set(PdfName.GetOrCreate("OC"), new PdfDict(PdfName.Std.Type, PdfName.Std.OCG));
            Assert.IsType<OptionalContentGroup>(form.Layer);

            // Only a group of subtype Transparency counts; I and K default to false.
            dict.Set(PdfName.Std.Group, new PdfDict(PdfName.Std.S, PdfName.GetOrCreate("Other"), PdfName.Std.I, PdfBool.True));
            Assert.Null(form.TransparencyGroupInfo);
            dict.Set(PdfName.Std.Group, new PdfDict(PdfName.Std.S, PdfName.GetOrCreate("Transparency"), PdfName.Std.I, PdfBool.True));
            var info = form.TransparencyGroupInfo;
            Assert.True(info.Isolated);
            Assert.False(info.Knockout);
        }
    }
}
