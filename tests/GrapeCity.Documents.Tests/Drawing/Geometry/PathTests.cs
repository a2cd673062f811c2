/*
 * Exercises the vector pipeline from figure to pixel. Paths are built and flattened through a
 * transform, widened by pens, and combined into regions. Each region is mapped with MapToDevice
 * before its spans, coverage or painting are used. The results are then painted into bitmaps
 * through blend functions, image samplers, brush fills and the renderer. Each test builds its
 * inputs from scratch, and the expected values are traced by hand from the geometry.
 */
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using Xunit;

namespace GrapeCity.Documents.Tests.Drawing.Geometry
{
    public class PathTests
    {
        /// <summary>
        /// Unites the device-space extents of every figure that flattens through m and skips the
        /// others. If none flatten, the start values survive and FromLTRB gives a rectangle with
        /// negative width and height.
        /// </summary>
        private static RectangleF Bounds(GraphicsPath p, Matrix3x2 m)
        {
            float l = float.MaxValue, t = float.MaxValue, r = float.MinValue, b = float.MinValue;
            foreach (var f in p.Figures)
            {
                if (!f.Flatten(m))
                    continue;
                l = Math.Min(l, f.TransformedMinX); t = Math.Min(t, f.TransformedMinY);
                r = Math.Max(r, f.TransformedMaxX); b = Math.Max(b, f.TransformedMaxY);
            }
            return RectangleF.FromLTRB(l, t, r, b);
        }

        [Fact]
        public void FiguresFlattenThroughTheTransform()
        {
            var pb = new PathBuilder(4);
            pb.BeginFigure(0, 0);
            pb.AddLine(10, 0);
            // The curve runs from (10, 0) through control point (10, 10) to (0, 10), and the
            // closed figure returns to (0, 0).
            pb.AddQuadraticBezier(new PointF(10, 10), new PointF(0, 10));
            pb.EndFigure(true);
            pb.BeginFigure(5, 5);
            pb.AddLine(6, 6); // a line has no area
            pb.EndFigure(false);
            // The builder's scale of 2 is baked into the path, and the Flatten translation of (1,
            // 1) is applied on top of it: x goes from 0..10 to 0..20, then to 1..21.
            var path = pb.ToPath(FillMode.Winding, Matrix3x2.CreateScale(2));
            Assert.Equal(2, path.Figures.Length);
            var f = path.Figures[0];
            Assert.True(f.Flatten(Matrix3x2.CreateTranslation(1, 1)));
            Assert.Equal(1f, f.TransformedMinX);
            Assert.Equal(1f, f.TransformedMinY);
            // Max X is 10 × 2 + 1 = 21, reached along the right side. Further on, the curve
            // midpoint is 0.25·10 + 0.5·10 + 0.25·0 = 7.5 on each axis before both transforms.
            Assert.Equal(21f, f.TransformedMaxX, 3);
            // The quadratic passes (7.5, 7.5) at t = 1/2: (16, 16) after the transforms.
            Assert.Contains(f.TransformedPoints, q => Math.Abs(q.X - 16f) < 0.01f && Math.Abs(q.Y - 16f) < 0.01f);
            // Only three vertices are given, so more than 6 points means the curve was subdivided.
            Assert.True(f.TransformedPoints.Length > 6);
            // For this closed figure, MaxIntersections equals the flattened point count; the
            // figure that fails to flatten reports 0.
            Assert.Equal(f.TransformedPoints.Length, f.MaxIntersections);
            // The open two-point line encloses no area, so Flatten returns false even with the
            // identity transform.
            Assert.False(path.Figures[1].Flatten(Matrix3x2.Identity));
            Assert.Equal(0, path.Figures[1].MaxIntersections);
            // A rectangle of zero width also fails to flatten.
            Assert.False(new RectangularFigure(0, 0, 0, 5).Flatten(Matrix3x2.Identity));
        }

