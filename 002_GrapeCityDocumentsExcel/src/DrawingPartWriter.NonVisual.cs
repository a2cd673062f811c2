/*
 * Writes the non-visual parts of drawing objects: cNvPr and the per-kind cNv*Pr, nvSpPr, the xfrm
 * transform and the extension list. Every writer is static and names its outer element from the
 * caller's prefix, local name and namespace. Inner elements always use the "a" prefix with
 * ANamespaceUri. WriteExtensionList dispatches on each item's runtime type; for hidden 3-D and
 * line content it calls WriteScene3D, WriteShape3D and WriteLine, which in turn call
 * WriteExtensionList for their own extensions. WriteFlag and StartExtension are shared helpers:
 * the first writes boolean attributes only when true, and the second opens an a:ext that the
 * caller must close.
 */
using System.Globalization;
using System.Xml;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using DrawingContext = GrapeCity.Documents.Excel.Drawing.DrawingContext;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The drawing part writer's element writers for the non-visual parts of a shape (cNvPr and the
    /// cNv*Pr of each kind, nvSpPr), a transform (xfrm, off, ext) and an extension list. Each writes the element under the prefix, name and
    /// namespace the caller gives, attributes left out where they hold their schema default.
    /// </summary>
    internal partial class DrawingPartWriter
    {
        /// <summary>The relationships namespace (r:id, r:embed).</summary>
        internal const string RelationshipNamespace = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

        /// <summary>The chart style part's namespace (cs).</summary>
        internal const string ChartStyleNamespace = "http://schemas.microsoft.com/office/drawing/2012/chartStyle";

        /// <summary>
        /// These three namespaces belong to the a16, adec and asvg content elements written inside
        /// extensions by WriteExtensionList.
        /// </summary>
        private const string A16Namespace = "http://schemas.microsoft.com/office/drawing/2014/main";
        private const string DecorativeNamespace = "http://schemas.microsoft.com/office/drawing/2017/decorative";
        private const string SvgNamespace = "http://schemas.microsoft.com/office/drawing/2016/SVG/main";
        /// <summary>
        /// These are the uri values StartExtension writes for each kind of extension when the item
        /// carries no uri of its own.
        /// </summary>
        private const string CreationIdUri = "{FF2B5EF4-FFF2-40B4-BE49-F238E27FC236}";
        private const string DecorativeUri = "{C183D7F6-B498-43B3-948B-1728B52AA6E4}";
        private const string SvgBlipUri = "{96DAC541-7B7A-43D3-8B79-37D633B846F1}";
        private const string CameraToolUri = "{84589F7E-364E-4C9E-8A38-B11213B215E9}";
        private const string HiddenScene3DUri = "{31F19639-BCED-4A60-ADC4-E9642A236FB7}";
        private const string HiddenShape3DUri = "{E45631CC-5BF2-4C18-A39C-3461C7D3F71A}";
        private const string HiddenLineUri = "{91240B29-F687-4F45-9708-019B960494DF}";

        /// <summary>
        /// cNvPr: id, name, descr, hidden, title, the click hyperlink and the extensions. owner is the
        /// whole non-visual part of a linked picture (it adds nothing to cNvPr itself).
        /// </summary>
        internal static void WriteNonVisualDrawingProperties(XmlWriter writer, string prefix, string localName, string ns, BodyModel properties, DrawingContext context, object owner)
        {
            WriteStartElement(writer, prefix, localName, ns);
            // id and name are always written; a null name becomes an empty string rather than a
            // missing attribute.
            writer.WriteAttributeString("id", properties.m.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("name", properties.n ?? string.Empty);
            // descr and title are written only when non-empty, and hidden only when true, so
            // default values leave no attribute behind.
            if (!string.IsNullOrEmpty(properties.o))
            {
                writer.WriteAttributeString("descr", properties.o);
            }
            if (properties.q)
            {
                writer.WriteAttributeString("hidden", "1");
            }
            if (!string.IsNullOrEmpty(properties.p))
            {
                writer.WriteAttributeString("title", properties.p);
            }
            // A hyperlink whose Id is null or empty writes no hlinkClick at all.
            if (properties.j != null && !string.IsNullOrEmpty(properties.j.Id))
            {
                WriteHyperlink(writer, "a", "hlinkClick", ANamespaceUri, properties.j, context);
            }
            if (properties.l != null)
            {
                WriteExtensionList(writer, "a", "extLst", ANamespaceUri, properties.l, context);
            }
            writer.WriteEndElement();
        }

        /// <summary>cNvPicPr: preferRelativeResize (written when off) and the picture locks.</summary>
        internal static void WriteNonVisualPictureProperties(XmlWriter writer, string prefix, string localName, string ns, PictureProperties properties, DrawingContext context)
        {
            WriteStartElement(writer, prefix, localName, ns);
            // The attribute is written only when the flag is false, so a true value is expressed
            // by its absence.
            if (!properties.c)
            {
                writer.WriteAttributeString("preferRelativeResize", "0");
            }
            if (properties.d != null)
            {
                WriteStartElement(writer, "a", "picLocks", ANamespaceUri);
                if (properties.d.q)
                {
                    writer.WriteAttributeString("noChangeAspect", "1");
                }
                writer.WriteEndElement();
            }
            if (properties.e != null)
            {
                WriteExtensionList(writer, "a", "extLst", ANamespaceUri, properties.e, context);
            }
            writer.WriteEndElement();
        }

        /// <summary>cNvGraphicFramePr: the graphic frame locks.</summary>
        internal static void WriteNonVisualGraphicFrameProperties(XmlWriter writer, string prefix, string localName, string ns, GraphicFrameProperties properties, DrawingContext context)
        {
            WriteStartElement(writer, prefix, localName, ns);
            // Each lock goes through WriteFlag, so only the locks that are set appear, in the
            // fixed order noGrp, noDrilldown, noSelect, noChangeAspect, noMove, noResize.
            GraphicFrameLocks locks = properties.c;
            if (locks != null)
            {
                WriteStartElement(writer, "a", "graphicFrameLocks", ANamespaceUri);
                WriteFlag(writer, "noGrp", locks.i);
                WriteFlag(writer, "noDrilldown", locks.j);
                WriteFlag(writer, "noSelect", locks.k);
                WriteFlag(writer, "noChangeAspect", locks.l);
                WriteFlag(writer, "noMove", locks.m);
                WriteFlag(writer, "noResize", locks.n);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>cNvGrpSpPr: the group locks.</summary>
        internal static void WriteNonVisualGroupProperties(XmlWriter writer, string prefix, string localName, string ns, GroupShapeProperties properties, DrawingContext context)
        {
            WriteStartElement(writer, prefix, localName, ns);
            if (properties.c != null)
            {
                WriteStartElement(writer, "a", "grpSpLocks", ANamespaceUri);
                WriteFlag(writer, "noChangeAspect", properties.c.n);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>cNvCxnSpPr: the shapes and sites the connector is glued to.</summary>
        internal static void WriteNonVisualConnectorProperties(XmlWriter writer, string prefix, string localName, string ns, ConnectorProperties properties, DrawingContext context)
        {
            WriteStartElement(writer, prefix, localName, ns);
            // The start connection is written before the end connection. Either one may be
            // missing.
            WriteConnection(writer, "stCxn", properties.StartConnection);
            WriteConnection(writer, "endCxn", properties.EndConnection);
            writer.WriteEndElement();
        }

        /// <summary>
        /// A null connection writes nothing, so an unglued end of the connector leaves no element.
        /// </summary>
        private static void WriteConnection(XmlWriter writer, string localName, ShapeIdReference connection)
        {
            if (connection == null)
            {
                return;
            }
            WriteStartElement(writer, "a", localName, ANamespaceUri);
            // id and idx are written as invariant-culture integers.
            writer.WriteAttributeString("id", connection.Id.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("idx", connection.Index.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        /// <summary>nvSpPr of a chart's user shape (cdr): cNvPr and cNvSpPr in the chart drawing namespace.</summary>
        internal static void WriteCdrShapeNonVisual(XmlWriter writer, string prefix, string localName, string ns, NonVisualShapeModel nonVisual, DrawingContext context)
        {
            WriteShapeNonVisual(writer, prefix, localName, ns, nonVisual, context);
        }

        /// <summary>nvSpPr of a sheet's shape (xdr): cNvPr and cNvSpPr in the spreadsheet drawing namespace.</summary>
        internal static void WriteXdrShapeNonVisual(XmlWriter writer, string prefix, string localName, string ns, NonVisualShapeModel nonVisual, DrawingContext context)
        {
            WriteShapeNonVisual(writer, prefix, localName, ns, nonVisual, context);
        }

        /// <summary>
        /// Unlike the other writers here, cNvPr and cNvSpPr take the caller's prefix and namespace.
        /// This lets the same code produce the cdr and xdr forms.
        /// </summary>
        private static void WriteShapeNonVisual(XmlWriter writer, string prefix, string localName, string ns, NonVisualShapeModel nonVisual, DrawingContext context)
        {
            WriteStartElement(writer, prefix, localName, ns);
            // cNvPr is skipped when absent. No owner is passed for shapes.
            if (nonVisual.c != null)
            {
                WriteNonVisualDrawingProperties(writer, prefix, "cNvPr", ns, nonVisual.c, context, null);
            }
            // cNvSpPr is always written, even as an empty element. txBox="1" is added only when
            // that part exists and its flag is set.
            WriteStartElement(writer, prefix, "cNvSpPr", ns);
            if (nonVisual.d != null && nonVisual.d.f)
            {
                writer.WriteAttributeString("txBox", "1");
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>off: x and y in EMUs.</summary>
        internal static void WriteOffset(XmlWriter writer, string prefix, string localName, string ns, PointOffset offset)
        {
            WriteStartElement(writer, prefix, localName, ns);
            // Coordinates are written with the invariant culture; the same applies to cx and cy in
            // WriteExtent.
            writer.WriteAttributeString("x", offset.c.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("y", offset.d.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        /// <summary>ext: cx and cy in EMUs.</summary>
        internal static void WriteExtent(XmlWriter writer, string prefix, string localName, string ns, SizeExtent size)
        {
            WriteStartElement(writer, prefix, localName, ns);
            writer.WriteAttributeString("cx", size.c.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("cy", size.d.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        /// <summary>xfrm: rot, flipH, flipV, then off and ext.</summary>
        internal static void WriteTransform(XmlWriter writer, string prefix, string localName, string ns, Transform2D transform)
        {
            WriteStartElement(writer, prefix, localName, ns);
            // rot is left out when zero, and each flip is written only when true. off is written
            // before ext, and either one may be missing.
            if (transform.h != 0)
            {
                writer.WriteAttributeString("rot", transform.h.ToString(CultureInfo.InvariantCulture));
            }
            WriteFlag(writer, "flipH", transform.i);
            WriteFlag(writer, "flipV", transform.j);
            if (transform.f != null)
            {
                WriteOffset(writer, "a", "off", ANamespaceUri, transform.f);
            }
            if (transform.g != null)
            {
                WriteExtent(writer, "a", "ext", ANamespaceUri, transform.g);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// extLst: each extension as an a:ext with its uri and content (creation id, decorative flag,
        /// camera tool, SVG blip, the hidden 3-D scene, 3-D shape and line).
        /// </summary>
        internal static void WriteExtensionList(XmlWriter writer, string prefix, string localName, string ns, ExtensionList extensions, DrawingContext context)
        {
            WriteStartElement(writer, prefix, localName, ns);
            // Each item is matched by its runtime type. A case whose when-guard fails falls
            // through to the next case, so an item with no content, or of a type no case names,
            // writes nothing at all. A skipped item also gets no empty a:ext.
            foreach (BlipFillItem item in extensions.b)
            {
                switch (item)
                {
                    // Cases that write their content inline close two elements: the content and
                    // the a:ext that StartExtension opened. The cases that call another writer
                    // close only the a:ext, because that writer closes its own element.
                    case CreationIdExtension creation when creation.a != null:
                        StartExtension(writer, item, CreationIdUri);
                        writer.WriteStartElement("a16", "creationId", A16Namespace);
                        writer.WriteAttributeString("id", creation.a.b);
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                        break;
                    case DecorativeExtension decorative when decorative.a != null:
                        StartExtension(writer, item, DecorativeUri);
                        writer.WriteStartElement("adec", "decorative", DecorativeNamespace);
                        // The decorative value becomes "1" or "0" and is always written, even when
                        // false.
                        writer.WriteAttributeString("val", decorative.a.b ? "1" : "0");
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                        break;
                    case CameraToolExtension camera when camera.a != null:
                        StartExtension(writer, item, CameraToolUri);
                        writer.WriteStartElement("a14", "cameraTool", A14Namespace);
                        // cellRange and spid are written only when non-null; an empty string is
                        // still written.
                        if (camera.a.c != null)
                        {
                            writer.WriteAttributeString("cellRange", camera.a.c);
                        }
                        if (camera.a.d != null)
                        {
                            writer.WriteAttributeString("spid", camera.a.d);
                        }
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                        break;
                    case AltTextExtension hiddenScene when hiddenScene.a != null:
                        StartExtension(writer, item, HiddenScene3DUri);
                        WriteScene3D(writer, "a14", "hiddenScene3d", A14Namespace, hiddenScene.a, context);
                        writer.WriteEndElement();
                        break;
                    case HiddenShape3DExtension hiddenShape when hiddenShape.a != null:
                        StartExtension(writer, item, HiddenShape3DUri);
                        WriteShape3D(writer, "a14", "hiddenSp3d", A14Namespace, hiddenShape.a, context);
                        writer.WriteEndElement();
                        break;
                    case HiddenLineExtension hiddenLine when hiddenLine.a != null:
                        StartExtension(writer, item, HiddenLineUri);
                        WriteLine(writer, "a14", "hiddenLine", A14Namespace, hiddenLine.a, context);
                        writer.WriteEndElement();
                        break;
                    case SvgBlipExtension svg when !string.IsNullOrEmpty(svg.b):
                        StartExtension(writer, item, SvgBlipUri);
                        writer.WriteStartElement("asvg", "svgBlip", SvgNamespace);
                        // The embed attribute is written in the relationships namespace, under the
                        // "r" prefix.
                        writer.WriteAttributeString("r", "embed", RelationshipNamespace, svg.b);
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                        break;
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// StartExtension leaves a:ext open, so every caller must write one extra WriteEndElement.
        /// The uri is the item's own when non-empty, otherwise the default passed in.
        /// </summary>
        private static void StartExtension(XmlWriter writer, BlipFillItem item, string defaultUri)
        {
            writer.WriteStartElement("a", "ext", ANamespaceUri);
            writer.WriteAttributeString("uri", string.IsNullOrEmpty(item.d) ? defaultUri : item.d);
        }

        /// <summary>
        /// A false value writes nothing, so every attribute routed through here has false as its
        /// omitted default.
        /// </summary>
        private static void WriteFlag(XmlWriter writer, string name, bool value)
        {
            if (value)
            {
                writer.WriteAttributeString(name, "1");
            }
        }
    }
}
