using System.Drawing;
using GrapeCity.DataVisualization.Options;
using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Excel.PDF;
using GrapeCity.Documents.Imaging;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Shapes
{
    // The chart engine draws its rectangles through ChartRenderSurface on the page's graphics: the style's CSS fill
    // colour fills, the stroke outlines, and nothing lands outside the chart's box.
    public class ChartRenderSurfaceTests
    {
        private static _StyleOption Fill(string color)
        {
            return new _StyleOption { fill = new _CssColorOption { color = color }, strokeWidth = 0 };
        }

        [Fact]
        public void RectanglesAreFilledWithTheStyleColourInsideTheChartBox()
        {
            var bitmap = new GcBitmap(100, 100, true, 72, 72);
            using (var g = bitmap.CreateGraphics(Color.White))
            {
                var surface = new ChartRenderSurface(g, null, new RectD(0, 0, 50, 50));
                surface.drawRect(10, 10, 20, 20, Fill("#FF0000"));
                // Half of this one lies outside the 50 x 50 chart box: only the inside is drawn.
                surface.drawRect(40, 40, 30, 30, Fill("rgb(0, 0, 255)"));
                // No style, or an empty box, draws nothing.
                surface.drawRect(60, 10, 20, 20, null);
                surface.drawRect(60, 10, 0, 20, Fill("#00FF00"));
            }
            Assert.Equal(Color.Red.ToArgb(), (int)bitmap[20, 20]);
            Assert.Equal(Color.Blue.ToArgb(), (int)bitmap[45, 45]);
            Assert.Equal(Color.White.ToArgb(), (int)bitmap[60, 60]);
            Assert.Equal(Color.White.ToArgb(), (int)bitmap[70, 20]);
            Assert.Equal(Color.White.ToArgb(), (int)bitmap[5, 5]);
        }

        [Fact]
        public void TheStrokeOutlinesTheRectangle()
        {
            var bitmap = new GcBitmap(60, 60, true, 72, 72);
            using (var g = bitmap.CreateGraphics(Color.White))
            {
                var surface = new ChartRenderSurface(g, null, new RectD(0, 0, 60, 60));
                surface.drawRect(10, 10, 40, 40, new _StyleOption { stroke = new _CssColorOption { color = "#000000" }, strokeWidth = 4 });
            }
            Assert.Equal(Color.Black.ToArgb(), (int)bitmap[10, 30]);
            Assert.Equal(Color.White.ToArgb(), (int)bitmap[30, 30]);
        }
    }
}