        [Fact]
        public void WidenCoversThePenArea()
        {
            var pb = new PathBuilder();
            pb.BeginFigure(0, 0);
            pb.AddLine(10, 0);
            pb.EndFigure(false);
            var line = pb.ToPath(FillMode.Winding, Matrix3x2.Identity);
            // A pen of width 2 puts the outline 1 unit either side of the line, and with the
            // default cap the ends stay at x = 0 and x = 10.
            Assert.Equal(RectangleF.FromLTRB(0, -1, 10, 1), Bounds(line.Widen(new Pen(2f)), Matrix3x2.Identity));
            // A square cap pushes each end out by half the width, to -1 and 11.
            Assert.Equal(RectangleF.FromLTRB(-1, -1, 11, 1), Bounds(line.Widen(new Pen(2f) { LineCap = PenLineCap.Square }), Matrix3x2.Identity));
            // Pen width 1 with a 2-on, 2-off pattern along a 10-unit line.
            var dashed = line.Widen(new Pen(1f) { DashPattern = new[] { 2f, 2f } });
            Assert.Equal(3, dashed.Figures.Length); // dashes at 0-2, 4-6, 8-10
            Assert.Equal(FillMode.Winding, dashed.FillMode);

            // A right-angle corner: the miter tip reaches the outer corner, a bevel does not.
            pb.Clear();
            // Clear lets the same builder start over; the new open figure turns a right angle at
            // (10, 0).
            pb.BeginFigure(0, 0);
            pb.AddLine(10, 0);
            pb.AddLine(10, 10);
            pb.EndFigure(false);
            var corner = pb.ToPath(FillMode.Winding, Matrix3x2.Identity);
            // With a miter join, the outer edges of the two segments meet at (11, -1), so the
            // bounds reach -1 at the top and 11 at the right.
            Assert.Equal(-1f, Bounds(corner.Widen(new Pen(2f) { LineJoin = PenLineJoin.Miter }), Matrix3x2.Identity).Top, 3);
            Assert.Equal(11f, Bounds(corner.Widen(new Pen(2f) { LineJoin = PenLineJoin.Miter }), Matrix3x2.Identity).Right, 3);
            // The bevel gives the same right bound, because the vertical segment's own side
            // already lies at x = 10 + 1.
            Assert.Equal(11f, Bounds(corner.Widen(new Pen(2f) { LineJoin = PenLineJoin.Bevel }), Matrix3x2.Identity).Right, 3);
        }

