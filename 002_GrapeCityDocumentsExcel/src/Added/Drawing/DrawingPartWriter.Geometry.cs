using System.Xml;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    internal partial class DrawingPartWriter
    {
        /// <summary>Writes a position in EMUs (a:off, xdr:pos), as j writes it.</summary>
        internal static void WriteOOModel(XmlWriter writer, string prefix, string localName, string ns, PointOffset offset) => j(writer, prefix, localName, ns, offset);

        /// <summary>Writes a size in EMUs (a:ext, xdr:ext), as k writes it.</summary>
        internal static void WriteOOModel(XmlWriter writer, string prefix, string localName, string ns, SizeExtent extent) => k(writer, prefix, localName, ns, extent);

        /// <summary>Writes a no-fill (a:noFill), an element without content.</summary>
        internal static void WriteOOModel(XmlWriter writer, string prefix, string localName, string ns, AxisLineFormat noFill)
        {
            WriteStartElement(writer, prefix, localName, ns);
            writer.WriteEndElement();
        }

        /// <summary>Writes a group fill (a:grpFill: the shape takes its group's fill), an element without content.</summary>
        internal static void WriteOOModel(XmlWriter writer, string prefix, string localName, string ns, GroupFill groupFill)
        {
            WriteStartElement(writer, prefix, localName, ns);
            writer.WriteEndElement();
        }
    }
}
