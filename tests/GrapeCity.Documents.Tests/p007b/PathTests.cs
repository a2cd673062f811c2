using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using Xunit;

namespace GrapeCity.Documents.Tests.p007b
{
    public class PathTests
    {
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
            pb.AddQuadraticBezier(new PointF(10, 10), new PointF(0, 10));
            pb.EndFigure(true);
            pb.BeginFigure(5, 5);
            pb.AddLine(6, 6); // a line has no area
            pb.EndFigure(false);
            var path = pb.ToPath(FillMode.Winding, Matrix3x2.CreateScale(2));
            Assert.Equal(2, path.Figures.Length);
            var f = path.Figures[0];
            Assert.True(f.Flatten(Matrix3x2.CreateTranslation(1, 1)));
            Assert.Equal(1f, f.TransformedMinX);
            Assert.Equal(1f, f.TransformedMinY);
            Assert.Equal(21f, f.TransformedMaxX, 3);
            // The quadratic passes (7.5, 7.5) at t = 1/2: (16, 16) after the transforms.
            Assert.Contains(f.TransformedPoints, q => Math.Abs(q.X - 16f) < 0.01f && Math.Abs(q.Y - 16f) < 0.01f);
            Assert.True(f.TransformedPoints.Length > 6);
            Assert.Equal(f.TransformedPoints.Length, f.MaxIntersections);
            Assert.False(path.Figures[1].Flatten(Matrix3x2.Identity));
            Assert.Equal(0, path.Figures[1].MaxIntersections);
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
            Assert.Equal(RectangleF.FromLTRB(0, -1, 10, 1), Bounds(line.Widen(new Pen(2f)), Matrix3x2.Identity));
            Assert.Equal(RectangleF.FromLTRB(-1, -1, 11, 1), Bounds(line.Widen(new Pen(2f) { LineCap = PenLineCap.Square }), Matrix3x2.Identity));
            var dashed = line.Widen(new Pen(1f) { DashPattern = new[] { 2f, 2f } });
            Assert.Equal(3, dashed.Figures.Length); // dashes at 0-2, 4-6, 8-10
            Assert.Equal(FillMode.Winding, dashed.FillMode);

            // A right-angle corner: the miter tip reaches the outer corner, a bevel does not.
            pb.Clear();
            pb.BeginFigure(0, 0);
            pb.AddLine(10, 0);
            pb.AddLine(10, 10);
            pb.EndFigure(false);
            var corner = pb.ToPath(FillMode.Winding, Matrix3x2.Identity);
            Assert.Equal(-1f, Bounds(corner.Widen(new Pen(2f) { LineJoin = PenLineJoin.Miter }), Matrix3x2.Identity).Top, 3);
            Assert.Equal(11f, Bounds(corner.Widen(new Pen(2f) { LineJoin = PenLineJoin.Miter }), Matrix3x2.Identity).Right, 3);
            Assert.Equal(11f, Bounds(corner.Widen(new Pen(2f) { LineJoin = PenLineJoin.Bevel }), Matrix3x2.Identity).Right, 3);
        }

        [Fact]
        public void RegionsCombineAndCover()
        {
            // Two overlapping squares: their union and their intersection, in device space.
            var a = new Region(new RectangularFigure(0, 0, 4, 4));
            var b = new GraphicsPath(new IFigure[] { new RectangularFigure(2, 2, 4, 4) });
            var union = a.Clone().CombineWithPath(b, RegionCombineMode.Union, Matrix3x2.Identity);
            var inter = a.Clone().CombineWithPath(b, RegionCombineMode.Intersect, Matrix3x2.Identity);
            Assert.True(union.a(Matrix3x2.Identity));
            Assert.Equal((0f, 6f, 0f, 6f), (union.r, union.s, union.t, union.u));
            Assert.Equal(new[] { (0f, 6f) }, union.GetSpans(3f).ToArray());
            Assert.True(inter.a(Matrix3x2.CreateScale(2)));
            Assert.Equal(new[] { (4f, 8f) }, inter.GetSpans(5f).ToArray());
            Assert.Empty(inter.GetSpans(2f));
            Assert.False(new Region(new RectangularFigure(0, 0, 1, 1)).CombineWithPath(
                new GraphicsPath(new IFigure[] { new RectangularFigure(5, 5, 1, 1) }), RegionCombineMode.Intersect, Matrix3x2.Identity).a(Matrix3x2.Identity));

            // A ring: the alternate rule leaves the hole out, the winding rule (both squares
            // drawn the same way) fills it.
            var ring = new GraphicsPath(FillMode.Alternate, new IFigure[] { new RectangularFigure(0, 0, 10, 10), new RectangularFigure(3, 3, 4, 4) });
            var alt = new Region(ring, false);
            alt.a(Matrix3x2.Identity);
            Assert.Equal(new[] { (0f, 3f), (7f, 10f) }, alt.GetSpans(5f).ToArray());
            var wind = new Region(ring, true);
            wind.a(Matrix3x2.Identity);
            Assert.Equal(new[] { (0f, 10f) }, wind.GetSpans(5f).ToArray());

            // Coverage of a pixel row: half-covered edge pixels, and a triangle's slope.
            var half = new Region(new RectangularFigure(0.5f, 0f, 2f, 1f));
            half.a(Matrix3x2.Identity);
            var cov = new float[4];
            half.AddCoverage(0, 0, cov, 4, false);
            Assert.Equal(new[] { 0.5f, 1f, 0.5f, 0f }, cov);
            var aliased = new float[4];
            half.AddCoverage(0, 0, aliased, 4, true);
            Assert.Equal(new[] { 1f, 1f, 0f, 0f }, aliased);
        }
    }
}