        [Fact]
        public void RegionsCombineAndCover()
        {
            // Two overlapping squares: their union and their intersection, in device space.
            var a = new Region(new RectangularFigure(0, 0, 4, 4));
            var b = new GraphicsPath(new IFigure[] { new RectangularFigure(2, 2, 4, 4) });
            // Each combination starts from its own Clone of a, so the intersection below is not
            // built on the union.
            var union = a.Clone().CombineWithPath(b, RegionCombineMode.Union, Matrix3x2.Identity);
            var inter = a.Clone().CombineWithPath(b, RegionCombineMode.Intersect, Matrix3x2.Identity);
            // MapToDevice returns true for a non-empty region and sets the device bounds read
            // next.
            Assert.True(union.MapToDevice(Matrix3x2.Identity));
            // The union of 0..4 and 2..6 on both axes spans 0..6 in x and in y.
            Assert.Equal((0f, 6f, 0f, 6f), (union.DeviceLeft, union.DeviceRight, union.DeviceTop, union.DeviceBottom));
            // At y = 3 the rows 0..4 and 2..6 overlap, so they merge into one span.
            Assert.Equal(new[] { (0f, 6f) }, union.GetSpans(3f).ToArray());
            // The intersection is the square 2..4, which the scale of 2 maps to 4..8 in device
            // space.
            Assert.True(inter.MapToDevice(Matrix3x2.CreateScale(2)));
            // y = 5 falls inside 4..8, so the row spans all of it; y = 2 lies above the square and
            // gives no span.
            Assert.Equal(new[] { (4f, 8f) }, inter.GetSpans(5f).ToArray());
            Assert.Empty(inter.GetSpans(2f));
            // The squares 0..1 and 5..6 do not meet, so their intersection is empty and
            // MapToDevice returns false.
            Assert.False(new Region(new RectangularFigure(0, 0, 1, 1)).CombineWithPath(
                new GraphicsPath(new IFigure[] { new RectangularFigure(5, 5, 1, 1) }), RegionCombineMode.Intersect, Matrix3x2.Identity).MapToDevice(Matrix3x2.Identity));

            // A ring: the alternate rule leaves the hole out, the winding rule (both squares
            // drawn the same way) fills it.
            var ring = new GraphicsPath(FillMode.Alternate, new IFigure[] { new RectangularFigure(0, 0, 10, 10), new RectangularFigure(3, 3, 4, 4) });
            // The second argument picks the fill rule, as the two rows at y = 5 show: false leaves
            // the hole 3..7 out, and true fills across 0..10.
            var alt = new Region(ring, false);
            alt.MapToDevice(Matrix3x2.Identity);
            Assert.Equal(new[] { (0f, 3f), (7f, 10f) }, alt.GetSpans(5f).ToArray());
            var wind = new Region(ring, true);
            wind.MapToDevice(Matrix3x2.Identity);
            Assert.Equal(new[] { (0f, 10f) }, wind.GetSpans(5f).ToArray());

            // Coverage of a pixel row: half-covered edge pixels, and a triangle's slope.
            var half = new Region(new RectangularFigure(0.5f, 0f, 2f, 1f));
            // The rectangle covers x 0.5..2.5 of row 0. Pixel 0 is half covered, pixel 1 fully,
            // pixel 2 half (2..2.5) and pixel 3 not at all.
            half.MapToDevice(Matrix3x2.Identity);
            // A fresh array for each call keeps the anti-aliased and aliased results apart.
            var cov = new float[4];
            half.AddCoverage(0, 0, cov, 4, false);
            Assert.Equal(new[] { 0.5f, 1f, 0.5f, 0f }, cov);
            var aliased = new float[4];
            // With the last argument true, each pixel is all or nothing: the expected row counts
            // pixel 0 in and pixel 2 out.
            half.AddCoverage(0, 0, aliased, 4, true);
            Assert.Equal(new[] { 1f, 1f, 0f, 0f }, aliased);
        }

        [Fact]
        public void BlendModesFollowTheCompositingFormulas()
        {
            (float, float, float) B(BlendMode m, (float r, float g, float b) src, (float r, float g, float b) dst)
            {
                // GetBlendFunction returns a delegate that overwrites the source channels, passed
                // by ref, with the result of blending them against the backdrop channels.
                var f = GrapeCity.Documents.Buffers.ContourFlags.GetBlendFunction(m);
                float r = src.r, g = src.g, b = src.b;
                f(ref r, ref g, ref b, dst.r, dst.g, dst.b);
                // Rounding to 3 places lets the exact tuple comparisons absorb float error.
                return ((float)Math.Round(r, 3), (float)Math.Round(g, 3), (float)Math.Round(b, 3));
            }
            var s = (0.2f, 0.5f, 0.8f);
            var d = (0.6f, 0.5f, 0.1f);
            Assert.Equal(s, B(BlendMode.Normal, s, d));
            // Multiply is s·d per channel: 0.2·0.6, 0.5·0.5 and 0.8·0.1.
            Assert.Equal((0.12f, 0.25f, 0.08f), B(BlendMode.Multiply, s, d));
            // Screen is s + d - s·d, for example 0.2 + 0.6 - 0.12 = 0.68 for red.
            Assert.Equal((0.68f, 0.75f, 0.82f), B(BlendMode.Screen, s, d));
            // Difference is |s - d| per channel: 0.4, 0 and 0.7.
            Assert.Equal((0.4f, 0f, 0.7f), B(BlendMode.Difference, s, d));
            // Darken keeps the smaller of each pair. The overlay below gives 1 - 2(1 - s)(1 - d)
            // where the backdrop exceeds 0.5 and 2·s·d elsewhere: 1 - 2·0.8·0.4 = 0.36, 2·0.5·0.5
            // = 0.5 and 2·0.8·0.1 = 0.16.
            Assert.Equal((0.2f, 0.5f, 0.1f), B(BlendMode.Darken, s, d));
            // Overlay is hard light with the roles swapped: backdrop 0.6 > 0.5 screens.
            Assert.Equal((0.36f, 0.5f, 0.16f), B(BlendMode.Overlay, s, d));
            // Luminosity keeps the backdrop's hue and saturation with the source's luminosity.
            var lum = B(BlendMode.Luminosity, s, d);
            // Only the luminosity, weighted 0.3, 0.59 and 0.11, is compared. The source's is 0.06
            // + 0.295 + 0.088 = 0.443, and two places allow for clipping and for the rounding in
            // B.
            Assert.Equal(0.3f * 0.2f + 0.59f * 0.5f + 0.11f * 0.8f, 0.3f * lum.Item1 + 0.59f * lum.Item2 + 0.11f * lum.Item3, 2);
            // SplitColor reads an ARGB value into unit floats: alpha 0x80 becomes 128/255, red
            // 0xFF becomes 1, green 0x40 becomes 64/255 and blue becomes 0.
            GrapeCity.Documents.Buffers.ContourFlags.SplitColor(0x80FF4000u, out float a, out float rr, out float gg, out float bb);
            Assert.Equal((128 / 255f, 1f, 64 / 255f, 0f), (a, rr, gg, bb));
        }

