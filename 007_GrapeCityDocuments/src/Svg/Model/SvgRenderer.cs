using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Numerics;
using GrapeCity.Documents.Drawing;

namespace GrapeCity.Documents.Svg
{
    /// <summary>
    /// Draws an SVG document on a <see cref="GcGraphics"/>: nested svg viewports, groups with their
    /// transforms, opacity and clip paths, and the basic shapes (path, rect, circle, ellipse, line,
    /// polyline, polygon) and images, with fill, stroke and their opacities, given as attributes
    /// or in a style attribute and inherited down the tree. Text and paint servers (gradients,
    /// patterns) are not drawn.
    /// </summary>
    internal sealed class SvgRenderer
    {
        private readonly GcGraphics _g;
        private readonly Dictionary<string, SvgElement> _ids = new Dictionary<string, SvgElement>();

        private sealed class Style
        {
            public string Fill = "black", Stroke = "none", FillRule = "nonzero";
            public float StrokeWidth = 1f, FillOpacity = 1f, StrokeOpacity = 1f;

            public Style Clone() => (Style)MemberwiseClone();
        }

        private SvgRenderer(GcGraphics g, GcSvgDocument doc)
        {
            _g = g;
            CollectIds(doc.RootSvg);
        }

        private void CollectIds(SvgElement e)
        {
            var id = e.GetAttribute("id");
            if (id != null)
                _ids[id] = e;
            foreach (var c in e.Children)
                CollectIds(c);
        }

        /// <summary>The natural size of the document in the graphics' units (300 x 150 user units when not given).</summary>
        internal static SizeF GetSize(GcGraphics g, GcSvgDocument doc)
        {
            var root = doc.RootSvg;
            var vb = root.ViewBox;
            float w = Length(root.Width, vb?.Width ?? 300f), h = Length(root.Height, vb?.Height ?? 150f);
            return new SizeF(w * g.Resolution / SvgLength.PixelsPerInch, h * g.Resolution / SvgLength.PixelsPerInch);
        }

        private static float Length(SvgLength? length, float whenAuto) =>
            length == null || length.Value.Units == SvgLengthUnits.Auto || length.Value.Units == SvgLengthUnits.Percentage
                ? whenAuto : length.Value.ToPixels(whenAuto, 16f);

        /// <summary>Draws the document fitted into bounds (its view box kept in proportion, centred).</summary>
        internal static void Draw(GcGraphics g, GcSvgDocument doc, RectangleF bounds, float opacity)
        {
            var root = doc.RootSvg;
            var size = GetSize(g, doc);
            var vb = root.ViewBox ?? new SvgViewBox(0, 0, size.Width * SvgLength.PixelsPerInch / g.Resolution, size.Height * SvgLength.PixelsPerInch / g.Resolution);
            if (vb.Width <= 0 || vb.Height <= 0 || bounds.Width <= 0 || bounds.Height <= 0)
                return;
            float k = Math.Min(bounds.Width / vb.Width, bounds.Height / vb.Height);
            var m = Matrix3x2.CreateTranslation(-vb.MinX, -vb.MinY) * Matrix3x2.CreateScale(k)
                * Matrix3x2.CreateTranslation(bounds.X + (bounds.Width - vb.Width * k) / 2f, bounds.Y + (bounds.Height - vb.Height * k) / 2f);
            var saved = g.Transform;
            bool layer = opacity < 1f;
            if (layer)
                g.PushTransparencyLayer(bounds, opacity);
            try
            {
                var r = new SvgRenderer(g, doc);
                using (g.PushClip(bounds))
                    r.DrawChildren(root, m * saved, r.Inherit(root, new Style()));
            }
            finally
            {
                if (layer)
                    g.PopTransparencyLayer();
                g.Transform = saved;
            }
        }

        /// <summary>An attribute, or the same property in the element's style attribute.</summary>
        private static string Get(SvgElement e, string name)
        {
            var style = e.GetAttribute("style");
            if (style != null)
                foreach (var decl in style.Split(';'))
                {
                    int colon = decl.IndexOf(':');
                    if (colon > 0 && decl.Substring(0, colon).Trim() == name)
                        return decl.Substring(colon + 1).Trim();
                }
            return e.GetAttribute(name);
        }

