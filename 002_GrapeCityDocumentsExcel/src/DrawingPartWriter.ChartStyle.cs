/*
 * Serializes a chart style model into one element whose children are the per-element styles,
 * skipping every style that is null so an absent style leaves no trace in the output.
 * WriteChartStyleElement drives a fixed sequence of calls. Each entry goes through
 * WriteStyleEntry, which writes the modifiers attribute, the line, fill and effect references (via
 * WriteStyleEntryReference), the font reference, and then the shape, run and body properties.
 * WriteStyleShapeProperties handles only a solid fill, a line, a 3-D scene and a 3-D shape. Every
 * method opens its element with WriteStartElement and closes it before returning, so the writer is
 * left at the depth it was found at.
 */
using System.Globalization;
using System.Xml;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The drawing part writer's chart style part (cs:chartStyle): the style's id, then one style entry for each chart element the style
    /// has, in the order the chart style reader knows them (ChartXmlReader.NonVisual.cs), with the marker
    /// layout of data points among them.
    /// </summary>
    internal partial class DrawingPartWriter
    {
        /// <summary>chartStyle: the id and the entries of the elements.</summary>
        internal static void WriteChartStyleElement(XmlWriter writer, string prefix, string localName, string ns, ChartStyle style)
        {
            // The id attribute must come straight after the start element, because XmlWriter
            // rejects attributes once child content has been written. The bq value is formatted
            // with the invariant culture, so the result does not depend on the current culture.
            WriteStartElement(writer, prefix, localName, ns);
            writer.WriteAttributeString("id", style.bq.ToString(CultureInfo.InvariantCulture));
            // The order of these calls fixes the order of children in the output, which is
            // alphabetic by element name. A new element keeps that order only if its call is
            // placed at its alphabetic position. A null model property produces nothing, so the
            // sequence can have gaps.
            WriteStyleEntry(writer, prefix, "axisTitle", ns, style.AxisTitle);
            WriteStyleEntry(writer, prefix, "categoryAxis", ns, style.CategoryAxis);
            WriteStyleEntry(writer, prefix, "chartArea", ns, style.ChartArea);
            WriteStyleEntry(writer, prefix, "dataLabel", ns, style.DataLabel);
            WriteStyleEntry(writer, prefix, "dataLabelCallout", ns, style.DataLabelCallout);
            WriteStyleEntry(writer, prefix, "dataPoint", ns, style.DataPoint);
            WriteStyleEntry(writer, prefix, "dataPoint3D", ns, style.DataPoint3D);
            WriteStyleEntry(writer, prefix, "dataPointLine", ns, style.DataPointLine);
            WriteStyleEntry(writer, prefix, "dataPointMarker", ns, style.DataPointMarker);
            // The marker layout has its own shape, a symbol and a size. It is therefore written
            // inline rather than through WriteStyleEntry, between dataPointMarker and
            // dataPointWireframe so the sequence stays in order.
            if (style.DataPointMarkerLayout != null)
            {
                WriteStartElement(writer, prefix, "dataPointMarkerLayout", ns);
                // Symbol is written by its enum member name, so those names must match the
                // attribute tokens exactly. Size is formatted with the invariant culture.
                writer.WriteAttributeString("symbol", style.DataPointMarkerLayout.Symbol.ToString());
                writer.WriteAttributeString("size", style.DataPointMarkerLayout.Size.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
            WriteStyleEntry(writer, prefix, "dataPointWireframe", ns, style.DataPointWireframe);
            WriteStyleEntry(writer, prefix, "dataTable", ns, style.DataTable);
            WriteStyleEntry(writer, prefix, "downBar", ns, style.DownBar);
            WriteStyleEntry(writer, prefix, "dropLine", ns, style.DropLine);
            WriteStyleEntry(writer, prefix, "errorBar", ns, style.ErrorBar);
            WriteStyleEntry(writer, prefix, "floor", ns, style.Floor);
            WriteStyleEntry(writer, prefix, "gridlineMajor", ns, style.GridlineMajor);
            WriteStyleEntry(writer, prefix, "gridlineMinor", ns, style.GridlineMinor);
            WriteStyleEntry(writer, prefix, "hiLoLine", ns, style.HiLoLine);
            WriteStyleEntry(writer, prefix, "leaderLine", ns, style.LeaderLine);
            WriteStyleEntry(writer, prefix, "legend", ns, style.Legend);
            WriteStyleEntry(writer, prefix, "plotArea", ns, style.PlotArea);
            WriteStyleEntry(writer, prefix, "plotArea3D", ns, style.PlotArea3D);
            WriteStyleEntry(writer, prefix, "seriesAxis", ns, style.SeriesAxis);
            WriteStyleEntry(writer, prefix, "seriesLine", ns, style.SeriesLine);
            WriteStyleEntry(writer, prefix, "title", ns, style.Title);
            WriteStyleEntry(writer, prefix, "trendline", ns, style.Trendline);
            WriteStyleEntry(writer, prefix, "trendlineLabel", ns, style.TrendlineLabel);
            WriteStyleEntry(writer, prefix, "upBar", ns, style.UpBar);
            WriteStyleEntry(writer, prefix, "valueAxis", ns, style.ValueAxis);
            WriteStyleEntry(writer, prefix, "wall", ns, style.Wall);
            writer.WriteEndElement();
        }

        /// <summary>
        /// A style entry: its modifiers, the line, fill and effect references, the font reference,
        /// the shape properties, the default run properties and the body properties, each when given.
        /// </summary>
        private static void WriteStyleEntry(XmlWriter writer, string prefix, string localName, string ns, ShapeStyle entry)
        {
            // A missing entry writes nothing, not even an empty element, which lets the caller
            // pass every style property without checking it first.
            if (entry == null)
            {
                return;
            }
            WriteStartElement(writer, prefix, localName, ns);
            // mods is skipped for both null and empty strings, so an empty modifier value never
            // becomes an empty attribute.
            if (!string.IsNullOrEmpty(entry.Modifiers))
            {
                writer.WriteAttributeString("mods", entry.Modifiers);
            }
            // lineWidthScale sits between lnRef and fillRef. Moving any of these calls changes the
            // child order in the output.
            WriteStyleEntryReference(writer, prefix, "lnRef", ns, entry.LineReference);
            // lineWidthScale is written as element text rather than as an attribute, and only when
            // the nullable holds a value.
            if (entry.LineWidthScale.HasValue)
            {
                WriteStartElement(writer, prefix, "lineWidthScale", ns);
                writer.WriteString(entry.LineWidthScale.Value.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
            WriteStyleEntryReference(writer, prefix, "fillRef", ns, entry.FillReference);
            WriteStyleEntryReference(writer, prefix, "effectRef", ns, entry.EffectReference);
            if (entry.FontReference != null)
            {
                WriteStartElement(writer, prefix, "fontRef", ns);
                // The font reference writes t as idx using plain ToString, then writes the colour
                // from s as a child inside the same fontRef element.
                writer.WriteAttributeString("idx", entry.FontReference.t.ToString());
                WriteColor(writer, entry.FontReference.s);
                writer.WriteEndElement();
            }
            // The shape, run and body properties each come only when set, always in that order
            // after the references.
            if (entry.ShapeProperties != null)
            {
                WriteStyleShapeProperties(writer, prefix, "spPr", ns, entry.ShapeProperties);
            }
            if (entry.DefaultRunProperties != null)
            {
                WriteRunProperties(writer, prefix, "defRPr", ns, entry.DefaultRunProperties, null);
            }
            if (entry.BodyProperties != null)
            {
                WriteBodyProperties(writer, prefix, "bodyPr", ns, entry.BodyProperties, null);
            }
            writer.WriteEndElement();
        }

        /// <summary>A reference into the theme's style matrix (idx) with the colour that stands in for its placeholder, or the style colour (styleClr).</summary>
        private static void WriteStyleEntryReference(XmlWriter writer, string prefix, string localName, string ns, ColorReference reference)
        {
            // A null reference writes nothing at all.
            if (reference == null)
            {
                return;
            }
            WriteStartElement(writer, prefix, localName, ns);
            // idx is always written for a present reference, even when no colour follows it.
            writer.WriteAttributeString("idx", reference.q.ToString(CultureInfo.InvariantCulture));
            // An explicit colour in any of the six fields takes priority over the style colour in
            // p, so styleClr is written only when all six are null. afr and l share one slot: afr
            // is used when set, otherwise l. For example, with afr null and l set, l is the colour
            // passed to WriteColor.
            if (reference.afp != null || reference.afq != null || reference.afr != null || reference.l != null || reference.afs != null || reference.aft != null)
            {
                WriteColor(writer, reference.afp, reference.afq, reference.afr ?? reference.l, reference.afs, reference.aft);
            }
            else if (reference.p != null)
            {
                // styleClr is still written when p.bf is null, as an empty element with no val.
                WriteStartElement(writer, prefix, "styleClr", ns);
                if (reference.p.bf != null)
                {
                    writer.WriteAttributeString("val", reference.p.bf);
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>The shape properties of a style entry: its solid fill, its line, its 3-D scene and shape.</summary>
        private static void WriteStyleShapeProperties(XmlWriter writer, string prefix, string localName, string ns, ShapePropertiesModel properties)
        {
            // Children are written with the a prefix and ANamespaceUri, whatever prefix the caller
            // gives for the outer element. The fill is always written as an a:solidFill.
            WriteStartElement(writer, prefix, localName, ns);
            if (properties.Fill != null)
            {
                WriteStartElement(writer, "a", "solidFill", ANamespaceUri);
                WriteColor(writer, properties.Fill);
                writer.WriteEndElement();
            }
            LineModel line = properties.Line;
            if (line != null)
            {
                WriteStartElement(writer, "a", "ln", ANamespaceUri);
                // All of these attributes go before the solidFill and prstDash children, because
                // XmlWriter cannot add attributes after child content.
                if (line.Width.HasValue)
                {
                    writer.WriteAttributeString("w", line.Width.Value.ToString(CultureInfo.InvariantCulture));
                }
                if (line.Cap.HasValue)
                {
                    writer.WriteAttributeString("cap", line.Cap.Value.ToString());
                }
                // cmpd is left out for sng and algn is left out for ctr. A line with those values,
                // no width, no cap, no fill and no dash therefore becomes a bare a:ln.
                if (line.Compound != CompoundLineKind.sng)
                {
                    writer.WriteAttributeString("cmpd", line.Compound.ToString());
                }
                if (line.Alignment != PenAlignmentKind.ctr)
                {
                    writer.WriteAttributeString("algn", line.Alignment.ToString());
                }
                if (line.Fill != null)
                {
                    WriteStartElement(writer, "a", "solidFill", ANamespaceUri);
                    WriteColor(writer, line.Fill);
                    writer.WriteEndElement();
                }
                // Dash is nullable; its enum member name becomes the val attribute.
                if (line.Dash != null)
                {
                    WriteStartElement(writer, "a", "prstDash", ANamespaceUri);
                    writer.WriteAttributeString("val", line.Dash.Value.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            // The scene is written before the 3-D shape, and both pass null as their final
            // argument.
            if (properties.Scene != null)
            {
                WriteScene3D(writer, "a", "scene3d", ANamespaceUri, properties.Scene, null);
            }
            if (properties.Shape3D != null)
            {
                WriteShape3D(writer, "a", "sp3d", ANamespaceUri, properties.Shape3D, null);
            }
            writer.WriteEndElement();
        }
    }
}
