using System.Drawing;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Svg;
using Xunit;

namespace GrapeCity.Documents.Tests.Drawing.Svg
{
    public class SvgElementTests
    {
        static int Px(GcBitmap bmp, int x, int y) => (int)(bmp[x, y] | 0xFF000000);

        [Fact]
        public void MeasureGivesTheDrawnBoundsAtTheOriginAndResolution()
        {
            string markup = "<svg xmlns='http://www.w3.org/2000/svg' width='100' height='100'><rect x='10' y='20' width='30' height='40' fill='#ff0000'/></svg>";
            var doc = GcSvgDocument.FromStream(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(markup)));
            var bounds = doc.Measure(new PointF(5, 5), 192);
            Assert.Equal(25, bounds.X, 3);
            Assert.Equal(45, bounds.Y, 3);
            Assert.Equal(60, bounds.Width, 3);
            Assert.Equal(80, bounds.Height, 3);
        }

        [Fact]
        public void ParsedElementsDrawThroughTheirClasses()
        {
            // A 2 x 1 bitmap (red, blue) as a data URL.
            using var pic = new GcBitmap(2, 1, true);
            pic[0, 0] = 0xFFFF0000;
            pic[1, 0] = 0xFF0000FF;
            var png = new MemoryStream();
            pic.SaveAsPng(png);
            var dataUrl = "data:image/png;base64," + System.Convert.ToBase64String(png.ToArray());
            // 100 x 100 user units on a 200 x 200 bitmap: every user unit is 2 pixels.
            string markup = "<svg xmlns='http://www.w3.org/2000/svg' xmlns:xlink='http://www.w3.org/1999/xlink' width='100' height='100'>"
                + "<defs><rect id='r' width='10' height='10' fill='#00ff00'/>"
                + "<linearGradient id='lg'><stop offset='0' stop-color='#ff0000'/><stop offset='100%' stop-color='#0000ff'/></linearGradient></defs>"
                + "<rect x='0' y='0' width='50%' height='20' rx='5' fill='#ff0000'/>"
                + "<g transform='translate(60 0)' color='#0000ff'><circle cx='10' cy='10' r='10' fill='currentColor'/></g>"
                + "<style>polygon.m { fill: #ff00ff } .m { fill: #000000 }</style>"
                + "<polygon class='m' points='0,30 20,30 20,50 0,50' fill='#00ff00'/>"
                + "<svg x='30' y='30' width='20' height='20' viewBox='0 0 10 10'><path d='M0 0 H10 V10 H0 Z' fill='#00ffff'/></svg>"
                + "<use xlink:href='#r' x='60' y='30'/>"
                + "<switch><rect systemLanguage='xx' x='0' y='60' width='20' height='20' fill='#ff0000'/>"
                + "<rect x='0' y='60' width='20' height='20' fill='#ffff00'/></switch>"
                + "<line x1='30' y1='70' x2='50' y2='70' stroke='#000000' stroke-width='4' stroke-dasharray='5'/>"
                + "<rect x='60' y='80' width='40' height='20' fill='url(#lg)'/>"
                + "<image x='30' y='80' width='20' height='20' xlink:href='" + dataUrl + "'/></svg>";
            var doc = GcSvgDocument.FromStream(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(markup)));
            var kids = doc.RootSvg.Children;
            Assert.IsType<SvgDefsElement>(kids[0]);
            var rect = Assert.IsType<SvgRectElement>(kids[1]);
            Assert.Equal(new SvgLength(50, SvgLengthUnits.Percentage), rect.Width);
            Assert.IsType<SvgCircleElement>(kids[2].Children[0]);
            Assert.IsType<SvgUseElement>(kids[6]);

