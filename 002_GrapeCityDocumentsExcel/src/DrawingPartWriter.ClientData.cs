using System.Xml;

namespace GrapeCity.Documents.Excel
{
    internal partial class DrawingPartWriter
    {
        /// <summary>
        /// Writes an anchor's client data (xdr:clientData): fLocksWithSheet="0" when the shape does
        /// not lock with the sheet (c) and fPrintsWithSheet="0" when it does not print (d); both are
        /// left out at their default, 1.
        /// </summary>
        internal static void WriteClientData(XmlWriter writer, string prefix, string localName, string ns, Drawing.OOModels.ClientData data)
        {
            WriteStartElement(writer, prefix, localName, ns);
            if (!data.c)
            {
                writer.WriteAttributeString("fLocksWithSheet", "0");
            }
            if (!data.d)
            {
                writer.WriteAttributeString("fPrintsWithSheet", "0");
            }
            writer.WriteEndElement();
        }
    }
}
