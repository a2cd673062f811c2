using System.Globalization;
using System.Xml;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    internal partial class DrawingPartWriter
    {
        /// <summary>
        /// The flat text of a text body (a:flatTx, BodyProperties.FlatText): its z coordinate in
        /// EMUs (z), as the chart reader's ReadZOffset reads it back.
        /// </summary>
        internal static void WriteOOModel(XmlWriter writer, string prefix, string localName, string ns, DepthValue flatText)
        {
            WriteStartElement(writer, prefix, localName, ns);
            writer.WriteAttributeString("z", flatText.b.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }
    }
}
