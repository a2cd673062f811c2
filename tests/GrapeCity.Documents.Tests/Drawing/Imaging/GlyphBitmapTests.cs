/*
 * Renders text and images through the bitmap graphics and checks the resulting pixels. Text turned
 * by each quarter turn must match the upright drawing turned, and a clip must cut text without
 * changing the pixels it keeps. Text far smaller than a pixel must draw without throwing.
 * Stretched images, image brushes, transparency groups and luminosity masks must land on the
 * expected pixels. Draw returns a fresh white bitmap on every call, so tests compare independent
 * renderings, and Ink counts a pixel as text when its low byte, blue, is below 128.
 */
using System;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Text;
using Xunit;

namespace GrapeCity.Documents.Tests.Drawing.Imaging
{
    public class GlyphBitmapTests
    {
        /// <summary>
        /// One font instance, loaded once and shared by every test in the class.
        /// </summary>
        static readonly Text.Font DejaVu = Text.Font.FromFile("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf", true);

        /// <summary>"Hello gy" in DejaVu Sans at 24 px drawn on a GcBitmap turned by angle about its centre, clipped to clip.</summary>
        static GcBitmap Draw(int angle, RectangleF? clip = null)
        {
            var bmp = new GcBitmap(160, 160, true);
            using (var g = bmp.CreateGraphics(Color.White))
            {
                // Turning about (80, 80), the bitmap's centre, maps the 160 × 160 square onto
                // itself at each quarter turn.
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
            // top starts high and bottom low, so the first ink pixel sets both.
            int ink = 0, top = 160, bottom = 0;
            for (int y = 0; y < 160; y++)
                for (int x = 0; x < 160; x++)
                    if (Ink(upright, x, y)) { ink++; top = Math.Min(top, y); bottom = Math.Max(bottom, y); }
            // The ink of the text: from the cap height to the descender of g and y, below y = 60.
            Assert.InRange(ink, 380, 650);
            Assert.InRange(top, 61, 68);
            Assert.InRange(bottom, 84, 92);
            // Drawing has left the font with a bitmap cache.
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
                        // Gives where upright pixel (x, y) lands after the turn. For 90 degrees
                        // its centre (x + 0.5, y + 0.5) goes to (160 - (y + 0.5), x + 0.5), which
                        // is pixel (159 - y, x).
                        var (tx, ty) = angle == 90 ? (159 - y, x) : angle == 180 ? (159 - x, 159 - y) : (y, 159 - x);
                        if (Ink(turned, tx, ty))
                            same++;
                    }
                // At least 85% of the upright ink pixels must also be ink after the turn. The
                // message names the angle and both counts.
                Assert.True(same > ink * 85 / 100, $"{angle}: {same} of {ink}");
            }
        }

        [Fact]
        public void ClippedGlyphsKeepTheirCoverageInsideTheClip()
        {
            var whole = Draw(0);
            // The clip keeps the band x 0..70, which cuts through text that starts at x = 30.
            var clipped = Draw(0, new RectangleF(0, 0, 70, 160));
            int inside = 0;
            for (int y = 0; y < 160; y++)
                for (int x = 0; x < 160; x++)
                {
                    // Outside the clip every pixel stays pure white. Inside, every pixel must
                    // equal the unclipped drawing exactly, so glyphs cut by the clip keep their
                    // coverage.
                    if (x >= 70)
                        Assert.Equal(0xFFFFFFFFu, clipped[x, y]);
                    else
                    {
                        Assert.Equal(whole[x, y], clipped[x, y]);
                        if (Ink(clipped, x, y))
                            inside++;
                    }
                }
            // More than 100 ink pixels inside shows that the clip kept real text rather than empty
            // background.
            Assert.True(inside > 100);
        }

        [Fact]
        public void TextSmallerThanAPixelIsDrawnWithoutThrowing()
        {
            // At 0.04 px the hinted outline cache of the run cannot be sized (its size rounds to
            // 0), so the run falls back to the plain outlines and leaves the bitmap white.
            var bmp = new GcBitmap(40, 40, true);
            using (var g = bmp.CreateGraphics(Color.White))
                g.DrawString("Hello", new TextFormat { Font = DejaVu, FontSize = 0.04f, FontSizeInGraphicUnits = true }, new PointF(5, 5));
            // Every pixel's blue byte must stay above 240.
            for (int y = 0; y < 40; y++)
                for (int x = 0; x < 40; x++)
                    Assert.True((bmp[x, y] & 0xFF) > 240, $"{x},{y}: {bmp[x, y]:X8}");
        }

