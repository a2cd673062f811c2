using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Numerics;
using GrapeCity.Documents.Drawing;

namespace GrapeCity.Documents.Svg
{
    /// <summary>
    /// Draws an SVG document on a <see cref="GcGraphics"/> through its elements (<see cref="PaintContext"/>):
    /// svg viewports (laid out by the svg element), groups, uses and switches with their transforms, opacity
    /// and clip paths, the basic shapes (their outlines built by the shape elements; elements of no class of
    /// their own by their attributes) with their markers, images and text (the element classes draw those),
    /// with fill and stroke (colours, linear and radial gradients, patterns) and their opacities, given as
    /// attributes, by style rules or in a style attribute, and inherited down the tree. Strokes are drawn in
    /// one colour (a pen carries no brush); filters are not drawn.
    /// </summary>
    internal sealed class SvgRenderer
    {
        private readonly GcGraphics _g;

        private sealed class Style
        {
            public string Fill = "black", Stroke = "none", FillRule = "nonzero", LineCap = "butt", LineJoin = "miter", DashArray = "none", Color = "black";
            public float StrokeWidth = 1f, FillOpacity = 1f, StrokeOpacity = 1f, MiterLimit = 4f, DashOffset = 0f;

            public Style Clone() => (Style)MemberwiseClone();
        }

        private SvgRenderer(GcGraphics g)
        {
            _g = g;
        }

        /// <summary>The natural size of the document in the graphics' units (300 x 150 user units when not given).</summary>
        internal static SizeF GetSize(GcGraphics g, GcSvgDocument doc)
        {
            var size = GetUserSize(doc);
            return new SizeF(size.Width * g.Resolution / SvgLength.PixelsPerInch, size.Height * g.Resolution / SvgLength.PixelsPerInch);
        }

        /// <summary>
        /// The natural size of the document in user units (<see cref="GcSvgDocument.GetIntrinsicSize"/>); a side it does
        /// not tell is 300 wide or 150 high.
        /// </summary>
        private static SizeF GetUserSize(GcSvgDocument doc)
        {
            if (doc.GetPixelSize() is SizeF size)
                return size;
            var root = doc.RootSvg;
            float Side(SvgLength? l, float dflt) => l.HasValue && l.Value.Units != SvgLengthUnits.Auto && l.Value.Units != SvgLengthUnits.Percentage
                ? l.Value.ToPixels(0f, 16f) : dflt;
            return new SizeF(Side(root.Width, 300f), Side(root.Height, 150f));
        }

        /// <summary>
        /// Draws the document fitted into bounds (kept in proportion, centred): the outermost svg element lays out its
        /// viewport in the document's natural size, which is scaled into bounds.
        /// </summary>
        internal static void Draw(GcGraphics g, GcSvgDocument doc, RectangleF bounds, float opacity)
        {
            var root = doc.RootSvg;
            var size = GetUserSize(doc);
            if (size.Width <= 0 || size.Height <= 0 || bounds.Width <= 0 || bounds.Height <= 0)
                return;
            float k = Math.Min(bounds.Width / size.Width, bounds.Height / size.Height);
            var saved = g.Transform;
            var m = Matrix3x2.CreateScale(k)
                * Matrix3x2.CreateTranslation(bounds.X + (bounds.Width - size.Width * k) / 2f, bounds.Y + (bounds.Height - size.Height * k) / 2f) * saved;
            bool layer = opacity < 1f;
            if (layer)
                g.PushTransparencyLayer(bounds, opacity);
            try
            {
                var r = new SvgRenderer(g);
                doc.StyleSheet = SvgStyleSheet.Read(doc);
                var context = new PaintContext(r, g, size.Width, size.Height, m) { Style = new Style() };
                root.PrepareRendering(context);
                using (g.PushClip(bounds))
                    root.Paint(context);
            }
            finally
            {
                if (layer)
                    g.PopTransparencyLayer();
                g.Transform = saved;
            }
        }

