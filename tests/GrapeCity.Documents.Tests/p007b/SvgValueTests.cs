using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Svg;
using Xunit;

namespace GrapeCity.Documents.Tests.p007b
{
    public class SvgValueTests
    {
        [Fact]
        public void LengthsParseAndConvert()
        {
            Assert.Equal(new SvgLength(2.5f, SvgLengthUnits.Centimeters), SvgLength.Parse(" 2.5cm "));
            Assert.Equal(SvgLength.Auto, SvgLength.Parse("auto"));
            Assert.False(SvgLength.TryParse("12qq", out _));
            Assert.Equal(96f, SvgLength.Parse("1in").ToPixels(0, 16), 3);
            Assert.Equal(50f, SvgLength.Parse("25%").ToPixels(200, 16), 3);
            Assert.Equal(24f, SvgLength.Parse("1.5em").ToPixels(0, 16), 3);
            Assert.Equal(5f, SvgLength.GetPercentBase(LengthAxis.Diagonal, 3 * MathF.Sqrt(2), 4 * MathF.Sqrt(2)), 3);
            Assert.Equal("2.5cm", SvgLength.Parse("2.5cm").ToString());
        }

        [Fact]
        public void PointsViewBoxAndTransforms()
        {
            var pts = SvgPoint.ParseList("10,20 30-40.5.5 7");
            Assert.Equal(3, pts.Count);
            Assert.Equal(-40.5f, pts[1].Y.Value);
            Assert.Equal(0.5f, pts[2].X.Value);
            var vb = SvgViewBox.Parse("0 0 100 50");
            // xMidYMid meet into 200 x 200: scale 2, centred vertically.
            var m = SvgPreserveAspectRatio.Default.GetTransform(vb, new RectangleF(0, 0, 200, 200));
            Assert.Equal(new Vector2(200, 150), Vector2.Transform(new Vector2(100, 50), m));
            var slice = SvgPreserveAspectRatio.Parse("xMinYMax slice");
            m = slice.GetTransform(vb, new RectangleF(0, 0, 200, 200));
            Assert.Equal(new Vector2(400, 200), Vector2.Transform(new Vector2(100, 50), m));
            // translate then scale: the scale applies first.
            var t = SvgTransform.CreateTransformMatrix(SvgTransform.ParseList("translate(10,5) scale(2)"));
            Assert.Equal(new Vector2(12, 7), Vector2.Transform(new Vector2(1, 1), t));
            var r = SvgTransform.CreateTransformMatrix(SvgTransform.ParseList("rotate(90 1 1)"));
            var p = Vector2.Transform(new Vector2(2, 1), r);
            Assert.Equal(1f, p.X, 4);
            Assert.Equal(2f, p.Y, 4);
            Assert.Throws<FormatException>(() => SvgTransform.ParseList("wobble(1)"));
        }

        [Fact]
        public void ColoursParse()
        {
            Assert.Equal(Color.FromArgb(255, 0x11, 0x22, 0x33).ToArgb(), SvgColor.Parse("#123").Rgb.ToArgb());
            Assert.Equal(Color.FromArgb(0x80, 0xAA, 0xBB, 0xCC).ToArgb(), SvgColor.Parse("#aabbcc80").Rgb.ToArgb());
            Assert.Equal(Color.FromArgb(128, 255, 0, 128).ToArgb(), SvgColor.Parse("rgba(100%, 0, 50%, 0.5)").Rgb.ToArgb());
            Assert.Equal(Color.FromArgb(255, 0x64, 0x95, 0xED).ToArgb(), SvgColor.Parse("CornflowerBlue").Rgb.ToArgb());
            Assert.True(SvgColor.Parse("currentColor").IsCurrentColor);
            Assert.False(SvgColor.TryParse("WindowText", out _)); // a system colour, no CSS name
            Assert.False(SvgColor.TryParse("#12345", out _));
        }
    }
}