        [Fact]
        public void ImageIsStretchedOntoItsRectangleThroughTheTransform()
        {
            using var image = new GcBitmap(2, 2, true);
            image[0, 0] = 0xFFFF0000u; image[1, 0] = 0xFF00FF00u;
            image[0, 1] = 0xFF0000FFu; image[1, 1] = 0xFFFFFFFFu;
            using var bmp = new GcBitmap(40, 40, true);
            using (var g = bmp.CreateGraphics(Color.Black))
            {
                // Nearest-neighbour sampling keeps the image colours exact, so equality can be
                // asserted.
                g.InterpolationMode = InterpolationMode.NearestNeighbor;
                // Scale 20 makes the unit rectangle a 20 × 20 device area, so each image pixel
                // covers 10 × 10 device pixels.
                g.Transform = Matrix3x2.CreateScale(20);
                g.DrawImage(image, new RectangleF(0, 0, 1, 1), null, ImageAlign.StretchImage);
            }
            // The samples sit in the middle of the four 10 × 10 blocks; (25, 25) lies outside the
            // image and keeps the black background.
            Assert.Equal(0xFFFF0000u, bmp[5, 5]);
            Assert.Equal(0xFF00FF00u, bmp[15, 5]);
            Assert.Equal(0xFF0000FFu, bmp[5, 15]);
            Assert.Equal(0xFFFFFFFFu, bmp[15, 15]);
            Assert.Equal(0xFF000000u, bmp[25, 25]);
        }

        [Fact]
        public void ImageBrushTilesFromTheTopLeftOfThePath()
        {
            using var tile = new GcBitmap(10, 10, false);
            tile.Clear(Color.Transparent);
            for (int y = 0; y < 5; y++)
                for (int x = 0; x < 5; x++)
                    tile[x, y] = 0xFFFF0000u;
            using var bmp = new GcBitmap(40, 40, true);
            using (var g = bmp.CreateGraphics(Color.White))
            {
                var p = g.CreatePath();
                p.AddRect(new RectangleF(3, 3, 30, 30), FigureEnd.Closed);
                p.Close();
                g.FillPath(p, new ImageBrush(tile), null, Matrix3x2.CreateScale(2));
            }
            // Cells of 20 x 20 from (3, 3), each red in its top-left 10 x 10.
            Assert.Equal(0xFFFF0000u, bmp[4, 4]);
            // (12, 12) is 9 past the origin and so inside the red 10 × 10. (14, 4) is 11 past in
            // x, in the transparent part, where white shows through. (24, 24) is 21 past, 1 into
            // the next cell. (1, 1) lies outside the path.
            Assert.Equal(0xFFFF0000u, bmp[12, 12]);
            Assert.Equal(0xFFFFFFFFu, bmp[14, 4]);
            Assert.Equal(0xFFFF0000u, bmp[24, 24]);
            Assert.Equal(0xFFFFFFFFu, bmp[1, 1]);
        }

        [Fact]
        public void GroupsCompositeWithAlphaAndMakeLuminositySoftMasks()
        {
            using var bmp = new GcBitmap(20, 10, true);
            using var g = bmp.CreateGraphics(Color.White);
            // A red group composited at half alpha gives pink.
            using (var group = g.CreateTransparencyGroup(new Rectangle(0, 0, 20, 10), true, false, false))
            {
                group.Graphics.FillRectangle(new RectangleF(0, 0, 20, 10), Color.Red);
                // Composited at 0.5 over white, red stays 0xFF while green and blue come to about
                // 255 / 2.
                g.Composite(group, new Rectangle(0, 0, 20, 10), Point.Empty, 0.5f);
            }
            uint pink = bmp[5, 5];
            Assert.Equal(0xFFu, pink >> 16 & 0xFF);
            Assert.InRange((int)(pink >> 8 & 0xFF), 120, 135);
            // A mask white on the left half and black on the right lets a blue fill through on the left only.
            using (var maskGroup = g.CreateTransparencyGroup(new Rectangle(0, 0, 20, 10), true, false, true))
            {
                maskGroup.Graphics.FillRectangle(new RectangleF(0, 0, 10, 10), Color.White);
                maskGroup.Graphics.FillRectangle(new RectangleF(10, 0, 10, 10), Color.Black);
                // The luminosity mask is full under the white half and zero under the black half,
                // and it stays set until SetTransparencyMask(null).
                g.SetTransparencyMask(g.CreateTransparencyMask(maskGroup, TransparencyMaskType.Luminosity, new Rectangle(0, 0, 20, 10), null));
            }
            g.FillRectangle(new RectangleF(0, 0, 20, 10), Color.Blue);
            g.SetTransparencyMask(null);
            // Blue passes fully on the left, and on the right the mask blocks it, so the pink from
            // before remains.
            Assert.Equal(0xFF0000FFu, bmp[3, 5]);
            Assert.Equal(pink, bmp[15, 5]);
        }
    }
}
