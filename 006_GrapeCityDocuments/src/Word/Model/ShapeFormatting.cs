using System;
using System.Linq;
using DocumentFormat.OpenXml;
using A = DocumentFormat.OpenXml.Drawing;
using WP = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// What all drawn objects of the text share (shapes, pictures, groups, canvases): where they
    /// stand, their size, rotation, wrapping, outline and effects.
    /// </summary>
    public abstract class ShapeBase : ContentObject
    {
        internal ShapeBase(DocumentBase document, OpenXmlElement element)
            : base(document, element)
        {
        }

        private WP.Anchor Anchor => Element.GetFirstChild<WP.Anchor>();

        private WP.Inline Inline => Element.GetFirstChild<WP.Inline>();

        /// <summary>The shape's own properties (spPr of a shape or picture, grpSpPr of a group), or null.</summary>
        internal OpenXmlElement ShapeProperties =>
            Shape.GraphicObject(Element)?.ChildElements.FirstOrDefault(c => c.LocalName == "spPr" || c.LocalName == "grpSpPr");

        private OpenXmlElement Transform => Drawings.Child(ShapeProperties, "xfrm");

        /// <summary>Gets where the shape stands (for a floating shape).</summary>
        public ShapePosition Position => new ShapePosition(Anchor);

        /// <summary>Gets the shape's rotation and flips.</summary>
        public ShapeRotation Rotation => new ShapeRotation(Transform);

        /// <summary>Gets whether the shape is rotated or flipped.</summary>
        public bool HasRotation
        {
            get
            {
                var r = Rotation;
                return r.Angle != 0f || r.HorizontalFlip || r.VerticalFlip;
            }
        }

        /// <summary>Gets the shape's size and the extent of its effects.</summary>
        public ShapeSize Size =>
            new ShapeSize(Inline?.Extent ?? Anchor?.Extent, (OpenXmlElement)Inline?.EffectExtent ?? Anchor?.EffectExtent);

        /// <summary>Gets how text wraps around the shape.</summary>
        public WrapFormat WrapFormat => new WrapFormat(Anchor, Inline != null);

        /// <summary>Gets the outline of the shape.</summary>
        public LineFormat Line => new LineFormat(Document, Drawings.Child(ShapeProperties, "ln"));

        /// <summary>Gets the effects of the shape.</summary>
        public ShapeEffects Effects => new ShapeEffects(Document, Drawings.Child(ShapeProperties, "effectLst"));
    }

    /// <summary>
    /// A drawing canvas: shapes laid out on an area of their own.
    /// </summary>
    public class CanvasShape : Shape
    {
        internal CanvasShape(DocumentBase document, OpenXmlElement element)
            : base(document, element)
        {
        }

        public override ContentKind Kind => ContentKind.Shape;
    }

    /// <summary>A blur of the shape (a:blur).</summary>
    public class Blur
    {
        internal Blur(OpenXmlElement e)
        {
            IsSet = e != null;
            Radius = Drawings.Number(e, "rad") / Drawings.EmuPerPoint;
            GrowBounds = Drawings.Flag(e, "grow", true);
        }

        public bool IsSet { get; }

        /// <summary>Gets the radius in points.</summary>
        public float Radius { get; }

        /// <summary>Gets whether the blur may make the shape's bounds larger.</summary>
        public bool GrowBounds { get; }
    }

    /// <summary>A fill laid over the shape (a:fillOverlay).</summary>
    public class FillOverlay
    {
        internal FillOverlay(DocumentBase document, OpenXmlElement e)
        {
            IsSet = e != null;
            Fill = new FillFormat(document, () => e);
            switch (Drawings.Attribute(e, "blend"))
            {
                case "mult": BlendMode = BlendMode.Multiply; break;
                case "screen": BlendMode = BlendMode.Screen; break;
                case "darken": BlendMode = BlendMode.Darken; break;
                case "lighten": BlendMode = BlendMode.Lighten; break;
                default: BlendMode = BlendMode.Overlay; break;
            }
        }

        public bool IsSet { get; }
        public FillFormat Fill { get; }
        public BlendMode BlendMode { get; }
    }

    /// <summary>A glow around the shape (a:glow).</summary>
    public class Glow
    {
        internal Glow(DocumentBase document, OpenXmlElement e)
        {
            IsSet = e != null;
            Radius = Drawings.Number(e, "rad") / Drawings.EmuPerPoint;
            Color = SolidColor.Read(document, e);
        }

        public bool IsSet { get; }

        /// <summary>Gets the radius in points.</summary>
        public float Radius { get; }
        public SolidColor Color { get; }
    }

    /// <summary>
    /// What shadows share: blur, distance and direction, in points and degrees.
    /// </summary>
    public abstract class ShadowBase
    {
        private protected ShadowBase(DocumentBase document, OpenXmlElement e)
        {
            IsSet = e != null;
            Color = SolidColor.Read(document, e);
            Distance = Drawings.Number(e, "dist") / Drawings.EmuPerPoint;
            Angle = Drawings.Number(e, "dir") / 60000f;
        }

        public bool IsSet { get; }
        public SolidColor Color { get; }

        /// <summary>Gets how far the shadow is from the shape, in points.</summary>
        public float Distance { get; }

        /// <summary>Gets the direction of the shadow, in degrees.</summary>
        public float Angle { get; }

        private static readonly string[] s_align = { "tl", "t", "tr", "l", "ctr", "r", "bl", "b", "br" };

        internal static RectangleAlignment? Alignment(OpenXmlElement e, string defaultValue)
        {
            if (e == null)
                return null;
            int i = Array.IndexOf(s_align, Drawings.Attribute(e, "algn") ?? defaultValue);
            return i < 0 ? (RectangleAlignment?)null : (RectangleAlignment)i;
        }
    }

    /// <summary>A shadow inside the shape (a:innerShdw).</summary>
    public class InnerShadow : ShadowBase
    {
        internal InnerShadow(DocumentBase document, OpenXmlElement e)
            : base(document, e)
        {
            Blur = Drawings.Number(e, "blurRad") / Drawings.EmuPerPoint;
        }

        /// <summary>Gets the blur radius in points.</summary>
        public float Blur { get; }
    }

    /// <summary>A shadow outside the shape (a:outerShdw).</summary>
    public class OuterShadow : ShadowBase
    {
        internal OuterShadow(DocumentBase document, OpenXmlElement e)
            : base(document, e)
        {
            Blur = Drawings.Number(e, "blurRad") / Drawings.EmuPerPoint;
            ScaleX = Drawings.Number(e, "sx", 100000f) / 1000f;
            ScaleY = Drawings.Number(e, "sy", 100000f) / 1000f;
            SkewX = Drawings.Number(e, "kx") / 60000f;
            SkewY = Drawings.Number(e, "ky") / 60000f;
            Alignment = Alignment(e, "b");
            RotateWithObject = Drawings.Flag(e, "rotWithShape", true);
        }

        /// <summary>Gets the blur radius in points.</summary>
        public float Blur { get; }

        /// <summary>Gets the horizontal scale in percent.</summary>
        public float ScaleX { get; }

        /// <summary>Gets the vertical scale in percent.</summary>
        public float ScaleY { get; }

        /// <summary>Gets the horizontal skew in degrees.</summary>
        public float SkewX { get; }

        /// <summary>Gets the vertical skew in degrees.</summary>
        public float SkewY { get; }

        /// <summary>Gets the corner the shadow is scaled and skewed from; null where no shadow is given.</summary>
        public RectangleAlignment? Alignment { get; }

        public bool RotateWithObject { get; }
    }

    /// <summary>A preset shadow (a:prstShdw).</summary>
    public class PresetShadow : ShadowBase
    {
        internal PresetShadow(DocumentBase document, OpenXmlElement e)
            : base(document, e)
        {
            var prst = Drawings.Attribute(e, "prst");
            Type = prst != null && prst.StartsWith("shdw", StringComparison.Ordinal) && int.TryParse(prst.Substring(4), out var n) && n >= 1 && n <= 20
                ? (PresetShadowType)(n - 1)
                : PresetShadowType.NoShadow;
        }

        public PresetShadowType Type { get; }
    }

    /// <summary>A reflection of the shape (a:reflection).</summary>
    public class Reflection
    {
        internal Reflection(OpenXmlElement e)
        {
            IsSet = e != null;
            Blur = Drawings.Number(e, "blurRad") / Drawings.EmuPerPoint;
            StartOpacity = Drawings.Number(e, "stA", 100000f) / 1000f;
            StartOpacityPosition = Drawings.Number(e, "stPos") / 1000f;
            EndOpacity = Drawings.Number(e, "endA") / 1000f;
            EndOpacityPosition = Drawings.Number(e, "endPos", 100000f) / 1000f;
            Distance = Drawings.Number(e, "dist") / Drawings.EmuPerPoint;
            Angle = Drawings.Number(e, "dir") / 60000f;
            OpacityAngle = Drawings.Number(e, "fadeDir", 5400000f) / 60000f;
            ScaleX = Drawings.Number(e, "sx", 100000f) / 1000f;
            ScaleY = Drawings.Number(e, "sy", 100000f) / 1000f;
            SkewX = Drawings.Number(e, "kx") / 60000f;
            SkewY = Drawings.Number(e, "ky") / 60000f;
            Alignment = ShadowBase.Alignment(e, "b");
            RotateWithObject = Drawings.Flag(e, "rotWithShape", true);
        }

        public bool IsSet { get; }

        /// <summary>Gets the blur radius in points.</summary>
        public float Blur { get; }

        /// <summary>Gets the opacity where the reflection starts, in percent.</summary>
        public float StartOpacity { get; }

        /// <summary>Gets where the start opacity stands, in percent of the reflection.</summary>
        public float StartOpacityPosition { get; }

        /// <summary>Gets the opacity where the reflection ends, in percent.</summary>
        public float EndOpacity { get; }

        /// <summary>Gets where the end opacity stands, in percent of the reflection.</summary>
        public float EndOpacityPosition { get; }

        /// <summary>Gets how far the reflection is from the shape, in points.</summary>
        public float Distance { get; }

        /// <summary>Gets the direction of the reflection, in degrees.</summary>
        public float Angle { get; }

        /// <summary>Gets the direction the opacity fades in, in degrees.</summary>
        public float OpacityAngle { get; }

        public float ScaleX { get; }
        public float ScaleY { get; }
        public float SkewX { get; }
        public float SkewY { get; }
        public RectangleAlignment? Alignment { get; }
        public bool RotateWithObject { get; }
    }

    /// <summary>Soft edges of the shape (a:softEdge).</summary>
    public class SoftEdge
    {
        internal SoftEdge(OpenXmlElement e)
        {
            IsSet = e != null;
            Radius = Drawings.Number(e, "rad") / Drawings.EmuPerPoint;
        }

        public bool IsSet { get; }

        /// <summary>Gets the radius in points.</summary>
        public float Radius { get; }
    }

    /// <summary>
    /// The effects of a shape (a:effectLst); each says whether it is given.
    /// </summary>
    public class ShapeEffects
    {
        private readonly DocumentBase _document;
        private readonly OpenXmlElement _list;

        internal ShapeEffects(DocumentBase document, OpenXmlElement list)
        {
            _document = document;
            _list = list;
        }

        private OpenXmlElement Child(string name) => Drawings.Child(_list, name);

        public Blur Blur => new Blur(Child("blur"));
        public FillOverlay FillOverlay => new FillOverlay(_document, Child("fillOverlay"));
        public Glow Glow => new Glow(_document, Child("glow"));
        public InnerShadow InnerShadow => new InnerShadow(_document, Child("innerShdw"));
        public OuterShadow Shadow => new OuterShadow(_document, Child("outerShdw"));
        public PresetShadow PresetShadow => new PresetShadow(_document, Child("prstShdw"));
        public Reflection Reflection => new Reflection(Child("reflection"));
        public SoftEdge SoftEdge => new SoftEdge(Child("softEdge"));
    }

    public partial class FillFormat
    {
        /// <summary>Gets whether a fill is given.</summary>
        public bool IsSet => Type != FillType.Inherit;

        /// <summary>Gets the gradient, where the fill is one; else null.</summary>
        public GradientFill GradientFill
        {
            get
            {
                var fill = FillElement();
                return fill == null || fill.LocalName != "gradFill" ? null : new GradientFill(_document, fill);
            }
        }

        /// <summary>Gets the pattern, where the fill is one; else null.</summary>
        public PatternFill PatternFill
        {
            get
            {
                var fill = FillElement();
                return fill == null || fill.LocalName != "pattFill" ? null : new PatternFill(_document, fill);
            }
        }
    }

    public abstract partial class ImageData
    {
        private OpenXmlElement BlipFill => Blip.Parent;

        /// <summary>Gets how transparent the image is, from 0 (opaque) to 1.</summary>
        public float Transparency
        {
            get
            {
                var amount = Drawings.Attribute(Drawings.Child(Blip, "alphaModFix"), "amt");
                return amount == null ? 0f : Math.Max(0f, Math.Min(1f, 1f - Drawings.Number(Drawings.Child(Blip, "alphaModFix"), "amt") / 100000f));
            }
        }

        /// <summary>Gets whether part of the image is cut away (see <see cref="Crop"/>).</summary>
        public bool HasCrop => Drawings.Child(BlipFill, "srcRect") != null;

        /// <summary>Gets how much of the image is cut away at each edge, in percent.</summary>
        public EdgeExtent Crop => EdgeExtent.Read(Drawings.Child(BlipFill, "srcRect"), 1000f);

        /// <summary>Gets whether the image is stretched or tiled over its area.</summary>
        public ImageFillType FillType => Drawings.Child(BlipFill, "tile") != null ? ImageFillType.Tile : ImageFillType.Stretch;

        /// <summary>Gets how a stretched image stands in its area, in percent from the edges.</summary>
        public EdgeExtent Stretch => EdgeExtent.Read(Drawings.Child(Drawings.Child(BlipFill, "stretch"), "fillRect"), 1000f);

        /// <summary>Gets how a tiled image is repeated.</summary>
        public TileFill Tile => new TileFill(Drawings.Child(BlipFill, "tile"));

        /// <summary>Gets the address of a linked image, or null for an image in the document.</summary>
        public Uri Source => (this as LinkedImageData)?.Address;
    }

    /// <summary>
    /// The East Asian layout of text (w:eastAsianLayout): text set horizontally in vertical lines,
    /// two lines in one.
    /// </summary>
    public class EastAsianLayout
    {
        internal EastAsianLayout(W.EastAsianLayout layout)
        {
            HorizontalInVertical = layout?.Vertical?.Value == true;
            CompressHorizontalInVertical = layout?.VerticalCompress?.Value == true;
            TwoLinesInOne = layout?.Combine?.Value == true;
        }

        public bool HorizontalInVertical { get; }
        public bool CompressHorizontalInVertical { get; }
        public bool TwoLinesInOne { get; }
    }

    public partial class Font
    {
        /// <summary>Gets the East Asian layout of the text.</summary>
        public EastAsianLayout EastAsianLayout => new EastAsianLayout(Find<W.EastAsianLayout>());

        /// <summary>Gets the fill of the text's glyphs (the text effect w14:textFill).</summary>
        public FillFormat Fill => new FillFormat(_document, () => FindLocal("textFill"));

        /// <summary>Gets the outline of the text's glyphs (the text effect w14:textOutline).</summary>
        public LineFormatBase Line => new LineFormatBase(_document, FindLocal("textOutline"));

        private OpenXmlElement FindLocal(string localName)
        {
            foreach (var e in Chain())
            {
                var found = e.ChildElements.FirstOrDefault(c => c.LocalName == localName);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
