using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Numerics;
using System.Text;
using System.Xml;
using C1.Excel;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Text;
using GcBitmap = GrapeCity.Documents.Imaging.GcBitmap;

namespace C1.Util
{
    /// <summary>
    /// Defines methods for drawing SVG markup.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class SvgRendering : IRendering, IDisposable
    {
        #region Fields

        /// <summary>
        /// Point type codes for path building. PT_CLOSE is a flag combined with the others.
        /// </summary>
        private const byte PT_START = 0;
        private const byte PT_LINE = 1;
        private const byte PT_BEZIER = 2;
        private const byte PT_CUBIC = 3;
        private const byte PT_CLOSE = 128;

        private XmlWriter _xml;
        private MemoryStream _stream;
        private XLFont _font;
        private Matrix3x2 _transform = Matrix3x2.Identity;
        private Brush _fillBrush;
        private readonly Stack<RectangleF> _clips;
        private readonly Stack<Matrix3x2> _transforms;
        private readonly Dictionary<RectangleF, string> _ccs;
        private readonly Dictionary<Brush, string> _vbs;
        private readonly Dictionary<XLFont, TextFormat> _textFormats;
        private float _width;
        private float _height;
        private Pen _strokePen;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes an instance of <see cref="SvgRendering"/> for drawing SVG markup with given size.
        /// </summary>
        /// <param name="width">The width, in pixels.</param>
        /// <param name="height">The height, in pixels.</param>
        /// <param name="doc">The underlying <see cref="XmlDocument"/> on which to compose SVG markup.</param>
        public SvgRendering(float width, float height, XmlWriter doc = null)
        {
            _transforms = new Stack<Matrix3x2>();
            _clips = new Stack<RectangleF>();
            _ccs = new Dictionary<RectangleF, string>();
            _vbs = new Dictionary<Brush, string>();
            _textFormats = new Dictionary<XLFont, TextFormat>();
            Pen = new Pen(Color.Transparent, 0f);
            Height = height;
            Width = width;

            Begin(doc);
        }

        internal void Begin(XmlWriter wtr = null)
        {
            // Releases a stream-backed writer from an earlier run. A writer supplied by the caller
            // is never disposed here.
            Dispose();
            _ccs.Clear();
            _vbs.Clear();
            if (wtr == null)
            {
                XmlWriterSettings settings = new XmlWriterSettings
                {
                    Encoding = Encoding.UTF8,
                    Indent = true,
                };
                _stream = new MemoryStream();
                _xml = XmlWriter.Create(_stream, settings);
            }
            else
            {
                _xml = wtr;
            }

            _xml.WriteStartElement("svg");
            // Declares the xlink prefix used by embedded images.
            _xml.WriteAttributeString("xmlns", "xlink", null, "http://www.w3.org/1999/xlink");
            _xml.WriteAttributeString("width", Width.ToString());
            _xml.WriteAttributeString("height", Height.ToString());
        }

        /// <summary>Releases the resources.</summary>
        public virtual void Dispose()
        {
            // Only a writer created over this class's own stream is disposed. A caller-supplied
            // writer stays open.
            if (_stream != null)
            {
                _xml.Dispose();
                _stream.Dispose();
                _xml = null;
                _stream = null;
            }
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Gets width of this SVG rendering.
        /// </summary>
        /// <value>Width, in pixels.</value>
        public float Width { get => _width; private set => _width = value; }

        /// <summary>
        /// Gets height of this SVG rendering. 
        /// </summary>
        /// <value>Height, in pixels.</value>
        public float Height { get => _height; private set => _height = value; }

        /// <summary>
        /// Ends SVG rendering.
        /// </summary>
        public void End()
        {
            _xml.WriteEndElement();
            _xml.Flush();
        }

        /// <summary>
        /// Gets content of this SVG rendering as string.
        /// </summary>
        /// <returns>The string value of markup.</returns>
        public string ToText()
        {
            string result = string.Empty;
            if (_stream != null)
            {
                // End closes the root element and flushes the writer.
                End();
                string s = Encoding.UTF8.GetString(_stream.ToArray());
                // Drops whatever precedes the root element, such as the XML declaration.
                int i = s.IndexOf("<svg");
                if (i > 0)
                {
                    result = s.Substring(i);
                }
                // Begin starts a fresh document, so everything drawn so far is discarded after it
                // is read.
                Begin();
            }

            return result;
        }

        /// <summary>
        /// Gets content of this SVG rendering as string.
        /// </summary>
        /// <returns>The string value of markup.</returns>
        public string ToContext()
        {
            string result = string.Empty;
            if (_stream != null)
            {
                End();
                string s = Encoding.UTF8.GetString(_stream.ToArray());
                int i = s.IndexOf("\">");
                if (i > 0)
                {
                    // Skips the characters after the first attribute-closing quote and bracket,
                    // and drops the last 6 characters (the length of "</svg>"). The offsets assume
                    // that exact layout.
                    result = s.Substring(i + 4, s.Length - i - 10)
                        .Trim();
                }
                Begin();
            }

            return result;
        }

        /// <summary>
        /// Gets or sets pen used for stroke operations.
        /// </summary>
        [CLSCompliant(false)]
        public Pen Pen { get => _strokePen; set => _strokePen = value; }

        /// <summary>
        /// Gets or sets <see cref="XLFont"/> used for text operations.
        /// </summary>
        public XLFont Font
        {
            get
            {
                // Defaults to Arial 10 when no font was set.
                if (_font == null)
                {
                    _font = new XLFont("Arial", 10f);
                }

                return _font;
            }

            set => _font = value;
        }

        /// <summary>
        /// Gets current transformation matrix.
        /// </summary>
        public Matrix3x2 Transform
        {
            get
            {
                if (_transforms.Count > 0)
                {
                    return _transforms.Peek();
                }

                return Matrix3x2.Identity;
            }
        }

        /// <summary>
        /// Gets the bounds clipped by stack.
        /// </summary>
        public RectangleF ClipRect
        {
            get
            {
                // Empty entries mean "no clip" and are skipped. The result is the intersection of
                // the rest, or Empty when nothing clips.
                RectangleF rect = RectangleF.Empty;
                RectangleF[] rcs = _clips.ToArray();
                foreach (RectangleF rc in rcs)
                {
                    if (!rc.IsEmpty)
                    {
                        if (rect.IsEmpty)
                        {
                            rect = rc;
                        }
                        else
                        {
                            rect.Intersect(rc);
                        }
                    }
                }

                return rect;
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Sets brush for stroke operations.
        /// </summary>
        /// <param name="brush">An <see langword="object"/> value can be represented by Color, Brush instance.</param>
        public virtual void SetStroke(object brush)
        {
            if (brush is Color)
            {
                var c = (Color)brush;
                Pen = new Pen(c);
                return;
            }

            if (brush is SolidBrush sb)
            {
                Pen = new Pen(sb.Color);
                return;
            }

            if (brush is Pen pen)
            {
                Pen = pen;
            }
        }

        /// <summary>
        /// Sets or gets the stroke thickness.
        /// </summary>
        public virtual void SetStrokeThickness(double thickness)
        {
            // Pen values are copied into a new Pen with the new width, kept in points.
            if (Pen.Width != thickness)
            {
                Pen = new Pen(Pen.Color)
                {
                    DashOffset = Pen.DashOffset,
                    DashPattern = Pen.DashPattern,
                    DashStyle = Pen.DashStyle,
                    LineCap = Pen.LineCap,
                    LineJoin = Pen.LineJoin,
                    MiterLimit = Pen.MiterLimit,
                    Width = (float)thickness,
                };
            }
        }

        /// <summary>
        /// Sets or gets the stroke pattern.
        /// </summary>
        public virtual void SetStrokePattern(double[] pattern)
        {
            bool same = false;
            float[] ss = null;
            if (pattern != null)
            {
                ss = new float[pattern.Length];
                for (int i = 0; i < ss.Length; i++)
                {
                    ss[i] = ToPixels(pattern[i]);
                }
            }

            // Two null patterns count as the same. Otherwise the pen is replaced unless the length
            // and every value match.
            if (Pen.DashPattern == null)
            {
                same = pattern == null;
            }
            else if (ss != null && ss.Length == Pen.DashPattern.Length)
            {
                same = true;
                for (int i = 0; i < ss.Length; i++)
                {
                    if (ss[i] != Pen.DashPattern[i])
                    {
                        same = false;
                        break;
                    }

                    ss[i] = (float)pattern[i];
                }
            }

            if (!same)
            {
                Pen = new Pen(Pen.Color)
                {
                    DashOffset = Pen.DashOffset,
                    DashPattern = ss,
                    DashStyle = Pen.DashStyle,
                    LineCap = Pen.LineCap,
                    LineJoin = Pen.LineJoin,
                    MiterLimit = Pen.MiterLimit,
                    Width = Pen.Width,
                };
            }
        }

        /// <summary>
        /// Sets brush for fill operations.
        /// </summary>
        /// <param name="brush">An <see langword="object"/> value can be represented by Color, Brush instance.</param>
        public virtual void SetFill(object brush)
        {
            if (brush is Color)
            {
                var c = (Color)brush;
                _fillBrush = new SolidBrush(c);
                return;
            }

            if (brush is int || brush is uint)
            {
                _fillBrush = new SolidBrush(Color.FromArgb(brush is uint u ? unchecked((int)u) : (int)brush));
                return;
            }

            if (brush is Brush b)
            {
                _fillBrush = b;
                return;
            }

            // Unrecognized values clear the fill, which is later written as "none".
            _fillBrush = null;
        }

        /// <summary>
        /// Sets opacity for the operations.
        /// </summary>
        /// <param name="opacity">The value of opacity.</param>
        public virtual void SetOpacity(double opacity)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sets font for text operations.
        /// </summary>
        /// <param name="font">An <see langword="object"/> value can be represented by <see cref="C1.Excel.XLFont"/>, <see cref="GrapeCity.Documents.Text.Font"/></param>
        public virtual void SetFont(object font)
        {
            if (font is Font df)
            {
                // A plain Font is wrapped with a fixed size of 10.
                Font = new XLFont(df.FontFamilyName, 10f) { Font = df };
            }
            else if (font is XLFont xf)
            {
                Font = xf;
            }
        }

        /// <summary>
        /// Pushes new transformation matrix onto stack.
        /// </summary>
        /// <param name="transform">
        /// The transformation to push; a <see cref="Matrix3x2"/> instance is combined with the current transformation.
        /// </param>
        public void PushTransform(object transform)
        {
            // Only a Matrix3x2 argument changes m here.
            Matrix3x2 m = Matrix3x2.Identity;
            if (transform is PointF pos)
            {
                m.Transform(pos);
            }
            else if (transform is RectangleF frame)
            {
                m.Transform(frame);
            }
            else if (transform is Quadrilateral quad)
            {
                m.Transform(quad);
            }
            else if (transform is Matrix3x2 toM)
            {
                m = toM;
            }

            // A non-identity matrix is applied before the current one. An identity push is not
            // combined, so it makes the current transform identity until it is popped.
            if (!m.IsIdentity)
            {
                m = Matrix3x2.Multiply(m, Transform);
            }

            _transforms.Push(m);
            _transform = m;
        }

        /// <summary>
        /// Pops transformation matrix from the stack.
        /// </summary>
        public void PopTransform()
        {
            // Falls back to identity when the stack is empty, keeping _transform in step with the
            // Transform property.
            Matrix3x2 m = Matrix3x2.Identity;
            if (_transforms.Count > 0)
            {
                _ = _transforms.Pop();
            }

            if (_transforms.Count > 0)
            {
                m = _transforms.Peek();
            }

            _transform = m;
        }

        /// <summary>
        /// Pushes clip rect onto stack.
        /// </summary>
        /// <param name="x">The x-coordinate of the left edge of the rect.</param>
        /// <param name="y">The y-coordinate of the top edge of rect.</param>
        /// <param name="w">The width of the rect.</param>
        /// <param name="h">The height of the rect.</param>
        public void PushClipRect(double x, double y, double w, double h)
        {
            PushClipRect(new RectangleF(ToPixels(x), ToPixels(y), ToPixels(w), ToPixels(h)));
        }

        /// <summary>
        /// Pushes clip rect onto stack.
        /// </summary>
        /// <param name="rc">
        /// A <see cref="RectangleF"/> that represents the rectangular region to push. 
        /// An empty (<see cref="F:RectangleF.Empty" />) can be used as the clip rectangle to set the clipping region of Graphics to its maximum size.
        /// </param>
        public void PushClipRect(RectangleF rc)
        {
            // Every push opens a "g" element that stays open until the matching PopClipRect, so
            // pushes and pops must pair up and nest with other open elements.
            _clips.Push(rc);

            string @ref;
            // Clip paths are cached per rectangle value, so each distinct rectangle is defined
            // only once per document.
            if (_ccs.ContainsKey(rc))
            {
                @ref = _ccs[rc];
            }
            else
            {
                // The instance hash keeps ids distinct when several renderings share one document.
                @ref = $"clip_{GetHashCode()}_{_ccs.Count}";
                _ccs.Add(rc, @ref);
                _xml.WriteStartElement("clipPath");
                _xml.WriteAttributeString("id", @ref);
                // _DrawRect leaves the rect element open. The two end calls close the rect and
                // then the clipPath.
                _DrawRect(rc);
                _xml.WriteEndElement();
                _xml.WriteEndElement();
            }

            _xml.WriteStartElement("g");
            _xml.WriteAttributeString("clip-path", "url(#" + @ref + ")");
        }

        /// <summary>
        /// Pops clip rect from the stack.
        /// </summary>
        public void PopClipRect()
        {
            // Popping an empty stack writes nothing, so an extra pop cannot close an outer
            // element.
            if (_clips.Count > 0)
            {
                _ = _clips.Pop();
                _xml.WriteEndElement();
            }
        }

        /// <summary>
        /// Draws a line connecting two pairs of coordinates.
        /// </summary>
        /// <param name="x1">The x-coordinate of the first pair.</param>
        /// <param name="y1">The y-coordinate of the first pair.</param>
        /// <param name="x2">The x-coordinate of the second pair.</param>
        /// <param name="y2">The y-coordinate of the second pair.</param>
        public void DrawLine(double x1, double y1, double x2, double y2)
        {
            // A fully transparent pen draws nothing at all.
            if (Pen.Color.A == 0)
            {
                return;
            }

            _xml.WriteStartElement("line");
            _xml.WriteAttributeString("x1", LengthToCss(x1));
            _xml.WriteAttributeString("x2", LengthToCss(x2));
            _xml.WriteAttributeString("y1", LengthToCss(y1));
            _xml.WriteAttributeString("y2", LengthToCss(y2));
            _xml.WriteAttributeString("style", StrokeStyle(Pen, ToPixels(Pen.Width)));
            if (_transform != Matrix3x2.Identity)
            {
                _xml.WriteAttributeString("transform", MatrixToCss(_transform));
            }

            _xml.WriteEndElement();
        }

        /// <summary>
        /// Draws a series of connected line segments.
        /// </summary>
        /// <param name="xs">An array of x components of the points that define line segments to be drawn. These points are in the coordinate space.</param>
        /// <param name="ys">An array of y components of the points that define line segments to be drawn. These points are in the coordinate space.</param>
        public void DrawLines(double[] xs, double[] ys)
        {
            if (xs == null || ys == null || xs.Length != ys.Length || Pen.Color.A == 0)
            {
                return;
            }

            StringBuilder paths = new StringBuilder();
            for (int i = 0; i < xs.Length; i++)
            {
                if (i > 0)
                {
                    _ = paths.Append(' ');
                }

                _ = paths.Append(LengthToCss(xs[i])).Append(',').Append(LengthToCss(ys[i]));
            }

            _xml.WriteStartElement("polyline");
            _xml.WriteAttributeString("points", paths.ToString());
            // Polylines are stroked only, never filled.
            _xml.WriteAttributeString("fill", "none");
            _xml.WriteAttributeString("style", StrokeStyle(Pen, ToPixels(Pen.Width)));
            if (_transform != Matrix3x2.Identity)
            {
                _xml.WriteAttributeString("transform", MatrixToCss(_transform));
            }

            _xml.WriteEndElement();
        }

        /// <summary>
        /// Draws a rectangle.
        /// </summary>
        /// <param name="x">The x-coordinate of the left edge of the rect.</param>
        /// <param name="y">The y-coordinate of the top edge of rect.</param>
        /// <param name="w">The width of the rect.</param>
        /// <param name="h">The height of the rect.</param>
        public void DrawRect(double x, double y, double w, double h)
        {
            RectangleF rc = new RectangleF(ToPixels(x), ToPixels(y), ToPixels(w), ToPixels(h));
            string fill = _MakeBrush(_fillBrush, rc);
            _DrawRect(rc);
            _xml.WriteAttributeString("fill", fill);
            _xml.WriteAttributeString("style", StrokeStyle(Pen, ToPixels(Pen.Width)));
            _xml.WriteEndElement();
        }

        /// <summary>
        /// Draws a round rectangle.
        /// </summary>
        /// <param name="x">The x-coordinate of the left edge of the rect.</param>
        /// <param name="y">The y-coordinate of the top edge of rect.</param>
        /// <param name="w">The width of the rect.</param>
        /// <param name="h">The height of the rect.</param>
        /// <param name="rx">The horizontal diameter of the arc at the four corners.</param>
        /// <param name="ry">The vertical diameter of the arc at the four corners.</param>
        public void DrawRoundRect(double x, double y, double w, double h, double rx, double ry)
        {
            _DrawRoundRect(x, y, w, h, rx, ry);
        }

        /// <summary>
        /// Draws a polygon.
        /// </summary>
        /// <param name="xs">An array of x coordinates for each vertex used when drawing the polygon.</param>
        /// <param name="ys">An array of y coordinates for each vertex used when drawing the polygon.</param>
        public void DrawPolygon(double[] xs, double[] ys)
        {
            if (xs == null || ys == null || xs.Length != ys.Length)
            {
                return;
            }

            float minX = float.MaxValue;
            float minY = float.MaxValue;
            float maxX = float.MinValue;
            float maxY = float.MinValue;

            StringBuilder paths = new StringBuilder();
            for (int i = 0; i < xs.Length; i++)
            {
                float x = ToPixels(xs[i]);
                float y = ToPixels(ys[i]);
                minX = Math.Min(x, minX);
                minY = Math.Min(y, minY);
                maxX = Math.Max(x, maxX);
                maxY = Math.Max(y, maxY);
                if (i > 0)
                {
                    _ = paths.Append(' ');
                }

                _ = paths.Append(NumberToCss(x)).Append(',').Append(NumberToCss(y));
            }

            // Bounds of the vertices define the rectangle the fill brush is built for.
            RectangleF rc = new RectangleF(minX, minY, maxX - minX, maxY - minY);
            string fill = _MakeBrush(_fillBrush, rc);
            _xml.WriteStartElement("polygon");
            _xml.WriteAttributeString("points", paths.ToString());
            _xml.WriteAttributeString("fill", fill);
            _xml.WriteAttributeString("style", StrokeStyle(Pen, ToPixels(Pen.Width)));
            if (_transform != Matrix3x2.Identity)
            {
                _xml.WriteAttributeString("transform", MatrixToCss(_transform));
            }

            _xml.WriteEndElement();
        }

        /// <summary>
        /// Draws an ellipse.
        /// </summary>
        /// <param name="cx">The x-coordinate of the center of circle.</param>
        /// <param name="cy">The y-coordinate of the center of circle.</param>
        /// <param name="rx">The horizontal radius of the circle.</param>
        /// <param name="ry">The vertical radius of the circle.</param>
        public void DrawEllipse(double cx, double cy, double rx, double ry)
        {
            RectangleF rc = new RectangleF(ToPixels(cx - rx), ToPixels(cy - ry), ToPixels(2 * rx), ToPixels(2 * ry));
            string fill = _MakeBrush(_fillBrush, rc);
            _DrawEllipse(rc);
            _xml.WriteAttributeString("fill", fill);
            _xml.WriteAttributeString("style", StrokeStyle(Pen, ToPixels(Pen.Width)));
            _xml.WriteEndElement();
        }

        /// <summary>
        /// Draws an arc.
        /// </summary>
        /// <param name="cx">The x-coordinate of the center of circle.</param>
        /// <param name="cy">The y-coordinate of the center of circle.</param>
        /// <param name="rx">The horizontal radius of the circle.</param>
        /// <param name="ry">The vertical radius of the circle.</param>
        /// <param name="angle">The angle in degree of starting point.</param>
        /// <param name="sweep">The sweep angle in degree.</param>
        public void DrawArc(double cx, double cy, double rx, double ry, double angle, double sweep)
        {
            // && binds tighter than ||: the call returns for non-positive radii, or when the sweep
            // is zero and the pen is transparent.
            if (rx <= 0 || ry <= 0 || sweep == 0 && Pen.Color.A == 0)
            {
                return;
            }

            double theta = Math.PI * angle / 180d;

            PointF pt0 = new PointF(ToPixels(cx + (rx * Math.Cos(theta))), ToPixels(cy + (ry * Math.Sin(theta))));
            PointF[] pts = EllipseArc(cx, cy, rx, ry, angle, sweep);

            List<byte> types = new List<byte>();
            List<PointF> points = new List<PointF>();
            types.Add(PT_START);
            points.Add(pt0);
            for (int i = 0; i < pts.Length; i++)
            {
                types.Add(PT_CUBIC);
            }

            points.AddRange(pts);

            _xml.WriteStartElement("path");
            _xml.WriteAttributeString("d", BuildPathData(points.ToArray(), types.ToArray(), false, out RectangleF rc));
            _xml.WriteAttributeString("fill", "none");
            _xml.WriteAttributeString("style", StrokeStyle(Pen, ToPixels(Pen.Width)));
            if (_transform != Matrix3x2.Identity)
            {
                _xml.WriteAttributeString("transform", MatrixToCss(_transform));
            }

            _xml.WriteEndElement();
        }

        /// <summary>
        /// Draws a pie segment.
        /// </summary>
        /// <param name="cx">The x-coordinate of the center of circle.</param>
        /// <param name="cy">The y-coordinate of the center of circle.</param>
        /// <param name="rx">The horizontal radius of the circle.</param>
        /// <param name="ry">The vertical radius of the circle.</param>
        /// <param name="angle">The angle in degree of starting point.</param>
        /// <param name="sweep">The sweep angle in degree.</param>
        public void DrawPieSegment(double cx, double cy, double rx, double ry, double angle, double sweep)
        {
            if (rx <= 0 || ry <= 0 || sweep == 0)
            {
                return;
            }

            double theta = Math.PI * angle / 180d;

            PointF pt0 = new PointF(ToPixels(cx + (rx * Math.Cos(theta))), ToPixels(cy + (ry * Math.Sin(theta))));
            PointF[] pts = EllipseArc(cx, cy, rx, ry, angle, sweep);

            List<byte> types = new List<byte>();
            List<PointF> points = new List<PointF>();
            // Starts at the center, draws a line to the arc start, then follows the arc. Closing
            // returns to the center.
            types.Add(PT_START);
            points.Add(new PointF(ToPixels(cx), ToPixels(cy)));
            types.Add(PT_LINE);
            points.Add(pt0);
            for (int i = 0; i < pts.Length; i++)
            {
                types.Add(PT_CUBIC);
            }

            points.AddRange(pts);

            string data = BuildPathData(points.ToArray(), types.ToArray(), true, out RectangleF rc);
            string fill = _MakeBrush(_fillBrush, rc);
            _xml.WriteStartElement("path");
            _xml.WriteAttributeString("d", data);
            _xml.WriteAttributeString("fill", fill);
            _xml.WriteAttributeString("style", StrokeStyle(Pen, ToPixels(Pen.Width)));
            if (_transform != Matrix3x2.Identity)
            {
                _xml.WriteAttributeString("transform", MatrixToCss(_transform));
            }

            _xml.WriteEndElement();
        }

        /// <summary>
        /// Draws a donut segment.
        /// </summary>
        /// <param name="cx">The x-coordinate of the center of circle.</param>
        /// <param name="cy">The y-coordinate of the center of circle.</param>
        /// <param name="rx">The horizontal radius of the circle.</param>
        /// <param name="ry">The vertical radius of the circle.</param>
        /// <param name="innerRx">The horizontal radius of inner circle.</param>
        /// <param name="innerRy">The vertical radius of inner circle.</param>
        /// <param name="angle">The angle in degree of starting point.</param>
        /// <param name="sweep">The sweep angle in degree.</param>
        public void DrawDonutSegment(double cx, double cy, double rx, double ry, double innerRx, double innerRy, double angle, double sweep)
        {
            if (rx <= 0 || ry <= 0 || sweep == 0)
            {
                return;
            }

            double theta = Math.PI * angle / 180d;
            double phi = Math.PI * (angle + sweep) / 180d;

            PointF pt00 = new PointF(ToPixels(cx + (rx * Math.Cos(theta))), ToPixels(cy + (ry * Math.Sin(theta))));

            PointF pt10 = new PointF(ToPixels(cx + (innerRx * Math.Cos(theta))), ToPixels(cy + (innerRy * Math.Sin(theta))));
            PointF pt11 = new PointF(ToPixels(cx + (innerRx * Math.Cos(phi))), ToPixels(cy + (innerRy * Math.Sin(phi))));

            PointF[] arc0 = EllipseArc(cx, cy, innerRx, innerRy, angle + sweep, -sweep);
            PointF[] arc1 = EllipseArc(cx, cy, rx, ry, angle, sweep);

            List<byte> types = new List<byte>();
            List<PointF> points = new List<PointF>();
            // Outline: inner arc start, line to the outer arc start, the outer arc, then a line to
            // the inner arc end, followed by the inner arc back to its start.
            types.Add(PT_START);
            points.Add(pt10);
            types.Add(PT_LINE);
            points.Add(pt00);
            for (int i = 0; i < arc1.Length; i++)
            {
                types.Add(PT_CUBIC);
            }

            points.AddRange(arc1);
            types.Add(PT_LINE);
            points.Add(pt11);
            for (int i = 0; i < arc0.Length; i++)
            {
                types.Add(PT_CUBIC);
            }

            points.AddRange(arc0);

            string data = BuildPathData(points.ToArray(), types.ToArray(), true, out RectangleF rc);
            string fill = _MakeBrush(_fillBrush, rc);
            _xml.WriteStartElement("path");
            _xml.WriteAttributeString("d", data);
            _xml.WriteAttributeString("fill", fill);
            _xml.WriteAttributeString("style", StrokeStyle(Pen, ToPixels(Pen.Width)));
            if (_transform != Matrix3x2.Identity)
            {
                _xml.WriteAttributeString("transform", MatrixToCss(_transform));
            }

            _xml.WriteEndElement();
        }

        /// <summary>
        /// Draws the path specified by the given points, types and compression.
        /// </summary>
        /// <param name="xs">An array of x coordinates of points.</param>
        /// <param name="ys">An array of y coordinates of points.</param>
        /// <param name="types">An array of <see langword="byte"/> values whose value represents point type.</param>
        /// <param name="close">Whether to close the path or not.</param>
        public void DrawPath(double[] xs, double[] ys, byte[] types, bool close)
        {
            string data = BuildPathDataFromArrays(xs, ys, types, close, out RectangleF rc);
            string fill = _MakeBrush(_fillBrush, rc);
            _xml.WriteStartElement("path");
            _xml.WriteAttributeString("d", data);
            _xml.WriteAttributeString("fill", fill);
            _xml.WriteAttributeString("style", StrokeStyle(Pen, ToPixels(Pen.Width)));
            if (_transform != Matrix3x2.Identity)
            {
                _xml.WriteAttributeString("transform", MatrixToCss(_transform));
            }

            _xml.WriteEndElement();
        }

        /// <summary>
        /// Draws a specified image using its original physical size at a specified location.
        /// For SVG rendering, the image (bitmap or metafile) will be converted into a PNG image, and be embeded into target SVG markup.
        /// </summary>
        /// <param name="source">A <see langword="object"/> value can be represented by <see cref="Image"/> instance.</param>
        /// <param name="x">The x-coordinate of the target location.</param>
        /// <param name="y">The y-coordinate of the target location.</param>
        /// <param name="w">The width of the target rect.</param>
        /// <param name="h">The height of the target rect.</param>
        public void DrawImage(object source, double x, double y, double w, double h)
        {
            var rc = new RectangleF(ToPixels(x), ToPixels(y), ToPixels(w), ToPixels(h));
            DrawImage(ToImage(source), rc);
        }

        /// <summary>
        /// Draws a specified image using its original physical size at a specified location.
        /// For SVG rendering, the image (bitmap or metafile) will be converted into a PNG image, and be embeded into target SVG markup.
        /// </summary>
        /// <param name="image">An <see cref="Image"/> instance.</param>
        /// <param name="rc">The rectangle to draw the <paramref name="image"/>, in pixels.</param>
        [CLSCompliant(false)]
        public void DrawImage(Image image, RectangleF rc)
        {
            if (image == null || rc.IsEmpty)
            {
                return;
            }

            _DrawImage(image, rc);
        }

        /// <summary>
        /// Draws a specified image using its original physical size at a specified location.
        /// For SVG rendering, the image (bitmap or metafile) will be converted into a PNG image, and be embeded into target SVG markup.
        /// </summary>
        /// <param name="image">An <see cref="Image"/> instance.</param>
        /// <param name="rc">The rectangle to draw the <paramref name="image"/>, in pixels.</param>
        /// <param name="rcClip">The rect used to clip <paramref name="rc"/>, in pixels.</param>
        [CLSCompliant(false)]
        public void DrawImage(Image image, RectangleF rc, RectangleF rcClip)
        {
            if (image == null || rc.IsEmpty)
            {
                return;
            }

            PushClipRect(rcClip);
            _DrawImage(image, rc);
            PopClipRect();
        }

        /// <summary>
        /// Measures the given string with <see cref="Font"/> property, specified wrapping width.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <param name="width">The wrapping width.</param>
        /// <returns>Returns the width and height of the given <paramref name="s"/>.</returns>
        public (double, double) MeasureString(string s, double width = 0)
        {
            SizeF size;
            // With a wrapping width the text is laid out on a 1x1 scratch bitmap and the size is
            // converted back to points. Without one the font's own measure is returned as is.
            if (width > 0)
            {
                TextFormat format;
                // Text formats are cached per font so repeated measuring does not rebuild them.
                if (_textFormats.ContainsKey(Font))
                {
                    format = _textFormats[Font];
                }
                else
                {
                    format = GraphicsRendering.GetTextFormat(Font);
                    _textFormats.Add(Font, format);
                }

                using (GcBitmap p = new GcBitmap(1, 1, false))
                using (var g = GraphicsRendering.CreateGraphics(p, null))
                {
                    size = g.MeasureString(s, format, width != 0 ? ToPixels(width) : (float?)null);
                }

                return (ToPoints(size.Width), ToPoints(size.Height));
            }
            else
            {
                size = Font.GetMeasure(s);
                return (size.Width, size.Height);
            }
        }

        /// <summary>
        /// Draws a string with <see cref="Font"/>, <see cref="Brush"/> property.
        /// </summary>
        /// <param name="s">Text to draw.</param>
        /// <param name="x">The x-coordinate of the origin of text.</param>
        /// <param name="y">The y-coordinate of the origin of text.</param>
        public void DrawString(string s, double x, double y)
        {
            PointF pt = new PointF(ToPixels(x), ToPixels(y));
            double h = MeasureString(s).Item2;
            // Moves y from the top of the text to about its baseline, three quarters of the pixel
            // height down. Example: 12 pt height becomes 16 px, so the offset is 12 px.
            float verCorrection = ToPixels(h) * 3 / 4;

            _xml.WriteStartElement("text");
            _xml.WriteAttributeString("style", FontStyle(Font));
            if (_transform != Matrix3x2.Identity)
            {
                _xml.WriteAttributeString("transform", MatrixToCss(_transform));
            }

            _xml.WriteAttributeString("x", NumberToCss(pt.X));
            _xml.WriteAttributeString("y", NumberToCss(pt.Y + verCorrection));
            _xml.WriteRaw(EscapeText(s));
            _xml.WriteEndElement();
        }

        /// <summary>
        /// Draws a string with <see cref="Font"/>, <see cref="Brush"/> property.
        /// </summary>
        /// <param name="s">Text to draw.</param>
        /// <param name="x">The x-coordinate of the left edge of the <paramref name="s"/>.</param>
        /// <param name="y">The y-coordinate of the top edge of the <paramref name="s"/>.</param>
        /// <param name="w">The width of the text rectangle.</param>
        /// <param name="h">The height of the text rectangle.</param>
        /// <param name="horz">A <see langword="byte"/> value specifies horizontal alignment.</param>
        /// <param name="vert">A <see langword="byte"/> value specifies vertical alignment.</param>
        public void DrawString(string s, double x, double y, double w, double h, byte horz = 0, byte vert = 0)
        {
            RectangleF rc = new RectangleF(ToPixels(x), ToPixels(y), ToPixels(w), ToPixels(h));
            DrawString(s, rc, (TextAlignType)horz, (TextAlignType)vert);
        }

        /// <summary>
        /// Draws a string with <see cref="Font"/>, <see cref="Brush"/> property.
        /// </summary>
        /// <param name="s">Text to draw.</param>
        /// <param name="rc">The text rectangle.</param>
        /// <param name="horz">A <see cref="TextAlignType"/> value specifies horizontal alignment.</param>
        /// <param name="vert">A <see cref="TextAlignType"/> value specifies vertical alignment.</param>
        public void DrawString(string s, RectangleF rc, TextAlignType horz = TextAlignType.Far, TextAlignType vert = TextAlignType.Far)
        {
            PointF pt = rc.Location;
            (double w, double h) = MeasureString(s);
            // Baseline offset is the mean of the measured height taken as points and as pixels.
            // Example: h = 12 gives (12 + 16) / 2 = 14.
            double verCorrection = (h + ToPixels(h)) / 2d;
            // Near (the default case) and Justify leave x at the left edge.
            switch (horz)
            {
                case TextAlignType.Center:
                    pt.X += (rc.Width - ToPixels(w)) / 2f;
                    break;
                case TextAlignType.Far:
                    pt.X += rc.Width - ToPixels(w);
                    break;
                case TextAlignType.Justify:
                    break;
            }

            switch (vert)
            {
                case TextAlignType.Center:
                    pt.Y += (rc.Height - ToPixels(h)) / 2f;
                    break;
                case TextAlignType.Far:
                    pt.Y += rc.Height - ToPixels(h);
                    break;
                case TextAlignType.Justify:
                    break;
            }

            // Text is written only when no clip is active or the whole text rectangle lies inside
            // the clip. Text that crosses the clip edge is dropped entirely.
            if (ClipRect.IsEmpty || ClipRect.Contains(rc))
            {
                _xml.WriteStartElement("text");
                _xml.WriteAttributeString("style", FontStyle(Font));
                if (_transform != Matrix3x2.Identity)
                {
                    _xml.WriteAttributeString("transform", MatrixToCss(_transform));
                }

                _xml.WriteAttributeString("x", NumberToCss(pt.X));
                _xml.WriteAttributeString("y", NumberToCss(pt.Y + verCorrection));
                _xml.WriteRaw(EscapeText(s));
                _xml.WriteEndElement();
            }
        }

        #endregion Public Methods

        #region Private Methods

        internal static string ColorToHex(Color value, bool sharp)
        {
            string ss;
            int argb = value.ToArgb();
            // Formats as eight hex digits and drops the first two, so alpha is never part of the
            // result. Opacity is written separately.
            ss = argb.ToString("X8").Substring(2, 6);
            // The seven exact RGB values listed are written as keywords and never get a '#'.
            switch (ss)
            {
                case "000000":
                    return "black";
                case "FF0000":
                    return "red";
                case "0000FF":
                    return "blue";
                case "00FF00":
                    return "lime";
                case "FFFF00":
                    return "yellow";
                case "FF00FF":
                    return "magenta";
                case "FFFFFF":
                    return "white";
                default:
                    return sharp ? $"#{ss.ToLower()}" : ss.ToLower();
            }
        }

        internal static string ColorToCss(Color clr)
        {
            // Color.Empty means "no paint" and becomes "none".
            return clr.IsEmpty ? "none" : ColorToHex(clr, true);
        }

        internal static string MatrixToCss(Matrix3x2 m)
        {
            return string.Format(NumberFormatInfo.InvariantInfo,
                "matrix({0}, {1}, {2}, {3}, {4}, {5})",
                NumberToCss(m.M11), NumberToCss(m.M12),
                NumberToCss(m.M21), NumberToCss(m.M22),
                NumberToCss(m.M31), NumberToCss(m.M32));
        }

        internal static string PercentToCss(double d)
        {
            return NumberToCss(d * 100d) + "%";
        }

        internal static string NumberToCss(double a)
        {
            // NaN is written as "0" so no invalid number reaches the markup.
            if (a == 0 || double.IsNaN(a))
            {
                return "0";
            }

            // Uses the smallest k for which |a|*10^k exceeds 10000 as the number of decimals,
            // giving about five significant digits. Example: 1.23456 needs k = 4 and prints
            // "1.2346"; 12345 needs k = 0 and prints "12345". Values too small to reach that
            // within ten steps use the default invariant format.
            int k = 0;
            double p = Math.Abs(a);
            for (; k < 10; k++)
            {
                if (p * Math.Pow(10, k) > 10000)
                {
                    return a.ToString("0." + new string('#', k), NumberFormatInfo.InvariantInfo);
                }
            }

            return a.ToString(NumberFormatInfo.InvariantInfo);
        }

        internal static string EscapeText(string s)
        {
            // SVG collapses runs of whitespace, so every double space becomes a space plus a
            // non-breaking space. The result is written raw so the entity survives.
            return WebUtility.HtmlEncode(s).Replace("  ", " &#160;");
        }

        internal static string LengthToCss(double a)
        {
            return NumberToCss(ToPixels(a));
        }

        internal static float ToPixels(double dbl)
        {
            // Points to pixels at a fixed ratio of 4/3 (1920/1440). Example: 72 becomes 96.
            return (float)(1920 * dbl / 1440d);
        }

        internal static double ToPoints(double pix)
        {
            // Exact inverse of ToPixels. Example: 96 becomes 72.
            return pix * 1440d / 1920;
        }

        private static string MakeDashStyle(DashStyle z)
        {
            // Fixed pixel arrays that do not scale with the stroke width.
            if (z == DashStyle.Dash)
            {
                return "12,4";
            }

            if (z == DashStyle.DashDot)
            {
                return "12,4,4,4";
            }

            if (z == DashStyle.DashDotDot)
            {
                return "12,4,4,4,4,4";
            }

            if (z == DashStyle.Dot)
            {
                return "4,4";
            }

            return "";
        }

        private static string MakeDashPattern(float[] dp, double width)
        {
            StringBuilder ss = new StringBuilder();
            foreach (float p in dp)
            {
                // Dash lengths are multiples of the stroke width, with a floor of 0.5 px. Example:
                // 3 at width 2 gives 6, and 0.1 at width 2 gives 0.5.
                double q = Math.Max(0.5, p * width);
                _ = ss.Append(NumberToCss(q)).Append(',');
            }

            return ss.ToString()
                .TrimEnd(',');
        }

        private static string MakeAlpha(Color clr)
        {
            // Alpha as a fraction with at most two decimals. Example: A = 128 gives "0.5".
            return string.Format(NumberFormatInfo.InvariantInfo, "{0:0.##}", clr.A / 255f);
        }

        private static string _Fill(Color clr)
        {
            string ss = $"fill:{ColorToCss(clr)};";
            // Transparent itself gets no opacity entry; any other partly transparent color does.
            if (clr != Color.Transparent && clr.A < 255)
            {
                ss += $"fill-opacity:{MakeAlpha(clr)};";
            }

            return ss;
        }

        internal static string StrokeStyle(Pen pen, float width)
        {
            StringBuilder ss = new StringBuilder("stroke:" + ColorToCss(pen.Color) + ";stroke-width:" + NumberToCss(width) + "px;");
            // An explicit dash pattern takes precedence over the dash style.
            if (pen.DashPattern != null)
            {
                _ = ss.AppendFormat("stroke-dasharray:{0};", MakeDashPattern(pen.DashPattern, width));
            }
            else if (pen.DashStyle != DashStyle.Solid)
            {
                _ = ss.AppendFormat("stroke-dasharray:{0};", MakeDashStyle(pen.DashStyle));
            }

            if (pen.LineCap == PenLineCap.Round)
            {
                _ = ss.Append("stroke-linecap:round;");
            }
            else if (pen.LineCap == PenLineCap.Square)
            {
                _ = ss.Append("stroke-linecap:square;");
            }

            if (pen.Color != Color.Transparent)
            {
                if (pen.Color.A < 255)
                {
                    _ = ss.AppendFormat("stroke-opacity:{0};", MakeAlpha(pen.Color));
                }
            }

            return ss.ToString();
        }

        internal static string FontStyle(XLFont font)
        {
            // Font size is converted from points to pixels, for example 10 pt becomes 13.33px.
            string ss = "font-family:" + font.FontName + ";font-size:" + LengthToCss(font.FontSize) + "px;";

            if (font.Bold)
            {
                ss += $"font-weight:{_Bold(font)};";
            }

            if (font.Italic)
            {
                ss += "font-style:italic;";
            }

            // The value combines the font color with the strikeout and underline keywords, or is
            // "none" when none of these apply.
            ss += $"text-decoration:{_Deco(font)};";
            if (font.Color.A > 0)
            {
                ss += _Fill(font.Color);
            }

            return ss;
        }

        private static string _Bold(XLFont font)
        {
            if (font.Bold)
            {
                return "bold";
            }

            return "normal";
        }

        private static string _Deco(XLFont font)
        {
            StringBuilder ss = new StringBuilder();
            if (font.Color.A > 0)
            {
                _ = ss.Append(ColorToCss(font.Color));
            }

            if (font.Strikeout)
            {
                if (ss.Length > 0)
                {
                    _ = ss.Append(' ');
                }

                _ = ss.Append("line-through");
            }

            switch (font.Underline)
            {
                case C1.Excel.XLUnderlineStyle.Single:
                    if (ss.Length > 0)
                    {
                        _ = ss.Append(' ');
                    }

                    _ = ss.Append("underline");
                    break;
                case C1.Excel.XLUnderlineStyle.Double:
                    if (ss.Length > 0)
                    {
                        _ = ss.Append(' ');
                    }

                    _ = ss.Append("underline double");
                    break;
            }

            // Nothing was added, so "none" is returned.
            if (ss.Length <= 0)
            {
                return "none";
            }

            return ss.ToString();
        }

        #region drawing related functions.

        private void _DrawRect(RectangleF rc)
        {
            // Leaves the element open so callers can add fill and style attributes before closing
            // it.
            _xml.WriteStartElement("rect");
            _xml.WriteAttributeString("x", NumberToCss(rc.Left));
            _xml.WriteAttributeString("y", NumberToCss(rc.Top));
            _xml.WriteAttributeString("width", NumberToCss(rc.Width));
            _xml.WriteAttributeString("height", NumberToCss(rc.Height));
            if (_transform != Matrix3x2.Identity)
            {
                _xml.WriteAttributeString("transform", MatrixToCss(_transform));
            }
        }

        private void _DrawEllipse(RectangleF rc)
        {
            _xml.WriteStartElement("ellipse");
            // Center and radii are rounded to whole pixels. The element is left open for the
            // caller.
            double cx = Math.Round((double)((rc.Right + rc.Left) / 2f));
            double cy = Math.Round((double)((rc.Bottom + rc.Top) / 2f));
            double rx = Math.Round((double)((rc.Right - rc.Left) / 2f));
            double ry = Math.Round((double)((rc.Bottom - rc.Top) / 2f));
            _xml.WriteAttributeString("cx", NumberToCss(cx));
            _xml.WriteAttributeString("cy", NumberToCss(cy));
            _xml.WriteAttributeString("rx", NumberToCss(rx));
            _xml.WriteAttributeString("ry", NumberToCss(ry));
            if (_transform != Matrix3x2.Identity)
            {
                _xml.WriteAttributeString("transform", MatrixToCss(_transform));
            }
        }

        private void _DrawImage(Image image, RectangleF rc)
        {
            // Stored PNG or JPEG bytes are embedded unchanged. Anything else is re-encoded as PNG
            // first.
            if (image.InMemoryData != null && image.Encoding == ImageEncoding.Png)
            {
                _DrawImage(image.InMemoryData, "png", rc);
                return;
            }

            if (image.InMemoryData != null && image.Encoding == ImageEncoding.Jpeg)
            {
                _DrawImage(image.InMemoryData, "jpeg", rc);
                return;
            }

            using (var msImg = new MemoryStream())
            {
                BitmapFromImage(image).SaveAsPng(msImg);
                msImg.Flush();
                _DrawImage(msImg.ToArray(), "png", rc);
            }
        }

        private void _DrawBitmap(GcBitmap image, RectangleF rc)
        {
            using (var msImg = new MemoryStream())
            {
                image.SaveAsPng(msImg);
                msImg.Flush();
                _DrawImage(msImg.ToArray(), "png", rc);
            }
        }

        private void _DrawImage(byte[] image, string codec, RectangleF rc)
        {
            string uri = $"data:image/{codec};base64,{Convert.ToBase64String(image)}";
            _xml.WriteStartElement("image");
            _xml.WriteAttributeString("x", NumberToCss(rc.X));
            _xml.WriteAttributeString("y", NumberToCss(rc.Y));
            _xml.WriteAttributeString("width", NumberToCss(rc.Width));
            _xml.WriteAttributeString("height", NumberToCss(rc.Height));
            // The href goes in the xlink namespace declared on the root element.
            _xml.WriteAttributeString("xlink", "href", null, uri);
            // The picture is stretched to the rectangle, ignoring its own aspect ratio.
            _xml.WriteAttributeString("preserveAspectRatio", "none");
            if (_transform != Matrix3x2.Identity)
            {
                _xml.WriteAttributeString("transform", MatrixToCss(_transform));
            }

            _xml.WriteEndElement();
        }

        private void _DrawRoundRect(double x, double y, double w, double h, double rx, double ry)
        {
            RectangleF rc = new RectangleF(ToPixels(x), ToPixels(y), ToPixels(w), ToPixels(h));
            SizeF d = new SizeF(ToPixels(rx), ToPixels(ry));
            List<byte> ts = new List<byte>();
            List<PointF> pts = new List<PointF>();
            ts.Add(PT_START);
            pts.Add(new PointF(rc.X, rc.Y + d.Height));
            ts.Add(PT_CUBIC);
            pts.Add(new PointF(rc.X, rc.Y + d.Height));
            ts.Add(PT_CUBIC);
            pts.Add(new PointF(rc.X, rc.Y));
            ts.Add(PT_CUBIC);
            pts.Add(new PointF(rc.X + d.Width, rc.Y));
            ts.Add(PT_LINE);
            pts.Add(new PointF(rc.Right - d.Width, rc.Y));
            ts.Add(PT_CUBIC);
            pts.Add(new PointF(rc.Right - d.Width, rc.Y));
            ts.Add(PT_CUBIC);
            pts.Add(new PointF(rc.Right, rc.Y));
            ts.Add(PT_CUBIC);
            pts.Add(new PointF(rc.Right, rc.Y + d.Height));
            ts.Add(PT_LINE);
            pts.Add(new PointF(rc.Right, rc.Bottom - d.Height));
            ts.Add(PT_CUBIC);
            pts.Add(new PointF(rc.Right, rc.Bottom - d.Height));
            ts.Add(PT_CUBIC);
            pts.Add(new PointF(rc.Right, rc.Bottom));
            ts.Add(PT_CUBIC);
            pts.Add(new PointF(rc.Right - d.Width, rc.Bottom));
            ts.Add(PT_LINE);
            pts.Add(new PointF(rc.X + d.Width, rc.Bottom));
            ts.Add(PT_CUBIC);
            pts.Add(new PointF(rc.X + d.Width, rc.Bottom));
            ts.Add(PT_CUBIC);
            pts.Add(new PointF(rc.X, rc.Bottom));
            ts.Add(PT_CUBIC);
            pts.Add(new PointF(rc.X, rc.Bottom - d.Height));
            string data = BuildPathData(pts.ToArray(), ts.ToArray(), true, out RectangleF rc2);
            string fill = _MakeBrush(_fillBrush, rc2);
            _xml.WriteStartElement("path");
            _xml.WriteAttributeString("d", data);
            _xml.WriteAttributeString("fill", fill);
            _xml.WriteAttributeString("style", StrokeStyle(Pen, ToPixels(Pen.Width)));
            if (_transform != Matrix3x2.Identity)
            {
                _xml.WriteAttributeString("transform", MatrixToCss(_transform));
            }

            _xml.WriteEndElement();
        }

        internal string BuildPathData(PointF[] xys, byte[] ts, bool close, out RectangleF rcOut)
        {
            PointF last = new PointF(0f, 0f);
            PointF lastNotEqual = new PointF(0f, 0f);
            List<PointF> cube = new List<PointF>();
            StringBuilder paths = new StringBuilder();
            float minX = float.MaxValue;
            float minY = float.MaxValue;
            float maxX = float.MinValue;
            float maxY = float.MinValue;
            for (int i = 0; i < xys.Length; i++)
            {
                if (paths.Length > 0 && paths[paths.Length - 1] != ' ')
                {
                    _ = paths.Append(' ');
                }

                PointF xy = xys[i];
                // Bounds include control points, so the rectangle handed to brushes can be larger
                // than the visible shape.
                minX = Math.Min(xy.X, minX);
                minY = Math.Min(xy.Y, minY);
                maxX = Math.Max(xy.X, maxX);
                maxY = Math.Max(xy.Y, maxY);
                byte t = ts[i];
                switch (t)
                {
                    case PT_START:
                        _ = paths.AppendFormat("M {0:D} {1}", NumberToCss(xy.X), NumberToCss(xy.Y));
                        _ = last = xy;
                        break;
                    case PT_LINE:
                        _ = paths.AppendFormat("L {0} {1}", NumberToCss(xy.X), NumberToCss(xy.Y));
                        break;
                    case PT_BEZIER:
                    case PT_CUBIC:
                        cube.Add(xy);
                        // A path that begins with a curve point still needs a move-to, so the
                        // first point is also used as the start.
                        if (i == 0)
                        {
                            _ = paths.AppendFormat("M {0:D} {1}", NumberToCss(xy.X), NumberToCss(xy.Y));
                            _ = last = xy;
                        }

                        break;
                    // PT_CLOSE is a flag in the high bit combined with a base type, so each
                    // combination needs its own case.
                    case PT_START | PT_CLOSE:
                        _ = paths.AppendFormat("L {0} {1}", NumberToCss(xy.X), NumberToCss(xy.Y));
                        break;
                    case PT_LINE | PT_CLOSE:
                        _ = paths.AppendFormat("L {0} {1}", NumberToCss(xy.X), NumberToCss(xy.Y));
                        lastNotEqual = xy;
                        break;
                    case PT_BEZIER | PT_CLOSE:
                    case PT_CUBIC | PT_CLOSE:
                        cube.Add(xy);
                        lastNotEqual = xy;
                        break;
                }

                // The low four bits of the type give how many buffered points finish a curve: 2
                // emits a quadratic "Q" (control, end), 3 emits a cubic "C" (two controls, end).
                // Lines and starts (0 and 1) never flush the buffer.
                int rc = t & 15;
                if (rc > 1 && cube.Count == rc)
                {
                    PointF pt1 = cube[0];
                    if (rc == 2)
                    {
                        _ = paths.AppendFormat("Q {0} {1} {2} {3}", NumberToCss(pt1.X), NumberToCss(pt1.Y), NumberToCss(xy.X), NumberToCss(xy.Y));
                    }
                    else
                    {
                        PointF pt2 = cube[1];
                        _ = paths.AppendFormat("C {0} {1} {2} {3} {4} {5}", NumberToCss(pt1.X), NumberToCss(pt1.Y), NumberToCss(pt2.X), NumberToCss(pt2.Y), NumberToCss(xy.X), NumberToCss(xy.Y));
                    }

                    cube.Clear();
                }
            }

            if (close)
            {
                // A point at exactly (0,0) is treated as "not set". An explicit closing line back
                // to the start is added only when both the start and the last closing point are
                // known and differ. "Z" is appended whenever close is true.
                if (last.X != 0f || last.Y != 0f)
                {
                    if (lastNotEqual.X != 0f || lastNotEqual.Y != 0f)
                    {
                        if (last.X != lastNotEqual.X || last.Y != lastNotEqual.Y)
                        {
                            _ = paths.AppendFormat("L {0} {1}", NumberToCss(last.X), NumberToCss(last.Y));
                        }
                    }
                }
            }

            if (close)
            {
                _ = paths.Append("Z");
            }

            rcOut = new RectangleF(minX, minY, maxX - minX, maxY - minY);
            return paths.ToString();
        }

        internal string BuildPathDataFromArrays(double[] xs, double[] ys, byte[] ts, bool close, out RectangleF rcOut)
        {
            // Null or mismatched arrays produce empty path data and an empty bounds rectangle
            // rather than throwing.
            if (xs == null || ys == null || ts == null || xs.Length != ys.Length || xs.Length != ts.Length)
            {
                rcOut = RectangleF.Empty;
                return string.Empty;
            }

            PointF[] pts = new PointF[xs.Length];
            for (int i = 0; i < pts.Length; i++)
            {
                // Input coordinates are in points. Path data is always in pixels.
                pts[i] = new PointF(ToPixels(xs[i]), ToPixels(ys[i]));
            }

            return BuildPathData(pts, ts, close, out rcOut);
        }

#endregion

#region Utilties

        internal static PointF[] ArcSegmentToBezier(PointF pt0, ArcSegment arc)
        {
            return ArcToBezier(pt0, arc.Point, arc.Size, arc.RotationAngle, arc.SweepDirection == SweepDirection.Clockwise);
        }

        /// <summary>
        /// Bezier points of the arc of the ellipse at (cx, cy) with radii rx and ry from angle over
        /// sweep degrees, in pixels. The ellipse is not rotated, and a sweep over 180 degrees is
        /// split at its middle so the long way round is drawn.
        /// </summary>
        private PointF[] EllipseArc(double cx, double cy, double rx, double ry, double angle, double sweep)
        {
            double theta = Math.PI * angle / 180d;
            double phi = Math.PI * (angle + sweep) / 180d;
            SizeF sz = new SizeF(ToPixels(rx), ToPixels(ry));
            PointF pt0 = new PointF(ToPixels(cx + (rx * Math.Cos(theta))), ToPixels(cy + (ry * Math.Sin(theta))));
            PointF pt1 = new PointF(ToPixels(cx + (rx * Math.Cos(phi))), ToPixels(cy + (ry * Math.Sin(phi))));
            if (Math.Abs(sweep) <= 180)
            {
                return ArcToBezier(pt0, pt1, sz, 0, sweep > 0);
            }

            double mid = Math.PI * (angle + (sweep / 2d)) / 180d;
            PointF ptm = new PointF(ToPixels(cx + (rx * Math.Cos(mid))), ToPixels(cy + (ry * Math.Sin(mid))));
            List<PointF> arc = new List<PointF>(ArcToBezier(pt0, ptm, sz, 0, sweep > 0));
            arc.AddRange(ArcToBezier(ptm, pt1, sz, 0, sweep > 0));
            return arc.ToArray();
        }

        /// <summary>
        /// Translates the Arc method parameters to Bezier method parameters.
        /// </summary>
        /// <param name="start">The start point of the arc.</param>
        /// <param name="end">The end point of the arc.</param>
        /// <param name="sz">The size (x&amp;y ratio) of the arc.</param>
        /// <param name="theta">The x-axis rotation (degree) of the arc.</param>
        /// <param name="clockwise">Whether or not the direction flag set to 1 for clockwise.</param>
        /// <returns></returns>
        public static PointF[] ArcToBezier(PointF start, PointF end, SizeF sz, double theta, bool clockwise)
        {
            double thh = theta * Math.PI / 180;
            double cs = Math.Cos(thh);
            double si = Math.Sin(thh);
            // "large" is derived from theta, which is also the rotation used above.
            bool large = Math.Abs(theta) > 180;
            /* Convert to center parameterization as shown in this link:
         * http://www.w3.org/TR/SVG/implnote.html#ArcImplementationNotes */
            //return x, y values of bezier segments
            List<PointF> ret = new List<PointF>();
            float rx = sz.Width;
            float ry = sz.Height;
            // Rotates both end points by -theta and divides by the radii, so the ellipse becomes a
            // unit circle for the center search.
            double x0 = ((start.X * cs) + (start.Y * si)) / rx;
            double y0 = (-(start.X * si) + (start.Y * cs)) / ry;
            double x1 = ((end.X * cs) + (end.Y * si)) / rx;
            double y1 = (-(end.X * si) + (end.Y * cs)) / ry;
            double dx = x0 - x1;
            double dy = y0 - y1;
            double xm = (x0 + x1) / 2;
            double ym = (y0 + y1) / 2;
            double d2 = (dx * dx) + (dy * dy);
            // Coincident end points give no center to find, so an empty array is returned. A full
            // 360 degree sweep lands here, and callers then emit only the start point.
            if (d2 == 0.0f)
            {
                return ret.ToArray();
            }

            // q is negative when the chord is longer than the diameter in unit space. Example: d2
            // = 4 gives q = 0.
            double q = (1.0f / d2) - 0.25f;
            if (q < 0.0f)
            {
                // Enlarge the radii if the arc is too big to fit in this size.
                double fa = Math.Sqrt(d2) / 1.99999f;
                SizeF sa = new SizeF((float)(rx * fa), (float)(ry * fa));
                return ArcToBezier(start, end, sa, theta, clockwise);
            }

            double q0 = Math.Sqrt(q);
            double qx = q0 * dx;
            double qy = q0 * dy;
            double cx;
            double cy;
            // Picks which of the two possible centers to use from the large-arc and clockwise
            // flags, as in the SVG arc center parameterization.
            if (large == clockwise)
            {
                cx = xm - qy;
                cy = ym + qx;
            }
            else
            {
                cx = xm + qy;
                cy = ym - qx;
            }

            double t0 = Math.Atan2(y0 - cy, x0 - cx);
            double th = Math.Atan2(y1 - cy, x1 - cx) - t0; // angle between arc points (rad)
            // Forces the swept angle to the sign the direction flag asks for, wrapping by one full
            // turn.
            if (clockwise != th >= 0) // alter angle regarding direction flag
            {
                if (th > 0)
                {
                    th -= 2 * Math.PI; // 1 PI <= n <= 2 PI
                }
                else
                {
                    th += 2 * Math.PI; // -2 PI <= n <= -1 PI
                }
            }

            // Translate the arc to normal axis.
            cx *= rx;
            cy *= ry;
            double tmp = cx;
            cx = cx * cs - cy * si;
            cy = tmp * si + cy * cs;

            ret.Add(start);
            // Bumps n until n-2 is divisible by 3. The callers prepend the start point again,
            // giving n+1 points in groups of three for the cubic segments. Example: a quarter turn
            // gives Math.Round(32*1.5708) = 50, and 48 is divisible by 3, so n = 50 and 51 points
            // make 17 "C" commands.
            int n = (int)Math.Round(32 * Math.Abs(th));
            for (; (n - 2) % 3 != 0; n++)
            {
            }

            // The in-between points are sampled on the ellipse itself, not true Bezier control
            // points, so the drawn curve only approximates the arc. The dense sampling (about 32
            // per radian) keeps it close.
            for (int i = 1; i < n; i++)
            {
                double th0 = t0 + (i * th / n);
                double cs0 = Math.Cos(th0);
                double cs1 = Math.Sin(th0);
                double px = cx + (rx * cs * cs0) - (ry * si * cs1);
                double py = cy + (rx * si * cs0) + (ry * cs * cs1);
                ret.Add(new PointF((float)px, (float)py));
            }

            ret.Add(end);
            return ret.ToArray();
        }

        private GcBitmap _MakeTile(Brush b, SizeF size)
        {
            // The size is rounded to whole pixels, and the tile starts with a white background.
            GcBitmap bmp = new GcBitmap((int)(size.Width + 0.5f), (int)(size.Height + 0.5f), false);
            using (var g = GraphicsRendering.CreateGraphics(bmp, Color.White))
            {
                g.FillRectangle(new RectangleF(0, 0, (float)size.Width, (float)size.Height), b);
            }

            return bmp;
        }

        /// <summary>
        /// Makes a paint target represented by SVG markup language.
        /// </summary>
        /// <param name="b">A <see cref="Brush"/> instance.</param>
        /// <param name="rect">The painting rect.</param>
        /// <returns>SVG markup language.</returns>
        private string _MakeBrush(Brush b, RectangleF rect)
        {
            if (b == null)
            {
                return "none";
            }

            if (b is SolidBrush sb)
            {
                return ColorToCss(sb.Color);
            }

            return "url(#" + _MakeVector(b, rect) + ")";
        }

        /// <summary>
        /// Brushes are cached by dictionary key equality, so a reused brush shares one definition.
        /// A definitions block is written inline where the brush is first used.
        /// </summary>
        private string _MakeVector(Brush b, RectangleF rect)
        {
            if (_vbs.ContainsKey(b))
            {
                return _vbs[b];
            }

            string @out = $"fill_{GetHashCode()}_{_vbs.Count}";
            _vbs.Add(b, @out);
            _xml.WriteStartElement("defs");
            if (b is LinearGradientBrush || b is RadialGradientBrush)
            {
                IList<GradientStop> stops;
                LinearGradientBrush linear = b as LinearGradientBrush;
                if (linear != null)
                {
                    _xml.WriteStartElement("linearGradient");
                    // Gradient coordinates are written as percentages of the painted shape's box.
                    _xml.WriteAttributeString("x1", PercentToCss(linear.StartPoint.X));
                    _xml.WriteAttributeString("y1", PercentToCss(linear.StartPoint.Y));
                    _xml.WriteAttributeString("x2", PercentToCss(linear.EndPoint.X));
                    _xml.WriteAttributeString("y2", PercentToCss(linear.EndPoint.Y));
                    stops = linear.GradientStops;
                }
                else
                {
                    RadialGradientBrush radial = (RadialGradientBrush)b;
                    _xml.WriteStartElement("radialGradient");
                    _xml.WriteAttributeString("cx", PercentToCss(radial.CenterOfEndCircle.X));
                    _xml.WriteAttributeString("cy", PercentToCss(radial.CenterOfEndCircle.Y));
                    stops = radial.GradientStops;
                }

                _xml.WriteAttributeString("id", @out);

                if (stops != null)
                {
                    foreach (GradientStop stop in stops)
                    {
                        _xml.WriteStartElement("stop");
                        _xml.WriteAttributeString("offset", PercentToCss(stop.Offset));
                        // A fully transparent stop is written as transparent white, so neighboring
                        // stops do not fade through its RGB value.
                        if (stop.Color.A == 0)
                        {
                            _xml.WriteAttributeString("stop-color", "#FFFFFF");
                            _xml.WriteAttributeString("stop-opacity", "0");
                        }
                        else
                        {
                            _xml.WriteAttributeString("stop-color", ColorToCss(stop.Color));
                        }

                        _xml.WriteEndElement();
                    }
                }

                _xml.WriteEndElement();
            }
            else
            {
                // Any other brush is rasterized into a tile the size of the first shape that uses
                // it. Later shapes reuse that tile size.
                _xml.WriteStartElement("pattern");
                _xml.WriteAttributeString("id", @out);
                _xml.WriteAttributeString("patternUnits", "userSpaceOnUse");
                _xml.WriteAttributeString("width", NumberToCss(rect.Width));
                _xml.WriteAttributeString("height", NumberToCss(rect.Height));
                using (GcBitmap bmp = _MakeTile(b, new SizeF(rect.Width, rect.Height)))
                {
                    _DrawBitmap(bmp, rect);
                }

                _xml.WriteEndElement();
            }

            _xml.WriteEndElement();

            return @out;
        }

        [CLSCompliant(false)]
        public static Image ToImage(object source)
        {
            // Accepts an Image, a GcBitmap, encoded bytes, a stream or a file path. A path that
            // does not exist gives null.
            Image image = source as Image;
            if (image == null && source != null)
            {
                GcBitmap gimg = source as GcBitmap;
                if (gimg != null)
                {
                    image = ImageFromBitmap(gimg);
                    return image;
                }

                byte[] buf = source as byte[];
                if (buf != null && buf.Length > 0)
                {
                    using (GcBitmap g = new GcBitmap(buf))
                    {
                        image = ImageFromBitmap(g);
                    }

                    return image;
                }

                Stream str = source as Stream;
                if (str != null)
                {
                    using (GcBitmap g = new GcBitmap(str))
                    {
                        image = ImageFromBitmap(g);
                    }

                    return image;
                }

                string img = source as string;
                if (img != null)
                {
                    if (File.Exists(img))
                    {
                        using (GcBitmap g = new GcBitmap(img))
                        {
                            image = ImageFromBitmap(g);
                        }

                        return image;
                    }

                    return null;
                }
            }
            else if (image != null)
            {
                byte[] p = image.InMemoryData;
                // An Image without in-memory data is re-encoded as PNG so it always carries bytes.
                if (p == null || p.Length == 0)
                {
                    image = ImageFromBitmap(BitmapFromImage(image));
                }
            }

            return image;
        }

        [CLSCompliant(false)]
        public static Image ToGrayscaleImage(Image image)
        {
            return ImageFromBitmap(image.ToGcBitmap()
                .ToGrayscaleBitmap()
                .ToGcBitmap());
        }

        [CLSCompliant(false)]
        public static Image ToBlackWhiteImage(Image image)
        {
            return ImageFromBitmap(image.ToGcBitmap()
                .ToBilevelBitmap()
                .ToGcBitmap());
        }

        internal static Image ImageFromBitmap(GcBitmap src)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // Always stored as PNG.
                src.SaveAsPng(ms);
                return Image.FromBytes(ms.ToArray(), 0);
            }
        }

        internal static GcBitmap BitmapFromImage(Image image)
        {
            return image.ToGcBitmap();
        }

#endregion

#endregion
    }
}
