/*
 * Checks that ImageDataUris names an image kind from the leading bytes and builds base64 data
 * URIs. Bytes it does not recognise give an empty kind and no URI.
 */
using GrapeCity.Documents.Excel;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Json
{
    // The JSON and HTML writers put pictures in as data URIs; the kind comes from the bytes.
    public class ImageDataUrisTests
    {
        [Fact]
        public void KnownBytesBecomeDataUris()
        {
            byte[] png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            Assert.Equal("png", ImageDataUris.DetectImageFormat(png));
            Assert.Equal("data:image/png;base64,iVBORw0KGgo=", ImageDataUris.ToDataUriIfKnown(png));
            // A kind given by the caller wins over the bytes: the same bytes given "jpg" are
            // labelled image/jpeg.
            Assert.Equal("data:image/jpeg;base64,iVBORw0KGgo=", ImageDataUris.ToDataUri(png, "jpg"));
            // Text that starts with an XML declaration and goes on to an svg element counts as
            // svg.
            Assert.Equal("svg", ImageDataUris.DetectImageFormat(System.Text.Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?>\n<svg/>")));
        }

        [Fact]
        public void UnknownBytesGiveNoUri()
        {
            byte[] text = System.Text.Encoding.ASCII.GetBytes("hello");
            // Unknown bytes give an empty kind, not null. Null bytes give no URI even when a kind
            // is named.
            Assert.Equal("", ImageDataUris.DetectImageFormat(text));
            Assert.Null(ImageDataUris.ToDataUriIfKnown(text));
            Assert.Null(ImageDataUris.ToDataUri(null, "png"));
        }
    }
}
