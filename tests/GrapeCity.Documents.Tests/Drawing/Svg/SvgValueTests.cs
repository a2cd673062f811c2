/*
 * Checks how SVG value types are parsed and computed: lengths and units, point lists, viewBox
 * fitting, transform lists, colours and path data. Each case pairs an input string with the
 * numbers it must produce, worked out with the unit and fitting rules. PathLog is an IPath that
 * records each call as a line of text. SvgPathData.AddTo is run against it so the sequence of
 * figures, segments and absolute points can be compared as strings. The last case builds path data
 * with SvgPathBuilder and checks its text form.
 */
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Svg;
using Xunit;

namespace GrapeCity.Documents.Tests.Drawing.Svg
{
    public class SvgValueTests
    {
        [Fact]
        public void LengthsParseAndConvert()
        {
            // Whitespace around the number is ignored, and "cm" gives the Centimeters unit.
            Assert.Equal(new SvgLength(2.5f, SvgLengthUnits.Centimeters), SvgLength.Parse(" 2.5cm "));
            Assert.Equal(SvgLength.Auto, SvgLength.Parse("auto"));
            Assert.False(SvgLength.TryParse("12qq", out _));
            // ToPixels takes the percent base and then the font size: 1in = 96 px, 25% of 200 =
            // 50, and 1.5em × 16 = 24.
            Assert.Equal(96f, SvgLength.Parse("1in").ToPixels(0, 16), 3);
            Assert.Equal(50f, SvgLength.Parse("25%").ToPixels(200, 16), 3);
            Assert.Equal(24f, SvgLength.Parse("1.5em").ToPixels(0, 16), 3);
            // The diagonal base is √(w² + h²) / √2. With w = 3√2 and h = 4√2 this is √50 / √2 = 5.
            Assert.Equal(5f, SvgLength.GetPercentBase(LengthAxis.Diagonal, 3 * MathF.Sqrt(2), 4 * MathF.Sqrt(2)), 3);
            Assert.Equal("2.5cm", SvgLength.Parse("2.5cm").ToString());
        }

        [Fact]
        public void PointsViewBoxAndTransforms()
        {
            // Numbers can run together: "30-40.5.5" splits at the minus sign and at the second dot
            // into 30, −40.5 and .5. That gives the points (10, 20), (30, −40.5) and (.5, 7).
            var pts = SvgPoint.ParseList("10,20 30-40.5.5 7");
            Assert.Equal(3, pts.Count);
            Assert.Equal(-40.5f, pts[1].Y.Value);
            Assert.Equal(0.5f, pts[2].X.Value);
            var vb = SvgViewBox.Parse("0 0 100 50");
            // xMidYMid meet into 200 x 200: scale 2, centred vertically.
            var m = SvgPreserveAspectRatio.Default.GetTransform(vb, new RectangleF(0, 0, 200, 200));
            // The default xMidYMid meet fits 100×50 into 200×200: the scale is min(2, 4) = 2 and
            // the content is 200×100 centred with a y offset of 50, so (100, 50) maps to (200,
            // 150).
            Assert.Equal(new Vector2(200, 150), Vector2.Transform(new Vector2(100, 50), m));
            var slice = SvgPreserveAspectRatio.Parse("xMinYMax slice");
            m = slice.GetTransform(vb, new RectangleF(0, 0, 200, 200));
            // Slice takes the larger scale, 4, giving 400×200. xMin puts the x offset at 0, and
            // yMax gives 200 − 200 = 0, so (100, 50) maps to (400, 200).
            Assert.Equal(new Vector2(400, 200), Vector2.Transform(new Vector2(100, 50), m));
            // translate then scale: the scale applies first.
            var t = SvgTransform.CreateTransformMatrix(SvgTransform.ParseList("translate(10,5) scale(2)"));
            // (1, 1) is scaled to (2, 2) and then moved by (10, 5) to (12, 7).
            Assert.Equal(new Vector2(12, 7), Vector2.Transform(new Vector2(1, 1), t));
            var r = SvgTransform.CreateTransformMatrix(SvgTransform.ParseList("rotate(90 1 1)"));
            // Rotating 90° about (1, 1): (2, 1) is (1, 0) from the centre, turns to (0, 1), and
            // lands at (1, 2).
            var p = Vector2.Transform(new Vector2(2, 1), r);
            Assert.Equal(1f, p.X, 4);
            Assert.Equal(2f, p.Y, 4);
            Assert.Throws<FormatException>(() => SvgTransform.ParseList("wobble(1)"));
        }