        /// <summary>A property of an element: of its style attribute, else of the document's style rules, else its attribute.</summary>
        internal static string Get(SvgElement e, string name)
        {
            var style = e.GetAttribute("style");
            if (style != null)
                foreach (var decl in style.Split(';'))
                {
                    int colon = decl.IndexOf(':');
                    if (colon > 0 && decl.Substring(0, colon).Trim() == name)
                        return decl.Substring(colon + 1).Trim();
                }
            return e.Document?.StyleSheet?.Find(e, name) ?? e.GetAttribute(name);
        }

        internal static float Num(string s, float dflt)
        {
            if (s == null)
                return dflt;
            return SvgLength.TryParse(s, out var l) ? l.ToPixels(100f, 16f) : dflt;
        }

        /// <summary>Whether the element is not displayed (display none), nor anything under it.</summary>
        internal static bool IsHidden(SvgElement e) => e.NamespaceUri != GcSvgDocument.SvgNamespace || Get(e, "display") == "none";

        /// <summary>The presentation attributes of an element, on those it inherits.</summary>
        internal object Inherit(SvgElement e, object parentStyle)
        {
            var s = ((Style)parentStyle ?? new Style()).Clone();
            s.Color = Get(e, "color") ?? s.Color;
            s.Fill = Get(e, "fill") ?? s.Fill;
            s.Stroke = Get(e, "stroke") ?? s.Stroke;
            s.FillRule = Get(e, "fill-rule") ?? s.FillRule;
            s.StrokeWidth = Num(Get(e, "stroke-width"), s.StrokeWidth);
            s.FillOpacity = Num(Get(e, "fill-opacity"), s.FillOpacity);
            s.StrokeOpacity = Num(Get(e, "stroke-opacity"), s.StrokeOpacity);
            s.LineCap = Get(e, "stroke-linecap") ?? s.LineCap;
            s.LineJoin = Get(e, "stroke-linejoin") ?? s.LineJoin;
            s.MiterLimit = Num(Get(e, "stroke-miterlimit"), s.MiterLimit);
            s.DashArray = Get(e, "stroke-dasharray") ?? s.DashArray;
            s.DashOffset = Num(Get(e, "stroke-dashoffset"), s.DashOffset);
            return s;
        }

        /// <summary>The elements of no class of their own that draw, by name.</summary>
        internal static bool IsRenderableName(string name)
        {
            switch (name)
            {
                case "g": case "a": case "svg": case "image": case "path": case "rect": case "circle":
                case "ellipse": case "line": case "polyline": case "polygon":
                    return true;
            }
            return false;
        }

        /// <summary>Draws an element (with its transform, presentation attributes, opacity and clip path) and those under it.</summary>
        internal void DrawElement(SvgElement e, PaintContext context)
        {
            if (IsHidden(e) || !e.CanHaveRenderContent())
                return;
            if (e is SvgSvgElement)
            {
                e.Paint(context);
                return;
            }
            context.Save(e);
            try
            {
                e.ApplyTransformation(context);
                e.PopulateState(context);
                var m = context.Transform;
                var style = (Style)Inherit(e, context.Style);
                context.Style = style;
                float opacity = Num(Get(e, "opacity"), 1f);
                if (opacity <= 0f)
                    return;
                var clip = e.ApplyClipPath(context);
                bool layer = opacity < 1f;
                if (layer)
                    _g.PushTransparencyLayer(new RectangleF(-1e6f, -1e6f, 2e6f, 2e6f), opacity);
                try
                {
                    e.FinishTransparentRendering(context);
                }
                finally
                {
                    if (layer)
                        _g.PopTransparencyLayer();
                    clip?.Dispose();
                }
            }
            finally
            {
                context.Restore();
            }
        }

        /// <summary>The element a property's url(#id) refers to, or null.</summary>
        internal static SvgElement FindReference(SvgElement e, string value)
        {
            if (value == null || !value.StartsWith("url(#", StringComparison.Ordinal))
                return null;
            var id = value.Substring(5).TrimEnd(')', ' ', '"', '\'');
            var doc = e.Document;
            if (doc != null)
                return doc.GetElementByID(id);
            var root = e;
            while (root.Parent != null)
                root = root.Parent;
            foreach (var d in root.Descendants())
                if (d.GetAttribute("id") == id)
                    return d;
            return null;
        }

