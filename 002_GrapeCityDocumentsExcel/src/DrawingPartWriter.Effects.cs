/*
 * Writes an effect list model as one element holding up to eight optional effects, each emitted
 * only when its field is set, always in the same order. Most numeric attributes go through
 * WriteLong, which drops any value equal to the default it is given, so a model that holds
 * defaults writes a short element. Reflection, preset shadow and outer shadow are separate helpers
 * because the effect container writer calls them too. The fill overlay helper comes from the
 * container writer in turn.
 */
using System.Globalization;
using System.Xml;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using DrawingContext = GrapeCity.Documents.Excel.Drawing.DrawingContext;

namespace GrapeCity.Documents.Excel
{
    /// <summary>The drawing part writer's effect list (a:effectLst).</summary>
    internal partial class DrawingPartWriter
    {
        /// <summary>effectLst: blur, fill overlay, glow, inner shadow, outer shadow, preset shadow, reflection and soft edge, in the schema's order.</summary>
        internal static void WriteEffectList(XmlWriter writer, string prefix, string localName, string ns, EffectList effects, DrawingContext context)
        {
            // The blocks below must stay in this sequence, because reordering them reorders the
            // children in the output.
            WriteStartElement(writer, prefix, localName, ns);
            if (effects.i != null)
            {
                WriteStartElement(writer, "a", "blur", ANamespaceUri);
                WriteLong(writer, "rad", effects.i.c, 0);
                // grow is written only as "0", when d is false.
                if (!effects.i.d)
                {
                    writer.WriteAttributeString("grow", "0");
                }
                writer.WriteEndElement();
            }
            if (effects.j != null)
            {
                WriteFillOverlay(writer, effects.j, context);
            }
            if (effects.k != null)
            {
                WriteStartElement(writer, "a", "glow", ANamespaceUri);
                WriteLong(writer, "rad", effects.k.n, 0);
                WriteColor(writer, effects.k.h, effects.k.i, effects.k.j, effects.k.k, effects.k.l);
                writer.WriteEndElement();
            }
            if (effects.l != null)
            {
                // The inner shadow is written inline, with the same attributes and defaults as
                // WriteContainerShadow.
                InnerShadowModel shadow = effects.l;
                WriteStartElement(writer, "a", "innerShdw", ANamespaceUri);
                WriteLong(writer, "blurRad", shadow.p, 0);
                WriteLong(writer, "dist", shadow.q, 0);
                WriteLong(writer, "dir", shadow.r, 0);
                WriteColor(writer, shadow.j, shadow.k, shadow.l, shadow.m, shadow.n);
                writer.WriteEndElement();
            }
            if (effects.m != null)
            {
                WriteOuterShadow(writer, effects.m);
            }
            if (effects.n != null)
            {
                WritePresetShadow(writer, effects.n);
            }
            if (effects.o != null)
            {
                WriteReflection(writer, effects.o);
            }
            if (effects.p != null)
            {
                WriteStartElement(writer, "a", "softEdge", ANamespaceUri);
                // softEdge writes rad whenever the effect is present, including 0, using the
                // invariant culture.
                writer.WriteAttributeString("rad", effects.p.b.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>A reflection (a:reflection, of an effect list or a container).</summary>
        private static void WriteReflection(XmlWriter writer, GradientFillEffect reflection)
        {
            WriteStartElement(writer, "a", "reflection", ANamespaceUri);
            // Each last argument is the value its attribute is compared against. For example, stA
            // 100000 is left out and stA 0 is written as stA="0", while endA 0 is left out.
            WriteLong(writer, "blurRad", reflection.o, 0);
            WriteLong(writer, "stA", reflection.p, 100000);
            WriteLong(writer, "stPos", reflection.q, 0);
            WriteLong(writer, "endA", reflection.r, 0);
            WriteLong(writer, "endPos", reflection.s, 100000);
            WriteLong(writer, "dist", reflection.t, 0);
            WriteLong(writer, "dir", reflection.u, 0);
            WriteLong(writer, "fadeDir", reflection.v, 5400000);
            WriteLong(writer, "sx", reflection.w, 100000);
            WriteLong(writer, "sy", reflection.x, 100000);
            WriteLong(writer, "kx", reflection.y, 0);
            WriteLong(writer, "ky", reflection.z, 0);
            // algn is left out for RectAlignment.b; any other value is written by its enum member
            // name.
            if (reflection.aa != RectAlignment.b)
            {
                writer.WriteAttributeString("algn", reflection.aa.ToString());
            }
            // rotWithShape appears only as "0"; a true ab writes nothing.
            if (!reflection.ab)
            {
                writer.WriteAttributeString("rotWithShape", "0");
            }
            writer.WriteEndElement();
        }

        /// <summary>A preset shadow (a:prstShdw, of an effect list or a container): preset, distance, direction and colour.</summary>
        private static void WritePresetShadow(XmlWriter writer, PresetShadowModel shadow)
        {
            WriteStartElement(writer, "a", "prstShdw", ANamespaceUri);
            // prst is always written, by enum member name, while dist and dir are left out when 0.
            writer.WriteAttributeString("prst", shadow.p.ToString());
            WriteLong(writer, "dist", shadow.q, 0);
            WriteLong(writer, "dir", shadow.r, 0);
            WriteColor(writer, shadow.j, shadow.k, shadow.l, shadow.m, shadow.n);
            writer.WriteEndElement();
        }

        /// <summary>An outer shadow (a:outerShdw, of an effect list or a container): blur, distance, direction, scale, skew, alignment and colour.</summary>
        private static void WriteOuterShadow(XmlWriter writer, OuterShadowModel shadow)
        {
            WriteStartElement(writer, "a", "outerShdw", ANamespaceUri);
            WriteLong(writer, "blurRad", shadow.v, 0);
            WriteLong(writer, "dist", shadow.w, 0);
            WriteLong(writer, "dir", shadow.x, 0);
            // sx and sy come from nullable wrappers. A null y or z leaves the attribute out, and
            // so does a wrapper holding 100000.
            if (shadow.y != null)
            {
                WriteLong(writer, "sx", shadow.y.b, 100000);
            }
            if (shadow.z != null)
            {
                WriteLong(writer, "sy", shadow.z.b, 100000);
            }
            WriteLong(writer, "kx", shadow.aa, 0);
            WriteLong(writer, "ky", shadow.ab, 0);
            if (shadow.ac != RectAlignment.b)
            {
                writer.WriteAttributeString("algn", shadow.ac.ToString());
            }
            if (!shadow.ad)
            {
                writer.WriteAttributeString("rotWithShape", "0");
            }
            // The colour child comes last, after every attribute, as XmlWriter requires.
            WriteColor(writer, shadow.p, shadow.q, shadow.r, shadow.s, shadow.t);
            writer.WriteEndElement();
        }

        /// <summary>A whole-number attribute, left out when it holds its schema default.</summary>
        private static void WriteLong(XmlWriter writer, string name, long value, long schemaDefault)
        {
            // For example, a value of 0 against a default of 0 writes nothing, while 38100 against
            // 0 writes the attribute as "38100". The invariant culture keeps the text independent
            // of the current culture.
            if (value != schemaDefault)
            {
                writer.WriteAttributeString(name, value.ToString(CultureInfo.InvariantCulture));
            }
        }
    }
}
