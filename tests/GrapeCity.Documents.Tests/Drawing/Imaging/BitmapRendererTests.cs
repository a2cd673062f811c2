using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using Xunit;

namespace GrapeCity.Documents.Tests.Drawing.Imaging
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
            [Fact]
        public void BitmapGraphicsMapsUnitsToPixels()
        {
            using var bmp = new GcBitmap(20, 20, true, 96f, 96f);
            using (var g = bmp.CreateGraphics(Color.White))
            {
                g.Resolution = 48f; // one unit is two pixels
                g.FillRectangle(new RectangleF(2, 2, 4, 4), Color.Red);
                g.DrawLine(new PointF(0, 8.5f), new PointF(10, 8.5f), Color.Blue, 1f);
            }
            Assert.Equal(0xFFFF0000u, bmp[4, 4]);
            Assert.Equal(0xFFFF0000u, bmp[11, 11]);
            Assert.Equal(0xFFFFFFFFu, bmp[12, 12]);
            Assert.Equal(0xFFFFFFFFu, bmp[3, 3]);
            Assert.Equal(0xFF0000FFu, bmp[5, 16]); // the line covers pixel rows 16 and 17
            Assert.Equal(0xFFFFFFFFu, bmp[5, 18]);
            // GetGraphics keeps what is drawn and moves the coordinates by its pixel offset.
            using (var g = bmp.GetGraphics(-10, -10))
                g.FillRectangle(new RectangleF(10, 10, 2, 2), Color.Lime);
            Assert.Equal(0xFF00FF00u, bmp[1, 1]);
            Assert.Equal(0xFFFF0000u, bmp[4, 4]);
            // A clip keeps a fill inside it until it is popped.
            using (var g = bmp.GetGraphics())
            {
                using (g.PushClip(new RectangleF(0, 0, 10, 20)))
                    g.FillRectangle(new RectangleF(0, 0, 20, 2), Color.Black);
                g.FillRectangle(new RectangleF(0, 19, 20, 1), Color.Black);
            }
            Assert.Equal(0xFF000000u, bmp[9, 1]);
            Assert.Equal(0xFFFFFFFFu, bmp[10, 1]);
            Assert.Equal(0xFF000000u, bmp[15, 19]);
            // The graphics' blend mode reaches the renderer: yellow multiplied over red and white.
            using (var g = bmp.GetGraphics())
            {
                g.BlendMode = BlendMode.Multiply;
                g.FillRectangle(new RectangleF(0, 4, 20, 1), Color.Yellow);
            }
            Assert.Equal(0xFFFF0000u, bmp[5, 4]);
            Assert.Equal(0xFFFFFF00u, bmp[15, 4]);
        }
    }
}