        /// <summary>Clips to the shapes of a clip path (in the current user space) until disposed.</summary>
        internal IDisposable PushClipPath(SvgElement clipPath, PaintContext context)
        {
            var path = _g.CreatePath();
            foreach (var c in clipPath.Children)
                AddShape(path, c, context);
            path.Close();
            _g.Transform = context.Transform;
            return _g.PushClip(path);
        }

        /// <summary>Draws a shape's outline with the paints in force.</summary>
        internal void DrawShapeContent(SvgElement e, PaintContext context) => DrawShape(e, context, (Style)context.Style);

        /// <summary>Draws an element of no class of its own, by its name: a shape, an image, a viewport or a group.</summary>
        internal void DrawCustomContent(SvgElement e, PaintContext context)
        {
            switch (e.ElementName)
            {
                case "image":
                    DrawImage(e, context.Transform);
                    break;
                case "svg":
                    DrawNested(e, context);
                    break;
                case "g":
                case "a":
                    e.PaintFirstValidChild(context);
                    break;
                default:
                    DrawShape(e, context, (Style)context.Style);
                    break;
            }
        }

        /// <summary>The vertices of a path's figures, with the directions of the segments into and out of each.</summary>
        private sealed class SvgVertices : IPath
        {
            internal sealed class Vertex
            {
                public PointF Point;
                public float? In, Out;

                /// <summary>The direction at the vertex in degrees: out of the start, into the end, halfway between elsewhere.</summary>
                public float Angle(bool first, bool last)
                {
                    float a = Out ?? In ?? 0f, b = In ?? Out ?? 0f;
                    if (first)
                        return a;
                    if (last)
                        return b;
                    float d = a - b;
                    while (d > 180f) d -= 360f;
                    while (d < -180f) d += 360f;
                    return b + d / 2f;
                }
            }

            internal List<Vertex> Vertices { get; } = new List<Vertex>();

            private PointF _current, _start;
            private FillMode _fillMode;

            public bool FigureStarted { get; private set; }

            public bool FigureHasSegments { get; private set; }

            private static float? Direction(PointF a, PointF b) =>
                a == b ? (float?)null : MathF.Atan2(b.Y - a.Y, b.X - a.X) * 180f / MathF.PI;

            private void Segment(PointF outTo, PointF inFrom, PointF end)
            {
                var last = Vertices[Vertices.Count - 1];
                last.Out ??= Direction(_current, outTo) ?? Direction(_current, end);
                Vertices.Add(new Vertex { Point = end, In = Direction(inFrom, end) ?? Direction(_current, end) });
                _current = end;
                FigureHasSegments = true;
            }

            public void SetFillMode(FillMode fillMode) => _fillMode = fillMode;

            public FillMode GetFillMode() => _fillMode;

            public void BeginFigure(PointF point)
            {
                Vertices.Add(new Vertex { Point = point });
                _current = _start = point;
                FigureStarted = true;
                FigureHasSegments = false;
            }

            public void AddLine(PointF point) => Segment(point, _current, point);

            public void AddBezier(PointF controlPoint1, PointF controlPoint2, PointF endPoint) =>
                Segment(controlPoint1 == _current ? controlPoint2 : controlPoint1, controlPoint2 == endPoint ? controlPoint1 : controlPoint2, endPoint);

            public void AddQuadraticBezier(PointF controlPoint, PointF endPoint) => Segment(controlPoint, controlPoint, endPoint);

            public void AddArc(ArcSegment arc)
            {
                var pts = arc.ToBeziers(_current);
                if (pts == null || pts.Count < 3)
                    AddLine(arc.Point);
                else
                    Segment(pts[0], pts[pts.Count - 2], arc.Point);
            }

            public void EndFigure(FigureEnd figureEnd)
            {
                if (figureEnd == FigureEnd.Closed && _current != _start)
                    AddLine(_start);
                FigureStarted = FigureHasSegments = false;
            }

            public void CancelFigure()
            {
                if (FigureStarted && !FigureHasSegments && Vertices.Count > 0)
                    Vertices.RemoveAt(Vertices.Count - 1);
                FigureStarted = FigureHasSegments = false;
            }

            public void Close()
            {
                FigureStarted = FigureHasSegments = false;
                IsClosed = true;
            }

