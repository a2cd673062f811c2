using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Numerics;
using System.Xml;

namespace GrapeCity.Documents.Svg
{
    /// <summary>
    /// An SVG document: a tree of elements under <see cref="RootSvg"/>, read from SVG markup and written
    /// back to it (plain or gzip-compressed, as .svgz).
    /// </summary>
    public class GcSvgDocument : IDisposable
    {
        /// <summary>The SVG namespace.</summary>
        public const string SvgNamespace = "http://www.w3.org/2000/svg";

        /// <summary>A document with an empty outermost svg element.</summary>
        public GcSvgDocument()
            : this(new SvgSvgElement())
        {
        }

        internal GcSvgDocument(SvgSvgElement root)
        {
            RootSvg = root;
            root.Outermost = true;
            root.Document = this;
        }

        private readonly Dictionary<string, string> _namespaces = new Dictionary<string, string> { ["xlink"] = SvgAttribute.XLinkNamespace };

        /// <summary>The outermost svg element.</summary>
        public SvgSvgElement RootSvg { get; private set; }

        /// <summary>The rules of the document's style elements, read when it is drawn.</summary>
        internal SvgStyleSheet StyleSheet { get; set; }

        /// <summary>True after <see cref="Dispose"/>.</summary>
        public bool IsDisposed { get; private set; }

        /// <summary>Reads a document from SVG markup.</summary>
        public static GcSvgDocument FromStream(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, IgnoreComments = true, IgnoreProcessingInstructions = true };
            using (var reader = XmlReader.Create(stream, settings))
            {
                reader.MoveToContent();
                if (reader.LocalName != SvgSvgElement.SvgName)
                    throw new XmlException("The document's root is not an svg element.");
                var doc = new GcSvgDocument();
                doc.RootSvg.Read(reader, doc);
                return doc;
            }
        }

        /// <summary>Reads a document from a file of SVG markup.</summary>
        public static GcSvgDocument FromFile(string fileName)
        {
            using (var fs = File.OpenRead(fileName))
                return FromStream(fs);
        }

