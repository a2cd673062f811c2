using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace GrapeCity.Documents.Svg
{
    /// <summary>The attributes that elements hold as typed values (the others stay as custom attributes).</summary>
    public enum SvgAttributeType
    {
        X, Y, Width, Height, MinWidth, MaxWidth, MinHeight, MaxHeight,
        X1, Y1, X2, Y2, CenterX, CenterY, Radius, RadiusX, RadiusY, FocalX, FocalY, FocalRadius,
        PathData, Points, ViewBox, PreserveAspectRatio, Overflow, Href, XLinkHref,
        Fill, Stroke,
        GradientUnits, GradientTransform, SpreadMethod, Offset, StopColor, StopOpacity,
        PatternUnits, PatternContentUnits, PatternTransform,
        MarkerUnits, MarkerWidth, MarkerHeight, RefX, RefY, OrientAngle,
        TextX, TextY, TextDX, TextDY, TextRotate, TextLength, LengthAdjust, UnicodeBidi,
        TextPathMethod, TextPathSpacing, TextPathSide, TextPathStartOffset, TextPathPath,
    }

    /// <summary>The overflow property: whether content outside a viewport is clipped.</summary>
    public enum SvgOverflow
    {
        Visible,
        Hidden,
        Scroll,
        Auto,
    }

    /// <summary>The image-rendering property: how images are resampled.</summary>
    public enum SvgImageRendering
    {
        Auto,
        OptimizeSpeed,
        OptimizeQuality,
        CrispEdges,
        Pixelated,
    }

    /// <summary>Where a value is given: in a presentation attribute, or in a property of a style (CSS rules apply).</summary>
    internal enum SvgContext
    {
        Attribute,
        Property,
    }

    /// <summary>How an href names what it refers to.</summary>
    public enum SvgReferenceType
    {
        /// <summary>An empty reference.</summary>
        None,
        /// <summary>An element of the same document: "#id".</summary>
        ID,
        /// <summary>Any other URL (another file).</summary>
        Url,
        /// <summary>A data URL of a bitmap image (PNG, JPEG, ...).</summary>
        Bitmap,
        /// <summary>A data URL of an SVG image.</summary>
        Svg,
    }

    /// <summary>
    /// An href value: "#id" names an element of the document; a data URL of an image holds a bitmap or an SVG document
    /// (decoded when first asked for; one that does not decode counts as a plain URL); anything else is a URL.
    /// </summary>
    public class SvgReference
    {
        private SvgReferenceType? _type;
        private GrapeCity.Documents.Imaging.GcBitmap _bitmap;
        private GcSvgDocument _svg;
        private string _text;

        /// <summary>A reference to the element of the document with the given id.</summary>
        public SvgReference(string id)
        {
            ID = (id ?? string.Empty).TrimStart('#');
            _type = ID.Length == 0 ? SvgReferenceType.None : SvgReferenceType.ID;
            _text = ID.Length == 0 ? string.Empty : "#" + ID;
        }

        /// <summary>
        /// A reference to a bitmap, written as a data URL of its PNG. When ownsBitmap is true the reference owns it:
        /// the document it stands in disposes it.
        /// </summary>
        public SvgReference(GrapeCity.Documents.Imaging.GcBitmap bitmap, bool ownsBitmap)
        {
            _bitmap = bitmap ?? throw new ArgumentNullException(nameof(bitmap));
            _type = SvgReferenceType.Bitmap;
            OwnsBitmap = ownsBitmap;
        }

        private SvgReference()
        {
        }

        /// <summary>The reference of href markup: "#id" names an element, anything else is a URL.</summary>
        internal static SvgReference Parse(string text)
        {
            var r = new SvgReference { _text = text ?? string.Empty };
            var t = r._text.Trim();
            if (t.Length == 0)
                r._type = SvgReferenceType.None;
            else if (t[0] == '#')
            {
                r._type = SvgReferenceType.ID;
                r.ID = t.Substring(1);
            }
            else
            {
                r.Url = t;
                if (!t.StartsWith("data:image/", StringComparison.OrdinalIgnoreCase))
                    r._type = SvgReferenceType.Url;
            }
            return r;
        }

        /// <summary>Whether the document the reference stands in disposes its bitmap.</summary>
        public bool OwnsBitmap { get; }

        public SvgReferenceType ReferenceType
        {
            get
            {
                if (!_type.HasValue)
                    _type = Decode();
                return _type.Value;
            }
        }

        /// <summary>The bitmap of a data URL of a bitmap image (null for other references).</summary>
        public GrapeCity.Documents.Imaging.GcBitmap Bitmap => ReferenceType == SvgReferenceType.Bitmap ? _bitmap : null;

        /// <summary>The document of a data URL of an SVG image (null for other references).</summary>
        public GcSvgDocument Svg => ReferenceType == SvgReferenceType.Svg ? _svg : null;

        private SvgReferenceType Decode()
        {
            int comma = Url.IndexOf(',');
            if (comma < 0)
                return SvgReferenceType.Url;
            var header = Url.Substring(5, comma - 5);
            var body = Url.Substring(comma + 1);
            try
            {
                byte[] data = header.EndsWith(";base64", StringComparison.OrdinalIgnoreCase)
                    ? Convert.FromBase64String(body)
                    : System.Text.Encoding.UTF8.GetBytes(Uri.UnescapeDataString(body));
                if (header.StartsWith("image/svg+xml", StringComparison.OrdinalIgnoreCase))
                {
                    _svg = GcSvgDocument.FromStream(new System.IO.MemoryStream(data));
                    return SvgReferenceType.Svg;
                }
                _bitmap = new GrapeCity.Documents.Imaging.GcBitmap(data);
                return SvgReferenceType.Bitmap;
            }
            catch (Exception)
            {
                return SvgReferenceType.Url;
            }
        }

        /// <summary>The element id of an ID reference.</summary>
        public string ID { get; private set; }

        /// <summary>The URL of a URL reference.</summary>
        public string Url { get; private set; }

        /// <summary>The reference as written (a bitmap of no markup as a data URL of its PNG).</summary>
        public string Text
        {
            get
            {
                if (_text == null && _bitmap != null)
                    using (var ms = new System.IO.MemoryStream())
                    {
                        _bitmap.SaveAsPng(ms);
                        _text = "data:image/png;base64," + Convert.ToBase64String(ms.ToArray());
                    }
                return _text;
            }
        }

        public override string ToString() => Text;
    }

    /// <summary>Errors of the SVG object model.</summary>
    public class SvgException : Exception
    {
        public SvgException(string message)
            : base(message)
        {
        }

        internal static SvgException InvalidOperation(SvgElement element) =>
            new SvgException($"The '{element.ElementName}' element is reached again while it is being drawn (a reference cycle).");

        internal static SvgException CyclicReference(SvgElement element) =>
            new SvgException($"The '{element.ElementName}' element refers to itself through its references.");

        internal static SvgException ReferenceIDOnly(SvgReferenceType type, string elementName) =>
            new SvgException($"{elementName} takes only references to elements of the document (#id), not {type}.");

        internal static SvgException UnsupportedReferenceType(SvgReferenceType type, string elementName) =>
            new SvgException($"{elementName} does not take references of type {type}.");

        internal static SvgException InvalidValue(object value, string attributeName) =>
            new SvgException($"'{value}' is no valid value of the {attributeName} attribute.");
    }

    /// <summary>
    /// The attribute an element holds as a typed value: parsed from markup, set through the element's properties,
    /// written back as the text it was read with while its value is unchanged.
    /// </summary>
    public abstract class SvgAttribute
    {
        internal const string XLinkNamespace = "http://www.w3.org/1999/xlink";

        protected SvgAttribute(SvgAttributeType attributeType)
        {
            AttributeType = attributeType;
        }

        public SvgAttributeType AttributeType { get; }

        /// <summary>The attribute's name in markup.</summary>
        public string AttributeName => SvgAttributeTable.GetName(AttributeType);

        /// <summary>The markup this attribute was read from, while its value is unchanged.</summary>
        internal string Text { get; set; }

        /// <summary>Where the attribute stood among the element's attributes when read (written in that order).</summary>
        internal int Order { get; set; } = int.MaxValue;

        /// <summary>Takes the value of markup; false when the text is no valid value. An attribute of no parsing of its own keeps the text.</summary>
        internal virtual bool ParseValue(string text)
        {
            Text = text;
            return true;
        }

        /// <summary>The value as markup.</summary>
        internal virtual string FormatValue() => Text ?? string.Empty;

        /// <summary>The name the attribute was read under when a table gives it another besides its own.</summary>
        internal string ReadName { get; set; }

        /// <summary>A copy of the attribute, its value included.</summary>
        internal virtual SvgAttribute Clone() => (SvgAttribute)MemberwiseClone();

        /// <summary>Parses text into this attribute and adds it to attributes; false (and nothing added) when it is no valid value.</summary>
        internal virtual bool TryParse(string text, ref List<SvgAttribute> attributes)
        {
            if (!ParseValue(text))
                return false;
            Text = text;
            EnsureList(ref attributes).Add(this);
            return true;
        }

        internal static List<SvgAttribute> EnsureList(ref List<SvgAttribute> attributes) => attributes ??= new List<SvgAttribute>();

        internal virtual void WriteTo(XmlWriter writer, SvgElement element)
        {
            var text = Text ?? FormatValue();
            if (AttributeType == SvgAttributeType.XLinkHref)
                writer.WriteAttributeString("xlink", "href", XLinkNamespace, text);
            else
                writer.WriteAttributeString(ReadName ?? AttributeName, text);
        }

        /// <summary>Called when the value is set: the markup read before no longer holds.</summary>
        protected void OnValueSet() => Text = null;

        internal static string Format(float v) => v.ToString("0.####", CultureInfo.InvariantCulture);

        public override string ToString() => Text ?? FormatValue();
    }

    /// <summary>An attribute of one typed value: setting it drops the markup read before.</summary>
    public abstract class SvgAttribute<T> : SvgAttribute
    {
        private protected T _value;

        protected SvgAttribute(SvgAttributeType attributeType)
            : base(attributeType)
        {
        }

        public T Value
        {
            get => _value;
            set { _value = value; OnValueSet(); }
        }
    }

    /// <summary>An attribute of a list of values: a copy has its own list.</summary>
    public abstract class SvgListAttribute<TItem> : SvgAttribute<List<TItem>>
    {
        protected SvgListAttribute(SvgAttributeType attributeType)
            : base(attributeType)
        {
            _value = new List<TItem>();
        }

        /// <summary>The same list as <see cref="SvgAttribute{T}.Value"/> (the text files call it Values).</summary>
        public List<TItem> Values
        {
            get => Value;
            set => Value = value;
        }

        internal override SvgAttribute Clone()
        {
            var a = (SvgListAttribute<TItem>)base.Clone();
            a._value = new List<TItem>(_value);
            return a;
        }
    }

    /// <summary>The names and kinds of the typed attributes.</summary>
    internal static class SvgAttributeTable
    {
        private static readonly Dictionary<SvgAttributeType, (string name, Func<SvgAttributeType, SvgAttribute> create)> Table =
            new Dictionary<SvgAttributeType, (string, Func<SvgAttributeType, SvgAttribute>)>
            {
                [SvgAttributeType.X] = ("x", t => new LengthAttribute(t)),
                [SvgAttributeType.Y] = ("y", t => new LengthAttribute(t)),
                [SvgAttributeType.Width] = ("width", t => new LengthAttribute(t)),
                [SvgAttributeType.Height] = ("height", t => new LengthAttribute(t)),
                [SvgAttributeType.MinWidth] = ("min-width", t => new LengthAttribute(t)),
                [SvgAttributeType.MaxWidth] = ("max-width", t => new LengthAttribute(t)),
                [SvgAttributeType.MinHeight] = ("min-height", t => new LengthAttribute(t)),
                [SvgAttributeType.MaxHeight] = ("max-height", t => new LengthAttribute(t)),
                [SvgAttributeType.X1] = ("x1", t => new LengthAttribute(t)),
                [SvgAttributeType.Y1] = ("y1", t => new LengthAttribute(t)),
                [SvgAttributeType.X2] = ("x2", t => new LengthAttribute(t)),
                [SvgAttributeType.Y2] = ("y2", t => new LengthAttribute(t)),
                [SvgAttributeType.CenterX] = ("cx", t => new LengthAttribute(t)),
                [SvgAttributeType.CenterY] = ("cy", t => new LengthAttribute(t)),
                [SvgAttributeType.Radius] = ("r", t => new LengthAttribute(t)),
                [SvgAttributeType.RadiusX] = ("rx", t => new LengthAttribute(t)),
                [SvgAttributeType.RadiusY] = ("ry", t => new LengthAttribute(t)),
                [SvgAttributeType.FocalX] = ("fx", t => new LengthAttribute(t)),
                [SvgAttributeType.FocalY] = ("fy", t => new LengthAttribute(t)),
                [SvgAttributeType.FocalRadius] = ("fr", t => new LengthAttribute(t)),
                [SvgAttributeType.PathData] = ("d", t => new PathAttribute(t)),
                [SvgAttributeType.Points] = ("points", t => new SvgPointsAttribute(t)),
                [SvgAttributeType.ViewBox] = ("viewBox", t => new ViewBoxAttribute(t)),
                [SvgAttributeType.PreserveAspectRatio] = ("preserveAspectRatio", t => new PreserveAspectRatioAttribute(t)),
                [SvgAttributeType.Overflow] = ("overflow", t => new EnumAttribute<SvgOverflow>(t)),
                [SvgAttributeType.Href] = ("href", t => new ReferenceAttribute(t)),
                [SvgAttributeType.XLinkHref] = ("xlink:href", t => new ReferenceAttribute(t)),
                [SvgAttributeType.Fill] = ("fill", t => new PaintAttribute(t)),
                [SvgAttributeType.Stroke] = ("stroke", t => new PaintAttribute(t)),
                [SvgAttributeType.GradientUnits] = ("gradientUnits", t => new EnumAttribute<SvgUnitType>(t)),
                [SvgAttributeType.GradientTransform] = ("gradientTransform", t => new TransformListAttribute(t)),
                [SvgAttributeType.SpreadMethod] = ("spreadMethod", t => new EnumAttribute<SvgSpreadMethod>(t)),
                [SvgAttributeType.Offset] = ("offset", t => new NumberAttribute(t, true)),
                [SvgAttributeType.StopColor] = ("stop-color", t => new ColorAttribute(t)),
                [SvgAttributeType.StopOpacity] = ("stop-opacity", t => new OpacityAttribute(t)),
                [SvgAttributeType.PatternUnits] = ("patternUnits", t => new EnumAttribute<SvgUnitType>(t)),
                [SvgAttributeType.PatternContentUnits] = ("patternContentUnits", t => new EnumAttribute<SvgUnitType>(t)),
                [SvgAttributeType.PatternTransform] = ("patternTransform", t => new TransformListAttribute(t)),
                [SvgAttributeType.MarkerUnits] = ("markerUnits", t => new EnumAttribute<SvgMarkerUnits>(t)),
                [SvgAttributeType.MarkerWidth] = ("markerWidth", t => new LengthAttribute(t)),
                [SvgAttributeType.MarkerHeight] = ("markerHeight", t => new LengthAttribute(t)),
                [SvgAttributeType.RefX] = ("refX", t => new LengthAttribute(t)),
                [SvgAttributeType.RefY] = ("refY", t => new LengthAttribute(t)),
                [SvgAttributeType.OrientAngle] = ("orient", t => new GrapeCity.Documents.Buffers.SvgAngleAttribute(t, SvgContext.Attribute)),
                [SvgAttributeType.TextX] = ("x", t => new LengthListAttribute(t)),
                [SvgAttributeType.TextY] = ("y", t => new LengthListAttribute(t)),
                [SvgAttributeType.TextDX] = ("dx", t => new LengthListAttribute(t)),
                [SvgAttributeType.TextDY] = ("dy", t => new LengthListAttribute(t)),
                [SvgAttributeType.TextRotate] = ("rotate", t => new NumberListAttribute(t)),
                [SvgAttributeType.TextLength] = ("textLength", t => new LengthAttribute(t)),
                [SvgAttributeType.LengthAdjust] = ("lengthAdjust", t => new EnumAttribute<SvgLengthAdjust>(t)),
                [SvgAttributeType.UnicodeBidi] = ("unicode-bidi", t => new EnumAttribute<SvgUnicodeBidi>(t)),
                [SvgAttributeType.TextPathMethod] = ("method", t => new EnumAttribute<SvgTextPathMethod>(t)),
                [SvgAttributeType.TextPathSpacing] = ("spacing", t => new EnumAttribute<SvgTextPathSpacing>(t)),
                [SvgAttributeType.TextPathSide] = ("side", t => new EnumAttribute<SvgTextPathSide>(t)),
                [SvgAttributeType.TextPathStartOffset] = ("startOffset", t => new LengthAttribute(t)),
                [SvgAttributeType.TextPathPath] = ("path", t => new PathAttribute(t)),
            };

        internal static string GetName(SvgAttributeType type) => Table[type].name;

        internal static SvgAttribute Create(SvgAttributeType type) => Table[type].create(type);
    }

    /// <summary>A length (x, width, r, ...).</summary>
    public class LengthAttribute : SvgAttribute<SvgLength>
    {
        public LengthAttribute(SvgAttributeType type)
            : base(type)
        {
        }

        /// <summary>The same as <see cref="Value"/> (the element files use all three names).</summary>
        public SvgLength Length { get => Value; set => Value = value; }

        /// <summary>The same as <see cref="Value"/>.</summary>
        public SvgLength CoordinateValue { get => Value; set => Value = value; }

        internal override bool ParseValue(string text)
        {
            if (text != null && text.Trim() == "auto")
            {
                _value = SvgLength.Auto;
                return true;
            }
            return SvgLength.TryParse(text, out _value);
        }

        internal override string FormatValue() => _value.Units == SvgLengthUnits.Auto ? "auto" : _value.ToString();
    }

    /// <summary>A keyword of an enumeration (gradientUnits, spreadMethod, overflow, ...).</summary>
    public class EnumAttribute<T> : SvgAttribute<T> where T : struct, Enum
    {
        public EnumAttribute(SvgAttributeType type)
            : base(type)
        {
        }

        internal override bool ParseValue(string text)
        {
            var t = text?.Trim().Replace("-", string.Empty);
            return !string.IsNullOrEmpty(t) && char.IsLetter(t[0]) && Enum.TryParse(t, true, out _value);
        }

        /// <summary>The keyword: the name with a small first letter; words of the CSS properties joined by hyphens.</summary>
        internal override string FormatValue()
        {
            var name = _value.ToString();
            if (AttributeName.Contains('-') || AttributeType == SvgAttributeType.Overflow)
                return string.Concat(name.Select((c, i) => char.IsUpper(c) ? (i > 0 ? "-" : string.Empty) + char.ToLowerInvariant(c) : c.ToString()));
            return char.ToLowerInvariant(name[0]) + name.Substring(1);
        }
    }

    /// <summary>An href.</summary>
    public class ReferenceAttribute : SvgAttribute<SvgReference>
    {
        public ReferenceAttribute(SvgAttributeType type)
            : base(type)
        {
        }

        internal override bool ParseValue(string text)
        {
            _value = SvgReference.Parse(text);
            return true;
        }

        internal override string FormatValue() => _value?.Text ?? string.Empty;
    }

    /// <summary>A preserveAspectRatio value.</summary>
    public class PreserveAspectRatioAttribute : SvgAttribute<SvgPreserveAspectRatio>
    {
        public PreserveAspectRatioAttribute(SvgAttributeType type)
            : base(type)
        {
            _value = SvgPreserveAspectRatio.Default;
        }

        internal override bool ParseValue(string text)
        {
            try
            {
                _value = SvgPreserveAspectRatio.Parse(text);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        internal override string FormatValue() => _value.ToString();
    }

    /// <summary>A viewBox value.</summary>
    public class ViewBoxAttribute : SvgAttribute<SvgViewBox>
    {
        public ViewBoxAttribute(SvgAttributeType type)
            : base(type)
        {
        }

        internal override bool ParseValue(string text)
        {
            if (SvgNumberReader.ReadNumbers(text ?? string.Empty).Count != 4)
                return false;
            _value = SvgViewBox.Parse(text);
            return true;
        }

        internal override string FormatValue() => _value.ToString();
    }

    /// <summary>Path data (d).</summary>
    public class PathAttribute : SvgAttribute<SvgPathData>
    {
        public PathAttribute(SvgAttributeType type)
            : base(type)
        {
        }

        internal override bool ParseValue(string text)
        {
            try
            {
                _value = SvgPathData.Parse(text);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        internal override string FormatValue() => _value?.ToString() ?? string.Empty;
    }

    /// <summary>The points of a polyline or polygon.</summary>
    public class SvgPointsAttribute : SvgListAttribute<SvgPoint>
    {
        public SvgPointsAttribute(SvgAttributeType type)
            : base(type)
        {
        }

        internal override bool ParseValue(string text)
        {
            _value = SvgPoint.ParseList(text ?? string.Empty);
            return true;
        }

        internal override string FormatValue() => string.Join(" ", _value.Select(p => p.X + "," + p.Y));
    }

    /// <summary>A transform list (gradientTransform, patternTransform).</summary>
    public class TransformListAttribute : SvgListAttribute<SvgTransform>
    {
        public TransformListAttribute(SvgAttributeType type)
            : base(type)
        {
        }

        internal override bool ParseValue(string text)
        {
            try
            {
                _value = SvgTransform.ParseList(text ?? string.Empty);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        internal override string FormatValue() => string.Join(" ", _value);
    }

    /// <summary>A colour (stop-color).</summary>
    public class ColorAttribute : SvgAttribute
    {
        private SvgColor _value = SvgColor.Black;

        public ColorAttribute(SvgAttributeType type)
            : base(type)
        {
        }

        public SvgColor ColorValue
        {
            get => _value;
            set { _value = value; OnValueSet(); }
        }

        internal override bool ParseValue(string text) => SvgColor.TryParse(text, out _value);

        internal override string FormatValue() => _value.ToString();
    }

    /// <summary>A fill or stroke paint.</summary>
    public class PaintAttribute : SvgAttribute<SvgPaint>
    {
        public PaintAttribute(SvgAttributeType type)
            : base(type)
        {
        }

        /// <summary>none, a colour, or a paint server (url(#id), with a fallback after it); other values stay as they are written.</summary>
        internal override bool ParseValue(string text)
        {
            _value = SvgPaint.TryParse(text);
            return _value != null;
        }

        internal override string FormatValue() => _value?.ToString() ?? "none";
    }

    /// <summary>A number; an offset may also be written as a percentage.</summary>
    public class NumberAttribute : SvgAttribute
    {
        private readonly bool _percentAllowed;
        private float _value;

        public NumberAttribute(SvgAttributeType type, bool percentAllowed = false)
            : base(type)
        {
            _percentAllowed = percentAllowed;
        }

        public float FloatValue
        {
            get => _value;
            set { _value = value; OnValueSet(); }
        }

        internal override bool ParseValue(string text)
        {
            var t = text?.Trim() ?? string.Empty;
            bool percent = _percentAllowed && t.EndsWith("%", StringComparison.Ordinal);
            if (!float.TryParse(percent ? t.Substring(0, t.Length - 1) : t, NumberStyles.Float, CultureInfo.InvariantCulture, out _value))
                return false;
            if (percent)
                _value /= 100f;
            return true;
        }

        internal override string FormatValue() => Format(_value);
    }

    /// <summary>An opacity: a number clamped to 0..1.</summary>
    public class OpacityAttribute : NumberAttribute
    {
        public OpacityAttribute(SvgAttributeType type)
            : base(type, true)
        {
        }

        internal override bool ParseValue(string text)
        {
            if (!base.ParseValue(text))
                return false;
            FloatValue = Math.Clamp(FloatValue, 0f, 1f);
            return true;
        }
    }

    /// <summary>A list of lengths (the x, y, dx, dy of text).</summary>
    public class LengthListAttribute : SvgListAttribute<SvgLength>
    {
        public LengthListAttribute(SvgAttributeType type)
            : base(type)
        {
        }

        internal override bool ParseValue(string text)
        {
            var list = new List<SvgLength>();
            foreach (var part in (text ?? string.Empty).Split(new[] { ' ', ',', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!SvgLength.TryParse(part, out var l))
                    return false;
                list.Add(l);
            }
            _value = list;
            return true;
        }

        internal override string FormatValue() => string.Join(" ", _value);
    }

    /// <summary>A list of numbers (the rotate of text).</summary>
    public class NumberListAttribute : SvgListAttribute<float>
    {
        public NumberListAttribute(SvgAttributeType type)
            : base(type)
        {
        }

        internal override bool ParseValue(string text)
        {
            _value = SvgNumberReader.ReadNumbers(text ?? string.Empty);
            return true;
        }

        internal override string FormatValue() => string.Join(" ", _value.Select(Format));
    }
}