            public bool IsClosed { get; private set; }

            public RectangleF GetBounds(Matrix3x2 transform)
            {
                var b = new SvgPathBounds();
                foreach (var v in Vertices)
                    b.AddLine(v.Point);
                return b.GetBounds(transform);
            }

            public void Dispose() => Vertices.Clear();
        }

        /// <summary>An svg element of another namespace's markup kept as it is: a viewport at x, y.</summary>
        private void DrawNested(SvgElement e, PaintContext context)
        {
            float x = Num(e.GetAttribute("x"), 0f), y = Num(e.GetAttribute("y"), 0f);
            var m = context.Transform;
            var vbText = e.GetAttribute("viewBox");
            if (vbText != null)
            {
                var vb = SvgViewBox.Parse(vbText);
                float w = Num(e.GetAttribute("width"), vb.Width), h = Num(e.GetAttribute("height"), vb.Height);
                if (vb.Width > 0 && vb.Height > 0)
                    m = Matrix3x2.CreateTranslation(-vb.MinX, -vb.MinY) * Matrix3x2.CreateScale(w / vb.Width, h / vb.Height) * Matrix3x2.CreateTranslation(x, y) * m;
            }
            else
                m = Matrix3x2.CreateTranslation(x, y) * m;
            context.UpdateCurrentViewportMatrix(m);
            e.PaintFirstValidChild(context);
        }

        /// <summary>Adds the figures of a basic shape or path element; false when the element is none.</summary>
        private static bool AddShape(IPath path, SvgElement e, LayoutContext context)
        {
            if (e is SvgGeometryElement shape)
            {
                shape.BuildPathData(context, false)?.AddTo(path);
                return true;
            }
            if (!(e is SvgCustomElement))
                return false;
            float A(string name) => Num(e.GetAttribute(name), 0f);
            switch (e.ElementName)
            {
                case "path":
                    SvgPathData.Parse(e.GetAttribute("d")).AddTo(path);
                    return true;
                case "rect":
                    float w = A("width"), h = A("height");
                    if (w <= 0f || h <= 0f)
                        return true;
                    path.AddRect(new RectangleF(A("x"), A("y"), w, h), FigureEnd.Closed);
                    return true;
                case "circle":
                    float r = A("r");
                    if (r > 0f)
                        path.AddEllipse(new RectangleF(A("cx") - r, A("cy") - r, 2 * r, 2 * r), FigureEnd.Closed);
                    return true;
                case "ellipse":
                    float rx = A("rx"), ry = A("ry");
                    if (rx > 0f && ry > 0f)
                        path.AddEllipse(new RectangleF(A("cx") - rx, A("cy") - ry, 2 * rx, 2 * ry), FigureEnd.Closed);
                    return true;
                case "line":
                    path.BeginFigure(new PointF(A("x1"), A("y1")));
                    path.AddLine(new PointF(A("x2"), A("y2")));
                    path.EndFigure(FigureEnd.Open);
                    return true;
                case "polyline":
                case "polygon":
                    var points = SvgPoint.ParseList(e.GetAttribute("points") ?? string.Empty);
                    if (points.Count < 2)
                        return true;
                    path.BeginFigure(new PointF(points[0].X.Value, points[0].Y.Value));
                    for (int i = 1; i < points.Count; i++)
                        path.AddLine(new PointF(points[i].X.Value, points[i].Y.Value));
                    path.EndFigure(e.ElementName == "polygon" ? FigureEnd.Closed : FigureEnd.Open);
                    return true;
            }
            return false;
        }

