/*
 * Draw runs one drawing call on a fresh EldeRaGraphics for a 612 by 792 page. It returns the
 * content with white space collapsed to single spaces, so whole operator strings can be compared.
 */
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Pdf;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Graphics
{
    public class EldeRaGraphicsTests
    {
        static string Draw(System.Action<EldeRaGraphics> draw)
        {
            var ms = new MemoryStream();
            using (var g = new EldeRaGraphics(new ContentWriter(null, ms, null, false), new SizeF(612, 792)))
                draw(g);
            return Regex.Replace(Encoding.ASCII.GetString(ms.ToArray()), @"\s+", " ").Trim();
        }

        [Fact]
        public void ShapesAreWrittenInPdfUserSpace()
        {
            // One inch from the top left corner of a Letter page is 720 points up from the bottom.
            var fill = Draw(g => g.FillRectangle(new RectangleF(72, 72, 100, 50), Color.Red));
            // The y axis is flipped: a top of 72 gives 792 - 72 = 720, and the bottom edge is 720
            // - 50 = 670.
            Assert.Equal("q 1 0 0 rg 72 720 m 172 720 l 172 670 l 72 670 l h f* Q", fill);

            var line = Draw(g =>
            {
                // At 144 dpi graphics units are half points.
                g.Resolution = 144;
                g.DrawLine(new PointF(0, 0), new PointF(144, 0), new Pen(Color.Blue, 2) { LineCap = PenLineCap.Round });
            });
            // Lengths scale by 72 / 144, so the end x of 144 becomes 72 and the pen width of 2
            // becomes 1. y 0 becomes 792, and the round cap is written as 1 J.
            Assert.Equal("q 0 0 1 RG 1 w 1 J 0 j 10 M []0 d 0 792 m 72 792 l S Q", line);
        }
    }
}
