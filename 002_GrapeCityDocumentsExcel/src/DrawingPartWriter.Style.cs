using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The drawing part writer's shape style (a:style: lnRef, fillRef, effectRef, fontRef) and the
    /// DrawingML colour it and the fills name (scrgbClr, srgbClr, hslClr, sysClr, schemeClr, each
    /// with its colour changes in the schema's order).
    /// </summary>
    internal partial class DrawingPartWriter
    {
        /// <summary>style: the line, fill and effect references of the theme's style matrix and the font reference, each with the colour that stands in for phClr.</summary>
        internal static void WriteShapeStyle(XmlWriter writer, string prefix, string localName, string ns, ShapeStyle2 style)
        {
            WriteStartElement(writer, prefix, localName, ns);
            WriteStyleReference(writer, "lnRef", style.e);
            WriteStyleReference(writer, "fillRef", style.f);
            WriteStyleReference(writer, "effectRef", style.g);
            if (style.h != null)
            {
                WriteStartElement(writer, "a", "fontRef", ANamespaceUri);
                writer.WriteAttributeString("idx", style.h.t.ToString());
                WriteColor(writer, style.h.s);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private static void WriteStyleReference(XmlWriter writer, string localName, ColorReference2 reference)
        {
            if (reference == null)
            {
                return;
            }
            WriteStartElement(writer, "a", localName, ANamespaceUri);
            writer.WriteAttributeString("idx", reference.c.ToString(CultureInfo.InvariantCulture));
            WriteColor(writer, reference.d);
            writer.WriteEndElement();
        }

        /// <summary>The colour of a colour choice, the first of its kinds that is given (none: nothing written).</summary>
        internal static void WriteColor(XmlWriter writer, ColorEntry color)
        {
            if (color != null)
            {
                WriteColor(writer, color.afk, color.afl, color.afm, color.afn, color.afo);
            }
        }

        /// <summary>The colour of a colour choice as the fills and gradient stops keep it (ColorChoice's letters).</summary>
        internal static void WriteColor(XmlWriter writer, ColorChoice color)
        {
            if (color != null)
            {
                WriteColor(writer, color.afp, color.afq, color.afr, color.afs, color.aft);
            }
        }

        /// <summary>
        /// The first colour given of scrgbClr, srgbClr, hslClr, sysClr and schemeClr (the choices keep
        /// their scheme colour in a PresetColor whose bf is the scheme colour's name).
        /// </summary>
        internal static void WriteColor(XmlWriter writer, RgbColor scRgb, ExtendedColor sRgb, HslColor hsl, SystemColor system, PresetColor scheme)
        {
            if (scRgb != null)
            {
                WriteStartElement(writer, "a", "scrgbClr", ANamespaceUri);
                writer.WriteAttributeString("r", Percent(scRgb.R));
                writer.WriteAttributeString("g", Percent(scRgb.G));
                writer.WriteAttributeString("b", Percent(scRgb.B));
                WriteColorChanges(writer, scRgb);
                writer.WriteEndElement();
            }
            else if (sRgb != null)
            {
                WriteStartElement(writer, "a", "srgbClr", ANamespaceUri);
                writer.WriteAttributeString("val", Hex(sRgb.ValHex));
                WriteColorChanges(writer, sRgb);
                writer.WriteEndElement();
            }
            else if (hsl != null)
            {
                WriteStartElement(writer, "a", "hslClr", ANamespaceUri);
                writer.WriteAttributeString("hue", hsl.Hue.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("sat", Percent(hsl.Saturation));
                writer.WriteAttributeString("lum", Percent(hsl.Luminance));
                WriteColorChanges(writer, hsl);
                writer.WriteEndElement();
            }
            else if (system != null)
            {
                WriteStartElement(writer, "a", "sysClr", ANamespaceUri);
                writer.WriteAttributeString("val", system.Value.ToString());
                if (system.LastClr != null)
                {
                    writer.WriteAttributeString("lastClr", Hex(system.LastClr));
                }
                WriteColorChanges(writer, system);
                writer.WriteEndElement();
            }
            else if (scheme != null)
            {
                WriteStartElement(writer, "a", "schemeClr", ANamespaceUri);
                writer.WriteAttributeString("val", scheme.bf.ToString());
                WriteColorChanges(writer, scheme);
                writer.WriteEndElement();
            }
        }

        /// <summary>A colour's changes, kind by kind in the order of the schema's colour transform group.</summary>
        private static void WriteColorChanges(XmlWriter writer, ColorTransformLists changes)
        {
            WriteValues(writer, "tint", changes.TintSequence, t => Percent(t.b));
            WriteValues(writer, "shade", changes.ShadeSequence, t => Percent(t.b));
            WriteValues(writer, "comp", changes.CompSequence, null);
            WriteValues(writer, "inv", changes.InvSequence, null);
            WriteValues(writer, "gray", changes.GraySequence, null);
            WriteValues(writer, "alpha", changes.AlphaSequence, t => Percent(t.b));
            WriteValues(writer, "alphaOff", changes.AlphaOffSequence, t => Percent(t.Value));
            WriteValues(writer, "alphaMod", changes.AlphaModSequence, t => Percent(t.Value));
            WriteValues(writer, "hue", changes.HueSequence, t => t.Value.ToString(CultureInfo.InvariantCulture));
            WriteValues(writer, "hueOff", changes.HueOffSequence, t => t.Value.ToString(CultureInfo.InvariantCulture));
            WriteValues(writer, "hueMod", changes.HueModSequence, t => Percent(t.Value));
            WriteValues(writer, "sat", changes.SatSequence, Number);
            WriteValues(writer, "satOff", changes.SatOffSequence, Number);
            WriteValues(writer, "satMod", changes.SatModSequence, Number);
            WriteValues(writer, "lum", changes.LumSequence, Number);
            WriteValues(writer, "lumOff", changes.LumOffSequence, Number);
            WriteValues(writer, "lumMod", changes.LumModSequence, Number);
            WriteValues(writer, "red", changes.RedSequence, Number);
            WriteValues(writer, "redOff", changes.RedOffSequence, Number);
            WriteValues(writer, "redMod", changes.RedModSequence, Number);
            WriteValues(writer, "green", changes.GreenSequence, Number);
            WriteValues(writer, "greenOff", changes.GreenOffSequence, Number);
            WriteValues(writer, "greenMod", changes.GreenModSequence, Number);
            WriteValues(writer, "blue", changes.BlueSequence, Number);
            WriteValues(writer, "blueOff", changes.BlueOffSequence, Number);
            WriteValues(writer, "blueMod", changes.BlueModSequence, Number);
            WriteValues(writer, "gamma", changes.GammaSequence, null);
            WriteValues(writer, "invGamma", changes.InvGammaSequence, null);
        }

        /// <summary>One element per change, with its val where the kind has one (valueOf null: an empty element).</summary>
        private static void WriteValues<T>(XmlWriter writer, string localName, List<T> values, Func<T, string> valueOf)
        {
            foreach (T value in values)
            {
                WriteStartElement(writer, "a", localName, ANamespaceUri);
                if (valueOf != null)
                {
                    writer.WriteAttributeString("val", valueOf(value));
                }
                writer.WriteEndElement();
            }
        }

        private static string Number(PercentageTransform transform)
        {
            return transform.b.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>A percentage in the thousandths of a percent DrawingML writes (0 when not given).</summary>
        private static string Percent(PercentageValue value)
        {
            return (value?.b ?? 0).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Red, green and blue bytes as six hexadecimal digits.</summary>
        private static string Hex(byte[] rgb)
        {
            if (rgb == null || rgb.Length < 3)
            {
                return "000000";
            }
            int start = rgb.Length - 3;
            return string.Format(CultureInfo.InvariantCulture, "{0:X2}{1:X2}{2:X2}", rgb[start], rgb[start + 1], rgb[start + 2]);
        }
    }
}