        [Fact]
        public unsafe void ImageSamplersMapDevicePixelsToTheImage()
        {
            // The Pixels array is row by row, so this is red and green on top with blue and white
            // below.
            using var img = new GcBitmap(2, 2, false);
            img.Pixels[0] = 0xFFFF0000; img.Pixels[1] = 0xFF00FF00; img.Pixels[2] = 0xFF0000FF; img.Pixels[3] = 0xFFFFFFFF;
            var row = new uint[6];
            // Drawn into (0, 0, 4, 4): each image pixel covers 2 x 2 device pixels.
            new NearestNeighborAlphaDraw(img, new RectangleF(0, 0, 4, 4), 1f).GetRow(0, 3, 6, Matrix3x2.Identity, row);
            // Device row 3 falls in the bottom image row, so x 0-1 are blue and x 2-3 white, while
            // x 4-5 lie outside the rectangle and stay 0.
            Assert.Equal(new uint[] { 0xFF0000FF, 0xFF0000FF, 0xFFFFFFFF, 0xFFFFFFFF, 0, 0 }, row);
            // Opacity 0.5 halves the alpha of the opaque red pixel to 0x80 and leaves its colour
            // as it is.
            new NearestNeighborOpaqueDraw(img, new RectangleF(0, 0, 4, 4), 0.5f).GetRow(0, 0, 1, Matrix3x2.Identity, row);
            Assert.Equal(0x80FF0000u, row[0]);
            // Between the red and the green pixel centres the linear sampler mixes them.
            new LinearAlphaDraw(img, new RectangleF(0, 0, 4, 4), 1f).GetRow(1, 0, 2, Matrix3x2.Identity, row);
            // The image pixel centres sit at device x 1 and 3. Pixel 1's centre at 1.5 is nearer
            // red, so red outweighs green there, and pixel 2's centre at 2.5 is nearer green.
            Assert.True(((row[0] >> 16) & 0xFF) > ((row[0] >> 8) & 0xFF) && ((row[1] >> 8) & 0xFF) > ((row[1] >> 16) & 0xFF));
            // Drawn into (0, 0, 1, 1) the downscaler averages all four pixels into one.
            var down = new DownscaleAlphaDraw(img, new RectangleF(0, 0, 1, 1), 1f, Matrix3x2.Identity);
            Assert.True(down.ownMapper);
            down.GetRow(0, 0, 1, Matrix3x2.Identity, row);
            // Each channel averages two 255s and two 0s, giving 127.5, stored as 0x80.
            Assert.Equal(0xFF808080u, row[0]);
            // With a rotation, the same downscaler reports ownMapper false, unlike the identity
            // case above.
            Assert.False(new DownscaleOpaqueDraw(img, new RectangleF(0, 0, 1, 1), 1f, Matrix3x2.CreateRotation(0.5f)).ownMapper);
        }

