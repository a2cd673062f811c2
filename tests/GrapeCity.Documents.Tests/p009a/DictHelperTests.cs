using System.Drawing;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;
using Xunit;

namespace GrapeCity.Documents.Tests.p009a
{
    public class DictHelperTests
    {
        /// <summary>
        /// Rectangles read normalized from any two corners and write as lower-left, upper-right;
        /// entries with defaults are left out when they hold the default.
        /// </summary>
        [Fact]
        public void RectanglesEnumsAndDefaults()
        {
            var dict = new PdfDict();
            dict.Set(PdfName.Std.MediaBox, new PdfArray(612f, 792f, 0f, 0f));
            Assert.Equal(new RectangleF(0, 0, 612, 792), dict.GetRect(PdfName.Std.MediaBox));
            dict.SetRect(PdfName.Std.CropBox, new RectangleF(10, 20, 100, 200));
            Assert.Equal(new float[] { 10, 20, 110, 220 }, dict.GetFloatArray(PdfName.Std.CropBox));
            Assert.Null(dict.GetRect(PdfName.GetOrCreate("ArtBox")));
            Assert.Null(dict.GetInt(PdfName.Std.Rotate));

            dict.SetEnum(PdfName.Std.PageMode, PageMode.UseOutlines, PageMode.UseNone);
            Assert.Equal(PageMode.UseOutlines, dict.GetEnum(PdfName.Std.PageMode, PageMode.UseNone));
            dict.SetEnum(PdfName.Std.PageMode, PageMode.UseNone, PageMode.UseNone);
            Assert.False(dict.ContainsKey(PdfName.Std.PageMode));
            dict.SetString(PdfName.Std.Lang, "en", null);
            Assert.Equal("en", dict.GetString(PdfName.Std.Lang));
            dict.SetString(PdfName.Std.Lang, null, null);
            Assert.False(dict.ContainsKey(PdfName.Std.Lang));
        }
    }
}
