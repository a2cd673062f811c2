using System;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Text;
using Xunit;

namespace GrapeCity.Documents.Tests.p007d
{
    public class GlyphBitmapTests
    {
        static readonly Text.Font DejaVu = Text.Font.FromFile("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf", true);

        /// <summary>"Hello gy" in DejaVu Sans at 24 px drawn on a GcBitmap turned by angle about its centre, clipped to clip.</summary>
        static GcBitmap Draw(int angle, RectangleF? clip = null)
        {
            var bmp = new GcBitmap(160, 160, true);
            using (var g = bmp.CreateGraphics(Color.White))
            {
                g.Transform = Matrix3x2.CreateRotation(angle * MathF.PI / 180, new Vector2(80, 80));
                if (clip != null)
                    g.PushClip(clip.Value);
                g.DrawString("Hello gy", new TextFormat { Font = DejaVu, FontSize = 24, FontSizeInGraphicUnits = true }, new PointF(30, 60));
            }
            return bmp;
        }

        static bool Ink(GcBitmap b, int x, int y) => (b[x, y] & 0xFF) < 128;

        [Fact]
        public void TextIsDrawnFromGlyphBitmapsInEveryQuarterTurn()
        {
            var upright = Draw(0);
            int ink = 0, top = 160, bottom = 0;
            for (int y = 0; y < 160; y++)
                for (int x = 0; x < 160; x++)
                    if (Ink(upright, x, y)) { ink++; top = Math.Min(top, y); bottom = Math.Max(bottom, y); }
            // The ink of the text: from the cap height to the descender of g and y, below y = 60.
            Assert.InRange(ink, 380, 650);
            Assert.InRange(top, 61, 68);
            Assert.InRange(bottom, 84, 92);
            Assert.NotNull(DejaVu.BitmapCache);
            // Turned by a quarter, a half and three quarters, the text is the upright one turned.
            foreach (int angle in new[] { 90, 180, 270 })
            {
                var turned = Draw(angle);
                int same = 0;
                for (int y = 0; y < 160; y++)
                    for (int x = 0; x < 160; x++)
                    {
                        if (!Ink(upright, x, y))
                            continue;
                        var (tx, ty) = angle == 90 ? (159 - y, x) : angle == 180 ? (159 - x, 159 - y) : (y, 159 - x);
                        if (Ink(turned, tx, ty))
                            same++;
                    }
                Assert.True(same > ink * 85 / 100, $"{angle}: {same} of {ink}");
            }
        }

        [Fact]
        public void ClippedGlyphsKeepTheirCoverageInsideTheClip()
        {
            var whole = Draw(0);
            var clipped = Draw(0, new RectangleF(0, 0, 70, 160));
            int inside = 0;
            for (int y = 0; y < 160; y++)
                for (int x = 0; x < 160; x++)
                {
                    if (x >= 70)
                        Assert.Equal(0xFFFFFFFFu, clipped[x, y]);
                    else
                    {
                        Assert.Equal(whole[x, y], clipped[x, y]);
                        if (Ink(clipped, x, y))
                            inside++;
                    }
                }
            Assert.True(inside > 100);
        }
    }
}