            using var bmp = new GcBitmap(200, 200, true, 96, 96);
            using (var g = bmp.CreateGraphics(Color.White))
                g.DrawSvg(doc, new RectangleF(0, 0, 200, 200));
            Assert.Equal(Color.Red.ToArgb(), Px(bmp, 90, 20));        // rect, width 50% of the viewport
            Assert.Equal(Color.White.ToArgb(), Px(bmp, 110, 20));     // beyond it
            Assert.Equal(Color.White.ToArgb(), Px(bmp, 1, 1));        // the rounded corner
            Assert.Equal(Color.Blue.ToArgb(), Px(bmp, 140, 20));      // circle moved by its group, in its colour
            Assert.Equal(Color.White.ToArgb(), Px(bmp, 123, 3));      // outside the circle
            Assert.Equal(Color.Magenta.ToArgb(), Px(bmp, 20, 80));    // polygon: the more specific style rule over its attribute
            Assert.Equal(Color.Cyan.ToArgb(), Px(bmp, 90, 90));       // nested svg: view box scaled by 2
            Assert.Equal(Color.Lime.ToArgb(), Px(bmp, 130, 70));      // use of the defs rect at 60, 30
            Assert.Equal(Color.Yellow.ToArgb(), Px(bmp, 20, 140));    // switch: the first child whose language fits
            Assert.Equal(Color.Black.ToArgb(), Px(bmp, 64, 140));     // line stroked with dashes of 5
            Assert.Equal(Color.White.ToArgb(), Px(bmp, 74, 140));
            Assert.Equal(Color.Black.ToArgb(), Px(bmp, 84, 140));
            Assert.Equal(Color.White.ToArgb(), Px(bmp, 80, 150));
            // The gradient runs across the rect's bounds: red at its left, blue at its right.
            var left = Color.FromArgb(Px(bmp, 122, 180));
            var right = Color.FromArgb(Px(bmp, 197, 180));
            Assert.True(left.R > 220 && left.B < 35 && right.B > 220 && right.R < 35, left + " " + right);
            // The image keeps its proportions (xMidYMid meet): 20 x 10 in the middle of its 20 x 20 box.
            Assert.IsType<SvgImageElement>(kids[kids.Count - 1]);
            Assert.Equal(Color.Red.ToArgb(), Px(bmp, 66, 180));
            Assert.Equal(Color.Blue.ToArgb(), Px(bmp, 94, 180));
            Assert.Equal(Color.White.ToArgb(), Px(bmp, 80, 166));
        }

        [Fact]
        public void TypedAttributesWriteBackAsRead()
        {
            const string markup = "<svg xmlns='http://www.w3.org/2000/svg' width='10' height='10'>"
                + "<rect id='a' x='1' width='5' height='5' fill='red' style='opacity:0.5'/></svg>";
            var doc = GcSvgDocument.FromStream(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(markup)));
            var rect = (SvgRectElement)doc.RootSvg.Children[0];
            rect.Height = new SvgLength(7);
            var copy = (SvgRectElement)rect.CreateCopy();
            copy.Width = null;
            var ms = new MemoryStream();
            doc.Save(ms);
            var text = System.Text.Encoding.UTF8.GetString(ms.ToArray());
            // Read order kept, unchanged values as written, a changed one formatted; the copy is apart from the original.
            Assert.Contains("<rect id=\"a\" x=\"1\" width=\"5\" height=\"7\" fill=\"red\" style=\"opacity:0.5\" />", text);
            Assert.Null(copy.Width);
            Assert.Equal(new SvgLength(7), copy.Height);
        }
    
        [Fact]
        public void TextRunsAreAnchoredAndTakeTheirSpansFill()
        {
            // "AB" black and "CD" red, the chunk centred on x = 50 with its baseline at y = 30; 2 pixels a unit.
            const string markup = "<svg xmlns='http://www.w3.org/2000/svg' width='100' height='40'>"
                + "<text x='50' y='30' font-size='20' font-family='DejaVu Sans' text-anchor='middle'>AB<tspan fill='#ff0000'>CD</tspan></text></svg>";
            var doc = GcSvgDocument.FromStream(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(markup)));
            Assert.IsType<SvgContentElement>(doc.RootSvg.Children[0].Children[0]);
            using var bmp = new GcBitmap(200, 80, true, 96, 96);
            using (var g = bmp.CreateGraphics(Color.White))
                g.DrawSvg(doc, new RectangleF(0, 0, 200, 80));
            int blackMin = 999, blackMax = -1, redMin = 999, redMax = -1, inkTop = 999, inkBottom = -1;
            for (int y = 0; y < 80; y++)
                for (int x = 0; x < 200; x++)
                {
                    var c = Color.FromArgb(Px(bmp, x, y));
                    bool black = c.R < 60 && c.G < 60 && c.B < 60, red = c.R > 200 && c.G < 60 && c.B < 60;
                    if (black) { blackMin = System.Math.Min(blackMin, x); blackMax = System.Math.Max(blackMax, x); }
                    if (red) { redMin = System.Math.Min(redMin, x); redMax = System.Math.Max(redMax, x); }
                    if (black || red) { inkTop = System.Math.Min(inkTop, y); inkBottom = System.Math.Max(inkBottom, y); }
                }
            Assert.True(blackMax < redMin, "the span follows the text");
            Assert.InRange(blackMin + redMax, 190, 210);   // centred on pixel 100
            Assert.InRange(inkBottom, 57, 61);              // capitals sit on the baseline (pixel 60)
            Assert.InRange(inkTop, 28, 36);                 // cap height of a 40-pixel font
        }

        [Fact]
        public void PatternsTileAndMarkersSitOnVertices()
        {
            // A 10 x 10 tile with a red 5 x 5 square fills a 40 x 20 rect; a line ends in a blue 4 x 4 marker square
            // centred on its end, scaled by the stroke width (2) and turned along the line (downwards).
            const string markup = "<svg xmlns='http://www.w3.org/2000/svg' width='100' height='100'><defs>"
                + "<pattern id='p' width='10' height='10' patternUnits='userSpaceOnUse'><rect width='5' height='5' fill='#ff0000'/></pattern>"
                + "<marker id='m' markerWidth='4' markerHeight='4' refX='2' refY='2' orient='auto'><rect width='4' height='2' fill='#0000ff'/></marker></defs>"
                + "<rect x='0' y='0' width='40' height='20' fill='url(#p)'/>"
                + "<line x1='60' y1='10' x2='60' y2='60' stroke='#000000' stroke-width='2' marker-end='url(#m)'/></svg>";
            var doc = GcSvgDocument.FromStream(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(markup)));
            using var bmp = new GcBitmap(100, 100, true, 96, 96);
            using (var g = bmp.CreateGraphics(Color.White))
                g.DrawSvg(doc, new RectangleF(0, 0, 100, 100));
            Assert.Equal(Color.Red.ToArgb(), Px(bmp, 2, 2));
            Assert.Equal(Color.White.ToArgb(), Px(bmp, 7, 7));
            Assert.Equal(Color.Red.ToArgb(), Px(bmp, 32, 12));
            Assert.Equal(Color.White.ToArgb(), Px(bmp, 45, 2));      // outside the rect
            // The marker (8 x 8 after the stroke scale) turned 90 degrees: its blue half lies right of the line's end.
            Assert.Equal(Color.Blue.ToArgb(), Px(bmp, 62, 60));
            Assert.Equal(Color.Blue.ToArgb(), Px(bmp, 62, 57));
            Assert.NotEqual(Color.Blue.ToArgb(), Px(bmp, 57, 60));
            Assert.Equal(Color.White.ToArgb(), Px(bmp, 66, 60));
        }

        [Fact]
        public void AClipPathBuiltInCodeCropsTheDrawing()
        {
            // As the spreadsheet part crops an SVG picture: a clipPath with a rect, referred to by the root's ClipPath.
            var doc = GcSvgDocument.FromStream(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(
                "<svg xmlns='http://www.w3.org/2000/svg' width='20' height='10'><rect width='20' height='10' fill='url(#none) #ff0000'/></svg>")));
            var clip = new SvgClipPathElement { ID = "c" };
            clip.Children.Add(new SvgRectElement { Width = new SvgLength(10), Height = new SvgLength(10) });
            doc.RootSvg.Children.Add(clip);
            doc.RootSvg.ClipPath = new SvgReference(clip.ID);
            Assert.Equal(SvgPaintType.Server, doc.RootSvg.Children[0].Fill.PaintType);
            using var bmp = new GcBitmap(20, 10, true, 96, 96);
            using (var g = bmp.CreateGraphics(Color.White))
                g.DrawSvg(doc, new RectangleF(0, 0, 20, 10));
            Assert.Equal(Color.Red.ToArgb(), Px(bmp, 5, 5));      // a missing paint server falls back to its colour
            Assert.Equal(Color.White.ToArgb(), Px(bmp, 15, 5));   // clipped away
        }

        [Fact]
        public void AMissingSideOfTheSizeComesFromTheViewBox()
        {
            var doc = GcSvgDocument.FromStream(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(
                "<svg xmlns='http://www.w3.org/2000/svg' height='75pt' viewBox='0 0 200 100'/>")));
            Assert.Equal(new SizeF(150, 75), doc.GetIntrinsicSize(SvgLengthUnits.Points));
            Assert.Equal(SizeF.Empty, GcSvgDocument.FromStream(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(
                "<svg xmlns='http://www.w3.org/2000/svg' width='50%'/>"))).GetIntrinsicSize(SvgLengthUnits.Pixels));
        }

        [Fact]
        public void SettingHrefOfAUseWithBothSpellingsDrawsTheNewTarget()
        {
            const string markup = "<svg xmlns='http://www.w3.org/2000/svg' xmlns:xlink='http://www.w3.org/1999/xlink' width='10' height='10'>"
                + "<defs><rect id='r' width='10' height='10' fill='#ff0000'/><rect id='b' width='10' height='10' fill='#0000ff'/></defs>"
                + "<use href='#r' xlink:href='#r'/></svg>";
            var doc = GcSvgDocument.FromStream(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(markup)));
            ((SvgUseElement)doc.RootSvg.Children[1]).Href = new SvgReference("b");
            using var bmp = new GcBitmap(10, 10, true, 96, 96);
            using (var g = bmp.CreateGraphics(Color.White))
                g.DrawSvg(doc, new RectangleF(0, 0, 10, 10));
            Assert.Equal(Color.Blue.ToArgb(), Px(bmp, 5, 5));
        }
    }
}
