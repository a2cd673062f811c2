/*
 * Models the SVG "path" element, whose only extra attribute beyond the geometry set is the path
 * data. That attribute is registered in a table filled once by the static constructor and used for
 * both XML reading and writing. The PathData property stores and returns the parsed data object,
 * and BuildPathData hands that same object to the geometry code unchanged.
 */
using System.Collections.Generic;
using System.Xml;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Buffers;


namespace GrapeCity.Documents.Svg
{
    public class SvgPathElement : SvgGeometryElement
    {
        private static readonly Dictionary<string, System.Func<SvgAttribute>> _elementFactory;

        public const string SvgName = "path";

        static SvgPathElement()
        {
            _elementFactory = CreatePathAttributeFactories();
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
            return CopyTo(new SvgPathElement());
        }

        #region Constructor

        public SvgPathElement()
            : base(SvgElementType.Path)
        { }

        #endregion

        #region SvgElement implemetation
        public override string ElementName { get { return SvgName; } }
        #endregion

        #region Element Definition

        internal static Dictionary<string, System.Func<SvgAttribute>> CreatePathAttributeFactories()
        {
            var dict = SvgGeometryElement.GetElementFactory();

            SvgElement.AddSvgAttribute(dict, SvgAttributeType.PathData);

            return dict;
        }

        #endregion

        #region SVG Attributes

        /// <summary>
        /// Null detaches the path data attribute. Any other value is stored on an existing or newly
        /// created PathAttribute, and NotifyChanges runs either way.
        /// </summary>
        public SvgPathData PathData
        {
            get
            {
                return (GetAttribute(SvgAttributeType.PathData) as PathAttribute)?.Value;
            }
            set
            {
                if (value == null)
                {
                    DetachAttribute(SvgAttributeType.PathData);
                }
                else
                {
                    ((PathAttribute)GetOrSetAttribute(SvgAttributeType.PathData)).Value = value;
                }

                NotifyChanges();
            }
        }

        #endregion

        #region Geometry
        /// <summary>
        /// Ignores both the layout context and fullDefinition. The stored data is returned as is,
        /// or null when no path data attribute is set.
        /// </summary>
        internal override SvgPathData BuildPathData(LayoutContext context, bool fullDefinition)
        {
            return this.PathData;
        }
        #endregion
    }
}
