using System.Globalization;
using System.Xml;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    internal partial class DrawingPartWriter
    {
        /// <summary>Writes a position in EMUs (a:off, xdr:pos: x and y).</summary>
        internal static void WriteOOModel(XmlWriter writer, string prefix, string localName, string ns, PointOffset offset)
        {
            WriteStartElement(writer, prefix, localName, ns);
            writer.WriteAttributeString("x", offset.c.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("y", offset.d.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        /// <summary>Writes a size in EMUs (a:ext, xdr:ext: cx and cy).</summary>
        internal static void WriteOOModel(XmlWriter writer, string prefix, string localName, string ns, SizeExtent extent)
        {
            WriteStartElement(writer, prefix, localName, ns);
            writer.WriteAttributeString("cx", extent.c.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("cy", extent.d.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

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

        /// <summary>The position writer (WriteOOModel) under the letter the slicer frame writer calls it by.</summary>
        internal static void j(XmlWriter writer, string prefix, string localName, string ns, PointOffset offset) => WriteOOModel(writer, prefix, localName, ns, offset);

        /// <summary>The size writer (WriteOOModel) under the letter the slicer frame writer calls it by.</summary>
        internal static void k(XmlWriter writer, string prefix, string localName, string ns, SizeExtent extent) => WriteOOModel(writer, prefix, localName, ns, extent);
    }
}