        [Fact]
        public void GradientFillsFollowTheBrushGeometry()
        {
            var row = new uint[4];
            var lin = new GrapeCity.Documents.Buffers.LinearGradientFill(new LinearGradientBrush(Color.Black, Color.White), new RectangleF(0, 0, 100, 10));
            // The translation moves pixel 0's centre, 0.5, to x = 50, the middle of the 100-wide
            // rectangle, so the blue byte sits near half of 255.
            lin.GetRow(0, 0, 1, Matrix3x2.CreateTranslation(49.5f, 0), row);
            Assert.InRange(row[0] & 0xFF, 126u, 129u);
            // The same pixel centre moves to -49.5, before the gradient starts.
            lin.GetRow(0, 0, 1, Matrix3x2.CreateTranslation(-50f, 0), row);
            Assert.Equal(0xFF000000u, row[0]); // padded past the start
            // Radial: the centre takes the start colour, past the end circle nothing unless the
            // brush covers the rectangle; a focal start circle shifts the gradient.
            // A hatch repeats its 8 x 8 pattern over device pixels.
            var hatch = new GrapeCity.Documents.Buffers.HatchBrushFill(new HatchBrush(HatchStyle.Vertical) { ForeColor = Color.Black, BackColor = Color.White });
            var hrow = new uint[10];
            // Columns 0 and 8 are black, one vertical line per 8 device pixels.
            hatch.GetRow(0, 3, 10, Matrix3x2.Identity, hrow);
            Assert.Equal(new uint[] { 0xFF000000, 0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF, 0xFF000000, 0xFFFFFFFF }, hrow);
            // An image brush repeats the bitmap from the user origin, at its size in 1/96 inch.
            using var tile = new GcBitmap(2, 1, true);
            tile[0, 0] = 0xFFFF0000; tile[1, 0] = 0xFF00FF00;
            new GrapeCity.Documents.Buffers.ImageBrushFill(new ImageBrush(tile) { Opacity = 0.5f }).GetRow(0, 0, 4, Matrix3x2.Identity, hrow);
            // Opacity 0.5 becomes alpha 0x80 on every sample, and the red and green pixels
            // alternate from x = 0.
            Assert.Equal(new uint[] { 0x80FF0000, 0x8000FF00, 0x80FF0000, 0x8000FF00 }, hrow.Take(4).ToArray());
            var rb = new RadialGradientBrush(Color.Red, Color.Blue);
            var rad = new GrapeCity.Documents.Buffers.RadialGradientFill(rb, new RectangleF(0, 0, 10, 10));
            // Pixel (4, 4) has centre (4.5, 4.5), and the 0.5 shift lands it on (5, 5), the
            // rectangle's centre.
            rad.GetRow(4, 4, 2, Matrix3x2.CreateTranslation(0.5f, 0.5f), row);
            Assert.Equal(0xFFFF0000u, row[0]);
            rad.GetRow(0, 0, 1, Matrix3x2.Identity, row); // a corner, outside the end circle
            // The corner's centre (0.5, 0.5) is about 6.36 from the centre (5, 5).
            Assert.Equal(0u, row[0]);
            rb.CoverRectangle = true;
            new GrapeCity.Documents.Buffers.RadialGradientFill(rb, new RectangleF(0, 0, 10, 10)).GetRow(0, 0, 1, Matrix3x2.Identity, row);
            // With CoverRectangle set, the same corner takes the end colour, blue, instead of 0.
            Assert.Equal(0xFF0000FFu, row[0]);
            rb.CenterOfStartCircle = new PointF(0.25f, 0.5f);
            // The start centre (0.25, 0.5) is relative to the 10 × 10 rectangle, which gives (2.5,
            // 5). Pixel (2, 4) has centre (2.5, 4.5), and the 0.5 shift lands it exactly there.
            new GrapeCity.Documents.Buffers.RadialGradientFill(rb, new RectangleF(0, 0, 10, 10)).GetRow(2, 4, 1, Matrix3x2.CreateTranslation(0f, 0.5f), row);
            Assert.Equal(0xFFFF0000u, row[0]); // the focal point itself
        }

