using System;
using System.Collections.Generic;
using System.Xml;
using GrapeCity.Documents.Buffers;

namespace GrapeCity.Documents.Svg
{
    /// <summary>
    /// The <c>textPath</c> SVG element.
    /// </summary>
    public class SvgTextPathElement : SvgTextContentElement
    {
        /// <summary>
        /// The SVG element name of the class.
        /// </summary>
        public const string SvgName = "textPath";

        /// <summary>
        /// Built once per type; attributes not registered here are not recognised when reading or
        /// writing a textPath.
        /// </summary>
        private static readonly Dictionary<string, Func<SvgAttribute>> attributeFactories;

        static SvgTextPathElement()
        {
            attributeFactories = SvgTextPathElement.CreateGraphicsAttributeFactories();
        }

        internal override void ReadAttributes(XmlReader reader, GcSvgDocument document)
        {
            this.ReadAttributesCore(reader, document, attributeFactories);
        }

        internal override void WriteAttributes()
        {
            this.WriteAttributesCore(attributeFactories);
        }

        internal override SvgElement CreateCopy()
        {
            return CopyTo(new SvgTextPathElement());
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SvgTextPathElement"/> class.
        /// </summary>
        public SvgTextPathElement() : base(SvgElementType.TextPath)
        {
        }

        public override string ElementName
        {
            get { return SvgName; }
        }

        internal new static Dictionary<string, Func<SvgAttribute>> CreateGraphicsAttributeFactories()
        {
            // Adds the path-specific attributes to the shared text content set; both href and
            // xlink:href are registered so either spelling is recognised.
            Dictionary<string, Func<SvgAttribute>> factories = SvgTextContentElement.CreateGraphicsAttributeFactories();
            SvgElement.AddAttributeFactory(factories, SvgAttributeType.TextPathStartOffset);
            SvgElement.AddAttributeFactory(factories, SvgAttributeType.TextPathMethod);
            SvgElement.AddAttributeFactory(factories, SvgAttributeType.TextPathSpacing);
            SvgElement.AddAttributeFactory(factories, SvgAttributeType.TextPathSide);
            SvgElement.AddAttributeFactory(factories, SvgAttributeType.TextPathPath);
            SvgElement.AddAttributeFactory(factories, SvgAttributeType.Href);
            SvgElement.AddAttributeFactory(factories, SvgAttributeType.XLinkHref);
            return factories;
        }

        /// <summary>
        /// Gets or sets the offset from the start of the path to the start of the text.
        /// </summary>
        public SvgLength? StartOffset
        {
            get { return ((LengthAttribute)GetAttribute(SvgAttributeType.TextPathStartOffset))?.Value; }
            set
            {
                if (!value.HasValue)
                    RemoveAttribute(SvgAttributeType.TextPathStartOffset);
                else
                    ((LengthAttribute)GetOrCreateAttribute(SvgAttributeType.TextPathStartOffset)).Value = value.Value;
                NotifyChanged();
            }
        }

        /// <summary>
        /// Returns the start offset, or zero when the attribute is absent, so callers always get a
        /// usable length.
        /// </summary>
        internal new SvgLength GetLengthAdjust()
        {
            LengthAttribute attribute = GetAttribute(SvgAttributeType.TextPathStartOffset) as LengthAttribute;
            if (attribute != null)
                return attribute.Value;
            return SvgLength.Zero;
        }

        /// <summary>
        /// Gets or sets the method used to render the glyphs along the path.
        /// </summary>
        public SvgTextPathMethod? Method
        {
            get { return ((EnumAttribute<SvgTextPathMethod>)GetAttribute(SvgAttributeType.TextPathMethod))?.Value; }
            set
            {
                if (!value.HasValue)
                    RemoveAttribute(SvgAttributeType.TextPathMethod);
                else
                    ((EnumAttribute<SvgTextPathMethod>)GetOrCreateAttribute(SvgAttributeType.TextPathMethod)).Value = value.Value;
                NotifyChanged();
            }
        }

        /// <summary>
        /// Despite its name, this reads the method attribute and falls back to Align when it is
        /// absent.
        /// </summary>
        internal new SvgTextPathMethod GetUnicodeBidi()
        {
            EnumAttribute<SvgTextPathMethod> attribute = GetAttribute(SvgAttributeType.TextPathMethod) as EnumAttribute<SvgTextPathMethod>;
            if (attribute != null)
                return attribute.Value;
            return SvgTextPathMethod.Align;
        }

        /// <summary>
        /// Gets or sets how the space between glyphs along the path is handled.
        /// </summary>
        public SvgTextPathSpacing? Spacing
        {
            get { return ((EnumAttribute<SvgTextPathSpacing>)GetAttribute(SvgAttributeType.TextPathSpacing))?.Value; }
            set
            {
                if (!value.HasValue)
                    RemoveAttribute(SvgAttributeType.TextPathSpacing);
                else
                    ((EnumAttribute<SvgTextPathSpacing>)GetOrCreateAttribute(SvgAttributeType.TextPathSpacing)).Value = value.Value;
                NotifyChanged();
            }
        }

        /// <summary>
        /// Falls back to Exact when spacing is absent.
        /// </summary>
        internal SvgTextPathSpacing GetSpacing()
        {
            EnumAttribute<SvgTextPathSpacing> attribute = GetAttribute(SvgAttributeType.TextPathSpacing) as EnumAttribute<SvgTextPathSpacing>;
            if (attribute != null)
                return attribute.Value;
            return SvgTextPathSpacing.Exact;
        }

        /// <summary>
        /// Gets or sets the side of the path on which the text is placed.
        /// </summary>
        public SvgTextPathSide? Side
        {
            get { return ((EnumAttribute<SvgTextPathSide>)GetAttribute(SvgAttributeType.TextPathSide))?.Value; }
            set
            {
                if (!value.HasValue)
                    RemoveAttribute(SvgAttributeType.TextPathSide);
                else
                    ((EnumAttribute<SvgTextPathSide>)GetOrCreateAttribute(SvgAttributeType.TextPathSide)).Value = value.Value;
                NotifyChanged();
            }
        }

        /// <summary>
        /// Falls back to Left when side is absent.
        /// </summary>
        internal SvgTextPathSide GetSide()
        {
            EnumAttribute<SvgTextPathSide> attribute = GetAttribute(SvgAttributeType.TextPathSide) as EnumAttribute<SvgTextPathSide>;
            if (attribute != null)
                return attribute.Value;
            return SvgTextPathSide.Left;
        }

        /// <summary>
        /// Gets or sets the path data along which the text is rendered.
        /// </summary>
        public SvgPathData Path
        {
            // Inline path data; Href is a separate attribute and may be set at the same time.
            get { return ((PathAttribute)GetAttribute(SvgAttributeType.TextPathPath))?.Value; }
            set
            {
                if (value == null)
                    RemoveAttribute(SvgAttributeType.TextPathPath);
                else
                    ((PathAttribute)GetOrCreateAttribute(SvgAttributeType.TextPathPath)).Value = value;
                NotifyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the reference to the path along which the text is rendered.
        /// </summary>
        public SvgReference Href
        {
            // The plain href takes precedence; xlink:href is consulted only when href is absent.
            get
            {
                SvgAttribute attribute = GetAttribute(SvgAttributeType.Href);
                // Null is returned only when neither href nor xlink:href is present.
                if (attribute == null)
                    return ((ReferenceAttribute)GetAttribute(SvgAttributeType.XLinkHref))?.Value;
                return ((ReferenceAttribute)attribute).Value;
            }
            set
            {
                // Both spellings are cleared, otherwise the getter would still fall back to the
                // remaining one.
                if (value == null)
                {
                    RemoveAttribute(SvgAttributeType.Href);
                    RemoveAttribute(SvgAttributeType.XLinkHref);
                }
                else
                {
                    // An existing xlink:href is updated in place so the document keeps its
                    // original spelling, and an existing href as well; href is created only when
                    // xlink:href is absent.
                    SvgAttribute attribute = GetAttribute(SvgAttributeType.XLinkHref);
                    if (attribute == null || GetAttribute(SvgAttributeType.Href) != null)
                        ((ReferenceAttribute)GetOrCreateAttribute(SvgAttributeType.Href)).Value = value;
                    if (attribute != null)
                        ((ReferenceAttribute)attribute).Value = value;
                }
                NotifyChanged();
            }
        }
    }
}
