using System.Drawing;
using System.Xml.Linq;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Svg;
using GrapeCity.Documents.Text;
using Xunit;

namespace GrapeCity.Documents.Tests.lead
{
    public class SvgGraphicsTests
    {
        static readonly XNamespace Svg = GcSvgDocument.SvgNamespace;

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
            Assert.Equal("0.502", (string)fill.Attribute("fill-opacity"));
            Assert.StartsWith("matrix(1.333 0 0 1.333 0 0)", (string)fill.Attribute("transform"));
            var stroke = paths.First(p => (string)p.Attribute("stroke") == "#0000ff");
            Assert.NotNull(stroke.Attribute("stroke-dasharray"));
            var clipId = (string)root.Descendants(Svg + "clipPath").Single().Attribute("id");
            Assert.Equal("url(#" + clipId + ")", (string)stroke.Parent.Attribute("clip-path"));
            var text = root.Descendants(Svg + "text").Single();
            Assert.Equal("Hi", text.Value);
            Assert.Equal(2, ((string)text.Attribute("x")).Split(' ').Length);

            // Read back: the root's size and every element come again.
            var ms = new MemoryStream();
            g.ToSvgDocument().Save(ms);
            ms.Position = 0;
            var again = GcSvgDocument.FromStream(ms);
            Assert.Equal(new SvgLength(100), again.RootSvg.Height);
            Assert.Equal(xml.ToString(), Write(again).ToString());
        }
    }
}
