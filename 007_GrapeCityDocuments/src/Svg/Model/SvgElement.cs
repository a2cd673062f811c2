using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace GrapeCity.Documents.Svg
{
    /// <summary>
    /// An element of an SVG document. The attributes its class knows (its attribute table: markup name to attribute
    /// kind) are held as typed <see cref="SvgAttribute"/>s; the others stand in <see cref="CustomAttributes"/>. Its child
    /// elements stand in <see cref="Children"/>.
    /// </summary>
    /// <remarks>
    /// The element classes come from several versions of this API and name the same operation in several ways;
    /// each of those names is given here for the one operation:
    /// reading with a table (ReadXmlCore, ReadElement, ReadAttributesCore, ReadAttributes), choosing the attributes to
    /// write (ApplyAttributes, WriteAttributes, ResetAttributes with WriteXmlCore, ClearParsedValues, WriteAttributesCore,
    /// ResetAttributes), copying (CreateCopy, CloneElement, Clone with CopyTo, CloneTo, CloneInto, CloneCore, TransferData),
    /// getting or adding an attribute (GetOrSetAttribute, GetOrCreateAttribute, GetAttributeWithDefault, CreateAttribute,
    /// GetOrAddAttribute), removing one (DetachAttribute, ClearAttribute, ResetAttribute, RemoveAttribute), telling of a
    /// change (NotifyChanges, ClearParsedValues, OnValueChanged, OnChanged, Invalidate) and building a table
    /// (AddSvgAttribute, AddAttribute, AddAttributeFactory, Add, SetAttribute).
    /// </remarks>
    public abstract partial class SvgElement
    {
        private readonly SvgElementType? _elementType;
        private List<SvgAttribute> _attributes;
        private List<SvgAttribute> _writable;
        private GcSvgDocument _document;
        private int _readOrder;

        /// <summary>Counts the changes of the element's attributes: a copy of the element is stale once this moves on.</summary>
        internal int _typeGeneration;

        protected SvgElement()
        {
            Children = new SvgElementCollection(this);
        }

        protected SvgElement(SvgElementType elementType)
            : this()
        {
            _elementType = elementType;
        }

        /// <summary>The element's local name.</summary>
        public abstract string ElementName { get; }

        /// <summary>The kind of element, by its name (Unknown for names of no kind, and outside the SVG namespace).</summary>
        public SvgElementType ElementType
        {
            get
            {
                if (_elementType.HasValue)
                    return _elementType.Value;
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

        /// <summary>The document the element belongs to: its own, or its parent's.</summary>
        public GcSvgDocument Document
        {
            get => _document ?? Parent?.Document;
            internal set => _document = value;
        }

        /// <summary>The child elements.</summary>
        public SvgElementCollection Children { get; }

        /// <summary>Attributes written as they are (name, value, namespace).</summary>
        public List<SvgCustomAttribute> CustomAttributes { get; set; }

        /// <summary>The element's text content (of a style or title element, for example), or null.</summary>
        public string Content { get; set; }

        /// <summary>The element's own xml:space ("preserve" keeps the blanks of text), or null when it has none.</summary>
        internal SvgXmlSpace? XmlSpace
        {
            get
            {
                var a = CustomAttributes?.Find(c => c.Name == "space" && c.Namespace == XmlNamespace);
                if (a == null)
                    return null;
                return a.Value == "preserve" ? SvgXmlSpace.Preserve : SvgXmlSpace.Default;
            }
        }

        private const string XmlNamespace = "http://www.w3.org/XML/1998/namespace";

        /// <summary>The xml:space in force for the element: its own, else its parents'.</summary>
        internal SvgXmlSpace GetXmlSpace()
        {
            for (var e = this; e != null; e = e.Parent)
                if (e.XmlSpace is SvgXmlSpace space)
                    return space;
            return SvgXmlSpace.Default;
        }

        /// <summary>Whether the element takes part in drawing: its display is not none.</summary>
        internal bool IsDisplayed() => SvgRenderer.Get(this, "display") != "none";

        /// <summary>The element's id (null when it has none).</summary>
        public string ID
        {
            get => GetAttribute("id");
            set => SetCustom("id", value);
        }

        /// <summary>The clip path the element is clipped by (its clip-path property), or null.</summary>
        public SvgReference ClipPath
        {
            get
            {
                var v = GetAttribute("clip-path")?.Trim();
                return v != null && v.StartsWith("url(", StringComparison.Ordinal) && v.EndsWith(")", StringComparison.Ordinal)
                    ? SvgReference.Parse(v.Substring(4, v.Length - 5).Trim().Trim('\'', '"')) : null;
            }
            set => SetCustom("clip-path", value == null ? null : "url(" + value + ")");
        }

        /// <summary>The fill paint (null: inherited).</summary>
        public SvgPaint Fill
        {
            get => (GetAttribute(SvgAttributeType.Fill) as PaintAttribute)?.Value;
            set => SetPaint(SvgAttributeType.Fill, value);
        }

        /// <summary>The stroke paint (null: inherited).</summary>
        public SvgPaint Stroke
        {
            get => (GetAttribute(SvgAttributeType.Stroke) as PaintAttribute)?.Value;
            set => SetPaint(SvgAttributeType.Stroke, value);
        }

        private void SetPaint(SvgAttributeType type, SvgPaint value)
        {
            if (value == null)
                DetachAttribute(type);
            else
                ((PaintAttribute)GetOrSetAttribute(type)).Value = value;
            NotifyChanges();
        }

        /// <summary>Sets (or, with null, removes) an attribute kept as it is written.</summary>
        private void SetCustom(string name, string value)
        {
            var list = CustomAttributes ??= new List<SvgCustomAttribute>();
            var a = list.Find(c => c.Name == name && c.Namespace == null);
            if (value == null)
                list.Remove(a);
            else if (a != null)
                a.Value = value;
            else
                list.Add(new SvgCustomAttribute(name, value, null));
            NotifyChanges();
        }

        /// <summary>The references the element's typed attributes hold.</summary>
        internal IEnumerable<SvgReference> References()
        {
            if (_attributes != null)
                foreach (var a in _attributes)
                    if (a is ReferenceAttribute r && r.Value != null)
                        yield return r.Value;
        }

        /// <summary>The element's transform attribute, parsed (an empty list when it has none).</summary>
        public virtual List<SvgTransform> Transform
        {
            get
            {
                var t = GetAttribute("transform");
                return t == null ? new List<SvgTransform>() : SvgTransform.ParseList(t);
            }
            set
            {
                CustomAttributes?.RemoveAll(a => a.Name == "transform" && a.Namespace == null);
                if (value != null && value.Count > 0)
                    (CustomAttributes ??= new List<SvgCustomAttribute>()).Add(new SvgCustomAttribute("transform", string.Join(" ", value), null));
                NotifyChanges();
            }
        }

        /// <summary>The graphics element this one is drawn for (the use element that shows a copy of it), else its parent's.</summary>
        internal virtual SvgGraphicsElement ParentGraphics
        {
            get => _parentGraphics ?? Parent as SvgGraphicsElement;
            set => _parentGraphics = value;
        }

        private SvgGraphicsElement _parentGraphics;

        #region attribute tables

        /// <summary>The attribute table every element has.</summary>
        internal static Dictionary<string, Func<SvgAttribute>> GetElementFactory()
        {
            var table = new Dictionary<string, Func<SvgAttribute>>();
            AddSvgAttribute(table, SvgAttributeType.Overflow);
            AddSvgAttribute(table, SvgAttributeType.Fill);
            AddSvgAttribute(table, SvgAttributeType.Stroke);
            return table;
        }

        /// <summary>The same as <see cref="GetElementFactory"/>.</summary>
        internal static Dictionary<string, Func<SvgAttribute>> CreateAttributes() => GetElementFactory();

        /// <summary>The same as <see cref="GetElementFactory"/>.</summary>
        internal static Dictionary<string, Func<SvgAttribute>> InitAttributeMap() => GetElementFactory();

        /// <summary>Adds an attribute kind to a table under its markup name.</summary>
        internal static void AddSvgAttribute(Dictionary<string, Func<SvgAttribute>> table, SvgAttributeType type)
        {
            table[SvgAttributeTable.GetName(type)] = () => SvgAttributeTable.Create(type);
        }

        internal static void AddAttribute(Dictionary<string, Func<SvgAttribute>> table, SvgAttributeType type) => AddSvgAttribute(table, type);

        internal static void AddSetter(Dictionary<string, Func<SvgAttribute>> table, SvgAttributeType type) => AddSvgAttribute(table, type);

        internal static void AddAttributeFactory(Dictionary<string, Func<SvgAttribute>> table, SvgAttributeType type) => AddSvgAttribute(table, type);

        internal static void Add(Dictionary<string, Func<SvgAttribute>> table, SvgAttributeType type) => AddSvgAttribute(table, type);

        internal static void SetAttribute(Dictionary<string, Func<SvgAttribute>> table, SvgAttributeType type) => AddSvgAttribute(table, type);

        /// <summary>Adds an attribute kind under its own name and under another name it may be written with.</summary>
        internal static void SetAttribute(Dictionary<string, Func<SvgAttribute>> table, SvgAttributeType type, string otherName)
        {
            AddSvgAttribute(table, type);
            table[otherName] = () =>
            {
                var a = SvgAttributeTable.Create(type);
                a.ReadName = otherName;
                return a;
            };
        }

        #endregion

        #region typed attributes

        /// <summary>The typed attribute of a kind, or null when the element has none.</summary>
        internal SvgAttribute GetAttribute(SvgAttributeType type) => _attributes?.Find(a => a.AttributeType == type);

        /// <summary>The typed attribute of a kind, added (with its kind's default value) when the element has none.</summary>
        internal SvgAttribute GetOrSetAttribute(SvgAttributeType type)
        {
            var a = GetAttribute(type);
            if (a == null)
            {
                a = SvgAttributeTable.Create(type);
                SvgAttribute.EnsureList(ref _attributes).Add(a);
            }
            return a;
        }

        internal SvgAttribute GetOrCreateAttribute(SvgAttributeType type) => GetOrSetAttribute(type);

        internal SvgAttribute GetAttributeWithDefault(SvgAttributeType type) => GetOrSetAttribute(type);

        internal SvgAttribute CreateAttribute(SvgAttributeType type) => GetOrSetAttribute(type);

        internal SvgAttribute GetOrAddAttribute(SvgAttributeType type) => GetOrSetAttribute(type);

        internal SvgAttribute SetAttribute(SvgAttributeType type) => GetOrSetAttribute(type);

        /// <summary>Removes the typed attribute of a kind.</summary>
        internal void DetachAttribute(SvgAttributeType type) => _attributes?.RemoveAll(a => a.AttributeType == type);

        internal void ClearAttribute(SvgAttributeType type) => DetachAttribute(type);

        internal void ResetAttribute(SvgAttributeType type) => DetachAttribute(type);

        internal void RemoveAttribute(SvgAttributeType type) => DetachAttribute(type);

        /// <summary>Tells of a change of the element's attributes: copies made before are stale, cached geometry goes.</summary>
        internal virtual void NotifyChanges()
        {
            _typeGeneration++;
        }

        internal void ClearParsedValues() => NotifyChanges();

        internal void OnValueChanged() => NotifyChanges();

        internal void OnChanged() => NotifyChanges();

        internal void Invalidate() => NotifyChanges();

        internal void InvalidateMe() => NotifyChanges();

        internal void InvalidateGraphics() => NotifyChanges();

        internal void NotifyChanged() => NotifyChanges();

        /// <summary>An attribute's value as markup: the typed attribute's, else the custom attribute's (null when unset).</summary>
        internal string GetAttribute(string localName)
        {
            if (_attributes != null)
                foreach (var a in _attributes)
                    if (a.AttributeName == localName)
                        return a.ToString();
            if (CustomAttributes != null)
                foreach (var a in CustomAttributes)
                    if (a.Name == localName && string.IsNullOrEmpty(a.Namespace))
                        return a.Value;
            return null;
        }

        #endregion

        #region reading

        /// <summary>Reads the attributes of the element the reader stands on, by the element's table.</summary>
        internal virtual void ReadAttributes(XmlReader reader, GcSvgDocument document)
        {
            ReadXmlCore(reader, document, GetElementFactory());
        }

        /// <summary>
        /// Reads the attributes of the element the reader stands on: those of the table as typed attributes (when their
        /// text is a valid value), the others as custom attributes.
        /// </summary>
        internal void ReadXmlCore(XmlReader r, GcSvgDocument document, Dictionary<string, Func<SvgAttribute>> table)
        {
            if (!r.MoveToFirstAttribute())
                return;
            do
            {
                if (r.Prefix == "xmlns" || r.LocalName == "xmlns")
                {
                    if (r.Prefix == "xmlns")
                        document?.AddNamespace(r.LocalName, r.Value);
                    continue;
                }
                int order = _readOrder++;
                string key = r.NamespaceURI.Length == 0 ? r.LocalName : r.NamespaceURI == SvgAttribute.XLinkNamespace ? "xlink:" + r.LocalName : null;
                if (key != null && table.TryGetValue(key, out var create))
                {
                    var a = create();
                    if (a.TryParse(r.Value, ref _attributes))
                    {
                        a.Order = order;
                        continue;
                    }
                }
                (CustomAttributes ??= new List<SvgCustomAttribute>()).Add(
                    new SvgCustomAttribute(r.LocalName, r.Value, r.NamespaceURI.Length == 0 ? null : r.NamespaceURI) { Order = order });
            }
            while (r.MoveToNextAttribute());
            r.MoveToElement();
        }

        internal void CreateAttributes(XmlReader r, GcSvgDocument document, Dictionary<string, Func<SvgAttribute>> table) => ReadXmlCore(r, document, table);

        internal void SetAttributesFromXmlSpecific(XmlReader r, GcSvgDocument document, Dictionary<string, Func<SvgAttribute>> table) => ReadXmlCore(r, document, table);

        internal void ParseMe(XmlReader r, GcSvgDocument document, Dictionary<string, Func<SvgAttribute>> table) => ReadXmlCore(r, document, table);

        internal void ReadElement(XmlReader r, GcSvgDocument document, Dictionary<string, Func<SvgAttribute>> table) => ReadXmlCore(r, document, table);

        internal void ReadAttributesCore(XmlReader r, GcSvgDocument document, Dictionary<string, Func<SvgAttribute>> table) => ReadXmlCore(r, document, table);

        internal void ReadAttributes(XmlReader r, GcSvgDocument document, Dictionary<string, Func<SvgAttribute>> table) => ReadXmlCore(r, document, table);

        internal void Read(XmlReader r, GcSvgDocument document)
        {
            ReadAttributes(r, document);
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
                    child.Read(r, document);
                }
                else if (HoldsTextNodes() && (r.NodeType == XmlNodeType.Text || r.NodeType == XmlNodeType.CDATA
                    || r.NodeType == XmlNodeType.SignificantWhitespace || r.NodeType == XmlNodeType.Whitespace))
                {
                    Children.Add(new SvgContentElement { Content = r.Value });
                    r.Read();
                }
                else if (r.NodeType == XmlNodeType.Text || r.NodeType == XmlNodeType.CDATA || r.NodeType == XmlNodeType.SignificantWhitespace)
                {
                    Content += r.Value;
                    r.Read();
                }
                else
                    r.Read();
            }
            r.Read();
        }

        /// <summary>Whether the text read under the element is kept as content elements among its children (text, tspan, textPath, a link in text).</summary>
        private bool HoldsTextNodes()
        {
            for (var e = this; e != null; e = e.Parent)
            {
                if (e is SvgTextContentElement)
                    return true;
                if (!(e is SvgAnchorElement))
                    return false;
            }
            return false;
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
                    case SvgCircleElement.SvgName: return new SvgCircleElement();
                    case SvgEllipseElement.SvgName: return new SvgEllipseElement();
                    case SvgLineElement.SvgName: return new SvgLineElement();
                    case SvgPathElement.SvgName: return new SvgPathElement();
                    case SvgPolygonElement.SvgName: return new SvgPolygonElement();
                    case SvgPolylineElement.SvgName: return new SvgPolylineElement();
                    case SvgGroupElement.SvgName: return new SvgGroupElement();
                    case SvgAnchorElement.SvgName: return new SvgAnchorElement();
                    case SvgDefsElement.SvgName: return new SvgDefsElement();
                    case SvgSwitchElement.SvgName: return new SvgSwitchElement();
                    case SvgUseElement.SvgName: return new SvgUseElement();
                    case SvgSymbolElement.SvgName: return new SvgSymbolElement();
                    case SvgTitleElement.SvgName: return new SvgTitleElement();
                    case SvgMetadataElement.SvgName: return new SvgMetadataElement();
                    case SvgStyleElement.SvgName: return new SvgStyleElement();
                    case SvgLinearGradientElement.SvgName: return new SvgLinearGradientElement();
                    case SvgRadialGradientElement.SvgName: return new SvgRadialGradientElement();
                    case SvgStopElement.SvgName: return new SvgStopElement();
                    case SvgImageElement.SvgName: return new SvgImageElement();
                    case SvgMarkerElement.SvgName: return new SvgMarkerElement();
                    case SvgPatternElement.SvgName: return new SvgPatternElement();
                    case SvgClipPathElement.SvgName: return new SvgClipPathElement();
                    case SvgTextElement.SvgName: return new SvgTextElement();
                    case SvgTSpanElement.SvgName: return new SvgTSpanElement();
                    case SvgTextPathElement.SvgName: return new SvgTextPathElement();
                }
            }
            return new SvgCustomElement(localName, ns);
        }

        #endregion

        #region writing

        /// <summary>Chooses the attributes to write (the element's table); the first of the three names an element overrides.</summary>
        internal virtual void ApplyAttributes() => WriteAttributes();

        internal virtual void WriteAttributes() => ResetAttributes();

        internal virtual void ResetAttributes() => WriteXmlCore(GetElementFactory());

        /// <summary>Writes, of the typed attributes, those the table holds.</summary>
        internal void WriteXmlCore(Dictionary<string, Func<SvgAttribute>> table)
        {
            _writable = _attributes?.Where(a => table.ContainsKey(a.AttributeType == SvgAttributeType.XLinkHref ? "xlink:href" : a.AttributeName)).ToList();
        }

        internal void ClearParsedValues(Dictionary<string, Func<SvgAttribute>> table) => WriteXmlCore(table);

        internal void WriteAttributesCore(Dictionary<string, Func<SvgAttribute>> table) => WriteXmlCore(table);

        internal void ResetAttributes(Dictionary<string, Func<SvgAttribute>> table) => WriteXmlCore(table);

        internal void ResolveLinksMe(Dictionary<string, Func<SvgAttribute>> table) => WriteXmlCore(table);

        internal void PostSetAttributes(Dictionary<string, Func<SvgAttribute>> table) => WriteXmlCore(table);

        /// <summary>Writes the attributes: typed and custom, in the order they were read (those set later after them).</summary>
        internal void WriteAttributes(XmlWriter w)
        {
            ApplyAttributes();
            var items = new List<(int order, Action write)>();
            if (_writable != null)
                foreach (var a in _writable)
                {
                    var attr = a;
                    items.Add((a.Order, () => attr.WriteTo(w, this)));
                }
            if (CustomAttributes != null)
                foreach (var a in CustomAttributes)
                {
                    var attr = a;
                    items.Add((a.Order, () =>
                    {
                        if (string.IsNullOrEmpty(attr.Namespace))
                            w.WriteAttributeString(attr.Name, attr.Value);
                        else
                            w.WriteAttributeString(attr.Name, attr.Namespace, attr.Value);
                    }));
                }
            foreach (var item in items.OrderBy(i => i.order))
                item.write();
        }

        /// <summary>Writes the element's text and child elements.</summary>
        internal void WriteChildElements(XmlWriter w)
        {
            if (Content != null)
                w.WriteString(Content);
            foreach (var child in Children)
                child.WriteTo(w);
        }

        internal virtual void WriteTo(XmlWriter w)
        {
            w.WriteStartElement(ElementName, NamespaceUri);
            WriteAttributes(w);
            WriteChildElements(w);
            w.WriteEndElement();
        }

        /// <summary>Adds the prefixes of the namespaces of the attributes of this element and those under it.</summary>
        internal void CollectNSPrefixesOfUsedAttributes(HashSet<string> prefixes)
        {
            if (_attributes != null && _attributes.Exists(a => a.AttributeType == SvgAttributeType.XLinkHref))
                prefixes.Add("xlink");
            var doc = Document;
            if (CustomAttributes != null)
                foreach (var a in CustomAttributes)
                {
                    if (a.Namespace == SvgAttribute.XLinkNamespace)
                        prefixes.Add("xlink");
                    else if (!string.IsNullOrEmpty(a.Namespace) && doc?.GetPrefixByNamespace(a.Namespace) is string p)
                        prefixes.Add(p);
                }
            foreach (var c in Children)
                c.CollectNSPrefixesOfUsedAttributes(prefixes);
        }

        #endregion

        #region copying

        /// <summary>A deep copy of the element; the first of the three names an element overrides makes it.</summary>
        internal virtual SvgElement CreateCopy() => CloneElement();

        internal virtual SvgElement CloneElement() => Clone();

        internal virtual SvgElement Clone() => CopyTo(new SvgCustomElement(ElementName, NamespaceUri));

        /// <summary>Copies the attributes, text and (copies of the) child elements of this element to target.</summary>
        internal SvgElement CopyTo(SvgElement target)
        {
            if (_attributes != null)
                target._attributes = _attributes.ConvertAll(a => a.Clone());
            if (CustomAttributes != null)
                target.CustomAttributes = CustomAttributes.ConvertAll(a => new SvgCustomAttribute(a.Name, a.Value, a.Namespace) { Order = a.Order });
            target.Content = Content;
            foreach (var c in GetChildElements() ?? Children)
                target.Children.Add(c.CreateCopy());
            return target;
        }

        internal SvgElement CloneTo(SvgElement target) => CopyTo(target);

        internal SvgElement DeepCopy(SvgElement target) => CopyTo(target);

        /// <summary>The same copy (an element with no children, as an image, has nothing deeper to copy).</summary>
        internal SvgElement ShallowCloneAttributes(SvgElement target) => CopyTo(target);

        internal SvgElement CloneInto(SvgElement target) => CopyTo(target);

        internal SvgElement CloneCore(SvgElement target) => CopyTo(target);

        internal SvgElement TransferData(SvgElement target) => CopyTo(target);

        #endregion

        #region tree

        /// <summary>The elements drawn as this one's children (a use element's copy of what it refers to).</summary>
        internal virtual SvgElementCollection GetChildElements() => Children;

        internal SvgElementCollection GetChildren() => GetChildElements();

        /// <summary>Brings the copies of referred elements (use elements) up to date, down the tree.</summary>
        internal virtual void ResolveReference()
        {
            foreach (var c in Children)
                c.ResolveReference();
        }

        /// <summary>The element and all under it, in document order.</summary>
        internal IEnumerable<SvgElement> Descendants()
        {
            yield return this;
            foreach (var c in Children)
                foreach (var d in c.Descendants())
                    yield return d;
        }

        #endregion
    }

    /// <summary>The xml:space values.</summary>
    public enum SvgXmlSpace
    {
        Default,
        Preserve,
    }

    /// <summary>A piece of text among the children of a text element (a text node of the markup).</summary>
    public sealed class SvgContentElement : SvgElement
    {
        public override string ElementName => "#text";

        internal override SvgElement CloneElement() => new SvgContentElement { Content = Content };

        internal override void WriteTo(XmlWriter w)
        {
            if (!string.IsNullOrEmpty(Content))
                w.WriteString(Content);
        }
    }
}