        private void DrawShape(SvgElement e, PaintContext context, Style style)
        {
            using (var path = _g.CreatePath())
            {
                if (!AddShape(path, e, context))
                    return;
                path.Close();
                path.SetFillMode(style.FillRule == "evenodd" ? FillMode.Alternate : FillMode.Winding);
                _g.Transform = context.Transform;
                if (Paint(style.Fill == "currentColor" ? style.Color : style.Fill, style.FillOpacity) is Color fill)
                    _g.FillPath(path, fill);
                else if (GradientBrush(e, style.Fill, style.FillOpacity, path, context, out var brushTransform) is Brush brush)
                    _g.FillPath(path, brush, new RectangleF(0f, 0f, 1f, 1f), brushTransform);
                else if (FindReference(e, style.Fill) is SvgPatternElement pattern)
                    FillPattern(path, pattern, context);
                else if (Fallback(e, style.Fill, style.FillOpacity) is Color fallback)
                    _g.FillPath(path, fallback);
                _g.Transform = context.Transform;
                if ((Paint(style.Stroke == "currentColor" ? style.Color : style.Stroke, style.StrokeOpacity)
                    ?? ServerColor(e, style.Stroke, style.StrokeOpacity)) is Color stroke && style.StrokeWidth > 0f)
                    _g.DrawPath(path, PenOf(stroke, style));
            }
            if (e is SvgPathElement || e is SvgLineElement || e is SvgPolylineElement || e is SvgPolygonElement)
                DrawMarkers((SvgGeometryElement)e, context, style);
        }

        /// <summary>The presentation attributes an element inherits where it stands in the tree (a marker's or pattern's content).</summary>
        private Style StyleAt(SvgElement e)
        {
            var chain = new List<SvgElement>();
            for (var p = e; p != null; p = p.Parent)
                chain.Add(p);
            object style = new Style();
            for (int i = chain.Count - 1; i >= 0; i--)
                style = Inherit(chain[i], style);
            return (Style)style;
        }

        /// <summary>A property of the element, else of the first of its parents that has it.</summary>
        private static string Inherited(SvgElement e, string name)
        {
            for (; e != null; e = e.Parent)
            {
                var v = Get(e, name);
                if (v != null && v != "inherit")
                    return v;
            }
            return null;
        }

        /// <summary>
        /// Fills a path with a pattern: its tiles (x, y, width, height in its patternUnits) repeated over the path's
        /// bounds, through its patternTransform, each drawing the pattern's content (in its patternContentUnits, or
        /// fitted from its viewBox) clipped to the tile, all clipped to the path.
        /// </summary>
        private void FillPattern(IPath path, SvgPatternElement pattern, PaintContext context)
        {
            if (context.IsDrawing(pattern))
                return;
            var content = pattern;
            if (pattern.Children.Count == 0 && pattern.Href?.ReferenceType == SvgReferenceType.ID && pattern.Document?.GetElementByID(pattern.Href.ID) is SvgPatternElement other)
                content = other;
            var b = path.GetBounds(Matrix3x2.Identity);
            bool bbox = pattern.GetPatternUnits() == SvgUnitType.ObjectBoundingBox;
            float L(SvgLength l, LengthAxis axis, float origin, float size) => !bbox ? l.GetPixelLength(context, axis)
                : origin + size * (l.Units == SvgLengthUnits.Percentage ? l.Value / 100f : l.ToPixels(1f, context.FontSize));
            float px = L(pattern.GetX(), LengthAxis.X, b.X, b.Width), py = L(pattern.GetY(), LengthAxis.Y, b.Y, b.Height);
            float pw = L(pattern.GetWidth(), LengthAxis.X, 0f, b.Width), ph = L(pattern.GetHeight(), LengthAxis.Y, 0f, b.Height);
            if (pw <= 0f || ph <= 0f || b.Width <= 0f && b.Height <= 0f)
                return;
            var pt = SvgTransform.CreateTransformMatrix(pattern.PatternTransform);
            if (!Matrix3x2.Invert(pt, out var inv))
                return;
            var inPattern = new SvgPathBounds();
            inPattern.BeginFigure(new PointF(b.Left, b.Top));
            inPattern.AddLine(new PointF(b.Right, b.Top));
            inPattern.AddLine(new PointF(b.Right, b.Bottom));
            inPattern.AddLine(new PointF(b.Left, b.Bottom));
            var r = inPattern.GetBounds(inv);
            int i0 = (int)Math.Floor((r.Left - px) / pw), i1 = (int)Math.Ceiling((r.Right - px) / pw);
            int j0 = (int)Math.Floor((r.Top - py) / ph), j1 = (int)Math.Ceiling((r.Bottom - py) / ph);
            if ((long)(i1 - i0) * (j1 - j0) > 4096)
                return;
            var viewBox = pattern.ViewBox;
            Matrix3x2 contentMatrix = viewBox.HasValue && viewBox.Value.IsValid
                ? pattern.GetPreserveAspectRatio().GetTransform(viewBox.Value, new RectangleF(0f, 0f, pw, ph))
                : pattern.GetPatternContentUnits() == SvgUnitType.ObjectBoundingBox ? Matrix3x2.CreateScale(b.Width, b.Height) : Matrix3x2.Identity;
            var style = StyleAt(pattern);
            _g.Transform = context.Transform;
            using (_g.PushClip(path))
            {
                for (int j = j0; j < j1; j++)
                    for (int i = i0; i < i1; i++)
                    {
                        var tile = Matrix3x2.CreateTranslation(px + i * pw, py + j * ph) * pt * context.Transform;
                        context.Save(pattern);
                        context.Style = style;
                        context.UpdateCurrentViewportMatrix(contentMatrix * tile);
                        if (viewBox.HasValue && viewBox.Value.IsValid)
                            context.UpdateCurrentViewport(viewBox.Value.Width, viewBox.Value.Height);
                        IDisposable clip = null;
                        if (pattern.IsOverflowClipped())
                        {
                            _g.Transform = tile;
                            clip = _g.PushClip(new RectangleF(0f, 0f, pw, ph));
                        }
                        content.PaintFirstValidChild(context);
                        clip?.Dispose();
                        context.Restore();
                    }
            }
            _g.Transform = context.Transform;
        }

