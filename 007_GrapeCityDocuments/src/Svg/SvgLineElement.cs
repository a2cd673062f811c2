/*
 * Models the SVG "line" element, a geometry element with four length attributes (x1, y1, x2 and
 * y2) registered on top of the geometry attribute table. The public nullable properties expose the
 * raw attributes: null means absent, and assigning null detaches the attribute. The internal
 * Get...Value helpers substitute zero for a missing coordinate. BuildPathData resolves those four
 * lengths against the layout context and emits a single move-then-line path.
 */
using System.Collections.Generic;
using System.Xml;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Buffers;


namespace GrapeCity.Documents.Svg
{
    public class SvgLineElement : SvgGeometryElement
    {
        private static readonly Dictionary<string, System.Func<SvgAttribute>> _elementFactory;

        public const string SvgName = "line";

        static SvgLineElement()
        {
            _elementFactory = CreateLineAttributeFactories();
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
            return CopyTo(new SvgLineElement());
        }

        #region Constructor

        public SvgLineElement()
            : base(SvgElementType.Line)
        { }

        #endregion

        #region SvgElement implemetation

        public override string ElementName { get { return SvgName; } }
        #endregion

        #region Element Definition

        /// <summary>
        /// Starts from the geometry table and adds the four endpoint attributes, so ReadAttributes
        /// and ApplyAttributes handle them along with the shared geometry set.
        /// </summary>
        internal static Dictionary<string, System.Func<SvgAttribute>> CreateLineAttributeFactories()
        {
            var dict = SvgGeometryElement.GetElementFactory();

            SvgElement.AddSvgAttribute(dict, SvgAttributeType.X1);
            SvgElement.AddSvgAttribute(dict, SvgAttributeType.Y1);
            SvgElement.AddSvgAttribute(dict, SvgAttributeType.X2);
            SvgElement.AddSvgAttribute(dict, SvgAttributeType.Y2);

            return dict;
        }

        #endregion

        #region SVG Attributes

        /// <summary>
        /// All four coordinates share this setter pattern. Null detaches the attribute; otherwise
        /// GetOrSetAttribute supplies an existing or new LengthAttribute that receives the value.
        /// NotifyChanges runs in both cases.
        /// </summary>
        public SvgLength? X1
        {
            get
            {
                return (GetAttribute(SvgAttributeType.X1) as LengthAttribute)?.Value;
            }
            set
            {
                if (value == null)
                {
                    DetachAttribute(SvgAttributeType.X1);
                }
                else
                {
                    ((LengthAttribute)GetOrSetAttribute(SvgAttributeType.X1)).Value = value.Value;
                }

                NotifyChanges();
            }
        }

        /// <summary>
        /// Used by the geometry code so a missing x1 reads as zero instead of null. The same
        /// default applies to Y1, X2 and Y2 below.
        /// </summary>
        internal SvgLength GetX1Value()
        {
            return (GetAttribute(SvgAttributeType.X1) as LengthAttribute)?.Value
                ?? SvgLength.Zero;
        }

        public SvgLength? Y1
        {
            get
            {
                return (GetAttribute(SvgAttributeType.Y1) as LengthAttribute)?.Value;
            }
            set
            {
                if (value == null)
                {
                    DetachAttribute(SvgAttributeType.Y1);
                }
                else
                {
                    ((LengthAttribute)GetOrSetAttribute(SvgAttributeType.Y1)).Value = value.Value;
                }

                NotifyChanges();
            }
        }

        internal SvgLength GetY1Value()
        {
            return (GetAttribute(SvgAttributeType.Y1) as LengthAttribute)?.Value
                ?? SvgLength.Zero;
        }

        public SvgLength? X2
        {
            get
            {
                return (GetAttribute(SvgAttributeType.X2) as LengthAttribute)?.Value;
            }
            set
            {
                if (value == null)
                {
                    DetachAttribute(SvgAttributeType.X2);
                }
                else
                {
                    ((LengthAttribute)GetOrSetAttribute(SvgAttributeType.X2)).Value = value.Value;
                }

                NotifyChanges();
            }
        }

        internal SvgLength GetX2Value()
        {
            return (GetAttribute(SvgAttributeType.X2) as LengthAttribute)?.Value
                ?? SvgLength.Zero;
        }

        public SvgLength? Y2
        {
            get
            {
                return (GetAttribute(SvgAttributeType.Y2) as LengthAttribute)?.Value;
            }
            set
            {
                if (value == null)
                {
                    DetachAttribute(SvgAttributeType.Y2);
                }
                else
                {
                    ((LengthAttribute)GetOrSetAttribute(SvgAttributeType.Y2)).Value = value.Value;
                }

                NotifyChanges();
            }
        }

        internal SvgLength GetY2Value()
        {
            return (GetAttribute(SvgAttributeType.Y2) as LengthAttribute)?.Value
                ?? SvgLength.Zero;
        }


        #endregion

        #region geometry

        /// <summary>
        /// Resolves x1 and x2 on the X axis and y1 and y2 on the Y axis, then builds a move to the
        /// start and a line to the end. fullDefinition is not consulted, so a path is always
        /// returned. Example: with only x2 set to 10 user units, the result is a move to (0,0) and
        /// a line to (10,0). A line whose ends coincide still produces a two-command path.
        /// </summary>
        internal override SvgPathData BuildPathData(LayoutContext context, bool fullDefinition)
        {
            float x1 = GetX1Value().UserValue(context, LengthAxis.X);
            float y1 = GetY1Value().UserValue(context, LengthAxis.Y);
            
            float x2 = GetX2Value().UserValue(context, LengthAxis.X);
            float y2 = GetY2Value().UserValue(context, LengthAxis.Y);

            SvgPathBuilder build = new SvgPathBuilder();
            build.AddMoveTo(false, x1, y1);
            build.AddLineTo(false, x2, y2);

            return build.ToPathData();
        }
        #endregion
    }
}