        [Fact]
        public void ScanlineCrossingsAndClipping()
        {
            var outer = new[] { new PointF(0, 0), new PointF(4, 0), new PointF(4, 4), new PointF(0, 4) };
            var inner = new[] { new PointF(1, 1), new PointF(3, 1), new PointF(3, 3), new PointF(1, 3) };
            var edges = new float[8];
            // FindCrossings writes the sorted x crossings of all contours at the given y into
            // edges and returns how many there are. At y = 2 the outer sides give 0 and 4, and the
            // inner sides give 1 and 3.
            int n = GrapeCity.Documents.Buffers.ContourFlags.FindCrossings(new[] { outer, inner }, edges, 2f);
            Assert.Equal(new[] { 0f, 1f, 3f, 4f }, edges.Take(n).ToArray());
            Assert.Equal(2, GrapeCity.Documents.Buffers.ContourFlags.FindCrossings(new[] { outer, inner }, edges, 0f)); // top edge row: the sides only
            n = GrapeCity.Documents.Buffers.ContourFlags.FindCrossings(new[] { outer, inner }, edges, 2f);
            // ClipSpans treats the values as pairs and cuts them to 0.5..0.9. The span 0..1
            // shrinks to 0.5..0.9, and 3..4 lies wholly outside and is dropped, leaving 2 values.
            n = GrapeCity.Documents.Buffers.ContourFlags.ClipSpans(edges, n, 0.5f, 0.9f);
            Assert.Equal(new[] { 0.5f, 0.9f }, edges.Take(n).ToArray());
            var region = new Region(new IFigure[] { new PolygonFigure(outer), new PolygonFigure(inner) });
            region.MapToDevice(Matrix3x2.Identity);
            // GetEdges clips the crossings at y = 2 to 0.5..10, so only the first span's start
            // moves, and the inner square stays a hole.
            n = region.GetScanlineSpans().GetEdges(out var spans, 2f, 0.5f, 10f);
            Assert.Equal(new[] { 0.5f, 1f, 3f, 4f }, spans.Take(n).ToArray());
        }

        [Fact]
        public void PixelHelpersPaintSourceOver()
        {
            // Source-over: red is 255·128/255 = 128 (0x80), blue is 255·(1 - 128/255) = 127
            // (0x7F), and alpha stays 0xFF.
            Assert.Equal(0xFF80007Fu, GrapeCity.Documents.Buffers.ContourFlags.Blend(0xFF0000FFu, 0x80FF0000u));
            // Zero coverage leaves the destination as it was.
            Assert.Equal(0xFF0000FFu, GrapeCity.Documents.Buffers.ContourFlags.BlendCoverage(0xFF0000FFu, 0x80FF0000u, 0f));
            // Over a transparent pixel of an opaque target the colour is mixed with black.
            Assert.Equal(0xFF800000u, GrapeCity.Documents.Buffers.ContourFlags.BlendOpaque(0x00000000u, 0x80FF0000u));
            // Full coverage with an opaque source gives the source itself.
            Assert.Equal(0xFFFF0000u, GrapeCity.Documents.Buffers.ContourFlags.BlendOpaqueCoverage(0xFF000000u, 0xFFFF0000u, 1f));
            // A gray mask value of 128 halves the alpha from 0x80 to 0x40 and keeps the colour.
            Assert.Equal(0x40123456u, GrapeCity.Documents.Buffers.ContourFlags.ApplyGrayMask(0x80123456u, 128));
            // A pixel with zero alpha is not visible, whatever its colour.
            Assert.False(GrapeCity.Documents.Buffers.ContourFlags.IsVisible(0x00FFFFFFu));
            // MakeOpaque sets the alpha to 0xFF and keeps the colour.
            Assert.Equal(0xFF123456u, GrapeCity.Documents.Buffers.ContourFlags.MakeOpaque(0x00123456u, true));
        }