        /// <summary>
        /// Draws the markers of a shape (marker-start, marker-mid, marker-end, or marker for all) at its vertices:
        /// each turned by its orient (auto: along the path there), scaled by the stroke width for strokeWidth
        /// markerUnits, its content inheriting from where the marker stands.
        /// </summary>
        private void DrawMarkers(SvgGeometryElement e, PaintContext context, Style style)
        {
            var all = Inherited(e, "marker");
            var start = FindReference(e, Inherited(e, "marker-start") ?? all) as SvgMarkerElement;
            var mid = FindReference(e, Inherited(e, "marker-mid") ?? all) as SvgMarkerElement;
            var end = FindReference(e, Inherited(e, "marker-end") ?? all) as SvgMarkerElement;
            if (start == null && mid == null && end == null)
                return;
            var vertices = new SvgVertices();
            e.BuildPathData(context, false)?.AddTo(vertices);
            var list = vertices.Vertices;
            for (int k = 0; k < list.Count; k++)
            {
                var marker = k == 0 ? start : k == list.Count - 1 ? end : mid;
                if (marker == null)
                    continue;
                var v = list[k];
                var orient = marker.CustomAttributes?.Find(a => a.Name == "orient" && a.Namespace == null)?.Value?.Trim();
                float angle = orient == "auto" || orient == "auto-start-reverse"
                    ? v.Angle(k == 0, k == list.Count - 1) + (orient == "auto-start-reverse" && k == 0 ? 180f : 0f)
                    : marker.GetOrientAngle().ToDegrees();
                float scale = marker.GetMarkerUnits() == SvgMarkerUnits.StrokeWidth ? style.StrokeWidth : 1f;
                context.PushAttributes();
                context.SetTransform(Matrix3x2.CreateScale(scale) * Matrix3x2.CreateRotation(angle * MathF.PI / 180f)
                    * Matrix3x2.CreateTranslation(v.Point.X, v.Point.Y) * context.Transform);
                context.Style = StyleAt(marker);
                marker.Graphics = e;
                marker.RenderContent(context);
            }
            _g.Transform = context.Transform;
        }