        /// <summary>Reads a document from gzip-compressed SVG markup (.svgz).</summary>
        public static GcSvgDocument FromSvgz(byte[] data)
        {
            using (var gz = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
                return FromStream(gz);
        }

        /// <summary>Writes the document as SVG markup.</summary>
        public void Save(Stream stream, XmlWriterSettings settings = null)
        {
            CheckNotDisposed();
            using (var w = XmlWriter.Create(stream, settings ?? new XmlWriterSettings { Indent = true }))
            {
                w.WriteStartDocument();
                RootSvg.CreateGraphicsAttributeFactories();
                try
                {
                    RootSvg.WriteTo(w);
                }
                finally
                {
                    RootSvg.ClearNamespacePrefixes();
                }
                w.WriteEndDocument();
            }
        }

        /// <summary>Writes the document as SVG markup to a file.</summary>
        public void Save(string fileName, XmlWriterSettings settings = null)
        {
            using (var fs = File.Create(fileName))
                Save(fs, settings);
        }

        /// <summary>The document as gzip-compressed SVG markup (.svgz).</summary>
        public byte[] ToSvgz(XmlWriterSettings settings = null)
        {
            var ms = new MemoryStream();
            using (var gz = new GZipStream(ms, CompressionLevel.Optimal, true))
                Save(gz, settings);
            return ms.ToArray();
        }

        /// <summary>
        /// The document's natural size in the given units: its width and height; where one is missing (or auto, or a
        /// percentage), the view box's proportion gives it from the other, or the view box's size when both are
        /// missing; empty when neither tells.
        /// </summary>
        public SizeF GetIntrinsicSize(SvgLengthUnits units)
        {
            var size = GetPixelSize();
            if (!size.HasValue)
                return SizeF.Empty;
            float k = 1f / new SvgLength(1f, units == SvgLengthUnits.Number || units == SvgLengthUnits.Auto ? SvgLengthUnits.Pixels : units).ToPixels(16f, 16f);
            return new SizeF(size.Value.Width * k, size.Value.Height * k);
        }

        /// <summary>
        /// The bounds of what the document draws at its natural size (300 x 150 user units where it tells none), placed at
        /// origin and scaled from user units (96 to the inch) to dpi; empty when it draws nothing.
        /// </summary>
        public RectangleF Measure(PointF origin, float dpi)
        {
            var size = GetPixelSize() ?? new SizeF(300f, 150f);
            var context = new RenderContext(size.Width, size.Height,
                Matrix3x2.CreateScale(dpi / SvgLength.PixelsPerInch) * Matrix3x2.CreateTranslation(origin.X, origin.Y));
            StyleSheet = SvgStyleSheet.Read(this);
            RootSvg.Render(context, true);
            return context.Bounds;
        }

        /// <summary>The natural size in pixels (user units), as <see cref="GetIntrinsicSize"/> tells it; null when it does not.</summary>
        internal SizeF? GetPixelSize()
        {
            var root = RootSvg;
            var vb = root.ViewBox;
            float? Side(SvgLength? l) =>
                l.HasValue && l.Value.Units != SvgLengthUnits.Auto && l.Value.Units != SvgLengthUnits.Percentage ? l.Value.ToPixels(0f, 16f) : (float?)null;
            float? w = Side(root.Width), h = Side(root.Height);
            if (vb.HasValue && vb.Value.IsValid)
            {
                if (w.HasValue && !h.HasValue)
                    h = w * vb.Value.Height / vb.Value.Width;
                else if (h.HasValue && !w.HasValue)
                    w = h * vb.Value.Width / vb.Value.Height;
                else if (!w.HasValue)
                {
                    w = vb.Value.Width;
                    h = vb.Value.Height;
                }
            }
            return w.HasValue && h.HasValue ? new SizeF(w.Value, h.Value) : (SizeF?)null;
        }

        /// <summary>Draws the document fitted into rect (kept in proportion) on a graphics.</summary>
        internal void DrawPicture(GrapeCity.Documents.Drawing.GcGraphics g, RectangleF rect)
        {
            SvgRenderer.Draw(g, this, rect, 1f);
        }

        /// <summary>Measures the document drawn into rect: it covers the rectangle at most.</summary>
        internal void DrawPicture(RenderContext context, RectangleF rect)
        {
            context.AddRect(rect);
        }

        /// <summary>The element of the document with the given id, or null.</summary>
        public SvgElement GetElementByID(string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;
            foreach (var e in RootSvg.Descendants())
                if (e.GetAttribute("id") == id)
                    return e;
            return null;
        }

        /// <summary>The namespace a prefix stands for (as the markup read declared it), or null.</summary>
        internal string GetNamespaceByPrefix(string prefix) => _namespaces.TryGetValue(prefix, out var ns) ? ns : null;

        /// <summary>The prefix declared for a namespace, or null.</summary>
        internal string GetPrefixByNamespace(string ns)
        {
            foreach (var kv in _namespaces)
                if (kv.Value == ns)
                    return kv.Key;
            return null;
        }

        internal void AddNamespace(string prefix, string ns)
        {
            if (prefix != "xml")
                _namespaces[prefix] = ns;
        }

        /// <summary>Disposes the bitmaps the document's references own.</summary>
        public void Dispose()
        {
            if (IsDisposed)
                return;
            IsDisposed = true;
            foreach (var e in RootSvg.Descendants())
                foreach (var r in e.References())
                    if (r.OwnsBitmap)
                        r.Bitmap?.Dispose();
        }

        private void CheckNotDisposed()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(nameof(GcSvgDocument));
        }
    }

    /// <summary>An attribute written as it is.</summary>
    public class SvgCustomAttribute
    {
        public SvgCustomAttribute(string name, string value, string ns)
        {
            Name = name;
            Value = value;
            Namespace = ns;
        }

        public string Name { get; }

        public string Value { get; set; }

        /// <summary>Where the attribute stood among the element's attributes when read.</summary>
        internal int Order { get; set; } = int.MaxValue;

        /// <summary>The attribute's namespace, or null for none.</summary>
        public string Namespace { get; }
    }

    /// <summary>An element of any name, with its attributes as <see cref="SvgElement.CustomAttributes"/>.</summary>
    public class SvgCustomElement : SvgElement
    {
        private readonly string _name;
        private readonly string _ns;

        public SvgCustomElement(string name, string ns)
        {
            _name = name;
            _ns = string.IsNullOrEmpty(ns) ? GcSvgDocument.SvgNamespace : ns;
        }

        public override string ElementName => _name;

        public override string NamespaceUri => _ns;

        /// <summary>An element of no class of its own keeps all its attributes as they are written.</summary>
        internal override void ReadAttributes(XmlReader reader, GcSvgDocument document)
        {
            ReadXmlCore(reader, document, new Dictionary<string, Func<SvgAttribute>>());
        }

        internal override void ResetAttributes()
        {
            WriteXmlCore(new Dictionary<string, Func<SvgAttribute>>());
        }

        internal override SvgElement Clone() => CopyTo(new SvgCustomElement(_name, _ns));

        /// <summary>Drawn by name: the shapes, images, viewports, groups and links.</summary>
        internal override bool IsRenderable() => SvgRenderer.IsRenderableName(_name);

        internal override void FinishTransparentRendering(PaintContext context)
        {
            context.Renderer.DrawCustomContent(this, context);
        }
    }

    /// <summary>A clipPath element: the shapes under it clip what refers to it (clip-path); it draws nothing itself.</summary>
    public class SvgClipPathElement : SvgElement
    {
        public const string SvgName = "clipPath";

        public SvgClipPathElement()
            : base(SvgElementType.ClipPath)
        {
        }

        public override string ElementName => SvgName;

        internal override SvgElement CloneElement() => CopyTo(new SvgClipPathElement());
    }

    /// <summary>The child elements of an element: adding one makes it the element's child.</summary>
    public class SvgElementCollection : System.Collections.ObjectModel.Collection<SvgElement>
    {
        private readonly SvgElement _owner;

        internal SvgElementCollection(SvgElement owner)
        {
            _owner = owner;
        }

        /// <summary>A collection of the first count of items, their parent set to owner.</summary>
        internal SvgElementCollection(SvgElement owner, SvgElement[] items, int count)
            : this(owner)
        {
            for (int i = 0; i < count; i++)
                Add(items[i]);
        }

        public SvgElement[] ToArray()
        {
            var a = new SvgElement[Count];
            CopyTo(a, 0);
            return a;
        }

        protected override void InsertItem(int index, SvgElement item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            item.Parent = _owner;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, SvgElement item)
        {
            this[index].Parent = null;
            item.Parent = _owner;
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var e in this)
                e.Parent = null;
            base.ClearItems();
        }
    }

    /// <summary>How a <see cref="SvgPaint"/> paints.</summary>
    public enum SvgPaintType
    {
        /// <summary>Nothing is painted.</summary>
        None,
        /// <summary>A colour.</summary>
        Color,
        /// <summary>The current colour (the color property).</summary>
        CurrentColor,
        /// <summary>A paint server (gradient, pattern) an url(#id) refers to.</summary>
        Server,
    }

    /// <summary>A fill or stroke paint: none, a colour or the current colour.</summary>
    public class SvgPaint
    {
        public SvgPaint(Color color)
            : this(new SvgColor(color))
        {
        }

        public SvgPaint(SvgColor color)
        {
            PaintType = color.IsCurrentColor ? SvgPaintType.CurrentColor : SvgPaintType.Color;
            Color = color;
        }

        private SvgPaint()
        {
            PaintType = SvgPaintType.None;
        }

        /// <summary>A paint server (url(#id)), with the paint used when it cannot be found (or null).</summary>
        public SvgPaint(SvgReference href, SvgPaint fallback = null)
        {
            PaintType = SvgPaintType.Server;
            Href = href;
            Fallback = fallback;
        }

        /// <summary>The paint that paints nothing.</summary>
        public static SvgPaint None { get; } = new SvgPaint();

        /// <summary>The paint server of a Server paint (null for others).</summary>
        public SvgReference Href { get; }

        /// <summary>The paint of a Server paint when its server cannot be found.</summary>
        public SvgPaint Fallback { get; }

        public SvgPaintType PaintType { get; }

        public SvgColor Color { get; }

        public static SvgPaint Parse(string text) => TryParse(text) ?? throw new FormatException("Bad paint: '" + text + "'.");

        /// <summary>The paint of markup (none, a colour, url(#id) with an optional fallback), or null when it is none of them.</summary>
        internal static SvgPaint TryParse(string text)
        {
            text = text?.Trim();
            if (text == "none")
                return None;
            if (text != null && text.StartsWith("url(", StringComparison.Ordinal))
            {
                int close = text.IndexOf(')');
                if (close < 0)
                    return null;
                var target = text.Substring(4, close - 4).Trim().Trim('\'', '"');
                var rest = text.Substring(close + 1).Trim();
                SvgPaint fallback = null;
                if (rest.Length > 0 && (fallback = TryParse(rest)) == null)
                    return null;
                return new SvgPaint(SvgReference.Parse(target), fallback);
            }
            return SvgColor.TryParse(text, out var c) ? new SvgPaint(c) : null;
        }

        public override string ToString()
        {
            switch (PaintType)
            {
                case SvgPaintType.None: return "none";
                case SvgPaintType.Server: return "url(" + Href + ")" + (Fallback != null ? " " + Fallback : string.Empty);
                default: return Color.ToString();
            }
        }
    }
}
