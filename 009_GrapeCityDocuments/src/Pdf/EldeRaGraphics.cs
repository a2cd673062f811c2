using System;
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Drawing;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// Draws on a PDF page (or form XObject) by writing content stream operators. Coordinates are
    /// graphics units at <see cref="Resolution"/> dots per inch (72: points), with the origin at the
    /// top left corner of the canvas and y going down; they are turned into PDF user space (points,
    /// origin at the lower left, y up) as the operators are written.
    /// </summary>
    public partial class EldeRaGraphics : GcGraphics, IDisposable
    {
        private readonly ContentWriter m_Writer;
        private SizeF m_CanvasSize;
        private float m_Resolution = 72f;
        private Matrix3x2 m_Transform = Matrix3x2.Identity;
        private bool m_Disposed;

        /// <summary>
        /// Initializes a graphics that writes to a content writer, on a canvas of the given size
        /// in points.
        /// </summary>
        internal EldeRaGraphics(ContentWriter writer, SizeF canvasSizeInPoints)
        {
            m_Writer = writer;
            m_CanvasSize = canvasSizeInPoints;
        }

        /// <summary>Raised when the graphics is disposed, after its content was finished.</summary>
        public event EventHandler Disposed;

        /// <summary>Gets the writer of the content.</summary>
        internal ContentWriter Writer => m_Writer;

        /// <summary>Gets or sets the size of the canvas in graphics units.</summary>
        public SizeF CanvasSize
        {
            get => m_CanvasSize;
            set => m_CanvasSize = value;
        }

        /// <summary>Gets or sets the resolution of graphics units in dots per inch; 72 makes them points.</summary>
        public override float Resolution
        {
            get => m_Resolution;
            set
            {
                if (value <= 0)
                    throw new ArgumentOutOfRangeException(nameof(value));
                // The canvas keeps its size in points.
                m_CanvasSize = new SizeF(m_CanvasSize.Width * value / m_Resolution, m_CanvasSize.Height * value / m_Resolution);
                m_Resolution = value;
            }
        }

        /// <summary>Gets or sets the transformation applied to all coordinates drawn.</summary>
        public override Matrix3x2 Transform
        {
            get => m_Transform;
            set => m_Transform = value;
        }

        /// <summary>
        /// Gets the matrix from graphics units to PDF user space: the transform, then the scale to
        /// points, then the flip of y from the top of the canvas.
        /// </summary>
        internal Matrix3x2 ToPdfMatrix
        {
            get
            {
                float scale = 72f / m_Resolution;
                float heightInPoints = m_CanvasSize.Height * scale;
                return m_Transform * Matrix3x2.CreateScale(scale) * new Matrix3x2(1, 0, 0, -1, 0, heightInPoints);
            }
        }

        private PointF ToPdf(PointF p, Matrix3x2 m)
        {
            var v = Vector2.Transform(new Vector2(p.X, p.Y), m);
            return new PointF(v.X, v.Y);
        }

        /// <summary>Writes what is still pending; the content is complete afterwards.</summary>
        internal void FinishContent()
        {
            m_Writer.Flush();
        }

        /// <summary>Finishes the content and tells the owner that the graphics is done.</summary>
        public void Dispose()
        {
            if (m_Disposed)
                return;
            m_Disposed = true;
            FinishContent();
            Disposed?.Invoke(this, EventArgs.Empty);
        }

        #region operators

        private void WriteColor(Color color, bool fill)
        {
            // A colour's alpha, times the opacity of the transparency layers pushed, goes into the
            // graphics state (restored by the enclosing Q).
            float alpha = color.A / 255f * LayerOpacity;
            if (alpha < 1f)
                WriteAlpha(fill, alpha);
            m_Writer.StartNewLine();
            m_Writer.WriteFloat(color.R / 255f, 4);
            m_Writer.WriteFloat(color.G / 255f, 4);
            m_Writer.WriteFloat(color.B / 255f, 4);
            m_Writer.WriteOperator(fill ? "rg" : "RG");
        }

        private void WriteOp(string op, params float[] operands)
        {
            m_Writer.StartNewLine();
            foreach (var f in operands)
                m_Writer.WriteFloat(f, 4);
            m_Writer.WriteOperator(op);
        }

        /// <summary>
        /// Writes the figures of a path (m, l, c, h) in PDF user space.
        /// </summary>
        private void WritePath(PdfPath path) => WritePath(path, ToPdfMatrix);

        /// <summary>Writes the figures of a path under a matrix to PDF user space.</summary>
        private void WritePath(PdfPath path, Matrix3x2 m)
        {
            foreach (var figure in path.Figures)
            {
                if (figure.Points.Count == 0)
                    continue;
                var p0 = ToPdf(figure.Start, m);
                WriteOp("m", p0.X, p0.Y);
                int i = 0;
                foreach (var kind in figure.Kinds)
                {
                    if (kind == PdfPath.SegmentKind.Line)
                    {
                        var p = ToPdf(figure.Points[i++], m);
                        WriteOp("l", p.X, p.Y);
                    }
                    else
                    {
                        var c1 = ToPdf(figure.Points[i++], m);
                        var c2 = ToPdf(figure.Points[i++], m);
                        var p = ToPdf(figure.Points[i++], m);
                        WriteOp("c", c1.X, c1.Y, c2.X, c2.Y, p.X, p.Y);
                    }
                }
                if (figure.Closed)
                    WriteOp("h");
            }
        }

        /// <summary>The length in points of a unit of the graphics, as the transform scales it.</summary>
        private float UnitInPoints()
        {
            var m = ToPdfMatrix;
            // The mean of the scale of both axes (the square root of the determinant's size).
            return (float)Math.Sqrt(Math.Abs(m.M11 * m.M22 - m.M12 * m.M21));
        }

        private void WritePen(Pen pen)
        {
            WriteColor(pen.Color, false);
            float width = pen.Width * UnitInPoints();
            WriteOp("w", width);
            // PDF line caps: 0 butt, 1 round, 2 projecting square.
            WriteOp("J", (int)LineCaps[pen.LineCap]);
            // PDF line joins: 0 miter, 1 round, 2 bevel.
            WriteOp("j", (int)LineJoins[pen.LineJoin]);
            if (pen.LineJoin == PenLineJoin.Miter || pen.LineJoin == PenLineJoin.MiterClipped)
                WriteOp("M", Math.Max(1f, pen.MiterLimit));
            var dashes = pen.DashPattern;
            m_Writer.StartNewLine();
            m_Writer.BeginArray();
            if (dashes != null)
            {
                // Dashes are given in line widths.
                foreach (var d in dashes)
                    m_Writer.WriteFloat(d * width, 4);
            }
            m_Writer.EndArray();
            m_Writer.WriteFloat(dashes != null ? pen.DashOffset * width : 0, 4);
            m_Writer.WriteOperator("d");
        }

        #endregion

        #region GcGraphics

        protected override IPath InternalCreatePath() => new PdfPath();

        /// <summary>
        /// Clips what is drawn until the clip is popped: q, the clip's rectangle or path (under the
        /// transform it was made with), W n. The rectangle's fill rule is nonzero; a path's is its own.
        /// </summary>
        protected override void InternalPushClip(ClipEntry clip)
        {
            base.InternalPushClip(clip);
            float scale = 72f / m_Resolution;
            var m = clip.Transform * Matrix3x2.CreateScale(scale) * new Matrix3x2(1, 0, 0, -1, 0, m_CanvasSize.Height * scale);
            WriteOp("q");
            bool evenOdd = false;
            if (clip.Path is PdfPath path)
            {
                if (path.Figures.Count == 0)
                    return;
                WritePath(path, m);
                evenOdd = path.GetFillMode() != FillMode.Winding;
            }
            else if (clip.Rect.HasValue)
            {
                var r = clip.Rect.Value;
                var p0 = ToPdf(new PointF(r.Left, r.Top), m);
                WriteOp("m", p0.X, p0.Y);
                foreach (var corner in new[] { new PointF(r.Right, r.Top), new PointF(r.Right, r.Bottom), new PointF(r.Left, r.Bottom) })
                {
                    var p = ToPdf(corner, m);
                    WriteOp("l", p.X, p.Y);
                }
                WriteOp("h");
            }
            else
            {
                // A path of another graphics has no figures to write here: nothing is clipped.
                return;
            }
            WriteOp(evenOdd ? "W*" : "W");
            WriteOp("n");
        }

        /// <summary>Ends the clip pushed last (Q).</summary>
        protected override void InternalPopClip(ClipEntry clip)
        {
            WriteOp("Q");
            base.InternalPopClip(clip);
        }

        protected override void InternalDrawPath(IPath path, Pen pen)
        {
            if (!(path is PdfPath pdfPath) || pen == null || pen.Color.A == 0)
                return;
            WriteOp("q");
            WritePen(pen);
            WritePath(pdfPath);
            WriteOp("S");
            WriteOp("Q");
        }

        protected override void InternalFillPath(IPath path, Color color)
        {
            if (!(path is PdfPath pdfPath) || color.A == 0)
                return;
            WriteOp("q");
            WriteColor(color, true);
            WritePath(pdfPath);
            WriteOp(pdfPath.GetFillMode() == FillMode.Winding ? "f" : "f*");
            WriteOp("Q");
        }

        protected override void InternalFillPath(IPath path, Brush brush, RectangleF? bounds, Matrix3x2? brushTransform)
        {
            // A solid brush fills with its color; a gradient with a shading pattern, a hatch or an
            // image with a tiling pattern; other brushes with the color that best stands for them.
            if (path is PdfPath pdfPath && (FillWithGradient(pdfPath, brush, bounds, brushTransform) || FillWithTiling(pdfPath, brush, bounds, brushTransform)))
                return;
            var color = brush is SolidBrush solid ? solid.Color : brush.RepresentativeColor;
            InternalFillPath(path, color);
        }

        #endregion
    }

    /// <summary>
    /// A path of figures of lines and Bezier curves, kept in the coordinates it was given in.
    /// Arcs, quadratic curves, rectangles and ellipses are stored as lines and cubic curves.
    /// </summary>
    internal sealed class PdfPath : IPath
    {
        internal enum SegmentKind
        {
            Line,
            Bezier,
        }

        internal sealed class Figure
        {
            public PointF Start;
            public readonly List<SegmentKind> Kinds = new List<SegmentKind>();
            public readonly List<PointF> Points = new List<PointF>();
            public bool Closed;

            public PointF Last => Points.Count > 0 ? Points[Points.Count - 1] : Start;
        }

        private readonly List<Figure> m_Figures = new List<Figure>();
        private Figure m_Current;
        private FillMode m_FillMode = FillMode.Alternate;

        internal IReadOnlyList<Figure> Figures => m_Figures;

        public bool FigureStarted => m_Current != null;

        public bool FigureHasSegments => m_Current != null && m_Current.Kinds.Count > 0;

        public void SetFillMode(FillMode fillMode) => m_FillMode = fillMode;

        public FillMode GetFillMode() => m_FillMode;

        public void BeginFigure(PointF point)
        {
            if (m_Current != null)
                throw new InvalidOperationException("A figure is already started.");
            m_Current = new Figure { Start = point };
        }

        private Figure Current => m_Current ?? throw new InvalidOperationException("No figure is started.");

        public void AddLine(PointF point)
        {
            Current.Kinds.Add(SegmentKind.Line);
            m_Current.Points.Add(point);
        }

        public void AddBezier(PointF controlPoint1, PointF controlPoint2, PointF endPoint)
        {
            Current.Kinds.Add(SegmentKind.Bezier);
            m_Current.Points.Add(controlPoint1);
            m_Current.Points.Add(controlPoint2);
            m_Current.Points.Add(endPoint);
        }

        public void AddQuadraticBezier(PointF controlPoint, PointF endPoint)
        {
            // The cubic curve through the same points: control points 2/3 of the way to the
            // quadratic control point.
            var p0 = Current.Last;
            var c1 = new PointF(p0.X + 2f / 3f * (controlPoint.X - p0.X), p0.Y + 2f / 3f * (controlPoint.Y - p0.Y));
            var c2 = new PointF(endPoint.X + 2f / 3f * (controlPoint.X - endPoint.X), endPoint.Y + 2f / 3f * (controlPoint.Y - endPoint.Y));
            AddBezier(c1, c2, endPoint);
        }

        public void AddArc(ArcSegment arc)
        {
            var points = arc.ToBeziers(Current.Last);
            for (int i = 0; i + 2 < points.Count; i += 3)
                AddBezier(points[i], points[i + 1], points[i + 2]);
        }

        public void EndFigure(FigureEnd figureEnd)
        {
            var figure = Current;
            figure.Closed = figureEnd == FigureEnd.Closed;
            m_Figures.Add(figure);
            m_Current = null;
        }

        public void CancelFigure()
        {
            m_Current = null;
        }

        public void AddRect(RectangleF rect, FigureEnd figureEnd)
        {
            BeginFigure(new PointF(rect.Left, rect.Top));
            AddLine(new PointF(rect.Right, rect.Top));
            AddLine(new PointF(rect.Right, rect.Bottom));
            AddLine(new PointF(rect.Left, rect.Bottom));
            EndFigure(figureEnd);
        }

        public void AddEllipse(RectangleF rect, FigureEnd figureEnd)
        {
            // Four cubic curves; k is the distance of the control points that best fits a quarter
            // circle.
            const float k = 0.5522848f;
            float cx = rect.Left + rect.Width / 2, cy = rect.Top + rect.Height / 2;
            float rx = rect.Width / 2, ry = rect.Height / 2;
            BeginFigure(new PointF(cx + rx, cy));
            AddBezier(new PointF(cx + rx, cy + k * ry), new PointF(cx + k * rx, cy + ry), new PointF(cx, cy + ry));
            AddBezier(new PointF(cx - k * rx, cy + ry), new PointF(cx - rx, cy + k * ry), new PointF(cx - rx, cy));
            AddBezier(new PointF(cx - rx, cy - k * ry), new PointF(cx - k * rx, cy - ry), new PointF(cx, cy - ry));
            AddBezier(new PointF(cx + k * rx, cy - ry), new PointF(cx + rx, cy - k * ry), new PointF(cx + rx, cy));
            EndFigure(figureEnd);
        }

        public void Close()
        {
            if (m_Current != null)
                EndFigure(FigureEnd.Closed);
            IsClosed = true;
        }

        public bool IsClosed { get; private set; }

        public RectangleF GetBounds(Matrix3x2 transform)
        {
            float l = float.MaxValue, t = float.MaxValue, r = float.MinValue, b = float.MinValue;
            void Add(PointF p)
            {
                var v = Vector2.Transform(new Vector2(p.X, p.Y), transform);
                l = Math.Min(l, v.X);
                t = Math.Min(t, v.Y);
                r = Math.Max(r, v.X);
                b = Math.Max(b, v.Y);
            }
            foreach (var f in m_Figures)
            {
                Add(f.Start);
                // Control points are included, so the bounds may be a little larger than the curve.
                foreach (var p in f.Points)
                    Add(p);
            }
            return l > r ? RectangleF.Empty : RectangleF.FromLTRB(l, t, r, b);
        }

        public void Dispose()
        {
            m_Figures.Clear();
            m_Current = null;
        }
    }
}