        /// <summary>
        /// The brush of a paint that refers to a linear or radial gradient (null for other paints): its stops (those of
        /// the gradient its href names when it has none) with their opacities, its geometry in its units (fractions of
        /// the shape's bounds for objectBoundingBox, user units for userSpaceOnUse) and its gradientTransform, in a brush
        /// space the brush transform maps into the user space.
        /// </summary>
        private static Brush GradientBrush(SvgElement e, string paint, float opacity, IPath path, LayoutContext context, out Matrix3x2? brushTransform)
        {
            brushTransform = null;
            var gradient = FindReference(e, paint) as SvgGradientElement;
            if (gradient == null)
                return null;
            var href = HrefOf(gradient);
            var stops = StopsOf(gradient, href, opacity);
            if (stops.Count == 0)
                return null;
            bool bbox = gradient.GetGradientUnits(href) == SvgUnitType.ObjectBoundingBox;
            var m = gradient.GetGradientTransformMatrix(context, href);
            if (bbox)
            {
                var b = path.GetBounds(Matrix3x2.Identity);
                if (b.Width <= 0f || b.Height <= 0f)
                    return null;
                m = m * Matrix3x2.CreateScale(b.Width, b.Height) * Matrix3x2.CreateTranslation(b.X, b.Y);
            }
            brushTransform = m;
            float L(SvgLength? l, SvgLength dflt, LengthAxis axis)
            {
                var v = l ?? dflt;
                if (!bbox)
                    return v.GetPixelLength(context, axis);
                return v.Units == SvgLengthUnits.Percentage ? v.Value / 100f : v.ToPixels(1f, context.FontSize);
            }
            GradientBrush brush;
            if (gradient is SvgRadialGradientElement radial)
            {
                var inherited = href as SvgRadialGradientElement;
                float cx = L(radial.ResolveCenterX(inherited), SvgLength.Percent50, LengthAxis.X), cy = L(radial.ResolveCenterY(inherited), SvgLength.Percent50, LengthAxis.Y);
                float r = L(radial.ResolveRadius(inherited), SvgLength.Percent50, LengthAxis.Diagonal);
                float fx = radial.FocalX.HasValue ? L(radial.FocalX, SvgLength.Zero, LengthAxis.X) : cx;
                float fy = radial.FocalY.HasValue ? L(radial.FocalY, SvgLength.Zero, LengthAxis.Y) : cy;
                brush = new RadialGradientBrush(stops[0].Color, stops[stops.Count - 1].Color)
                {
                    CenterOfEndCircle = new PointF(cx, cy),
                    RadiusOfEndCircle = r,
                    CenterOfStartCircle = new PointF(fx, fy),
                    RadiusOfStartCircle = L(radial.ResolveFocalRadius(inherited), SvgLength.Zero, LengthAxis.Diagonal),
                };
            }
            else
            {
                var linear = (SvgLinearGradientElement)gradient;
                var own = linear.X1.HasValue || linear.Y1.HasValue || linear.X2.HasValue || linear.Y2.HasValue || !(href is SvgLinearGradientElement) ? linear : (SvgLinearGradientElement)href;
                brush = new LinearGradientBrush(stops[0].Color, new PointF(L(own.X1, SvgLength.Zero, LengthAxis.X), L(own.Y1, SvgLength.Zero, LengthAxis.Y)),
                    stops[stops.Count - 1].Color, new PointF(L(own.X2, SvgLength.Percent100, LengthAxis.X), L(own.Y2, SvgLength.Zero, LengthAxis.Y)));
            }
            brush.GradientStops = stops;
            return brush;
        }

