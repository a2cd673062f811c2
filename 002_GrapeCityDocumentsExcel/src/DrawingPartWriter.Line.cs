/*
 * Writes a line's properties as a DrawingML line element under whatever prefix, name and namespace
 * the caller gives, so the same code serves a shape's a:ln and an extension's a14:hiddenLine. Its
 * children always go under the "a" prefix and ANamespaceUri. Attributes are left out at their
 * default values. After them come at most one fill, at most one dash, at most one join, the head
 * end, the tail end and the extensions, in that fixed order.
 */
using System.Globalization;
using System.Xml;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using DrawingContext = GrapeCity.Documents.Excel.Drawing.DrawingContext;

namespace GrapeCity.Documents.Excel
{
    /// <summary>The drawing part writer's line (a:ln, a:uLn).</summary>
    internal partial class DrawingPartWriter
    {
        /// <summary>
        /// ln: the width, cap, compound kind and alignment (left out at their defaults), then its
        /// fill, dash, join, arrow heads and extensions in the schema's order.
        /// </summary>
        internal static void WriteLine(XmlWriter writer, string prefix, string localName, string ns, AxisStyleSettings line, DrawingContext context)
        {
            WriteStartElement(writer, prefix, localName, ns);
            // The width is written with the invariant culture, so its digits never depend on the
            // machine's locale.
            if (line.ad != 0)
            {
                writer.WriteAttributeString("w", line.ad.ToString(CultureInfo.InvariantCulture));
            }
            // Enum values are written through ToString, so each member's name is the token that
            // lands in the XML.
            if (line.ae != LineCapType.sq)
            {
                writer.WriteAttributeString("cap", line.ae.ToString());
            }
            if (line.af != CompoundLineType.sng)
            {
                writer.WriteAttributeString("cmpd", line.af.ToString());
            }
            if (line.ag != PenAlignment.ctr)
            {
                writer.WriteAttributeString("algn", line.ag.ToString());
            }
            // The fill is the first non-null one in the order noFill, solidFill, gradFill,
            // pattFill. When several are set, only the first is written. When none is set, no fill
            // element is written.
            if (line.q != null)
            {
                WriteNoFill(writer, "a", "noFill", ANamespaceUri, line.q);
            }
            else if (line.r != null)
            {
                WriteSolidFill(writer, "a", "solidFill", ANamespaceUri, line.r);
            }
            else if (line.s != null)
            {
                WriteGradientFill(writer, "a", "gradFill", ANamespaceUri, line.s);
            }
            else if (line.t != null)
            {
                WritePatternFill(writer, "a", "pattFill", ANamespaceUri, line.t);
            }
            // A preset dash wins over a custom one when both are set.
            if (line.u != null)
            {
                WriteStartElement(writer, "a", "prstDash", ANamespaceUri);
                writer.WriteAttributeString("val", line.u.c.ToString());
                writer.WriteEndElement();
            }
            else if (line.v != null)
            {
                WriteStartElement(writer, "a", "custDash", ANamespaceUri);
                writer.WriteEndElement();
            }
            // The join is likewise one element: round before bevel before miter.
            if (line.x != null)
            {
                WriteStartElement(writer, "a", "round", ANamespaceUri);
                writer.WriteEndElement();
            }
            else if (line.y != null)
            {
                WriteStartElement(writer, "a", "bevel", ANamespaceUri);
                writer.WriteEndElement();
            }
            else if (line.z != null)
            {
                WriteStartElement(writer, "a", "miter", ANamespaceUri);
                writer.WriteEndElement();
            }
            // headEnd is written before tailEnd because the schema fixes that order.
            if (line.aa != null)
            {
                WriteLineEnd(writer, "headEnd", line.aa);
            }
            if (line.ab != null)
            {
                WriteLineEnd(writer, "tailEnd", line.ab);
            }
            if (line.ac != null)
            {
                WriteExtensionList(writer, "a", "extLst", ANamespaceUri, line.ac, context);
            }
            writer.WriteEndElement();
        }

        /// <summary>A line end (headEnd, tailEnd): its decoration, width and length, where the line gives them.</summary>
        private static void WriteLineEnd(XmlWriter writer, string localName, LineEndpoint end)
        {
            // Each attribute is written only when its nullable value is present, so an end with no
            // values becomes an empty headEnd or tailEnd element.
            WriteStartElement(writer, "a", localName, ANamespaceUri);
            if (end.g.HasValue)
            {
                writer.WriteAttributeString("type", end.g.Value.ToString());
            }
            if (end.i.HasValue)
            {
                writer.WriteAttributeString("w", end.i.Value.ToString());
            }
            if (end.k.HasValue)
            {
                writer.WriteAttributeString("len", end.k.Value.ToString());
            }
            writer.WriteEndElement();
        }
    }
}
