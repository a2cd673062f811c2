/*
 * Checks that drawing on GcSvgGraphics produces matching SVG elements, and that SVG markup drawn
 * onto a bitmap is fitted into the target rectangle. Write saves a GcSvgDocument and parses it
 * again with LINQ to XML, so attributes can be checked by name under the SVG namespace. The first
 * test then reloads the saved SVG with GcSvgDocument and requires the XML to come out identical.
 * The second test reads pixels of the rendered bitmap to check the scale, the centring and the
 * colours.
 */
using System.Drawing;
using System.Xml.Linq;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Svg;
using GrapeCity.Documents.Text;
using Xunit;

namespace GrapeCity.Documents.Tests.Drawing.Svg
{
    public class SvgGraphicsTests
    {
        static readonly XNamespace Svg = GcSvgDocument.SvgNamespace;

        /// <summary>
        /// Saves to memory and rewinds before loading; without the rewind XDocument.Load would
        /// start at the end of the stream.
        /// </summary>
        static XDocument Write(GcSvgDocument doc)
        {
            var ms = new MemoryStream();
            doc.Save(ms);
            ms.Position = 0;
            return XDocument.Load(ms);
        }

        [Fact]
        public void DrawingIsWrittenAsSvgElementsAndReadsBack()
        {
            // At 72 dpi coordinates are points. PreciseCharPositions writes one x per character,
            // and text is written as text rather than paths.
            using var g = new GcSvgGraphics(200, 100) { Resolution = 72, DrawTextAsPath = false, PreciseCharPositions = true };
            g.FillRectangle(new RectangleF(10, 20, 30, 40), Color.FromArgb(128, Color.Red));
            using (g.PushClip(new RectangleF(0, 0, 50, 50)))
                g.DrawLine(new PointF(0, 0), new PointF(50, 50), new Pen(Color.Blue, 2) { DashStyle = DashStyle.Dash });
            var font = Font.FromFile("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf");
            g.DrawString("Hi", new TextFormat { Font = font, FontSize = 12, ForeColor = Color.Green }, new PointF(0, 0));

            var xml = Write(g.ToSvgDocument());
            var root = xml.Root;
            Assert.Equal("200", (string)root.Attribute("width"));
            var paths = root.Descendants(Svg + "path").ToList();
            // Points are scaled to user units (96 per inch).
            var fill = paths.First(p => (string)p.Attribute("fill") == "#ff0000");
            // Alpha 128 becomes fill-opacity 128 / 255 ≈ 0.50196, written with three decimals.
            Assert.Equal("0.502", (string)fill.Attribute("fill-opacity"));
            // Points become user units through a 96 / 72 ≈ 1.333 scale held in the element's
            // transform.
            Assert.StartsWith("matrix(1.333 0 0 1.333 0 0)", (string)fill.Attribute("transform"));
            var stroke = paths.First(p => (string)p.Attribute("stroke") == "#0000ff");
            Assert.NotNull(stroke.Attribute("stroke-dasharray"));
            var clipId = (string)root.Descendants(Svg + "clipPath").Single().Attribute("id");
            // The clip is applied on the element wrapping the line, not on the path itself, and
            // refers to the single clipPath by its id.
            Assert.Equal("url(#" + clipId + ")", (string)stroke.Parent.Attribute("clip-path"));
            var text = root.Descendants(Svg + "text").Single();
            Assert.Equal("Hi", text.Value);
            // "Hi" gets two x positions, one per character, because of PreciseCharPositions.
            Assert.Equal(2, ((string)text.Attribute("x")).Split(' ').Length);

            // Read back: the root's size and every element come again.
            var ms = new MemoryStream();
            g.ToSvgDocument().Save(ms);
            ms.Position = 0;
            var again = GcSvgDocument.FromStream(ms);
            Assert.Equal(new SvgLength(100), again.RootSvg.Height);
            // The reloaded document must save to exactly the same XML as the first one.
            Assert.Equal(xml.ToString(), Write(again).ToString());
        }
    
        [Fact]
        public void SvgMarkupIsDrawnFittedIntoTheRectangle()
        {
            const string markup = "<svg xmlns='http://www.w3.org/2000/svg' width='20' height='10' viewBox='0 0 20 10'>"
                + "<rect x='0' y='0' width='10' height='10' style='fill:#ff0000'/>"
                + "<g transform='translate(10 0)' fill='blue'><circle cx='5' cy='5' r='4'/></g>"
                + "<rect x='0' y='0' width='20' height='10' fill='none' stroke='none'/></svg>";
            var doc = GcSvgDocument.FromStream(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(markup)));
            using var bmp = new GcBitmap(40, 40, true, 96, 96);
            using (var g = bmp.CreateGraphics(Color.White))
                g.DrawSvg(doc, new RectangleF(0, 0, 40, 40));
            // 20 x 10 fitted into 40 x 40: scaled by 2 and centred vertically (10 to 30).
            Assert.Equal(Color.Red.ToArgb(), (int)(bmp[10, 20] | 0xFF000000));
            // The circle centred at (15, 5) with radius 4 maps to (30, 20) with radius 8, so (30,
            // 20) is blue.
            Assert.Equal(Color.Blue.ToArgb(), (int)(bmp[30, 20] | 0xFF000000));
            // (10, 5) is above the fitted band, which runs from y = 10 to y = 30, so it keeps the
            // white background.
            Assert.Equal(Color.White.ToArgb(), (int)(bmp[10, 5] | 0xFF000000));
            // (21, 11) lies just right of the red square (0–20) and about 12.7 from the circle's
            // centre, which is more than its radius of 8. The last rect has neither fill nor
            // stroke, so it paints nothing there.
            Assert.Equal(Color.White.ToArgb(), (int)(bmp[21, 11] | 0xFF000000));
        }
    }
}
