using GrapeCity.Documents.Excel;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Formatting
{
    // Theme colours are lightened and darkened on the 0..240 hue/luminance/saturation scale:
    // a colour taken to that scale and back must come back (within rounding), and the scale's
    // fixed points must hold, or every tinted theme fill and font on a page drifts.
    public class HlsColorTests
    {
        [Theory]
        [InlineData(255, 0, 0)]
        [InlineData(0, 112, 192)]
        [InlineData(68, 114, 196)]
        [InlineData(217, 225, 242)]
        [InlineData(128, 128, 128)]
        public void ColoursSurviveTheScale(int r, int g, int b)
        {
            var hls = new HslColor(ColorValue.FromArgb(255, r, g, b));
            ColorValue back = HslColor.FromHls(hls.l, hls.k, hls.m);
            Assert.InRange(back.R, r - 2, r + 2);
            Assert.InRange(back.G, g - 2, g + 2);
            Assert.InRange(back.B, b - 2, b + 2);
        }

        [Fact]
        public void FixedPointsOfTheScale()
        {
            var red = new HslColor(ColorValue.FromArgb(255, 255, 0, 0));
            Assert.Equal(0, red.l);
            Assert.Equal(120, red.k);
            Assert.Equal(240, red.m);

            var white = new HslColor(ColorValue.FromArgb(255, 255, 255, 255));
            Assert.Equal(240, white.k);
            Assert.Equal(0, white.m);

            ColorValue grey = HslColor.FromHls(0, 120, 0);
            Assert.Equal(127, grey.R);
            Assert.Equal(grey.R, grey.B);
        }
    }
}
