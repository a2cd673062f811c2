/*
 * Writes the simple fill elements and the helpers they share: an element wrapping one colour, the
 * empty noFill and grpFill, and the solid, pattern and gradient fills. A gradient fill carries its
 * stops, its direction or path, and a tile rectangle. Each method opens its own element and closes
 * it before returning, and colours are always written as children through WriteColor, after any
 * attributes. Rectangle edges go through WriteEdge, which the effect container writer also uses
 * for brightness and contrast.
 */
using System.Globalization;
using System.Xml;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The drawing part writer's fills (noFill, solidFill, gradFill, pattFill, grpFill).
    /// </summary>
    internal partial class DrawingPartWriter
    {
        /// <summary>An element holding a colour (a:highlight, a:buClr, a:fgClr ...).</summary>
        internal static void WriteColorElement(XmlWriter writer, string prefix, string localName, string ns, ColorChoice color)
        {
            // The colour is the element's only child.
            WriteStartElement(writer, prefix, localName, ns);
            WriteColor(writer, color);
            writer.WriteEndElement();
        }

        /// <summary>noFill</summary>
        internal static void WriteNoFill(XmlWriter writer, string prefix, string localName, string ns, AxisLineFormat fill)
        {
            WriteStartElement(writer, prefix, localName, ns);
            writer.WriteEndElement();
        }

        /// <summary>grpFill: the shape takes its group's fill.</summary>
        internal static void WriteGroupFill(XmlWriter writer, string prefix, string localName, string ns, GroupFill fill)
        {
            WriteStartElement(writer, prefix, localName, ns);
            writer.WriteEndElement();
        }

        /// <summary>solidFill: its colour.</summary>
        internal static void WriteSolidFill(XmlWriter writer, string prefix, string localName, string ns, ColorReference fill)
        {
            WriteStartElement(writer, prefix, localName, ns);
            // afr is used when set, otherwise l, the same choice the style reference writer makes.
            WriteColor(writer, fill.afp, fill.afq, fill.afr ?? fill.l, fill.afs, fill.aft);
            writer.WriteEndElement();
        }

        /// <summary>pattFill: the preset pattern and its foreground and background colours.</summary>
        internal static void WritePatternFill(XmlWriter writer, string prefix, string localName, string ns, GradientFillModel fill)
        {
            WriteStartElement(writer, prefix, localName, ns);
            // prst is always written, by enum member name. Each colour is optional, with fgClr
            // always before bgClr.
            writer.WriteAttributeString("prst", fill.c.ToString());
            if (fill.a != null)
            {
                WriteStartElement(writer, "a", "fgClr", ANamespaceUri);
                WriteColor(writer, fill.a);
                writer.WriteEndElement();
            }
            if (fill.b != null)
            {
                WriteStartElement(writer, "a", "bgClr", ANamespaceUri);
                WriteColor(writer, fill.b);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>gradFill: flip, rotWithShape, the stops, then the linear direction or the path, then the tile rectangle.</summary>
        internal static void WriteGradientFill(XmlWriter writer, string prefix, string localName, string ns, GradientFillProperties fill)
        {
            WriteStartElement(writer, prefix, localName, ns);
            // flip is left out when none, whereas rotWithShape is always written as "1" or "0".
            if (fill.e != FlipMode.none)
            {
                writer.WriteAttributeString("flip", fill.e.ToString());
            }
            writer.WriteAttributeString("rotWithShape", fill.g ? "1" : "0");
            if (fill.a != null)
            {
                WriteStartElement(writer, "a", "gsLst", ANamespaceUri);
                // Stops are written in list order, each with pos formatted by Percent and its
                // colour as a child.
                foreach (GradientStopModel stop in fill.a.c)
                {
                    WriteStartElement(writer, "a", "gs", ANamespaceUri);
                    writer.WriteAttributeString("pos", Percent(stop.a));
                    WriteColor(writer, stop);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            // lin takes priority over path: when both are set, only lin is written.
            if (fill.b != null)
            {
                WriteStartElement(writer, "a", "lin", ANamespaceUri);
                // ang uses the invariant culture, and scaled is always written as "1" or "0".
                writer.WriteAttributeString("ang", fill.b.e.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("scaled", fill.b.g ? "1" : "0");
                writer.WriteEndElement();
            }
            else if (fill.c != null)
            {
                WriteStartElement(writer, "a", "path", ANamespaceUri);
                writer.WriteAttributeString("path", fill.c.e.ToString());
                // fillToRect is optional inside path.
                if (fill.c.d != null)
                {
                    WriteRelativeRectangle(writer, "fillToRect", fill.c.d);
                }
                writer.WriteEndElement();
            }
            // tileRect always comes last, after the direction or path.
            if (fill.d != null)
            {
                WriteRelativeRectangle(writer, "tileRect", fill.d);
            }
            writer.WriteEndElement();
        }

        /// <summary>A rectangle of fractions (l, t, r, b in thousandths of a percent), each left out when 0.</summary>
        private static void WriteRelativeRectangle(XmlWriter writer, string localName, SrcRectangle rectangle)
        {
            WriteStartElement(writer, "a", localName, ANamespaceUri);
            WriteEdge(writer, "l", rectangle.f);
            WriteEdge(writer, "t", rectangle.g);
            WriteEdge(writer, "r", rectangle.h);
            WriteEdge(writer, "b", rectangle.i);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the attribute only when the value exists and its b is nonzero. For example, b of
        /// 25000 writes name="25000", while b of 0 or a null value writes nothing.
        /// </summary>
        private static void WriteEdge(XmlWriter writer, string name, PercentageValue value)
        {
            if (value != null && value.b != 0)
            {
                writer.WriteAttributeString(name, value.b.ToString(CultureInfo.InvariantCulture));
            }
        }
    }
}