        [Fact]
        public void ColoursParse()
        {
            // The short form doubles each digit: #123 becomes #112233.
            Assert.Equal(Color.FromArgb(255, 0x11, 0x22, 0x33).ToArgb(), SvgColor.Parse("#123").Rgb.ToArgb());
            // Eight hex digits are read as RRGGBBAA, so 0x80 becomes the alpha.
            Assert.Equal(Color.FromArgb(0x80, 0xAA, 0xBB, 0xCC).ToArgb(), SvgColor.Parse("#aabbcc80").Rgb.ToArgb());
            // 50% of 255 = 127.5 and alpha 0.5 × 255 = 127.5 both round to 128.
            Assert.Equal(Color.FromArgb(128, 255, 0, 128).ToArgb(), SvgColor.Parse("rgba(100%, 0, 50%, 0.5)").Rgb.ToArgb());
            Assert.Equal(Color.FromArgb(255, 0x64, 0x95, 0xED).ToArgb(), SvgColor.Parse("CornflowerBlue").Rgb.ToArgb());
            Assert.True(SvgColor.Parse("currentColor").IsCurrentColor);
            Assert.False(SvgColor.TryParse("WindowText", out _)); // a system colour, no CSS name
            Assert.False(SvgColor.TryParse("#12345", out _));
        }

        // Records what a path is given, one line per call.
        private sealed class PathLog : IPath
        {
            /// <summary>
            /// One entry per call, with coordinates printed to at most two decimals, so a whole
            /// path can be compared as a list of strings.
            /// </summary>
            public readonly List<string> Log = new List<string>();
            public bool FigureStarted { get; private set; }
            public bool FigureHasSegments { get; private set; }
            private static string F(PointF p) => $"{p.X:0.##},{p.Y:0.##}";
            public void SetFillMode(FillMode fillMode) { }
            public FillMode GetFillMode() => default;
            /// <summary>
            /// Starting a figure clears FigureHasSegments until a segment is added.
            /// </summary>
            public void BeginFigure(PointF p) { FigureStarted = true; FigureHasSegments = false; Log.Add("B " + F(p)); }
            public void AddLine(PointF p) { FigureHasSegments = true; Log.Add("L " + F(p)); }
            public void AddBezier(PointF a, PointF b, PointF c) { FigureHasSegments = true; Log.Add($"C {F(a)} {F(b)} {F(c)}"); }
            public void AddQuadraticBezier(PointF a, PointF b) { FigureHasSegments = true; Log.Add($"Q {F(a)} {F(b)}"); }
            public void AddArc(ArcSegment a) { FigureHasSegments = true; Log.Add($"A {F(a.Point)} {a.Size.Width},{a.Size.Height} {a.ArcSize} {a.SweepDirection}"); }
            public void EndFigure(FigureEnd e) { FigureStarted = false; Log.Add("E " + e); }
            public void CancelFigure() { FigureStarted = false; Log.Add("X"); }
            public void AddRect(RectangleF r, FigureEnd e) { }
            public void AddEllipse(RectangleF r, FigureEnd e) { }
            public void Close() => IsClosed = true;
            public bool IsClosed { get; private set; }
            public RectangleF GetBounds(Matrix3x2 m) => RectangleF.Empty;
            public void Dispose() { }
        }

        [Fact]
        public void PathDataParsesAndBuilds()
        {
            // Implicit lines after a move, relative commands, smooth curves, packed arc flags, and
            // an error that keeps what came before it.
            var d = SvgPathData.Parse("M10 10 20 10l0 10h-5v5 C0,0 5,5 10,0 s10-5 20 0 q5 5 10 0t10 0 a5 5 0 1010 0 z m1 1 # junk");
            // Twelve segments are parsed: M, implicit L, l, h, v, C, s, q, t, a, z and m. Parsing
            // stops at '#', and the segments before it are kept.
            Assert.Equal(12, d.Segments.Count);
            var log = new PathLog();
            d.AddTo(log);
            // s reflects the last control point: 2·(10, 0) − (5, 5) = (15, −5). t reflects (35, 5)
            // about (40, 0) to get (45, −5). The packed arc flags "10" are large = 1 and sweep = 0
            // (counterclockwise), with the end at (50, 0) + (10, 0). After z the current point is
            // the start, (10, 10), so "m1 1" moves to (11, 11). Figures that get no segment end
            // with X.
            Assert.Equal(new[]
            {
                "B 10,10", "L 20,10", "L 20,20", "L 15,20", "L 15,25",
                "C 0,0 5,5 10,0", "C 15,-5 20,-5 30,0", "Q 35,5 40,0", "Q 45,-5 50,0",
                "A 60,0 5,5 Large Counterclockwise", "E Closed", "B 10,10", "X", "B 11,11", "X",
            }, log.Log);
            // Data that does not start with a move yields an empty path.
            Assert.True(SvgPathData.Parse("L 1 1").IsEmpty);
            var pb = new SvgPathBuilder();
            pb.AddMoveTo(false, 1, 2);
            pb.AddEllipticalArc(false, 3, 3, 0, ArcSize.Small, SweepDirection.Clockwise, 7, 2);
            pb.AddClosePath(true);
            // ArcSize.Small is written as flag 0 and Clockwise as 1, and a relative close path is
            // written as a lowercase z.
            Assert.Equal("M 1 2 A 3 3 0 0 1 7 2 z", pb.ToPathData().ToString());
        }
    }
}
