using System.Globalization;
using System.Xml;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using DrawingContext = GrapeCity.Documents.Excel.Drawing.DrawingContext;

namespace GrapeCity.Documents.Excel
{
    /// <summary>The drawing part writer's group shape parts (grpSpPr, a shape of a group).</summary>
    internal partial class DrawingPartWriter
    {
        /// <summary>
        /// grpSpPr: the group's transform (with its child offset and extent), its fill, effects,
        /// 3-D scene and extensions. (Its gradient and pattern fills, q and s, are typed each as the
        /// other's model in GroupShapeProperties2 and wait on that model.)
        /// </summary>
        internal static void WriteGroupShapeProperties(XmlWriter writer, string prefix, string localName, string ns, GroupShapeProperties2 properties, DrawingContext context)
        {
            WriteStartElement(writer, prefix, localName, ns);
            if (properties.n != null)
            {
                GroupTransform2D transform = properties.n;
                WriteStartElement(writer, "a", "xfrm", ANamespaceUri);
                if (transform.l != 0)
                {
                    writer.WriteAttributeString("rot", transform.l.ToString(CultureInfo.InvariantCulture));
                }
                WriteFlag(writer, "flipH", transform.m);
                WriteFlag(writer, "flipV", transform.n);
                if (transform.h != null)
                {
                    WriteOffset(writer, "a", "off", ANamespaceUri, transform.h);
                }
                if (transform.i != null)
                {
                    WriteExtent(writer, "a", "ext", ANamespaceUri, transform.i);
                }
                if (transform.j != null)
                {
                    WriteOffset(writer, "a", "chOff", ANamespaceUri, transform.j);
                }
                if (transform.k != null)
                {
                    WriteExtent(writer, "a", "chExt", ANamespaceUri, transform.k);
                }
                writer.WriteEndElement();
            }
            if (properties.o != null)
            {
                WriteNoFill(writer, "a", "noFill", ANamespaceUri, properties.o);
            }
            else if (properties.p != null)
            {
                WriteSolidFill(writer, "a", "solidFill", ANamespaceUri, properties.p);
            }
            else if (properties.r != null)
            {
                WriteBlipFill(writer, "a", "blipFill", ANamespaceUri, properties.r, context);
            }
            else if (properties.t != null)
            {
                WriteGroupFill(writer, "a", "grpFill", ANamespaceUri, properties.t);
            }
            if (properties.u != null)
            {
                WriteEffectList(writer, "a", "effectLst", ANamespaceUri, properties.u, context);
            }
            if (properties.w != null)
            {
                WriteScene3D(writer, "a", "scene3d", ANamespaceUri, properties.w, context);
            }
            if (properties.x != null)
            {
                WriteExtensionList(writer, "a", "extLst", ANamespaceUri, properties.x, context);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// A shape of a group, in the chart drawing's (cdr) or the sheet drawing's form by the
        /// group's prefix. The group passes false for flag; a grouped shape is written as a shape
        /// on its own is.
        /// </summary>
        internal static void WriteGroupedShape(XmlWriter writer, string prefix, string localName, string ns, ShapeBody shape, DrawingContext context, bool flag)
        {
            if (prefix == "cdr")
            {
                WriteCdrShape(writer, prefix, localName, ns, shape, context);
            }
            else
            {
                WriteXdrShape(writer, prefix, localName, ns, shape, context);
            }
        }
    }
}
