using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using DocumentFormat.OpenXml;
using GrapeCity.Documents.Word.OpenXmlSchema;
using A = DocumentFormat.OpenXml.Drawing;
using WP = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// A drawing object: a shape, a picture or a group of shapes, inline or anchored.
    /// </summary>
    public partial class Shape : ShapeBase
    {
        internal static readonly ContentFactory<Shape> Factory =
            new ContentFactory<Shape>(e => e is W.Drawing, (d, e) => Create(d, e));

        internal Shape(DocumentBase document, OpenXmlElement element)
            : base(document, element)
        {
        }

        internal static Shape Create(DocumentBase document, OpenXmlElement drawing)
        {
            var graphic = GraphicObject(drawing);
            switch (graphic?.LocalName)
            {
                case "pic":
                    return new Picture(document, drawing);
                case "wgp":
                    return new GroupShape(document, drawing);
                case "wpc":
                    return new CanvasShape(document, drawing);
                default:
                    return new Shape(document, drawing);
            }
        }

        /// <summary>
        /// The object inside the drawing's graphic data: wps:wsp, pic:pic, wpg:wgp, a chart...
        /// </summary>
        internal static OpenXmlElement GraphicObject(OpenXmlElement drawing) =>
            drawing.Descendants<A.GraphicData>().FirstOrDefault()?.ChildElements.FirstOrDefault();

        internal OpenXmlElement ShapeElement => GraphicObject(Element);

        public override ContentKind Kind => ContentKind.Shape;

        /// <summary>
        /// Gets the fill of the shape.
        /// </summary>
        public FillFormat Fill => new FillFormat(this);

        /// <summary>
        /// Gets the geometry of the shape; a shape with no geometry of its own is a rectangle.
        /// </summary>
        public GeometryType GeometryType
        {
            get
            {
                var spPr = ShapeElement?.ChildElements.FirstOrDefault(c => c.LocalName == "spPr");
                if (spPr?.GetFirstChild<A.CustomGeometry>() != null)
                    return GeometryType.Custom;
                var preset = spPr?.GetFirstChild<A.PresetGeometry>()?.Preset;
                if (preset == null || !preset.HasValue)
                    return GeometryType.Rectangle;
                return Enum.TryParse<GeometryType>(PresetName(preset.InnerText), out var type) ? type : GeometryType.Rectangle;
            }
        }

        /// <summary>
        /// The member names of the presets by the names the format writes (rtTriangle -> RightTriangle...).
        /// </summary>
        private static readonly Lazy<System.Collections.Generic.Dictionary<string, string>> s_presetNames =
            new Lazy<System.Collections.Generic.Dictionary<string, string>>(() =>
                typeof(A.ShapeTypeValues).GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                    .Where(p => p.PropertyType == typeof(A.ShapeTypeValues))
                    .ToDictionary(p => ((IEnumValue)p.GetValue(null)).Value, p => p.Name));

        private static string PresetName(string preset) =>
            preset != null && s_presetNames.Value.TryGetValue(preset, out var name) ? name : null;

        /// <summary>
        /// Gets or sets the name of the shape.
        /// </summary>
        public string Name
        {
            get => Properties()?.Name?.Value;
            set
            {
                var p = Properties();
                if (p != null)
                {
                    p.Name = value;
                    Document.Touch();
                }
            }
        }

        /// <summary>
        /// Gets or sets the alternative text of the shape.
        /// </summary>
        public string AlternativeText
        {
            get => Properties()?.Description?.Value;
            set
            {
                var p = Properties();
                if (p != null)
                {
                    p.Description = value;
                    Document.Touch();
                }
            }
        }

        /// <summary>
        /// Gets the text inside the shape (a text box), or null when it holds none.
        /// </summary>
        public TextFrame TextFrame
        {
            get
            {
                var content = Element.Descendants<W.TextBoxContent>().FirstOrDefault();
                var bodyPr = ShapeElement?.ChildElements.FirstOrDefault(c => c.LocalName == "bodyPr");
                return content == null ? null : new TextFrame(Document, content, bodyPr);
            }
        }

        /// <summary>
        /// Gets whether the shape is hidden.
        /// </summary>
        public bool Hidden => Properties()?.Hidden?.Value == true;

        /// <summary>
        /// Gets whether the shape stands in the line of text (else it is anchored and floats).
        /// </summary>
        public bool IsInline => Element.GetFirstChild<WP.Inline>() != null;

        /// <summary>Gets the width of the shape in points.</summary>
        public float Width => (Extent()?.Cx?.Value ?? 0L) / Drawings.EmuPerPoint;

        /// <summary>Gets the height of the shape in points.</summary>
        public float Height => (Extent()?.Cy?.Value ?? 0L) / Drawings.EmuPerPoint;

        private WP.Extent Extent() => Element.GetFirstChild<WP.Inline>()?.Extent ?? Element.GetFirstChild<WP.Anchor>()?.Extent;

        private WP.DocProperties Properties() =>
            Element.GetFirstChild<WP.Inline>()?.DocProperties ?? Element.GetFirstChild<WP.Anchor>()?.GetFirstChild<WP.DocProperties>();

        /// <summary>
        /// Removes the drawing; a run left empty goes with it.
        /// </summary>
        public override void Delete()
        {
            var run = Element.Parent as W.Run;
            base.Delete();
            if (run != null && !run.ChildElements.Any(c => !(c is W.RunProperties)))
                run.Remove();
        }
    }

    /// <summary>
    /// A picture.
    /// </summary>
    public class Picture : Shape
    {
        internal static readonly ContentFactory<Picture> PictureFactory =
            new ContentFactory<Picture>(e => e is W.Drawing && GraphicObject(e)?.LocalName == "pic", (d, e) => new Picture(d, e));

        internal Picture(DocumentBase document, OpenXmlElement element)
            : base(document, element)
        {
        }

        public override ContentKind Kind => ContentKind.Picture;

        /// <summary>
        /// Gets the image the picture shows.
        /// </summary>
        public ImageData ImageData => Fill.ImageFill;
    }

    /// <summary>
    /// A group of shapes.
    /// </summary>
    public class GroupShape : Shape
    {
        internal GroupShape(DocumentBase document, OpenXmlElement element)
            : base(document, element)
        {
        }

        public override ContentKind Kind => ContentKind.GroupShape;
    }

    /// <summary>
    /// The fill of a shape or picture.
    /// </summary>
    public partial class FillFormat
    {
        private readonly Shape _shape;
        private readonly DocumentBase _document;
        private readonly Func<OpenXmlElement> _container;

        internal FillFormat(Shape shape)
        {
            _shape = shape;
            _document = shape.Document;
        }

        /// <summary>
        /// The fill of another element than a shape (a line, an effect, text): the first fill
        /// element among its children.
        /// </summary>
        internal FillFormat(DocumentBase document, Func<OpenXmlElement> container)
        {
            _document = document;
            _container = container;
        }

        /// <summary>
        /// The fill element of the shape: a picture's own blipFill, or the fill in the shape properties.
        /// </summary>
        private OpenXmlElement FillElement()
        {
            if (_shape == null)
                return _container()?.ChildElements.FirstOrDefault(c => TypeOf(c.LocalName) != FillType.Inherit);
            var shape = _shape.ShapeElement;
            if (shape == null)
                return null;
            var direct = shape.ChildElements.FirstOrDefault(c => c.LocalName == "blipFill");
            if (direct != null)
                return direct;
            var spPr = shape.ChildElements.FirstOrDefault(c => c.LocalName == "spPr" || c.LocalName == "grpSpPr");
            return spPr?.ChildElements.FirstOrDefault(c => TypeOf(c.LocalName) != FillType.Inherit);
        }

        private static FillType TypeOf(string localName)
        {
            switch (localName)
            {
                case "noFill": return FillType.NoFill;
                case "solidFill": return FillType.Solid;
                case "gradFill": return FillType.Gradient;
                case "pattFill": return FillType.Pattern;
                case "blipFill": return FillType.Image;
                case "grpFill": return FillType.Group;
                default: return FillType.Inherit;
            }
        }

        /// <summary>
        /// Gets the type of the fill.
        /// </summary>
        public FillType Type => TypeOf(FillElement()?.LocalName);

        /// <summary>
        /// Gets the color of a solid fill, or null when the shape is filled otherwise.
        /// </summary>
        public SolidColor SolidFill
        {
            get
            {
                var fill = FillElement();
                return fill == null || fill.LocalName != "solidFill" ? null : SolidColor.Read(_document, fill);
            }
        }

        /// <summary>
        /// Gets the image of an image fill, or null when the shape is filled otherwise. An image
        /// stored in the document is an <see cref="EmbeddedImageData"/>.
        /// </summary>
        public ImageData ImageFill
        {
            get
            {
                var fill = FillElement();
                if (fill == null || fill.LocalName != "blipFill")
                    return null;
                var blip = fill.GetFirstChild<A.Blip>();
                if (blip == null)
                    return null;
                if (blip.Link?.Value != null && blip.Embed?.Value == null)
                    return new LinkedImageData(_document, blip);
                return new EmbeddedImageData(_document, blip);
            }
        }
    }

    /// <summary>
    /// The image of a picture or of an image fill.
    /// </summary>
    public abstract partial class ImageData
    {
        private readonly DocumentBase _document;
        private readonly A.Blip _blip;

        internal ImageData(DocumentBase document, A.Blip blip)
        {
            _document = document;
            _blip = blip;
        }

        internal DocumentBase Document => _document;

        internal A.Blip Blip => _blip;

        /// <summary>
        /// Gets the content type of the image, or null when it cannot be read.
        /// </summary>
        public abstract string ContentType { get; }

        /// <summary>
        /// Gets the bytes of the image, or null when the document does not hold them.
        /// </summary>
        public abstract byte[] ImageBytes { get; }

        /// <summary>
        /// Gets whether a linked image may be fetched from its address: only from a web server (http or https)
        /// whose every address is public, never from a file share or a host of the machine's own networks.
        /// </summary>
        internal static bool IsPublicWebAddress(Uri uri)
        {
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                return false;
            IPAddress[] addresses;
            try { addresses = Dns.GetHostAddresses(uri.DnsSafeHost); }
            catch (SocketException) { return false; }
            return addresses.Length > 0 && addresses.All(address =>
            {
                var a = address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address;
                var b = a.GetAddressBytes();
                if (IPAddress.IsLoopback(a) || a.IsIPv6LinkLocal || a.IsIPv6SiteLocal || a.IsIPv6UniqueLocal || a.Equals(IPAddress.IPv6Any))
                    return false;
                return b.Length != 4 || !(b[0] == 0 || b[0] == 10 || b[0] == 127 || b[0] == 169 && b[1] == 254
                    || b[0] == 172 && (b[1] & 0xF0) == 16 || b[0] == 192 && b[1] == 168 || b[0] == 100 && (b[1] & 0xC0) == 64);
            });
        }
    }

    /// <summary>
    /// An image stored in the document's package.
    /// </summary>
    public class EmbeddedImageData : ImageData
    {
        internal EmbeddedImageData(DocumentBase document, A.Blip blip)
            : base(document, blip)
        {
        }

        private DocumentFormat.OpenXml.Packaging.OpenXmlPart Part() => Document.Package.GetRelatedPart(Blip, Blip.Embed?.Value);

        /// <summary>
        /// Gets the content type of the image.
        /// </summary>
        public override string ContentType => Part()?.ContentType;

        /// <summary>
        /// Gets the bytes of the image, or null when the package lacks them.
        /// </summary>
        public override byte[] ImageBytes
        {
            get
            {
                var part = Part();
                if (part == null)
                    return null;
                using (var s = part.GetStream(FileMode.Open, FileAccess.Read))
                using (var ms = new MemoryStream())
                {
                    s.CopyTo(ms);
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Replaces the image by the one the stream holds (read from its current position). The
        /// content type may be null when the bytes are PNG, JPEG, GIF, BMP or TIFF.
        /// </summary>
        public void SetImage(Stream stream, string contentType)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                SetImage(ms.ToArray(), contentType);
            }
        }

        /// <summary>
        /// Replaces the image by the bytes. The content type may be null when the bytes are PNG,
        /// JPEG, GIF, BMP or TIFF.
        /// </summary>
        public void SetImage(byte[] data, string contentType)
        {
            if (data == null || data.Length == 0)
                throw new ArgumentException("No image data.", nameof(data));
            var type = WordPackage.NormalizeImageType(contentType) ?? WordPackage.SniffImageType(data);
            if (type == null)
                throw new ArgumentException("The content type of the image is unknown.", nameof(contentType));
            var package = Document.Package;
            string oldId = Blip.Embed?.Value;
            string newId = package.AddImage(Blip, data, type);
            Blip.Embed = newId;
            Blip.Link = null;
            // A vector version of the old image (an svgBlip extension) would be shown instead of the new one.
            var svgIds = new System.Collections.Generic.List<string>();
            if (Blip.GetFirstChild<A.BlipExtensionList>() is A.BlipExtensionList extensions)
            {
                foreach (var ext in extensions.Elements<A.BlipExtension>().ToList())
                {
                    var svg = ext.ChildElements.FirstOrDefault(c => c.LocalName == "svgBlip");
                    if (svg == null)
                        continue;
                    var id = svg.GetAttributes().FirstOrDefault(a => a.LocalName == "embed" && a.NamespaceUri == WordPackage.RelationshipNamespace).Value;
                    if (id != null)
                        svgIds.Add(id);
                    ext.Remove();
                }
                if (!extensions.HasChildren)
                    extensions.Remove();
            }
            // The older markup a reader falls back to (VML image data) shows the same image.
            var fallbackIds = new System.Collections.Generic.List<string>();
            var alternate = ContentWalker.Ancestor<AlternateContent>(Blip);
            if (alternate != null)
            {
                foreach (var e in alternate.Elements<AlternateContentFallback>().SelectMany(f => f.Descendants()).ToList())
                {
                    if (e.LocalName != "imagedata" && e.LocalName != "fill")
                        continue;
                    foreach (var a in e.GetAttributes())
                    {
                        if (a.NamespaceUri != WordPackage.RelationshipNamespace || a.LocalName != "id")
                            continue;
                        if (package.GetRelatedPart(Blip, a.Value) is DocumentFormat.OpenXml.Packaging.ImagePart)
                        {
                            fallbackIds.Add(a.Value);
                            e.SetAttribute(new OpenXmlAttribute(a.Prefix, a.LocalName, a.NamespaceUri, newId));
                        }
                    }
                }
            }
            package.ReleaseRelationship(Blip, oldId);
            foreach (var id in fallbackIds)
                package.ReleaseRelationship(Blip, id);
            foreach (var id in svgIds)
                package.ReleaseRelationship(Blip, id);
            Document.Touch();
        }
    }

    /// <summary>
    /// An image the document links to outside its package.
    /// </summary>
    public class LinkedImageData : ImageData
    {
        internal LinkedImageData(DocumentBase document, A.Blip blip)
            : base(document, blip)
        {
        }

        /// <summary>
        /// Gets the address of the image.
        /// </summary>
        public Uri Address
        {
            get
            {
                var part = Document.Package.GetPart(Blip);
                var id = Blip.Link?.Value;
                return part.ExternalRelationships.FirstOrDefault(r => r.Id == id)?.Uri;
            }
        }

        /// <summary>
        /// Gets null: the content type of a linked image is known only once it is fetched.
        /// </summary>
        public override string ContentType => null;

        /// <summary>
        /// Gets null: the image stands outside the document.
        /// </summary>
        public override byte[] ImageBytes => null;
    }

    /// <summary>
    /// The drawing objects of a range.
    /// </summary>
    public class ShapeCollection : ContentObjectCollection<Shape>
    {
        internal ShapeCollection(Range range)
            : base(range, Shape.Factory)
        {
        }
    }

    /// <summary>
    /// The pictures of a range.
    /// </summary>
    public class PictureCollection : ContentObjectCollection<Picture>
    {
        internal PictureCollection(Range range)
            : base(range, Picture.PictureFactory)
        {
        }
    }
}
