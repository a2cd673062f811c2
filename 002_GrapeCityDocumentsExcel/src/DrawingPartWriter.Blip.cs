/*
 * Writes a picture fill as DrawingML XML. WriteBlipFill opens the caller's named element and
 * writes its attributes, then calls WriteBlip for the image reference and its effects. It next
 * writes the source rectangle, then either a tile or a stretch element. Every attribute is written
 * right after its element starts and before any child element, which is the order XmlWriter
 * requires.
 */
using System.Globalization;
using System.Xml;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using DrawingContext = GrapeCity.Documents.Excel.Drawing.DrawingContext;

namespace GrapeCity.Documents.Excel
{
    /// <summary>The drawing part writer's picture fill (a:blipFill).</summary>
    internal partial class DrawingPartWriter
    {
        /// <summary>
        /// blipFill: dpi and rotWithShape, the blip (its relationship id, its effects and
        /// extensions), the source rectangle, then the tiling or the stretch.
        /// </summary>
        internal static void WriteBlipFill(XmlWriter writer, string prefix, string localName, string ns, BlipFill fill, DrawingContext context)
        {
            // Prefix, local name and namespace come from the caller, so one routine serves any
            // element that holds this fill's content.
            WriteStartElement(writer, prefix, localName, ns);
            if (fill.e.HasValue)
            {
                // The invariant culture keeps the number's formatting independent of the thread's
                // culture.
                writer.WriteAttributeString("dpi", fill.e.Value.ToString(CultureInfo.InvariantCulture));
            }
            // rotWithShape is always written, as "1" or "0", even when false.
            writer.WriteAttributeString("rotWithShape", fill.g ? "1" : "0");
            if (fill.a != null)
            {
                WriteBlip(writer, fill.a, context);
            }
            if (fill.b != null)
            {
                WriteRelativeRectangle(writer, "srcRect", fill.b);
            }
            // Tiling wins: if both c and d are set, only the tile is written and d is ignored.
            if (fill.c != null)
            {
                TileFill tile = fill.c;
                WriteStartElement(writer, "a", "tile", ANamespaceUri);
                // Each tile attribute is written only when its paired flag is set; sx and sy also
                // need their value object to be non-null and write its b.
                if (tile.n)
                {
                    writer.WriteAttributeString("tx", tile.m.ToString(CultureInfo.InvariantCulture));
                }
                if (tile.p)
                {
                    writer.WriteAttributeString("ty", tile.o.ToString(CultureInfo.InvariantCulture));
                }
                if (tile.r && tile.q != null)
                {
                    writer.WriteAttributeString("sx", tile.q.b.ToString(CultureInfo.InvariantCulture));
                }
                if (tile.t && tile.s != null)
                {
                    writer.WriteAttributeString("sy", tile.s.b.ToString(CultureInfo.InvariantCulture));
                }
                if (tile.v)
                {
                    // flip and algn are written with the enum's ToString, so the member name
                    // becomes the attribute text.
                    writer.WriteAttributeString("flip", tile.u.ToString());
                }
                if (tile.x)
                {
                    writer.WriteAttributeString("algn", tile.w.ToString());
                }
                writer.WriteEndElement();
            }
            else if (fill.d != null)
            {
                WriteStartElement(writer, "a", "stretch", ANamespaceUri);
                // With no rectangle, an empty a:fillRect is still written, so a stretch element
                // always has one child.
                if (fill.d.b != null)
                {
                    WriteRelativeRectangle(writer, "fillRect", fill.d.b);
                }
                else
                {
                    WriteStartElement(writer, "a", "fillRect", ANamespaceUri);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            // Closes the element opened at the top, after whichever of tile or stretch was
            // written.
            writer.WriteEndElement();
        }

        /// <summary>blip: r:embed, then alphaModFix, biLevel, clrChange, grayscl, lum and the extensions.</summary>
        private static void WriteBlip(XmlWriter writer, BlipProperties blip, DrawingContext context)
        {
            WriteStartElement(writer, "a", "blip", ANamespaceUri);
            // A null or empty id writes no r:embed attribute at all.
            if (!string.IsNullOrEmpty(blip.ap))
            {
                writer.WriteAttributeString("r", "embed", RelationshipNamespace, blip.ap);
            }
            if (blip.ar.HasValue)
            {
                // cstate must come before any child element is started; it is written as the enum
                // member's name.
                writer.WriteAttributeString("cstate", blip.ar.Value.ToString());
            }
            // The if blocks below fix the order of the child elements: alphaModFix, biLevel,
            // clrChange, grayscl, lum, then extLst.
            if (blip.ab != null)
            {
                WriteStartElement(writer, "a", "alphaModFix", ANamespaceUri);
                if (blip.ab.b != null)
                {
                    // Without b the element is still written, just with no amt.
                    writer.WriteAttributeString("amt", blip.ab.b.b.ToString(CultureInfo.InvariantCulture));
                }
                writer.WriteEndElement();
            }
            if (blip.ad != null)
            {
                WriteStartElement(writer, "a", "biLevel", ANamespaceUri);
                writer.WriteAttributeString("thresh", Percent(blip.ad.b));
                writer.WriteEndElement();
            }
            if (blip.af != null)
            {
                WriteStartElement(writer, "a", "clrChange", ANamespaceUri);
                // useA is written only when false, as "0"; when true the attribute is left out.
                if (!blip.af.f)
                {
                    writer.WriteAttributeString("useA", "0");
                }
                WriteColorElement(writer, "a", "clrFrom", ANamespaceUri, blip.af.d);
                WriteColorElement(writer, "a", "clrTo", ANamespaceUri, blip.af.e);
                writer.WriteEndElement();
            }
            if (blip.aj != null)
            {
                // grayscl has no attributes or content; it is written whenever aj is set.
                WriteStartElement(writer, "a", "grayscl", ANamespaceUri);
                writer.WriteEndElement();
            }
            if (blip.al != null)
            {
                WriteStartElement(writer, "a", "lum", ANamespaceUri);
                WriteEdge(writer, "bright", blip.al.c);
                WriteEdge(writer, "contrast", blip.al.d);
                writer.WriteEndElement();
            }
            if (blip.ao != null)
            {
                // Extensions are written last, after all effect elements.
                WriteExtensionList(writer, "a", "extLst", ANamespaceUri, blip.ao, context);
            }
            writer.WriteEndElement();
        }
    }
}
