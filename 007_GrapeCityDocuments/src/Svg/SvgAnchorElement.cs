/*
 * Models the SVG "a" element as a graphics element whose attribute table is the shared graphics
 * table plus href and xlink:href. The static constructor fills that table once for the type.
 * ReadAttributes parses XML attributes through it, and ApplyAttributes writes them back through
 * the same table. The Href property treats the two link attributes as one value: it reads plain
 * href first and, on set, updates whichever forms already exist.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Buffers;

namespace GrapeCity.Documents.Svg
{
    public class SvgAnchorElement : SvgGraphicsElement
    {
        public const string SvgName = "a";

        private static readonly Dictionary<string, System.Func<SvgAttribute>> _elementFactory;

        static SvgAnchorElement()
        {
            _elementFactory = CreateGraphicsAttributeFactories();
        }

        #region IReadXml

        internal override void ReadAttributes(XmlReader reader, GcSvgDocument doc)
        {
            ReadXmlCore(reader, doc, _elementFactory);
        }
        internal override void ApplyAttributes()
        {
            WriteXmlCore(_elementFactory);
        }

        #endregion

        internal override SvgElement CloneElement()
        {
            return CopyTo(new SvgAnchorElement());
        }

        #region Constructor

        public SvgAnchorElement()
            : base(SvgElementType.Anchor)
        { }

        #endregion

        #region SvgElement implemetation

        public override string ElementName => "a";

        #endregion

        #region Element Definition

        /// <summary>
        /// Hides the base static method of the same name. The two AddSvgAttribute calls register
        /// both link spellings in the table used for reading and writing.
        /// </summary>
        internal static Dictionary<string, System.Func<SvgAttribute>> CreateGraphicsAttributeFactories()
        {
            var dict = SvgGraphicsElement.CreateGraphicsAttributeFactories();

            SvgElement.AddSvgAttribute(dict, SvgAttributeType.Href);
            SvgElement.AddSvgAttribute(dict, SvgAttributeType.XLinkHref);

            return dict;
        }
        #endregion

        #region SvgAttribute

        public SvgReference Href
        {
            get
            {
                // When both attributes are present, plain href wins and xlink:href is only a
                // fallback. The as-cast gives null when the fallback is missing too.
                var hrefAttr = GetAttribute(SvgAttributeType.Href);
                if (hrefAttr == null)
                {
                    return (GetAttribute(SvgAttributeType.XLinkHref) as ReferenceAttribute)?.Value;
                }
                else
                {
                    return ((ReferenceAttribute)hrefAttr).Value;
                }
            }
            set
            {
                // Null removes both forms, so neither can resurface through the getter's fallback.
                if (value == null)
                {
                    DetachAttribute(SvgAttributeType.Href);
                    DetachAttribute(SvgAttributeType.XLinkHref);
                }
                else
                {
                    // If xlink:href already exists, it is updated in place, along with href if
                    // present. A plain href is created only when xlink:href is absent. Example: an
                    // element read with only xlink:href still has that single attribute after
                    // assignment.
                    var xlinkHrefAttr = GetAttribute(SvgAttributeType.XLinkHref);
                    if (xlinkHrefAttr == null)
                    {
                        ((ReferenceAttribute)GetOrSetAttribute(SvgAttributeType.Href)).Value = value;
                    }
                    else
                    {
                        ((ReferenceAttribute)xlinkHrefAttr).Value = value;
                        var hrefAttr = GetAttribute(SvgAttributeType.Href);
                        if (hrefAttr != null)
                        {
                            ((ReferenceAttribute)hrefAttr).Value = value;
                        }
                    }
                }

                // Runs for both null and non-null assignments.
                NotifyChanges();
            }
        }
        #endregion
    }
}
