using System.Drawing;
using System.IO;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Pdf;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Graphics
{
    /// <summary>
    /// Brush fills drawn on a page are written as patterns: saved, loaded and drawn on a bitmap a
    /// gradient goes from the start colour to the end colour and a hatch shows its cells, not one
    /// flat colour.
    /// </summary>
    public class GradientFillTests
    {
        [Fact]
        public void LinearGradientFillIsSavedAsShadingAndRendersRedToBlue()
        {
            var doc = new EldeRaDocument();
            var page = doc.Pages.Add(new SizeF(100, 50));
            using (var path = page.Graphics.CreatePath())
            {
                path.AddRect(new RectangleF(10, 10, 80, 30), FigureEnd.Closed);
                page.Graphics.FillPath(path, new LinearGradientBrush(Color.Red, Color.Blue));
            }
            var ms = new MemoryStream();
            doc.Save(ms);
            ms.Position = 0;
            var back = new EldeRaDocument();
            back.Load(ms);

            var bitmap = new GcBitmap(100, 50, true, 72, 72);
            using (var g = bitmap.CreateGraphics(Color.White))
                back.Pages[0].Draw(g, new RectangleF(0, 0, 100, 50), null, false, false, null, false, null);
            var left = Color.FromArgb((int)bitmap[12, 25]);
            var middle = Color.FromArgb((int)bitmap[50, 25]);
            var right = Color.FromArgb((int)bitmap[88, 25]);
            Assert.True(left.R > 220 && left.B < 35, $"left {left}");
            Assert.True(right.B > 220 && right.R < 35, $"right {right}");
            Assert.InRange(middle.R, 80, 175);
            Assert.InRange(middle.B, 80, 175);
            Assert.Equal(Color.White.ToArgb(), (int)bitmap[5, 5]);
        }

        [Fact]
        public void HatchFillIsSavedAsTilingPatternAndRendersItsCells()
        {
            var doc = new EldeRaDocument();
            var page = doc.Pages.Add(new SizeF(64, 100));
            using (var path = page.Graphics.CreatePath())
            {
                path.AddRect(new RectangleF(0, 0, 64, 100), FigureEnd.Closed);
                page.Graphics.FillPath(path, new HatchBrush(HatchStyle.Vertical) { ForeColor = Color.Black, BackColor = Color.Lime });
            }
            var ms = new MemoryStream();
            doc.Save(ms);
            ms.Position = 0;
            var back = new EldeRaDocument();
            back.Load(ms);

            var bitmap = new GcBitmap(64, 100, true, 72, 72);
            using (var g = bitmap.CreateGraphics(Color.White))
                back.Pages[0].Draw(g, new RectangleF(0, 0, 64, 100), null, false, false, null, false, null);
            // A line one unit wide at the left of each cell of eight, the back colour between (below
            // the trial notice at the top).
            Assert.Equal(Color.Black.ToArgb(), (int)bitmap[8, 95]);
            Assert.Equal(Color.Lime.ToArgb(), (int)bitmap[12, 95]);
            Assert.Equal(Color.Black.ToArgb(), (int)bitmap[16, 95]);
        }

        [Fact]
        public void GradientOfChangingAlphaIsSavedWithSoftMaskAndFadesOut()
        {
            var doc = new EldeRaDocument();
            var page = doc.Pages.Add(new SizeF(100, 50));
            using (var path = page.Graphics.CreatePath())
            {
                path.AddRect(new RectangleF(10, 10, 80, 30), FigureEnd.Closed);
                page.Graphics.FillPath(path, new LinearGradientBrush(Color.Blue, Color.FromArgb(0, Color.Blue)));
            }
            var ms = new MemoryStream();
            doc.Save(ms);
            ms.Position = 0;
            var back = new EldeRaDocument();
            back.Load(ms);

            var bitmap = new GcBitmap(100, 50, true, 72, 72);
            using (var g = bitmap.CreateGraphics(Color.White))
                back.Pages[0].Draw(g, new RectangleF(0, 0, 100, 50), null, false, false, null, false, null);
            // The mask's group lies at the rectangle, off the page's origin: opaque blue at the
            // left, half blue in the middle, the white page at the right.
            var left = Color.FromArgb((int)bitmap[12, 35]);
            var middle = Color.FromArgb((int)bitmap[50, 35]);
            var right = Color.FromArgb((int)bitmap[88, 35]);
            Assert.True(left.B > 220 && left.R < 35, $"left {left}");
            Assert.InRange(middle.R, 80, 175);
            Assert.True(right.R > 220 && right.B > 220, $"right {right}");
        }
    }
}
