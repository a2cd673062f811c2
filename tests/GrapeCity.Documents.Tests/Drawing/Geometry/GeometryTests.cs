/*
 * Tests geometry helpers: quadrilateral intersection and containment, matrix decomposition,
 * page-range parsing, and turning arcs into Bezier curves. Each test builds its input by hand and
 * checks worked values. The shape-arc test uses a GcBitmap graphics only to create a path it can
 * measure.
 */
using System;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Drawing;
using Xunit;
using R = GrapeCity.Documents.Rendering;

namespace GrapeCity.Documents.Tests.Drawing.Geometry
{
    public class GeometryTests
    {
        [Fact]
        public void QuadrilateralIntersectionAreaAndContainment()
        {
            var a = new Quadrilateral(new RectangleF(0, 0, 10, 10));
            var b = new Quadrilateral(new RectangleF(5, 5, 10, 10));
            // The squares overlap on 5..10 in both axes, a 5 by 5 area of 25.
            Assert.Equal(25f, a.IntersectTo(b).GetArea(), 3);
            Assert.Null(a.IntersectTo(new Quadrilateral(new RectangleF(20, 20, 5, 5))));
            // A square turned 45 degrees around its centre still covers the centre, not a far corner.
            var turned = Matrix3x2.CreateRotation((float)Math.PI / 4, new Vector2(5, 5)).Transform(new RectangleF(0, 0, 10, 10));
            Assert.Equal(100f, turned.GetArea(), 2);
            Assert.True(turned.Contains(new PointF(5, 5)));
            // Turned 45 degrees, the square holds points with |dx| + |dy| up to about 7.07 from
            // the centre. The point (0.5, 0.5) gives 4.5 + 4.5 = 9, so it lies outside.
            Assert.False(turned.Contains(new PointF(0.5f, 0.5f)));
        }

        [Fact]
        public void MatrixDecomposesIntoScaleSkewAndRotation()
        {
            // Scale, then a skew with M21 = 0.5, then a rotation of 0.3 radians, then a
            // translation. The decomposition should return the same parts, with the skew as
            // atan(0.5) ≈ 0.4636.
            var m = Matrix3x2.CreateScale(2, 3) * new Matrix3x2(1, 0, 0.5f, 1, 0, 0) * Matrix3x2.CreateRotation(0.3f) * Matrix3x2.CreateTranslation(7, 9);
            Assert.True(DMatrix.TryCreate(m, out var d));
            Assert.Equal(2f, d.ScaleX, 3);
            Assert.Equal(3f, d.ScaleY, 3);
            Assert.Equal(0.3f, d.Rotation, 3);
            Assert.Equal((float)Math.Atan(0.5), d.SkewX, 3);
            var back = d.ToMatrix();
            Assert.Equal(m.M21, back.M21, 3);
            Assert.Equal(m.M32, back.M32, 3);
            // Its determinant is 1 * 4 - 2 * 2 = 0, so it cannot be decomposed.
            Assert.False(DMatrix.TryCreate(new Matrix3x2(1, 2, 2, 4, 0, 0), out _));
        }

        [Fact]
        public void OutputRangeParsesListsAndClipsToBounds()
        {
            var r = new OutputRange("5-3, 8, 10-");
            // A reversed range counts down (5, 4, 3), and an open end runs to the given maximum,
            // here 12.
            Assert.Equal(new[] { 5, 4, 3, 8, 10, 11, 12 }, Enumerate(r, 1, 12));
            // Within 1..5 only 5, 4 and 3 fall.
            Assert.Equal(3, r.GetPageCount(1, 5));
            Assert.Equal(new[] { 1, 3, 5 }, Enumerate(new OutputRange(OutputRangeType.Odd), 1, 5));
            // A token that is not a number makes the whole string rejected.
            Assert.Throws<ArgumentException>(() => new OutputRange("2, x"));
        }

        [Fact]
        public void ArcBecomesBezierPiecesEndingAtItsPoint()
        {
            // A half circle of radius 10 from (0,0) to (20,0) is split into two quarter curves.
            var arc = new ArcSegment { Point = new PointF(20, 0), Size = new SizeF(10, 10), SweepDirection = SweepDirection.Clockwise };
            var pts = arc.ToBeziers(new PointF(0, 0));
            // Two cubic pieces, each given as two control points and an end point.
            Assert.Equal(6, pts.Count);
            Assert.Equal(new PointF(20, 0), pts[5]);
            // The first piece ends at the arc's midpoint, (10, ±10).
            Assert.Equal(10f, pts[2].X, 3);
            Assert.Equal(10f, Math.Abs(pts[2].Y), 3);
        }

        [Fact]
        public void ShapeArcWithPositiveSweepTurnsClockwise()
        {
            // arcTo wR=hR=10 stAng=0 swAng=180 degrees from (10,0): the half circle around (0,0)
            // runs down through (0,10) to (-10,0), as y grows downward.
            var arc = new R.ArcCommand
            {
                Width = new R.ShapeExpression(10),
                Height = new R.ShapeExpression(10),
                StartAngle = new R.ShapeExpression(0),
                SweepAngle = new R.ShapeExpression(10800000),
            };
            // The bitmap only supplies a graphics to create the path. The sweep value 10800000
            // stands for the 180 degrees named above, at 60000 units per degree.
            using var bmp = new GrapeCity.Documents.Imaging.GcBitmap(30, 30, true);
            using var g = bmp.CreateGraphics(Color.White);
            var path = g.CreatePath();
            path.BeginFigure(new PointF(10, 0));
            float x = 10, y = 0;
            arc.AppendTo(path, false, false, 1, 1, 20, 20, ref x, ref y);
            path.EndFigure(FigureEnd.Open);
            path.Close();
            var bounds = path.GetBounds(Matrix3x2.Identity);
            Assert.Equal(0f, bounds.Top, 2);
            // A top of 0 and a bottom of 10 show the arc went down through (0, 10).
            Assert.Equal(10f, bounds.Bottom, 2);
        }

        static int[] Enumerate(OutputRange r, int min, int max)
        {
            var list = new System.Collections.Generic.List<int>();
            // The enumerator yields only pages within min..max, in the order of the ranges.
            var e = r.GetEnumerator(min, max);
            while (e.MoveNext())
                list.Add(e.Current);
            return list.ToArray();
        }
    }
}
