using System.Xml;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    internal partial class DrawingPartWriter
    {
        /// <summary>
        /// The preset text warp of a text body (a:prstTxWarp, BodyProperties.PrstTxWarp): its preset
        /// (prst, as read) and its adjust values (avLst, written as prstGeom's), as the chart
        /// reader's ReadPresetWarpGeometry reads them back.
        /// </summary>
        internal static void WriteOOModel(XmlWriter writer, string prefix, string localName, string ns, PresetWarpGeometry warp)
        {
            WriteStartElement(writer, prefix, localName, ns);
            if (warp.d != null)
            {
                writer.WriteAttributeString("prst", warp.d);
            }
            WriteStartElement(writer, "a", "avLst", ANamespaceUri);
            if (warp.c != null)
            {
                foreach (ShapeGuide guide in warp.c.c)
                {
                    WriteStartElement(writer, "a", "gd", ANamespaceUri);
                    writer.WriteAttributeString("name", guide.c);
                    writer.WriteAttributeString("fmla", guide.d);
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }
}
