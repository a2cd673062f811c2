/*
 * Builds a bare 128-byte ICC header and checks that the profile reads its component count from the
 * color space at byte 16, needs the signature at byte 36, and returns its data whole.
 */
using System.IO;
using System.Text;
using GrapeCity.Documents.Pdf.Graphics.ColorSpaces;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Graphics
{
    public class IccProfileTests
    {
        [Fact]
        public void HeaderGivesTheComponentCount()
        {
            var header = new byte[128];
            Encoding.ASCII.GetBytes("CMYK").CopyTo(header, 16);
            Encoding.ASCII.GetBytes("acsp").CopyTo(header, 36);
            var icc = ICCProfile.Create(new MemoryStream(header));
            Assert.Equal(4, icc.ComponentCount);
            Assert.Equal(128, icc.GetData().Length);
            // Without the signature the data is no profile.
            header[36] = (byte)'x';
            Assert.Null(ICCProfile.Create(new MemoryStream(header)));
        }
    }
}
