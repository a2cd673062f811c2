using System.Globalization;
using System.Xml;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using DrawingContext = GrapeCity.Documents.Excel.Drawing.DrawingContext;

namespace GrapeCity.Documents.Excel
{
    /// <summary>The drawing part writer's chart drawing (c:userShapes, a chart's user shapes part).</summary>
    internal partial class DrawingPartWriter
    {
        private const string ChartNamespace = "http://schemas.openxmlformats.org/drawingml/2006/chart";

        /// <summary>
        /// userShapes: the relative anchors (from and to as fractions of the chart), then the
        /// absolute ones (from and the extent), each with its shape in the chart drawing (cdr)
        /// form. The root is the chart namespace's (c) when the caller gives none; the part has a
        /// drawing context of its own, its shape ids being its own.
        /// </summary>
        internal static void WriteUserShapes(XmlWriter writer, string prefix, string localName, string ns, UserShapeList shapes)
        {
            if (string.IsNullOrEmpty(prefix) && string.IsNullOrEmpty(ns))
            {
                prefix = "c";
                ns = ChartNamespace;
            }
            WriteStartElement(writer, prefix, localName, ns);
            writer.WriteAttributeString("xmlns", "a", null, ANamespaceUri);
            DrawingContext context = new DrawingContext(0, new ShapeIdGenerator());
            foreach (RelativeAnchor anchor in shapes.c)
            {
                writer.WriteStartElement("cdr", "relSizeAnchor", CdrNamespaceUri);
                WriteChartPoint(writer, "from", anchor.c);
                WriteChartPoint(writer, "to", anchor.d);
                WriteUserShape(writer, anchor, context);
                writer.WriteEndElement();
            }
            foreach (AbsoluteAnchor anchor in shapes.d)
            {
                writer.WriteStartElement("cdr", "absSizeAnchor", CdrNamespaceUri);
                WriteChartPoint(writer, "from", anchor.b);
                if (anchor.d != null)
                {
                    writer.WriteStartElement("cdr", "ext", CdrNamespaceUri);
                    writer.WriteAttributeString("cx", anchor.d.c.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("cy", anchor.d.d.ToString(CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                }
                WriteUserShape(writer, anchor, context);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>A point of the chart as fractions of its width (x) and height (y).</summary>
        private static void WriteChartPoint(XmlWriter writer, string localName, Point2D point)
        {
            if (point == null)
            {
                return;
            }
            writer.WriteStartElement("cdr", localName, CdrNamespaceUri);
            writer.WriteElementString("cdr", "x", CdrNamespaceUri, point.c.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("cdr", "y", CdrNamespaceUri, point.d.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        /// <summary>The anchor's shape: a shape, a group, a graphic frame, a connector or a picture.</summary>
        private static void WriteUserShape(XmlWriter writer, Drawing.OOModels.DrawingAnchor anchor, DrawingContext context)
        {
            if (anchor.a is ShapeBody shape)
            {
                WriteCdrShape(writer, "cdr", "sp", CdrNamespaceUri, shape, context);
            }
            else if (anchor.b is GroupContainer group)
            {
                WriteGroupShape(writer, "cdr", "grpSp", CdrNamespaceUri, group, context);
            }
            else if (anchor.c != null)
            {
                WriteCdrGraphicFrame(writer, "cdr", "graphicFrame", CdrNamespaceUri, anchor.c, context);
            }
            else if (anchor.e != null)
            {
                WriteCdrConnector(writer, "cdr", "cxnSp", CdrNamespaceUri, anchor.e, context);
            }
            else if (anchor.v != null)
            {
                WriteCdrPicture(writer, "cdr", "pic", CdrNamespaceUri, anchor.v, context);
            }
        }
    }
}