        [Fact]
        public void RegionsPaintIntoBitmaps()
        {
            using var bmp = new GcBitmap(10, 10, true);
            bmp.Clear(0xFFFFFFFF);
            using var updated = new BilevelBitmap(10, 10);
            // The rectangle spans x 2.5..7.5 and y 2..6, so column 2 is half covered and row 6
            // lies outside.
            var region = new Region(new RectangularFigure(2.5f, 2f, 5f, 4f));
            Assert.True(region.MapToDevice(Matrix3x2.Identity));
            // Pixel (4, 3) lies fully inside, (8, 3) is right of the edge and (4, 6) is just below
            // it.
            RegionPainter.Paint(bmp, region, 0, 10, 0, 10, 0xFFFF0000, null, Matrix3x2.Identity, BlendMode.Normal, false, 5, null, updated);
            Assert.Equal(0xFFFF0000u, bmp[4, 3]);
            Assert.InRange((bmp[2, 3] >> 8) & 0xFF, 126u, 129u); // half covered: red half over white
            Assert.Equal(0xFFFFFFFFu, bmp[8, 3]);
            Assert.Equal(0xFFFFFFFFu, bmp[4, 6]);
            Assert.True(updated[4, 3]); // painted pixels set their bit
            Assert.False(updated[8, 3]);
            // Multiply darkens the red by the gray; a linear gradient source paints its colours.
            RegionPainter.Paint(bmp, region, 0, 10, 0, 10, 0xFF808080, null, Matrix3x2.Identity, BlendMode.Multiply, true, 1, null, null);
            // Multiply gives 0xFF·0x80/0xFF = 0x80 in red, while green and blue stay 0.
            Assert.Equal(0xFF800000u, bmp[4, 3]);
            var grad = new GrapeCity.Documents.Buffers.LinearGradientFill(new LinearGradientBrush(Color.Black, Color.White), new RectangleF(0, 0, 10, 10));
            // The pattern match maps the new region inline and passes null if mapping fails. Here
            // the gradient fill is passed where the other calls pass null, and the colour argument
            // is 0.
            RegionPainter.Paint(bmp, new Region(new RectangularFigure(0, 8, 10, 2)) is var r2 && r2.MapToDevice(Matrix3x2.Identity) ? r2 : null,
                0, 10, 0, 10, 0, grad, Matrix3x2.Identity, BlendMode.Normal, true, 1, null, null);
            // Column 1 lies nearer the black start of the 10-wide gradient than column 8, so its
            // blue byte is smaller.
            Assert.True((bmp[1, 9] & 0xFF) < (bmp[8, 9] & 0xFF));
        }

        [Fact]
        public void RendererRowsBlendOverTheBackgroundUntilPainted()
        {
            // The target holds only changed pixels; the background holds the original image.
            using var target = new GcBitmap(4, 1, true);
            using var background = new GcBitmap(4, 1, true);
            background.Clear(0xFF0000FF);
            using var updated = new BilevelBitmap(4, 1);
            // A single contour, the square x 0..2, y 0..1, which covers pixels 0 and 1 of the only
            // row.
            var square = new[] { new[] { new PointF(0, 0), new PointF(2, 0), new PointF(2, 1), new PointF(0, 1) } };
            var r = new BitmapRenderer();
            r.FillPathRows(0, 1, 0, 4, square, 0x80FF0000, true, target, background, null, updated, true, false, 4, BlendMode.Normal, false, true);
            Assert.Equal(0xFF80007Fu, target[0, 0]); // half red over the background's blue
            Assert.Equal(0u, target[2, 0]);         // not covered: untouched
            Assert.True(updated[0, 0]);
            // Painted again, the pixel now blends over its own new value.
            r.FillPathRows(0, 1, 0, 4, square, 0x80FF0000, true, target, background, null, updated, true, false, 4, BlendMode.Normal, false, true);
            // Half red over the first result gives red 0.5·255 + 0.5·128 ≈ 192 (0xC0) and blue
            // 0.5·127 ≈ 63 (0x3F).
            Assert.Equal(0xFFC0003Fu, target[0, 0]);
        }
    }
}
