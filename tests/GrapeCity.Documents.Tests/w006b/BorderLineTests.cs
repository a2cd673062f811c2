using GrapeCity.Documents.Fields;
using Xunit;

namespace GrapeCity.Documents.Tests.w006b
{
    public class BorderLineTests
    {
        // The band a border takes: one stroke, the compound strokes with their gaps, or nothing.
        [Theory]
        [InlineData((int)LineStyle.None, 0f, false, false)]
        [InlineData((int)LineStyle.Dashed, 2f, true, false)]
        [InlineData((int)LineStyle.Double, 6f, true, true)]
        [InlineData((int)LineStyle.Triple, 10f, true, true)]
        [InlineData((int)LineStyle.ThickThinSmallGap, 3.5f, true, true)]
        public void BorderStylesTakeTheirBand(int style, float band, bool visible, bool compound)
        {
            var line = new BorderLine { Style = (LineStyle)style, Width = 2f };
            line.UpdateLayout();
            Assert.Equal(band, line.TotalWidth, 3);
            Assert.Equal(visible, line.IsVisible);
            Assert.Equal(compound, line.IsCompound);
        }
    }
}
