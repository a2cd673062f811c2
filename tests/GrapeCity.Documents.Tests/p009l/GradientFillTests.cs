using System.Drawing;
using System.IO;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Pdf;
using Xunit;

namespace GrapeCity.Documents.Tests.p009l
{
    /// <summary>
    /// A gradient fill drawn on a page is written as a shading pattern: saved, loaded and drawn
    /// on a bitmap it goes from the start colour to the end colour, not one flat colour.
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
            File.WriteAllBytes(Path.Combine(Path.GetTempPath(), "p009l-gradient.pdf"), ms.ToArray());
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
    }
}