        /// <summary>
        /// The pen of a stroke (a gradient stroke is drawn in the gradient's middle colour, as a pen carries no
        /// brush): its width, caps, joins and miter limit, and its dashes (stroke-dasharray, an odd list taken
        /// twice, in user units, as the pen takes them in line widths).
        /// </summary>
        private static Pen PenOf(Color color, Style style)
        {
            var pen = new Pen(color, style.StrokeWidth)
            {
                LineCap = style.LineCap == "round" ? PenLineCap.Round : style.LineCap == "square" ? PenLineCap.Square : PenLineCap.Flat,
                LineJoin = style.LineJoin == "round" ? PenLineJoin.Round : style.LineJoin == "bevel" ? PenLineJoin.Bevel : PenLineJoin.Miter,
                MiterLimit = style.MiterLimit,
            };
            if (style.DashArray != "none")
            {
                var dashes = new List<float>();
                foreach (var part in style.DashArray.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
                    dashes.Add(Num(part, 0f));
                if (dashes.Count % 2 == 1)
                    dashes.AddRange(dashes.ToArray());
                if (dashes.Count > 0 && dashes.TrueForAll(d => d >= 0f) && dashes.Exists(d => d > 0f))
                {
                    pen.DashPattern = dashes.ConvertAll(d => d / style.StrokeWidth).ToArray();
                    pen.DashOffset = style.DashOffset / style.StrokeWidth;
                }
            }
            return pen;
        }

        /// <summary>The fallback colour of a paint server that cannot be found (url(#id) colour), else null.</summary>
        private static Color? Fallback(SvgElement e, string paint, float opacity)
        {
            if (paint == null || !paint.StartsWith("url(", StringComparison.Ordinal) || FindReference(e, paint) != null)
                return null;
            var fallback = SvgPaint.TryParse(paint)?.Fallback;
            return fallback == null ? null : Paint(fallback.ToString(), opacity);
        }

        /// <summary>The gradient a gradient's href names, or null.</summary>
        private static SvgGradientElement HrefOf(SvgGradientElement gradient) =>
            FindReference(gradient, gradient.Href?.ReferenceType == SvgReferenceType.ID ? "url(#" + gradient.Href.ID + ")" : null) as SvgGradientElement;

        /// <summary>The stops of a gradient (those of the gradient its href names when it has none), with their opacities and the paint's.</summary>
        private static List<GradientStop> StopsOf(SvgGradientElement gradient, SvgGradientElement href, float opacity)
        {
            var stops = new List<GradientStop>();
            for (var g = gradient; g != null && stops.Count == 0; g = g == gradient ? href : null)
                foreach (var c in g.Children)
                    if (c is SvgStopElement stop)
                    {
                        var rgb = stop.GetStopColor().Rgb;
                        float a = rgb.A / 255f * stop.GetStopOpacity() * Math.Clamp(opacity, 0f, 1f);
                        float offset = Math.Clamp(stop.GetOffset(), 0f, 1f);
                        if (stops.Count > 0)
                            offset = Math.Max(offset, stops[stops.Count - 1].Offset);
                        stops.Add(new GradientStop(Color.FromArgb((int)Math.Round(a * 255f), rgb), offset));
                    }
            return stops;
        }

        /// <summary>
        /// The one colour a paint server is drawn in where a brush cannot be (strokes, text): a gradient's middle
        /// colour, else the paint's fallback colour; null when it has neither.
        /// </summary>
        internal static Color? ServerColor(SvgElement e, string paint, float opacity)
        {
            if (FindReference(e, paint) is SvgGradientElement gradient)
            {
                var stops = StopsOf(gradient, HrefOf(gradient), opacity);
                if (stops.Count > 0)
                    return new LinearGradientBrush(stops[0].Color, stops[stops.Count - 1].Color) { GradientStops = stops }.GetColorAt(0.5f);
            }
            return Fallback(e, paint, opacity);
        }

        /// <summary>The colour of a paint with its opacity; null for none and for paint servers.</summary>
        private static Color? Paint(string paint, float opacity)
        {
            if (paint == null || paint == "none" || paint.StartsWith("url(", StringComparison.Ordinal) || !SvgColor.TryParse(paint, out var c) || c.IsCurrentColor)
                return null;
            int a = (int)Math.Round(c.Rgb.A * Math.Clamp(opacity, 0f, 1f));
            return Color.FromArgb(a, c.Rgb);
        }

        private void DrawImage(SvgElement e, Matrix3x2 m)
        {
            var href = e.GetAttribute("href") ?? e.CustomAttributes?.Find(a => a.Name == "href")?.Value;
            int comma = href?.IndexOf(',') ?? -1;
            if (href == null || !href.StartsWith("data:", StringComparison.Ordinal) || comma < 0 || !href.Substring(0, comma).EndsWith(";base64", StringComparison.Ordinal))
                return;
            float w = Num(e.GetAttribute("width"), 0f), h = Num(e.GetAttribute("height"), 0f);
            if (w <= 0f || h <= 0f)
                return;
            using (var image = Image.FromBytes(Convert.FromBase64String(href.Substring(comma + 1))))
            {
                _g.Transform = m;
                _g.DrawImage(image, new RectangleF(Num(e.GetAttribute("x"), 0f), Num(e.GetAttribute("y"), 0f), w, h), null, ImageAlign.StretchImage);
            }
        }
    }
}
