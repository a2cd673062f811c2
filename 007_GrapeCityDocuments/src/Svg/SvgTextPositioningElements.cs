/*
 * Models the SVG tspan element and the abstract base shared by text elements that can carry
 * per-character positioning lists. Each class supplies a static attribute-factory dictionary: the
 * positioning base adds X, Y, DX, DY and rotate factories to the text-content set, and tspan
 * reuses that set unchanged. Reading and writing attributes both go through the one table built
 * once in the static constructor. The list properties map null to removing the attribute, assign
 * any other value to the created or existing attribute, and then call NotifyChanged.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using GrapeCity.Documents.Buffers;

namespace GrapeCity.Documents.Svg
{
    /// <summary>
    /// The <c>tspan</c> SVG element.
    /// </summary>
    public class SvgTSpanElement : SvgTextPositioningElement
    {
        /// <summary>
        /// The SVG element name of the class.
        /// </summary>
        public const string SvgName = "tspan";

        /// <summary>
        /// Shared by every tspan instance and filled once by the static constructor; ReadAttributes
        /// and WriteAttributes both pass this same table, so reading and writing work from one set
        /// of factories.
        /// </summary>
        private static readonly Dictionary<string, Func<SvgAttribute>> attributeFactories;

        static SvgTSpanElement()
        {
            // Static methods are bound by the class named in the call, so naming SvgTSpanElement
            // picks this class's hiding version rather than the one on SvgTextContentElement.
            attributeFactories = SvgTSpanElement.CreateGraphicsAttributeFactories();
        }

        internal override void ReadAttributes(XmlReader reader, GcSvgDocument document)
        {
            this.ReadAttributesCore(reader, document, attributeFactories);
        }

        internal override void WriteAttributes()
        {
            this.WriteAttributesCore(attributeFactories);
        }

        /// <summary>
        /// CopyTo receives a fresh tspan, so the copy keeps the concrete element type.
        /// </summary>
        internal override SvgElement CreateCopy()
        {
            return CopyTo(new SvgTSpanElement());
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SvgTSpanElement"/> class.
        /// </summary>
        public SvgTSpanElement() : base(SvgElementType.TSpan)
        {
        }

        public override string ElementName
        {
            get { return SvgName; }
        }

        /// <summary>
        /// The new modifier hides the base method; tspan adds no attributes of its own, so it
        /// returns the positioning set as is.
        /// </summary>
        internal new static Dictionary<string, Func<SvgAttribute>> CreateGraphicsAttributeFactories()
        {
            return SvgTextPositioningElement.CreateGraphicsAttributeFactories();
        }
    }

    /// <summary>
    /// A SVG element that can specify an absolute position.
    /// </summary>
    public abstract class SvgTextPositioningElement : SvgTextContentElement
    {
        protected SvgTextPositioningElement(SvgElementType elementType) : base(elementType)
        {
        }

        internal new static Dictionary<string, Func<SvgAttribute>> CreateGraphicsAttributeFactories()
        {
            // Begins with the text-content factories and adds the five per-character list
            // attributes on top, so a positioning element accepts both groups.
            Dictionary<string, Func<SvgAttribute>> factories = SvgTextContentElement.CreateGraphicsAttributeFactories();
            SvgElement.AddAttributeFactory(factories, SvgAttributeType.TextX);
            SvgElement.AddAttributeFactory(factories, SvgAttributeType.TextY);
            SvgElement.AddAttributeFactory(factories, SvgAttributeType.TextDX);
            SvgElement.AddAttributeFactory(factories, SvgAttributeType.TextDY);
            SvgElement.AddAttributeFactory(factories, SvgAttributeType.TextRotate);
            return factories;
        }

        /// <summary>
        /// Gets or sets the absolute X coordinates of the characters.
        /// </summary>
        public List<SvgLength> X
        {
            // Yields null when the attribute is absent, which is not the same as an empty list
            // held by an existing attribute.
            get { return ((LengthListAttribute)GetAttribute(SvgAttributeType.TextX))?.Values; }
            set
            {
                // Only null removes the attribute; an empty list is still assigned to an
                // attribute.
                if (value == null)
                    RemoveAttribute(SvgAttributeType.TextX);
                else
                    ((LengthListAttribute)GetOrCreateAttribute(SvgAttributeType.TextX)).Values = value;
                // Runs on both branches, so removing the attribute also raises a change
                // notification.
                NotifyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the absolute Y coordinates of the characters.
        /// </summary>
        public List<SvgLength> Y
        {
            get { return ((LengthListAttribute)GetAttribute(SvgAttributeType.TextY))?.Values; }
            set
            {
                if (value == null)
                    RemoveAttribute(SvgAttributeType.TextY);
                else
                    ((LengthListAttribute)GetOrCreateAttribute(SvgAttributeType.TextY)).Values = value;
                NotifyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the horizontal shifts of the characters.
        /// </summary>
        public List<SvgLength> DX
        {
            get { return ((LengthListAttribute)GetAttribute(SvgAttributeType.TextDX))?.Values; }
            set
            {
                if (value == null)
                    RemoveAttribute(SvgAttributeType.TextDX);
                else
                    ((LengthListAttribute)GetOrCreateAttribute(SvgAttributeType.TextDX)).Values = value;
                NotifyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the vertical shifts of the characters.
        /// </summary>
        public List<SvgLength> DY
        {
            get { return ((LengthListAttribute)GetAttribute(SvgAttributeType.TextDY))?.Values; }
            set
            {
                if (value == null)
                    RemoveAttribute(SvgAttributeType.TextDY);
                else
                    ((LengthListAttribute)GetOrCreateAttribute(SvgAttributeType.TextDY)).Values = value;
                NotifyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the rotation angles of the characters.
        /// </summary>
        public List<float> Rotate
        {
            // Unlike the coordinate lists, rotation angles are held as plain floats, not SvgLength
            // values.
            get { return ((NumberListAttribute)GetAttribute(SvgAttributeType.TextRotate))?.Values; }
            set
            {
                if (value == null)
                    RemoveAttribute(SvgAttributeType.TextRotate);
                else
                    ((NumberListAttribute)GetOrCreateAttribute(SvgAttributeType.TextRotate)).Values = value;
                NotifyChanged();
            }
        }
    }
}
