using System.Collections.Generic;
using System.Drawing;
using System.Numerics;

namespace GrapeCity.Documents.Imaging
{
    /// <summary>A piece of a <see cref="LineFigure"/>, ending at its point.</summary>
    public abstract class FigureSegment
    {
        protected FigureSegment(PointF point)
        {
            Point = point;
        }

        /// <summary>The end point of the segment.</summary>
        public PointF Point { get; }
    }

    /// <summary>A straight segment to its point.</summary>
    public sealed class LineSegment : FigureSegment
    {
        public LineSegment(PointF point) : base(point)
        {
        }
    }

    /// <summary>
    /// An open figure of straight segments from a start point (the decoration and leader lines
    /// of BitmapRenderer, which widens them with a pen): stroked with ends, filled as if closed.
    /// </summary>
    public sealed class LineFigure : FigureBase
    {
        public LineFigure(PointF start)
        {
            Start = start;
        }

        public PointF Start { get; }

        public List<FigureSegment> Segments { get; set; } = new List<FigureSegment>();

        /// <summary>The start point and the segment ends, untransformed.</summary>
        internal List<PointF> Polyline()
        {
            var pts = new List<PointF> { Start };
            foreach (var s in Segments)
                pts.Add(s.Point);
            return pts;
        }

        protected override void AddPoints(List<PointF> points, Matrix3x2 transform)
        {
            foreach (var p in Polyline())
                points.Add(RectangularFigure.Map(p.X, p.Y, transform));
        }
    }
}