        private static float Num(string s, float dflt)
        {
            if (s == null)
                return dflt;
            return SvgLength.TryParse(s, out var l) ? l.ToPixels(100f, 16f) : dflt;
        }

        private Style Inherit(SvgElement e, Style parent)
        {
            var s = parent.Clone();
            s.Fill = Get(e, "fill") ?? s.Fill;
            s.Stroke = Get(e, "stroke") ?? s.Stroke;
            s.FillRule = Get(e, "fill-rule") ?? s.FillRule;
            s.StrokeWidth = Num(Get(e, "stroke-width"), s.StrokeWidth);
            s.FillOpacity = Num(Get(e, "fill-opacity"), s.FillOpacity);
            s.StrokeOpacity = Num(Get(e, "stroke-opacity"), s.StrokeOpacity);
            return s;
        }

        private void DrawChildren(SvgElement e, Matrix3x2 m, Style style)
        {
            foreach (var c in e.Children)
                DrawElement(c, m, style);
        }

        private void DrawElement(SvgElement e, Matrix3x2 m, Style parent)
        {
            if (e.NamespaceUri != GcSvgDocument.SvgNamespace || Get(e, "display") == "none")
                return;
            var transform = e.GetAttribute("transform");
            if (transform != null)
                m = SvgTransform.CreateTransformMatrix(SvgTransform.ParseList(transform)) * m;
            var style = Inherit(e, parent);
            float opacity = Num(Get(e, "opacity"), 1f);
            if (opacity <= 0f)
                return;
            IDisposable clip = null;
            var clipRef = Get(e, "clip-path");
            if (clipRef != null && clipRef.StartsWith("url(#", StringComparison.Ordinal) && _ids.TryGetValue(clipRef.Substring(5).TrimEnd(')'), out var clipPath))
            {
                var path = _g.CreatePath();
                foreach (var c in clipPath.Children)
                    AddShape(path, c, Matrix3x2.Identity);
                path.Close();
                _g.Transform = m;
                clip = _g.PushClip(path);
            }
            bool layer = opacity < 1f;
            if (layer)
                _g.PushTransparencyLayer(new RectangleF(-1e6f, -1e6f, 2e6f, 2e6f), opacity);
            try
            {
                switch (e.ElementName)
                {
                    case "g":
                    case "a":
                        DrawChildren(e, m, style);
                        break;
                    case "svg":
                        DrawNested(e, m, style);
                        break;
                    case "image":
                        DrawImage(e, m);
                        break;
                    default:
                        DrawShape(e, m, style);
                        break;
                }
            }
            finally
            {
                if (layer)
                    _g.PopTransparencyLayer();
                clip?.Dispose();
            }
        }

        private void DrawNested(SvgElement e, Matrix3x2 m, Style style)
        {
            float x = Num(e.GetAttribute("x"), 0f), y = Num(e.GetAttribute("y"), 0f);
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
            DrawChildren(e, m, style);
        }

        /// <summary>Adds the figures of a basic shape or path element; false when the element is none.</summary>
        private static bool AddShape(IPath path, SvgElement e, Matrix3x2 m)
        {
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

        private void DrawShape(SvgElement e, Matrix3x2 m, Style style)
        {
            using (var path = _g.CreatePath())
            {
                if (!AddShape(path, e, m))
                    return;
                path.Close();
                path.SetFillMode(style.FillRule == "evenodd" ? FillMode.Alternate : FillMode.Winding);
                _g.Transform = m;
                if (Paint(style.Fill, style.FillOpacity) is Color fill)
                    _g.FillPath(path, fill);
                if (Paint(style.Stroke, style.StrokeOpacity) is Color stroke && style.StrokeWidth > 0f)
                    _g.DrawPath(path, new Pen(stroke, style.StrokeWidth));
            }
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
