using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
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
        }

        /// <summary>The outermost svg element.</summary>
        public SvgSvgElement RootSvg { get; private set; }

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
                var root = new SvgSvgElement();
                root.Read(reader);
                return new GcSvgDocument(root);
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
                RootSvg.WriteTo(w);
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

        public void Dispose()
        {
            IsDisposed = true;
        }

        private void CheckNotDisposed()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(nameof(GcSvgDocument));
        }
    }

    /// <summary>
    /// An element of an SVG document: its attributes that have no property of their own stand in
    /// <see cref="CustomAttributes"/>, its child elements in <see cref="Children"/>.
    /// </summary>
    public abstract class SvgElement
    {
        protected SvgElement()
        {
            Children = new SvgElementCollection(this);
        }

        /// <summary>The element's local name.</summary>
        public abstract string ElementName { get; }

        /// <summary>The kind of element, by its name (Unknown for names of no kind, and outside the SVG namespace).</summary>
        public SvgElementType ElementType
        {
            get
            {
                if (NamespaceUri != GcSvgDocument.SvgNamespace)
                    return SvgElementType.Unknown;
                switch (ElementName)
                {
                    case "a": return SvgElementType.Anchor;
                    case "g": return SvgElementType.Group;
                    case "rect": return SvgElementType.Rectangle;
                    case "linearGradient": return SvgElementType.LinearGradient;
                    case "radialGradient": return SvgElementType.RadialGradient;
                    case "textPath": return SvgElementType.TextPath;
                    case "tspan": return SvgElementType.TSpan;
                }
                return Enum.TryParse(ElementName, true, out SvgElementType type) && ElementName.Length > 0 && char.IsLower(ElementName[0])
                    ? type : SvgElementType.Unknown;
            }
        }

        /// <summary>The element's namespace.</summary>
        public virtual string NamespaceUri => GcSvgDocument.SvgNamespace;

        /// <summary>The element this one is a child of.</summary>
        public SvgElement Parent { get; internal set; }

        /// <summary>The child elements.</summary>
        public SvgElementCollection Children { get; }

        /// <summary>Attributes written as they are (name, value, namespace).</summary>
        public List<SvgCustomAttribute> CustomAttributes { get; set; }

        /// <summary>The element's text content (of a style or title element, for example), or null.</summary>
        public string Content { get; set; }

        /// <summary>The value of an attribute that has a property of its own, as markup gives it (null when unset).</summary>
        internal virtual string GetOwnAttribute(string localName) => null;

        /// <summary>An attribute's value: its property's, else the custom attribute's (null when unset).</summary>
        internal string GetAttribute(string localName)
        {
            var own = GetOwnAttribute(localName);
            if (own != null || CustomAttributes == null)
                return own;
            foreach (var a in CustomAttributes)
                if (a.Name == localName && string.IsNullOrEmpty(a.Namespace))
                    return a.Value;
            return null;
        }

        /// <summary>Takes an attribute read from markup; false leaves it to <see cref="CustomAttributes"/>.</summary>
        internal virtual bool ReadAttribute(string localName, string value) => false;

        /// <summary>Writes the attributes that have properties of their own.</summary>
        internal virtual void WriteOwnAttributes(XmlWriter w)
        {
        }

        internal void Read(XmlReader r)
        {
            if (r.MoveToFirstAttribute())
            {
                do
                {
                    if (r.Prefix == "xmlns" || r.LocalName == "xmlns")
                        continue;
                    if (r.NamespaceURI.Length != 0 || !ReadAttribute(r.LocalName, r.Value))
                        (CustomAttributes ??= new List<SvgCustomAttribute>()).Add(new SvgCustomAttribute(r.LocalName, r.Value, r.NamespaceURI.Length == 0 ? null : r.NamespaceURI));
                }
                while (r.MoveToNextAttribute());
                r.MoveToElement();
            }
            if (r.IsEmptyElement)
            {
                r.Read();
                return;
            }
            r.Read();
            while (r.NodeType != XmlNodeType.EndElement && !r.EOF)
            {
                if (r.NodeType == XmlNodeType.Element)
                {
                    var child = Create(r.LocalName, r.NamespaceURI);
                    Children.Add(child);
                    child.Read(r);
                }
                else if (r.NodeType == XmlNodeType.Text || r.NodeType == XmlNodeType.CDATA)
                {
                    Content += r.Value;
                    r.Read();
                }
                else
                    r.Read();
            }
            r.Read();
        }

        /// <summary>The element class of a name read from markup.</summary>
        private static SvgElement Create(string localName, string ns)
        {
            if (ns == GcSvgDocument.SvgNamespace)
            {
                switch (localName)
                {
                    case SvgSvgElement.SvgName: return new SvgSvgElement();
                    case SvgRectElement.SvgName: return new SvgRectElement();
                }
            }
            return new SvgCustomElement(localName, ns);
        }

        internal virtual void WriteTo(XmlWriter w)
        {
            w.WriteStartElement(ElementName, NamespaceUri);
            WriteOwnAttributes(w);
            if (CustomAttributes != null)
                foreach (var a in CustomAttributes)
                {
                    if (string.IsNullOrEmpty(a.Namespace))
                        w.WriteAttributeString(a.Name, a.Value);
                    else
                        w.WriteAttributeString(a.Name, a.Namespace, a.Value);
                }
            if (Content != null)
                w.WriteString(Content);
            foreach (var child in Children)
                child.WriteTo(w);
            w.WriteEndElement();
        }

        internal static void WriteLength(XmlWriter w, string name, SvgLength? length)
        {
            if (length.HasValue)
                w.WriteAttributeString(name, length.Value.ToString());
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
    }

    /// <summary>The child elements of an element: adding one makes it the element's child.</summary>
    public class SvgElementCollection : System.Collections.ObjectModel.Collection<SvgElement>
    {
        private readonly SvgElement _owner;

        internal SvgElementCollection(SvgElement owner)
        {
            _owner = owner;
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

        /// <summary>The paint that paints nothing.</summary>
        public static SvgPaint None { get; } = new SvgPaint();

        public SvgPaintType PaintType { get; }

        public SvgColor Color { get; }

        public static SvgPaint Parse(string text)
        {
            text = text?.Trim();
            if (text == "none")
                return None;
            return new SvgPaint(SvgColor.Parse(text));
        }

        public override string ToString() => PaintType == SvgPaintType.None ? "none" : Color.ToString();
    }
}
