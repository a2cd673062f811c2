/*
 * Models the SVG "polyline" element, a geometry element with a points list registered on top of
 * the geometry attribute table. The Points property reads and writes that list. BuildPathData
 * turns it into an open path of straight segments and never adds a close command.
 */
using System.Collections.Generic;
using System.Xml;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Buffers;

namespace GrapeCity.Documents.Svg
{
    public class SvgPolylineElement : SvgGeometryElement
    {
        private static readonly Dictionary<string, System.Func<SvgAttribute>> _elementFactory;

        public const string SvgName = "polyline";

        static SvgPolylineElement()
        {
            _elementFactory = CreatePolylineAttributeFactories();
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
            return CopyTo(new SvgPolylineElement());
        }

        #region Constructor

        public SvgPolylineElement()
            : base(SvgElementType.Polyline)
        { }

        #endregion

        #region SvgElement implemetation
        public override string ElementName { get { return SvgName; } }
        #endregion

        #region Element Definition

        internal static Dictionary<string, System.Func<SvgAttribute>> CreatePolylineAttributeFactories()
        {
            var dict = SvgGeometryElement.GetElementFactory();

            SvgElement.AddSvgAttribute(dict, SvgAttributeType.Points);

            return dict;
        }

        #endregion

        #region SVG Attributes

        /// <summary>
        /// Null detaches the points attribute. Any other list is stored on an existing or new
        /// points attribute, with NotifyChanges after both.
        /// </summary>
        public List<SvgPoint> Points
        {
            get
            {
                return (GetAttribute(SvgAttributeType.Points) as SvgPointsAttribute)?.Value;
            }
            set
            {
                if (value == null)
                {
                    DetachAttribute(SvgAttributeType.Points);
                }
                else
                {
                    ((SvgPointsAttribute)GetOrSetAttribute(SvgAttributeType.Points)).Value = value;
                }

                NotifyChanges();
            }
        }

        #endregion

        #region Geometry
        internal override SvgPathData BuildPathData(LayoutContext context, bool fullDefinition)
        {
            List<SvgPoint> points = Points;
            // Two points are enough for a polyline. Below that, null is returned without
            // fullDefinition or with an empty or missing list. With fullDefinition, a single point
            // becomes a move plus a zero-length line at that same point.
            if (points == null || points.Count < 2)
            {
                if (!fullDefinition || points == null || points.Count == 0)
                {
                    return null;
                }
                else
                {
                    var firstP = points[0];
                    float x0 = firstP.X.UserValue(context, LengthAxis.X);
                    float y0 = firstP.Y.UserValue(context, LengthAxis.Y);

                    var build0 = new SvgPathBuilder();
                    build0.AddMoveTo(false, x0, y0);

                    build0.AddLineTo(false, x0, y0);
                    return build0.ToPathData();
                }
            }

            // Moves to the first point, then adds one line per remaining point in list order.
            // Example: (0,0), (5,5), (10,0) give a move to (0,0) and lines to (5,5) and (10,0),
            // left open, unlike the polygon.
            var firstPoint = points[0];
            float x = firstPoint.X.UserValue(context, LengthAxis.X);
            float y = firstPoint.Y.UserValue(context, LengthAxis.Y);
            SvgPathBuilder build = new SvgPathBuilder();
            build.AddMoveTo(false, x, y);

            int count = points.Count;
            for (int i = 1; i < count; i++)
            {
                var p = points[i];
                x = p.X.UserValue(context, LengthAxis.X);
                y = p.Y.UserValue(context, LengthAxis.Y);
                build.AddLineTo(false, x, y);
            }

            return build.ToPathData();
        }
        #endregion

    }
}
