using System.IO;
using System.Text;
using System.Xml;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using DrawingContext = GrapeCity.Documents.Excel.Drawing.DrawingContext;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The drawing part's elements as the chart part's elements take them (ChartStylePart): a
    /// chart element's shape properties (ag: c:spPr) and text properties (j: c:txPr) written by
    /// the drawing part writer (WriteShapeProperties, WriteBodyProperties) and kept in the element form the parts
    /// keep (XmlElementForm).
    /// </summary>
    internal partial class DrawingXmlPart
    {
        private const string ChartNamespaceUri = "http://schemas.openxmlformats.org/drawingml/2006/chart";

        /// <summary>
        /// The c:txPr element of a chart element made from its text properties (null when it has
        /// none): the body properties (WriteBodyProperties) and one a:p per paragraph of the model
        /// (a text body holds at least one).
        /// </summary>
        internal static object CreateTextProperties(TextPropertiesModel properties, DrawingContext context)
        {
            if (properties == null)
            {
                return null;
            }
            return Build(writer =>
            {
                DrawingPartWriter.WriteStartElement(writer, "c", "txPr", ChartNamespaceUri);
                if (properties.BodyProperties != null)
                {
                    DrawingPartWriter.WriteBodyProperties(writer, "a", "bodyPr", DrawingPartWriter.ANamespaceUri, properties.BodyProperties, context);
                }
                int paragraphs = properties.Paragraphs == null ? 0 : properties.Paragraphs.Count;
                for (int index = 0; index < System.Math.Max(1, paragraphs); index++)
                {
                    DrawingPartWriter.WriteStartElement(writer, "a", "p", DrawingPartWriter.ANamespaceUri);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            });
        }

        /// <summary>
        /// The c:spPr element of a chart element made from its shape properties (null when it has
        /// none); blipExtension as the part writer takes it (WriteShapeProperties).
        /// </summary>
        internal static object CreateShapeProperties(AxisStyle properties, DrawingContext context, bool blipExtension)
        {
            if (properties == null)
            {
                return null;
            }
            return Build(writer => DrawingPartWriter.WriteShapeProperties(writer, "c", "spPr", ChartNamespaceUri, properties, context, blipExtension));
        }

        /// <summary>
        /// The element write makes, in the element form the parts keep (XmlElementForm). It is written
        /// inside a holder that binds the prefixes the part writer writes under; only the element is kept.
        /// </summary>
        private static XmlElementForm Build(System.Action<XmlWriter> write)
        {
            StringBuilder text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("c", "holder", ChartNamespaceUri);
                writer.WriteAttributeString("xmlns", "a", null, DrawingPartWriter.ANamespaceUri);
                writer.WriteAttributeString("xmlns", "r", null, DrawingPartWriter.RelationshipNamespace);
                write(writer);
                writer.WriteEndElement();
            }
            using (XmlReader reader = XmlReader.Create(new StringReader(text.ToString())))
            {
                reader.MoveToContent();
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        return XmlElementForm.Read(reader, null);
                    }
                }
            }
            return null;
        }
    }
}
