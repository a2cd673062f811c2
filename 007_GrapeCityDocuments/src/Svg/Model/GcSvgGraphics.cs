/*
 * Records drawing calls as SVG elements in a GcSvgDocument. Each protected Internal override
 * appends a path, image or text element to the current container: the top of a stack that starts
 * as the root svg and gains a clip group for each pushed clip. Every element carries the current
 * Transform, scaled from Resolution dots to user units by ToUser. Clip paths and embedded fonts
 * share one id counter and live in a defs element that is created on first use. Paths are SvgPath
 * objects that keep both their SVG data text and the calls that built them, so a non-solid brush
 * can replay them onto a bitmap that is then embedded as a PNG.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Text;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Svg
{
    /// <summary>
    /// A drawing surface that writes what is drawn on it as SVG elements: paths as path elements
    /// with their fill and stroke, images as image elements holding their data, clips as clip
    /// paths, and text as glyph outlines or, with <see cref="DrawTextAsPath"/> off, as text elements.
    /// Coordinates are in dots of <see cref="Resolution"/> per inch (96 at first: one unit is one
    /// SVG user unit); <see cref="ToSvgDocument"/> gives the document drawn so far.
    /// </summary>
    public class GcSvgGraphics : GcGraphics
    {
        /// <summary>
        /// The same instance is returned by ToSvgDocument, so elements drawn after that call still
        /// land in the returned document.
        /// </summary>
        private readonly GcSvgDocument _doc;
        /// <summary>
        /// New elements go into the top of this stack. The bottom entry is the root svg, which
        /// InternalPopClip never removes, so Peek always has an element.
        /// </summary>
        private readonly Stack<SvgElement> _containers = new Stack<SvgElement>();
        private SvgCustomElement _defs;
        private SvgCustomElement _fontStyle;
        /// <summary>
        /// Maps each embedded font to its generated family name, so a font's data are written only
        /// once however many runs use it.
        /// </summary>
        private readonly Dictionary<Font, string> _embeddedFonts = new Dictionary<Font, string>();
        /// <summary>
        /// Incoming coordinates are in dots of this many per inch; ToUser divides them down to SVG
        /// user units.
        /// </summary>
        private float _resolution = 96f;
        private Matrix3x2 _transform = Matrix3x2.Identity;
        /// <summary>
        /// One counter numbers both clip ids and font names. It is incremented before use, so the
        /// first id is 1 and no two ids share a number.
        /// </summary>
        private int _nextId;
        private string _licenseKey;

        /// <summary>A surface of the given width and height in SVG user units.</summary>
        public GcSvgGraphics(float width, float height)
        {
            _doc = new GcSvgDocument();
            var root = _doc.RootSvg;
            root.Width = new SvgLength(width);
            root.Height = new SvgLength(height);
            // A viewBox equal to the width and height makes one coordinate unit one user unit.
            root.ViewBox = new SvgViewBox(0, 0, width, height);
            _containers.Push(root);
        }

        public override float Resolution
        {
            get => _resolution;
            set
            {
                // The negated comparison also rejects NaN, which would pass a plain "value <= 0"
                // test.
                if (!(value > 0f))
                    throw new ArgumentOutOfRangeException(nameof(value));
                _resolution = value;
            }
        }

        public override Matrix3x2 Transform
        {
            get => _transform;
            // The matrix is stored and applied as each element is written, so changing it later
            // leaves earlier elements where they are.
            set => _transform = value;
        }

        /// <summary>SVG composes by CSS blend modes.</summary>
        public override GcGraphicsFeatures Features => GcGraphicsFeatures.BlendModes;

        /// <summary>Text is written as the outlines of its glyphs (true) or as text elements (false).</summary>
        public bool DrawTextAsPath { get; set; } = true;

        /// <summary>Text elements give the position of each character, not only of each run.</summary>
        public bool PreciseCharPositions { get; set; }

        /// <summary>Text elements use the fonts' data, put in the document, rather than font names.</summary>
        public bool EmbedFonts { get; set; }

        /// <summary>
        /// While true, an image given to DrawImage becomes the surface's: it is disposed once it is
        /// written, and the caller must not dispose it.
        /// </summary>
        public bool OwnImages { get; set; }

        /// <summary>
        /// While the surface owns images, it disposes them itself, so the caller must not do so
        /// after drawing.
        /// </summary>
        public override bool ImageCanBeDisposedAfterDrawing => !OwnImages;

        /// <summary>Keeps the licence key drawing is checked against (no key is made here).</summary>
        public void ApplyLicenseKey(string key) => _licenseKey = key;

        /// <summary>The document of what has been drawn.</summary>
        public GcSvgDocument ToSvgDocument() => _doc;

        private SvgElement Container => _containers.Peek();

        /// <summary>
        /// System.Numerics uses row vectors, so the scale applies after the transform and shrinks
        /// its translation as well. At a Resolution equal to SvgLength.PixelsPerInch the scale is
        /// 1; at twice that, every coordinate is halved.
        /// </summary>
        private Matrix3x2 ToUser(Matrix3x2 transform) => transform * Matrix3x2.CreateScale(SvgLength.PixelsPerInch / _resolution);

        /// <summary>
        /// Gives at most three decimals with trailing zeros dropped, using '.' whatever the
        /// culture: 1.23456 becomes "1.235" and 2.0 becomes "2".
        /// </summary>
        private static string Num(float v) => v.ToString("0.###", CultureInfo.InvariantCulture);

        /// <summary>
        /// SVG's matrix(a b c d e f) takes its values in the order M11 M12 M21 M22 M31 M32 for
        /// row-vector matrices.
        /// </summary>
        private static string MatrixText(Matrix3x2 m) =>
            $"matrix({Num(m.M11)} {Num(m.M12)} {Num(m.M21)} {Num(m.M22)} {Num(m.M31)} {Num(m.M32)})";

        /// <summary>
        /// Appends to the given container, or else to the current top of the stack.
        /// CustomAttributes is created here so that Set can add to it straight away.
        /// </summary>
        private SvgCustomElement Add(string name, SvgElement container = null)
        {
            var e = new SvgCustomElement(name, GcSvgDocument.SvgNamespace) { CustomAttributes = new List<SvgCustomAttribute>() };
            (container ?? Container).Children.Add(e);
            return e;
        }

        /// <summary>
        /// Set always appends, so giving the same name twice writes the attribute twice.
        /// </summary>
        private static void Set(SvgElement e, string name, string value) => e.CustomAttributes.Add(new SvgCustomAttribute(name, value, null));

        private SvgCustomElement Defs
        {
            get
            {
                if (_defs == null)
                {
                    _defs = new SvgCustomElement("defs", GcSvgDocument.SvgNamespace) { CustomAttributes = new List<SvgCustomAttribute>() };
                    // Defs is inserted first in the root rather than in the current container, so
                    // clip paths and font rules come before any content that refers to them.
                    _doc.RootSvg.Children.Insert(0, _defs);
                }
                return _defs;
            }
        }

        private void SetTransform(SvgElement e, Matrix3x2 transform)
        {
            var m = ToUser(transform);
            // An identity matrix after scaling writes no attribute; with Resolution 96 and no
            // transform, elements carry no transform.
            if (!m.IsIdentity)
                Set(e, "transform", MatrixText(m));
        }

        private void SetBlend(SvgElement e)
        {
            if (BlendMode != BlendMode.Normal)
                Set(e, "style", "mix-blend-mode:" + CssBlendMode(BlendMode));
        }

        /// <summary>
        /// Turns a PascalCase enum name into the CSS keyword: ColorDodge becomes "color-dodge" and
        /// Multiply becomes "multiply".
        /// </summary>
        private static string CssBlendMode(BlendMode mode)
        {
            var name = mode.ToString();
            var sb = new StringBuilder();
            foreach (char c in name)
            {
                if (char.IsUpper(c) && sb.Length > 0)
                    sb.Append('-');
                sb.Append(char.ToLowerInvariant(c));
            }
            return sb.ToString();
        }

        private void SetColor(SvgElement e, string name, Color color)
        {
            // The colour is written fully opaque; its alpha goes in the separate "-opacity"
            // attribute, which SVG colours need.
            Set(e, name, new SvgColor(Color.FromArgb(255, color)).ToString());
            // Alpha is multiplied by the layer opacity: A = 128 at LayerOpacity 0.5 gives
            // 128/255*0.5, written as "0.251". At 1 or more, no attribute is written.
            float alpha = color.A / 255f * LayerOpacity;
            if (alpha < 1f)
                Set(e, name + "-opacity", Num(alpha));
        }

        #region paths
        /// <summary>
        /// The other path methods cast to SvgPath, so only paths created by this surface may be
        /// passed to them.
        /// </summary>
        protected override IPath InternalCreatePath() => new SvgPath();

        protected override void InternalFillPath(IPath path, Color color)
        {
            var p = (SvgPath)path;
            if (p.IsEmpty)
                return;
            var e = Add("path");
            Set(e, "d", p.Data);
            SetColor(e, "fill", color);
            // Winding needs no attribute, because SVG's default fill rule is nonzero.
            if (p.GetFillMode() == FillMode.Alternate)
                Set(e, "fill-rule", "evenodd");
            SetTransform(e, _transform);
            SetBlend(e);
        }

        protected override void InternalDrawPath(IPath path, Pen pen)
        {
            var p = (SvgPath)path;
            if (p.IsEmpty || pen == null)
                return;
            var e = Add("path");
            Set(e, "d", p.Data);
            // SVG fills shapes black by default, so a stroke-only path must say "none".
            Set(e, "fill", "none");
            SetColor(e, "stroke", pen.Color);
            // A width of zero or less is drawn one unit wide, and that same width scales the
            // dashes below.
            float width = pen.Width > 0f ? pen.Width : 1f;
            Set(e, "stroke-width", Num(width));
            // Flat matches SVG's default butt cap, so it writes nothing.
            if (pen.LineCap != PenLineCap.Flat)
                Set(e, "stroke-linecap", pen.LineCap == PenLineCap.Round ? "round" : "square");
            // Miter is SVG's default join; any join that is neither Round nor Bevel is written as
            // "miter-clip".
            if (pen.LineJoin != PenLineJoin.Miter)
                Set(e, "stroke-linejoin", pen.LineJoin == PenLineJoin.Round ? "round" : pen.LineJoin == PenLineJoin.Bevel ? "bevel" : "miter-clip");
            // SVG requires a miter limit of at least 1, so smaller positive limits are raised to
            // 1; a limit of zero or less writes nothing.
            if (pen.MiterLimit > 0f)
                Set(e, "stroke-miterlimit", Num(Math.Max(1f, pen.MiterLimit)));
            var pattern = pen.DashStyle != DashStyle.Solid ? pen.DashPattern : null;
            if (pattern != null && pattern.Length > 0)
            {
                // Dash lengths are in pen widths.
                var parts = new string[pattern.Length];
                // A pattern of {3, 1} at width 2 gives "6 2".
                for (int i = 0; i < pattern.Length; i++)
                    parts[i] = Num(pattern[i] * width);
                Set(e, "stroke-dasharray", string.Join(" ", parts));
                if (pen.DashOffset != 0f)
                    Set(e, "stroke-dashoffset", Num(pen.DashOffset * width));
            }
            SetTransform(e, _transform);
            SetBlend(e);
        }

        /// <summary>
        /// A solid brush fills as a colour; other brushes are painted into a bitmap of the path's
        /// bounds, which is written as an image clipped to the path.
        /// </summary>
        protected override void InternalFillPath(IPath path, Brush brush, RectangleF? bounds, Matrix3x2? brushTransform)
        {
            var p = (SvgPath)path;
            if (p.IsEmpty)
                return;
            if (brush is SolidBrush solid)
            {
                InternalFillPath(path, solid.Color);
                return;
            }
            // Bounds are taken in user units, so one bitmap pixel at 96 dpi is one user unit and
            // the image needs no transform attribute.
            var user = ToUser(_transform);
            var box = p.GetBounds(user);
            // Rounding outward covers partial pixels: a box from 10.4 to 20.2 becomes x 10 and
            // width 11.
            var pixels = Rectangle.FromLTRB((int)Math.Floor(box.Left), (int)Math.Floor(box.Top), (int)Math.Ceiling(box.Right), (int)Math.Ceiling(box.Bottom));
            // A box with no area, such as that of a straight horizontal line, writes nothing.
            if (pixels.Width <= 0 || pixels.Height <= 0)
                return;
            using (var bmp = new GcBitmap(pixels.Width, pixels.Height, false, 96f, 96f))
            {
                // Pixels outside the path stay transparent, so only the path's shape shows
                // through.
                bmp.Clear(Color.Transparent);
                // The offset moves the box's top-left corner to the bitmap's origin.
                using (var g = bmp.GetGraphics(-pixels.X, -pixels.Y))
                {
                    g.Transform = user;
                    using (var bp = g.CreatePath())
                    {
                        // Rebuilds the same figures on the bitmap's own path type, because the
                        // bitmap surface cannot draw an SvgPath.
                        p.ReplayTo(bp);
                        if (bounds.HasValue)
                            g.FillPath(bp, brush, bounds.Value, brushTransform);
                        else
                            g.FillPath(bp, brush);
                    }
                }
                var e = Add("image");
                Set(e, "x", Num(pixels.X));
                Set(e, "y", Num(pixels.Y));
                Set(e, "width", Num(pixels.Width));
                Set(e, "height", Num(pixels.Height));
                Set(e, "href", PngDataUri(bmp));
                // Only the layer opacity is applied here; the brush's own alpha is already in the
                // bitmap pixels.
                if (LayerOpacity < 1f)
                    Set(e, "opacity", Num(LayerOpacity));
                SetBlend(e);
            }
        }
        #endregion

        #region images
        protected override void InternalDrawImage(IImage image, RectangleF destRect, RectangleF? clipRect, ImageAlign align, float opacity)
        {
            // Image size in surface dots: a 300-pixel image at 300 dpi, drawn with Resolution 96,
            // is 96 dots wide. An image with no resolution uses its pixel count.
            float w = image.HorizontalResolution > 0 ? image.Width * Resolution / image.HorizontalResolution : image.Width;
            float h = image.VerticalResolution > 0 ? image.Height * Resolution / image.VerticalResolution : image.Height;
            // A clip rectangle opens a new clip group for the images; the finally block pops it
            // even if encoding throws.
            IDisposable clip = clipRect.HasValue ? PushClip(clipRect.Value) : null;
            try
            {
                // Encoded once and shared by every rectangle, so a tiled alignment repeats the
                // same data URI rather than re-encoding the image.
                string href = ImageDataUri(image);
                foreach (var r in align.GetImageRects(destRect, w, h))
                {
                    var e = Add("image");
                    Set(e, "x", Num(r.X));
                    Set(e, "y", Num(r.Y));
                    Set(e, "width", Num(r.Width));
                    Set(e, "height", Num(r.Height));
                    // GetImageRects has already fitted each rectangle, so the image must fill it
                    // exactly.
                    Set(e, "preserveAspectRatio", "none");
                    Set(e, "href", href);
                    float alpha = opacity * LayerOpacity;
                    if (alpha < 1f)
                        Set(e, "opacity", Num(alpha));
                    if (InterpolationMode == InterpolationMode.NearestNeighbor)
                        Set(e, "image-rendering", "optimizeSpeed");
                    SetTransform(e, _transform);
                    SetBlend(e);
                }
            }
            finally
            {
                clip?.Dispose();
                // An owned image is disposed even when writing it fails.
                if (OwnImages)
                    (image as IDisposable)?.Dispose();
            }
        }

        private static string PngDataUri(GcBitmap bmp)
        {
            using (var ms = new MemoryStream())
            {
                bmp.SaveAsPng(ms);
                return "data:image/png;base64," + Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>PNG, JPEG and GIF data go in as they are; other images are written as PNG.</summary>
        private static string ImageDataUri(IImage image)
        {
            if (image is Image img)
            {
                // These encodings go in unchanged, which keeps JPEG's compression.
                string mime = img.Encoding == ImageEncoding.Png ? "image/png"
                    : img.Encoding == ImageEncoding.Jpeg ? "image/jpeg"
                    : img.Encoding == ImageEncoding.Gif ? "image/gif" : null;
                if (mime != null)
                    return "data:" + mime + ";base64," + Convert.ToBase64String(img.GetData());
                // Other encodings are decoded to a bitmap and re-encoded as PNG.
                using (var bmp = img.ToGcBitmap())
                    return PngDataUri(bmp);
            }
            if (image is GcBitmap gcBitmap)
                return PngDataUri(gcBitmap);
            // This throws before any element is added, so a failed image leaves no partial element
            // behind.
            throw new NotSupportedException("Images of type " + image.GetType().Name + " cannot be written to SVG.");
        }
        #endregion

        #region clips
        protected override void InternalPushClip(ClipEntry clip)
        {
            var clipPath = Add("clipPath", Defs);
            // Ids take the form "clip1", "clip2" and so on, from the counter shared with font
            // names.
            string id = "clip" + (++_nextId).ToString(CultureInfo.InvariantCulture);
            Set(clipPath, "id", id);
            var shape = Add("path", clipPath);
            if (clip.Path is SvgPath p)
            {
                Set(shape, "d", p.Data);
                if (p.GetFillMode() == FillMode.Alternate)
                    Set(shape, "clip-rule", "evenodd");
            }
            else
            {
                // A rectangle (10, 20, 30, 40) becomes "M10 20H40V60H10Z". A clip with neither
                // path nor rectangle gives an empty rectangle that hides everything.
                var r = clip.Rect ?? RectangleF.Empty;
                Set(shape, "d", $"M{Num(r.Left)} {Num(r.Top)}H{Num(r.Right)}V{Num(r.Bottom)}H{Num(r.Left)}Z");
            }
            // The clip's transform goes on the clip shape, not on the group, so elements inside
            // the group keep only their own transforms.
            SetTransform(shape, clip.Transform);
            // The group is added to the current container before being pushed, so nested clips
            // nest their groups and the clips intersect.
            var group = Add("g");
            Set(group, "clip-path", "url(#" + id + ")");
            _containers.Push(group);
            base.InternalPushClip(clip);
        }

        protected override void InternalPopClip(ClipEntry clip)
        {
            // The root is never popped, so an unmatched pop leaves drawing in the root.
            if (_containers.Count > 1)
                _containers.Pop();
            base.InternalPopClip(clip);
        }
        #endregion

        #region text
        /// <summary>
        /// With <see cref="DrawTextAsPath"/> off, a run of one fill colour is written as a text
        /// element; otherwise (and for right-to-left runs, brushes and pens) as glyph outlines.
        /// </summary>
        protected override void InternalDrawGlyphRun(TextLayout textLayout, GlyphRun run, PointF baselineStart, Matrix3x2 transform)
        {
            var format = run.Format;
            // Falls back to outlines whenever the run needs something this text element does not
            // write: right-to-left order, a brush, a stroke, hollow glyphs or a missing font.
            if (DrawTextAsPath || run.RightToLeft || format.FillBrush != null || format.StrokePen != null || format.Hollow || format.Font == null)
            {
                base.InternalDrawGlyphRun(textLayout, run, baselineStart, transform);
                return;
            }
            float upem = format.Font.UnitsPerEm;
            // Font units to size, times units per em, gives the size in dots: with 2048 units per
            // em and a factor of 12/2048, the font size is 12.
            float em = run.FontUnitsToSize * upem;
            float widthFactor = format.HasCharWidthFactor ? format.CharWidthFactor : 1f;
            var text = new StringBuilder();
            var xs = new List<string>();
            float x = 0f;
            foreach (var g in run.Glyphs)
            {
                // Characters are taken one code point per glyph, so glyphs that map to no text add
                // nothing.
                var chars = textLayout.GetText(g.CodePointIndex, 1);
                if (chars.Length == 0)
                    continue;
                text.Append(chars);
                // A surrogate pair gives two chars and so two equal x values, since SVG positions
                // each UTF-16 character.
                for (int i = 0; i < chars.Length; i++)
                    xs.Add(Num(x));
                // An advance of 1024 font units at a factor of 12/2048, with no width factor,
                // moves x by 6.
                x += g.GlyphAdvance * run.FontUnitsToSize * widthFactor;
            }
            if (text.Length == 0)
                return;
            var e = Add("text");
            // Without precise positions, a single x of 0 leaves spacing to the viewer's font.
            Set(e, "x", PreciseCharPositions ? string.Join(" ", xs) : "0");
            // The baseline's position is carried by the transform, so x and y start at 0 on the
            // baseline.
            Set(e, "y", "0");
            Set(e, "font-family", EmbedFonts ? EmbeddedFontName(format.Font) : format.Font.FontFamilyName);
            Set(e, "font-size", Num(em));
            // Bold and italic are written only when the format asks for them and the font itself
            // is not already bold or italic.
            if (format.FontBold && !format.Font.FontBold)
                Set(e, "font-weight", "bold");
            if (format.FontItalic && !format.Font.FontItalic)
                Set(e, "font-style", "italic");
            // xml:space="preserve" stops runs of spaces and leading spaces from being collapsed.
            e.CustomAttributes.Add(new SvgCustomAttribute("space", "preserve", "http://www.w3.org/XML/1998/namespace"));
            SetColor(e, "fill", format.ForeColor);
            // The run is translated to its baseline, then given the layout transform, and
            // SetTransform applies the surface transform on top.
            SetTransform(e, Matrix3x2.CreateTranslation(baselineStart.X, baselineStart.Y) * transform);
            e.Content = text.ToString();
        }

        /// <summary>The family name under which the font's data stand in the document's style element.</summary>
        private string EmbeddedFontName(Font font)
        {
            if (_embeddedFonts.TryGetValue(font, out var name))
                return name;
            name = "font" + (++_nextId).ToString(CultureInfo.InvariantCulture);
            _embeddedFonts.Add(font, name);
            if (_fontStyle == null)
                _fontStyle = Add("style", Defs);
            // Each new font appends its own @font-face rule holding its data as a base64 TTF data
            // URL.
            _fontStyle.Content += "@font-face{font-family:" + name + ";src:url(data:font/ttf;base64," + Convert.ToBase64String(font.FontData) + ");}";
            return name;
        }
        #endregion

        /// <summary>
        /// A path that keeps its figures as SVG path data, and the calls that made them so they can
        /// be made again on another surface's path.
        /// </summary>
        private sealed class SvgPath : IPath
        {
            /// <summary>
            /// SVG path text in which commands follow one another with no separator, for example
            /// "M0 0L10 0Z".
            /// </summary>
            private readonly StringBuilder _data = new StringBuilder();
            /// <summary>
            /// The calls that built the path, in order, ready to be replayed on another surface's
            /// path.
            /// </summary>
            private readonly List<Action<IPath>> _calls = new List<Action<IPath>>();
            /// <summary>
            /// Every point including Bezier control points, so the bounds may be larger than the
            /// curve itself, but never smaller.
            /// </summary>
            private readonly List<PointF> _points = new List<PointF>();
            private FillMode _fillMode = FillMode.Alternate;
            /// <summary>
            /// The last point written; AddArc starts its curves from it.
            /// </summary>
            private PointF _current;

            public bool FigureStarted { get; private set; }

            public bool FigureHasSegments { get; private set; }

            /// <summary>
            /// A path with only BeginFigure already has "M..." text and so counts as not empty.
            /// </summary>
            public bool IsEmpty => _data.Length == 0;

            public string Data => _data.ToString();

            public void SetFillMode(FillMode fillMode)
            {
                _fillMode = fillMode;
                _calls.Add(p => p.SetFillMode(fillMode));
            }

            public FillMode GetFillMode() => _fillMode;

            /// <summary>
            /// Writes the command letter, then the coordinates separated by spaces: 'C' with three
            /// points gives "C1 2 3 4 5 6".
            /// </summary>
            private void Point(char command, params PointF[] points)
            {
                _data.Append(command);
                for (int i = 0; i < points.Length; i++)
                {
                    if (i > 0)
                        _data.Append(' ');
                    _data.Append(Num(points[i].X)).Append(' ').Append(Num(points[i].Y));
                    _points.Add(points[i]);
                }
                _current = points[points.Length - 1];
            }

            public void BeginFigure(PointF point)
            {
                Point('M', point);
                FigureStarted = true;
                FigureHasSegments = false;
                _calls.Add(p => p.BeginFigure(point));
            }

            public void AddLine(PointF point)
            {
                Point('L', point);
                FigureHasSegments = true;
                _calls.Add(p => p.AddLine(point));
            }

            public void AddBezier(PointF controlPoint1, PointF controlPoint2, PointF endPoint)
            {
                Point('C', controlPoint1, controlPoint2, endPoint);
                FigureHasSegments = true;
                _calls.Add(p => p.AddBezier(controlPoint1, controlPoint2, endPoint));
            }

            public void AddQuadraticBezier(PointF controlPoint, PointF endPoint)
            {
                Point('Q', controlPoint, endPoint);
                FigureHasSegments = true;
                _calls.Add(p => p.AddQuadraticBezier(controlPoint, endPoint));
            }

            public void AddArc(ArcSegment arc)
            {
                // An arc is stored as cubic Beziers through AddBezier, so the data, the points and
                // the replayed calls all see curves and not an arc. The points are consumed in
                // groups of three.
                var points = arc.ToBeziers(_current);
                for (int i = 0; i + 2 < points.Count; i += 3)
                    AddBezier(points[i], points[i + 1], points[i + 2]);
            }

            public void EndFigure(FigureEnd figureEnd)
            {
                // An open end writes nothing; the next "M" begins a new subpath.
                if (figureEnd == FigureEnd.Closed)
                    _data.Append('Z');
                FigureStarted = false;
                _calls.Add(p => p.EndFigure(figureEnd));
            }

            public void CancelFigure()
            {
                // The text already written for the figure stays in Data; the cancel is only
                // recorded for replay.
                FigureStarted = false;
                _calls.Add(p => p.CancelFigure());
            }

            public void Close()
            {
                // Closing ends any figure still open as an open figure.
                if (FigureStarted)
                    EndFigure(FigureEnd.Open);
                IsClosed = true;
            }

            public bool IsClosed { get; private set; }

            public RectangleF GetBounds(Matrix3x2 transform)
            {
                if (_points.Count == 0)
                    return RectangleF.Empty;
                // Starting from the extreme values means the first point sets all four edges.
                float l = float.MaxValue, t = float.MaxValue, r = float.MinValue, b = float.MinValue;
                foreach (var pt in _points)
                {
                    var v = Vector2.Transform(new Vector2(pt.X, pt.Y), transform);
                    l = Math.Min(l, v.X); t = Math.Min(t, v.Y);
                    r = Math.Max(r, v.X); b = Math.Max(b, v.Y);
                }
                return RectangleF.FromLTRB(l, t, r, b);
            }

            /// <summary>
            /// The calls replay in the order they were made, and the target path is closed
            /// afterwards so it is ready to draw.
            /// </summary>
            public void ReplayTo(IPath path)
            {
                foreach (var call in _calls)
                    call(path);
                path.Close();
            }

            /// <summary>
            /// The path holds only managed data, so there is nothing to release.
            /// </summary>
            public void Dispose()
            {
            }
        }
    }
}
