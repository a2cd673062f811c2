using System.Drawing;
using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Excel.Drawing;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Shapes
{
    // The colours the PDF renderer draws shape fills and lines in (ViewModelRenderer.CreateBrush and
    // CreatePen): a format colour moved by its tint and shade and its brightness, and in gray when the
    // sheet prints in black and white.
    public class ChartColorTests
    {
        private sealed class FormatColor : IColorFormat
        {
            public SolidColorType ColorType { get; set; }
            public Color RGB { get; set; }
            public ThemeColor ObjectThemeColor { get; set; }
            public double TintAndShade { get; set; }
            public double Brightness { get; set; }
        }

        private sealed class SolidFill : IFillFormat
        {
            public FillType Type { get; set; }
            public IColorFormat Color { get; set; }
            public IColorFormat PatternColor => null;
            public PatternType Pattern => default(PatternType);
            public double GradientAngle => 0;
            public GradientStyle GradientStyle => default(GradientStyle);
            public int GradientVariant => 1;
            public IGradientStops GradientStops => null;
            public double Transparency { get; set; }
            public bool Visible => true;
            public void Solid() => this.Type = FillType.Solid;
        }

        private static Color Drawn(Color rgb, double tint, double brightness, bool grayscale)
        {
            var color = new FormatColor { RGB = rgb, TintAndShade = tint, Brightness = brightness };
            return (Color)ChartConverter.ApplyTintAndBrightness(color.TintAndShade, color.Brightness, color, grayscale);
        }

        [Fact]
        public void TintAndBrightnessMoveTheLuminanceTowardWhiteOrBlack()
        {
            Assert.Equal(Color.FromArgb(255, 255, 0, 0).ToArgb(), Drawn(Color.Red, 0, 0, false).ToArgb());
            // Half way toward white or black keeps the hue: red becomes pink or dark red.
            Assert.Equal(Color.FromArgb(255, 255, 128, 128).ToArgb(), Drawn(Color.Red, 0.5, 0, false).ToArgb());
            Assert.Equal(Color.FromArgb(255, 128, 0, 0).ToArgb(), Drawn(Color.Red, 0, -0.5, false).ToArgb());
            // Both apply, tint first: black lightened by 50 % and then by 50 % of the rest.
            Assert.Equal(Color.FromArgb(255, 191, 191, 191).ToArgb(), Drawn(Color.Black, 0.5, 0.5, false).ToArgb());
        }

        [Fact]
        public void ASolidChartFillGivesItsColourToTheChartOptions()
        {
            // The plot area's, a series' or a point's solid fill (c:spPr/a:solidFill loads as
            // FillType.Solid) is drawn in its colour, not transparent.
            var fill = new SolidFill { Type = FillType.Solid, Color = new FormatColor { ColorType = SolidColorType.RGB, RGB = Color.FromArgb(255, 0, 128, 0) } };
            var option = (GrapeCity.DataVisualization.Options._CssColorOption)GrapeCity.Documents.Excel.ViewModel.ChartOptionsBuilder.CreateFillColor(fill, false, true);
            Assert.Equal("#008000", option.color);
            option = (GrapeCity.DataVisualization.Options._CssColorOption)GrapeCity.Documents.Excel.ViewModel.ChartOptionsBuilder.CreateFillColor(fill, false, true, false, true);
            Assert.Equal("#008000", option.color);
        }

        [Fact]
        public void BlackAndWhitePrintingDrawsTheLuma()
        {
            Assert.Equal(Color.FromArgb(128, 76, 76, 76).ToArgb(), ChartConverter.ToGray(Color.FromArgb(128, 255, 0, 0)).ToArgb());
            Assert.Equal(Color.FromArgb(255, 149, 149, 149).ToArgb(), Drawn(Color.FromArgb(0, 255, 0), 0, 0, true).ToArgb());
        }
    }
}
