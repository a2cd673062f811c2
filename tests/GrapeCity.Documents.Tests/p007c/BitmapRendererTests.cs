using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using Xunit;

namespace GrapeCity.Documents.Tests.p007c
{
    public class BitmapRendererTests
    {
        // A 40 x 40 square at (4, 4) with a 16 x 16 square at (16, 16) inside it, both drawn clockwise.
        private static GraphicsPath Frame(FillMode mode)
        {
            var pb = new PathBuilder();
            foreach (var (x, s) in new[] { (4f, 40f), (16f, 16f) })
            {
                pb.BeginFigure(x, x);
                pb.AddLine(x + s, x);
                pb.AddLine(x + s, x + s);
                pb.AddLine(x, x + s);
                pb.EndFigure(true);
            }
            return pb.ToPath(mode, Matrix3x2.Identity);
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(true, true)]
        public void FilledPathFollowsItsFillRule(bool winding, bool multithreaded)
        {
            using var bmp = new GcBitmap(48, 48, true);
            bmp.Clear(Color.White);
            var r = new BitmapRenderer(bmp) { Multithreaded = multithreaded };
            r.FillPath(Frame(winding ? FillMode.Winding : FillMode.Alternate), 0xFFFF0000u);
            Assert.Equal(0xFFFF0000u, bmp[6, 6]);              // inside the outer square
            Assert.Equal(0xFFFF0000u, bmp[43, 43]);
            Assert.Equal(0xFFFFFFFFu, bmp[2, 2]);              // outside
            Assert.Equal(0xFFFFFFFFu, bmp[45, 20]);
            // The inner square: a hole by the even-odd rule, filled by the nonzero rule.
            Assert.Equal(winding ? 0xFFFF0000u : 0xFFFFFFFFu, bmp[24, 24]);
        }

        [Fact]
        public void BrushAndTransformAndEdgeCoverage()
        {
            using var bmp = new GcBitmap(48, 48, true);
            bmp.Clear(Color.White);
            var r = new BitmapRenderer(bmp) { Transform = Matrix3x2.CreateTranslation(0.5f, 0) };
            r.FillPath(Frame(FillMode.Winding), new SolidBrush(Color.Blue));
            Assert.Equal(0xFF0000FFu, bmp[10, 10]);
            // The left edge at x = 4.5 covers half of pixel 4: half blue, half white.
            uint edge = bmp[4, 10];
            Assert.InRange((int)(edge >> 16) & 0xFF, 100, 155);
            Assert.Equal(0xFFu, edge & 0xFF);
            // An invisible brush draws nothing.
            r.FillPath(Frame(FillMode.Winding), new SolidBrush(Color.Transparent));
            Assert.Equal(0xFF0000FFu, bmp[10, 10]);
            Assert.Throws<System.ArgumentException>(() => r.Transform = new Matrix3x2(0, 0, 0, 0, 1, 1));
        }
    }
}
