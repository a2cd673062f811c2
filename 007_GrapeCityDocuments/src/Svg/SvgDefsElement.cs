/*
 * Models the SVG "defs" container. It parses and writes back the shared graphics attribute set
 * through a table filled once in the static constructor, adds no attributes of its own, and opts
 * out of rendering.
 */
using System.Collections.Generic;
using System.Xml;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Buffers;

namespace GrapeCity.Documents.Svg
{
    public class SvgDefsElement : SvgGraphicsElement
    {
        private static readonly Dictionary<string, System.Func<SvgAttribute>> _elementFactory;

        public const string SvgName = "defs";

        static SvgDefsElement()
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
            return CopyTo(new SvgDefsElement());
        }

        #region Constructor

        public SvgDefsElement()
            : base(SvgElementType.Defs)
        { }

        #endregion

        #region SvgElement implemetation

        public override string ElementName { get { return SvgName; } }

        #endregion

        #region Element Definition

        /// <summary>
        /// Returns the graphics table unchanged, since defs adds no attributes.
        /// </summary>
        internal static Dictionary<string, System.Func<SvgAttribute>> CreateGraphicsAttributeFactories()
        {
            var dict = SvgGraphicsElement.CreateGraphicsAttributeFactories();

            return dict;
        }
        #endregion


        #region Render

        /// <summary>
        /// Reports the element as not renderable, and PrepareRendering below does nothing, so no
        /// paint work is prepared for it.
        /// </summary>
        internal override bool IsRenderable()
        {
            return false;
        }

        internal override void PrepareRendering(PaintContext dc)
        {
            // no render
        }

        #endregion
    }
}
