using System.Xml;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using DrawingContext = GrapeCity.Documents.Excel.Drawing.DrawingContext;

namespace GrapeCity.Documents.Excel
{
    /// <summary>The drawing part writer's graphic of a graphic frame (a:graphic) and a click hyperlink (a:hlinkClick).</summary>
    internal partial class DrawingPartWriter
    {
        private const string ChartGraphicUri = "http://schemas.openxmlformats.org/drawingml/2006/chart";
        private const string ChartExGraphicUri = "http://schemas.microsoft.com/office/drawing/2014/chartex";
        private const string SlicerGraphicUri = "http://schemas.microsoft.com/office/drawing/2010/slicer";
        private const string TimelineGraphicUri = "http://schemas.microsoft.com/office/drawing/2012/timeslicer";

        /// <summary>
        /// graphic: the graphic data by its kind (uri): the chart (c:chart, or cx:chart of an
        /// extended chart) by its relationship id, or the slicer (sle:slicer) or timeline
        /// (tsle:timeslicer) by its name. The namespaces are those the part's root declares
        /// (omitNamespace: the writer need not declare them again; XmlWriter declares a prefix only
        /// where it is not in scope either way).
        /// </summary>
        internal static void WriteGraphic(XmlWriter writer, string prefix, string localName, string ns, ShapeTextBody graphic, bool omitNamespace)
        {
            WriteStartElement(writer, prefix, localName, ns);
            GraphicData data = graphic.b;
            if (data != null)
            {
                string uri = data.Uri;
                if (string.IsNullOrEmpty(uri))
                {
                    uri = data.i != null ? SlicerGraphicUri : data.j != null ? TimelineGraphicUri : ChartGraphicUri;
                }
                WriteStartElement(writer, "a", "graphicData", ANamespaceUri);
                writer.WriteAttributeString("uri", uri);
                if (uri == SlicerGraphicUri && data.i != null)
                {
                    writer.WriteStartElement("sle", "slicer", SlicerGraphicUri);
                    writer.WriteAttributeString("name", data.i.b);
                    writer.WriteEndElement();
                }
                else if (uri == TimelineGraphicUri && data.j != null)
                {
                    writer.WriteStartElement("tsle", "timeslicer", TimelineGraphicUri);
                    writer.WriteAttributeString("name", data.j.b);
                    writer.WriteEndElement();
                }
                else if (data.f != null)
                {
                    if (uri == ChartExGraphicUri)
                    {
                        writer.WriteStartElement("cx", "chart", ChartExCx1Namespace);
                    }
                    else
                    {
                        writer.WriteStartElement("c", "chart", ChartGraphicUri);
                    }
                    writer.WriteAttributeString("r", "id", RelationshipNamespace, data.f.f);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>hlinkClick (or hlinkMouseOver): the hyperlink's relationship id and its tip.</summary>
        internal static void WriteHyperlink(XmlWriter writer, string prefix, string localName, string ns, Hyperlink2 link, DrawingContext context)
        {
            WriteStartElement(writer, prefix, localName, ns);
            writer.WriteAttributeString("r", "id", RelationshipNamespace, link.Id ?? string.Empty);
            if (!string.IsNullOrEmpty(link.ScreenTip))
            {
                writer.WriteAttributeString("tooltip", link.ScreenTip);
            }
            writer.WriteEndElement();
        }
    }
}
