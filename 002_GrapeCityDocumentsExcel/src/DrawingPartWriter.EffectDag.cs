/*
 * Writes an effect container model back to XML as one element whose children are the effects it
 * holds, in a fixed order, nesting child containers as a:cont through recursion. WriteEffectDag is
 * the driver. It writes the type and name attributes first, then tests each effect field in turn
 * and writes it inline or hands it to a small helper (WriteThreshold, WriteEmptyEffect,
 * WriteRadius, WriteContainerShadow, WriteFillOverlay). Fill effects and the fill overlay share
 * WriteFillChoice, which emits only the first kind of fill present. The DrawingContext is passed
 * down only through nested containers and fills, where it reaches WriteBlipFill.
 */
using System.Globalization;
using System.Xml;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using DrawingContext = GrapeCity.Documents.Excel.Drawing.DrawingContext;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The drawing part writer's effect container (a:effectDag, and the a:cont it nests): each effect the container holds, written back with the
    /// attributes and children the chart part reader's effect parsers take from it.
    /// </summary>
    internal partial class DrawingPartWriter
    {
        /// <summary>effectDag (or cont): the container's type and name, then its effects in the order the container keeps them.</summary>
        internal static void WriteEffectDag(XmlWriter writer, string prefix, string localName, string ns, EffectContainer container, DrawingContext context)
        {
            // Whatever prefix the caller gives, every child effect is written with the a prefix
            // and ANamespaceUri, so only the outer element can differ.
            WriteStartElement(writer, prefix, localName, ns);
            // type is left out when it is sib; any other value is written by its enum member name.
            // Both type and name must come before the first child, since XmlWriter rejects
            // attributes after content.
            if (container.bk != EffectContainerType.sib)
            {
                writer.WriteAttributeString("type", container.bk.ToString());
            }
            if (container.bl != null)
            {
                writer.WriteAttributeString("name", container.bl);
            }
            // A nested container is written by calling this method again, as a:cont. The recursion
            // stops at containers that have no ag, am.b or ar.c, so its depth follows the nesting
            // of the model.
            if (container.ag != null)
            {
                WriteEffectDag(writer, "a", "cont", ANamespaceUri, container.ag, context);
            }
            // The effect element carries only its ref attribute; when b is null the element is
            // still written, empty.
            if (container.ah != null)
            {
                WriteStartElement(writer, "a", "effect", ANamespaceUri);
                if (container.ah.b != null)
                {
                    writer.WriteAttributeString("ref", container.ah.b);
                }
                writer.WriteEndElement();
            }
            WriteThreshold(writer, "alphaBiLevel", container.ai);
            WriteEmptyEffect(writer, "alphaCeiling", container.aj);
            WriteEmptyEffect(writer, "alphaFloor", container.ak);
            // alphaInv wraps a single colour through WriteColorElement.
            if (container.al != null)
            {
                WriteColorElement(writer, "a", "alphaInv", ANamespaceUri, container.al);
            }
            // alphaMod is written even without a nested container, in which case it is an empty
            // element.
            if (container.am != null)
            {
                WriteStartElement(writer, "a", "alphaMod", ANamespaceUri);
                if (container.am.b != null)
                {
                    WriteEffectDag(writer, "a", "cont", ANamespaceUri, container.am.b, context);
                }
                writer.WriteEndElement();
            }
            if (container.an != null)
            {
                WriteStartElement(writer, "a", "alphaModFix", ANamespaceUri);
                if (container.an.b != null)
                {
                    // amt is dropped when it equals 100000. For example, 50000 is written as
                    // amt="50000", while 100000 leaves a bare alphaModFix.
                    WriteLong(writer, "amt", container.an.b.b, 100000);
                }
                writer.WriteEndElement();
            }
            WriteRadius(writer, "alphaOutset", container.ao);
            if (container.ap != null)
            {
                WriteStartElement(writer, "a", "alphaRepl", ANamespaceUri);
                // The a attribute is always written, formatted with the invariant culture.
                writer.WriteAttributeString("a", container.ap.c.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
            if (container.aq != null)
            {
                WriteStartElement(writer, "a", "biLevel", ANamespaceUri);
                // thresh is always written, in whatever text form Percent returns.
                writer.WriteAttributeString("thresh", Percent(container.aq.b));
                writer.WriteEndElement();
            }
            if (container.ar != null)
            {
                WriteStartElement(writer, "a", "blend", ANamespaceUri);
                // blend is written without a null check, and before the optional nested container
                // so the attribute precedes the child.
                writer.WriteAttributeString("blend", container.ar.b);
                if (container.ar.c != null)
                {
                    WriteEffectDag(writer, "a", "cont", ANamespaceUri, container.ar.c, context);
                }
                writer.WriteEndElement();
            }
            if (container.@as != null)
            {
                WriteStartElement(writer, "a", "blur", ANamespaceUri);
                // rad is dropped when it is 0. grow is written only as "0", when d is false; a
                // true d leaves the attribute out.
                WriteLong(writer, "rad", container.@as.c, 0);
                if (!container.@as.d)
                {
                    writer.WriteAttributeString("grow", "0");
                }
                writer.WriteEndElement();
            }
            if (container.at != null)
            {
                WriteStartElement(writer, "a", "clrChange", ANamespaceUri);
                // useA likewise appears only as "0", when f is false. It must be written before
                // clrFrom and clrTo, which are both always written.
                if (!container.at.f)
                {
                    writer.WriteAttributeString("useA", "0");
                }
                WriteColorElement(writer, "a", "clrFrom", ANamespaceUri, container.at.d);
                WriteColorElement(writer, "a", "clrTo", ANamespaceUri, container.at.e);
                writer.WriteEndElement();
            }
            if (container.au != null)
            {
                WriteColorElement(writer, "a", "clrRepl", ANamespaceUri, container.au);
            }
            if (container.av != null)
            {
                WriteStartElement(writer, "a", "duotone", ANamespaceUri);
                // Duotone colours keep their list order, and an empty list gives an empty duotone
                // element.
                foreach (ColorEntry color in container.av.c)
                {
                    WriteColor(writer, color);
                }
                writer.WriteEndElement();
            }
            if (container.aw != null)
            {
                // The six fill fields g to l are passed in the order WriteFillChoice tests them,
                // so the first non-null one decides which kind of fill is written.
                Drawing.FillProperties fill = container.aw;
                WriteStartElement(writer, "a", "fill", ANamespaceUri);
                WriteFillChoice(writer, fill.g, fill.h, fill.i, fill.j, fill.k, fill.l, context);
                writer.WriteEndElement();
            }
            if (container.ax != null)
            {
                WriteFillOverlay(writer, container.ax, context);
            }
            if (container.ay != null)
            {
                ColorTransform glow = container.ay;
                WriteStartElement(writer, "a", "glow", ANamespaceUri);
                // rad is dropped when 0; the five colour fields h to l go to WriteColor as one
                // colour child.
                WriteLong(writer, "rad", glow.n, 0);
                WriteColor(writer, glow.h, glow.i, glow.j, glow.k, glow.l);
                writer.WriteEndElement();
            }
            if (container.az != null)
            {
                // grayscl has no content, so only its presence is recorded.
                WriteStartElement(writer, "a", "grayscl", ANamespaceUri);
                writer.WriteEndElement();
            }
            if (container.ba != null)
            {
                WriteStartElement(writer, "a", "hsl", ANamespaceUri);
                // hue, sat and lum are each left out when 0, so a container with all three at 0
                // writes a bare a:hsl.
                WriteLong(writer, "hue", container.ba.d, 0);
                WriteLong(writer, "sat", container.ba.e, 0);
                WriteLong(writer, "lum", container.ba.f, 0);
                writer.WriteEndElement();
            }
            WriteContainerShadow(writer, "innerShdw", container.bb);
            if (container.bc != null)
            {
                WriteStartElement(writer, "a", "lum", ANamespaceUri);
                // bright and contrast go through WriteEdge, so each is left out when its value is
                // null or its b is 0.
                WriteEdge(writer, "bright", container.bc.c);
                WriteEdge(writer, "contrast", container.bc.d);
                writer.WriteEndElement();
            }
            if (container.bd != null)
            {
                WriteOuterShadow(writer, container.bd);
            }
            if (container.be != null)
            {
                WritePresetShadow(writer, container.be);
            }
            if (container.bf != null)
            {
                WriteReflection(writer, container.bf);
            }
            if (container.bg != null)
            {
                WriteStartElement(writer, "a", "relOff", ANamespaceUri);
                // tx and ty are each left out when 0.
                WriteLong(writer, "tx", container.bg.c, 0);
                WriteLong(writer, "ty", container.bg.d, 0);
                writer.WriteEndElement();
            }
            WriteRadius(writer, "softEdge", container.bh);
            if (container.bi != null)
            {
                WriteStartElement(writer, "a", "tint", ANamespaceUri);
                WriteLong(writer, "hue", container.bi.c, 0);
                WriteLong(writer, "amt", container.bi.d, 0);
                writer.WriteEndElement();
            }
            if (container.bj != null)
            {
                Transform2D2 transform = container.bj;
                WriteStartElement(writer, "a", "xfrm", ANamespaceUri);
                // Scales are compared with 100000, and skews and offsets with 0. For example, sx
                // 100000, sy 50000 and everything else 0 writes only sy="50000".
                WriteLong(writer, "sx", transform.b, 100000);
                WriteLong(writer, "sy", transform.c, 100000);
                WriteLong(writer, "kx", transform.d, 0);
                WriteLong(writer, "ky", transform.e, 0);
                WriteLong(writer, "tx", transform.f, 0);
                WriteLong(writer, "ty", transform.g, 0);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>An effect with no attributes (alphaCeiling, alphaFloor, grayscl), when the container has it.</summary>
        private static void WriteEmptyEffect(XmlWriter writer, string localName, EmptyElement effect)
        {
            // A null effect writes nothing; a present one is an element with no attributes or
            // children.
            if (effect != null)
            {
                WriteStartElement(writer, "a", localName, ANamespaceUri);
                writer.WriteEndElement();
            }
        }

        /// <summary>A threshold effect (alphaBiLevel, biLevel): its thresh, in thousandths of a percent.</summary>
        private static void WriteThreshold(XmlWriter writer, string localName, ThresholdEffect effect)
        {
            if (effect != null)
            {
                WriteStartElement(writer, "a", localName, ANamespaceUri);
                // thresh is written for every present effect, even when it is 0, using the
                // invariant culture.
                writer.WriteAttributeString("thresh", effect.b.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
        }

        /// <summary>A radius effect (alphaOutset, softEdge): its rad in EMUs.</summary>
        private static void WriteRadius(XmlWriter writer, string localName, RadiusValue effect)
        {
            if (effect != null)
            {
                WriteStartElement(writer, "a", localName, ANamespaceUri);
                // rad is dropped when 0, leaving a bare element that still marks the effect as
                // present.
                WriteLong(writer, "rad", effect.b, 0);
                writer.WriteEndElement();
            }
        }

        /// <summary>A shadow of a container (innerShdw, outerShdw as the reader keeps them): blur radius, distance, direction and colour.</summary>
        private static void WriteContainerShadow(XmlWriter writer, string localName, InnerShadowModel shadow)
        {
            if (shadow != null)
            {
                WriteStartElement(writer, "a", localName, ANamespaceUri);
                // blurRad, dist and dir are each left out when 0, and all of them precede the
                // colour child.
                WriteLong(writer, "blurRad", shadow.p, 0);
                WriteLong(writer, "dist", shadow.q, 0);
                WriteLong(writer, "dir", shadow.r, 0);
                WriteColor(writer, shadow.j, shadow.k, shadow.l, shadow.m, shadow.n);
                writer.WriteEndElement();
            }
        }

        /// <summary>A fill overlay (of an effect list or a container): its blend mode and its fill.</summary>
        private static void WriteFillOverlay(XmlWriter writer, FillOverlay overlay, DrawingContext context)
        {
            // blend is optional here; the chosen fill, if any, follows as the only child.
            WriteStartElement(writer, "a", "fillOverlay", ANamespaceUri);
            if (overlay.b != null)
            {
                writer.WriteAttributeString("blend", overlay.b);
            }
            WriteFillChoice(writer, overlay.h, overlay.i, overlay.j, overlay.k, overlay.l, overlay.m, context);
            writer.WriteEndElement();
        }

        /// <summary>The one fill of shape properties (spPr), a fill effect or a fill overlay: the first kind it holds.</summary>
        private static void WriteFillChoice(XmlWriter writer, AxisLineFormat noFill, ColorReference solid, GradientFillProperties gradient, BlipFill picture, GradientFillModel pattern, GroupFill group, DrawingContext context)
        {
            // The order of these tests is a priority. If more than one kind of fill is set, only
            // the first is written and the rest are dropped. If none is set, nothing is written
            // and the caller's element stays empty.
            if (noFill != null)
            {
                WriteNoFill(writer, "a", "noFill", ANamespaceUri, noFill);
            }
            else if (solid != null)
            {
                WriteSolidFill(writer, "a", "solidFill", ANamespaceUri, solid);
            }
            else if (gradient != null)
            {
                WriteGradientFill(writer, "a", "gradFill", ANamespaceUri, gradient);
            }
            else if (picture != null)
            {
                WriteBlipFill(writer, "a", "blipFill", ANamespaceUri, picture, context);
            }
            else if (pattern != null)
            {
                WritePatternFill(writer, "a", "pattFill", ANamespaceUri, pattern);
            }
            else if (group != null)
            {
                WriteGroupFill(writer, "a", "grpFill", ANamespaceUri, group);
            }
        }
    }
}
