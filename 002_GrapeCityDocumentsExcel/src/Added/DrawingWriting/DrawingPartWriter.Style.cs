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
        internal static void lo(XmlWriter writer, string prefix, string localName, string ns, ShapeStyle2 style)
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
            if (color == null)
            {
                return;
            }
            if (color.afk != null)
            {
                WriteStartElement(writer, "a", "scrgbClr", ANamespaceUri);
                writer.WriteAttributeString("r", Percent(color.afk.R));
                writer.WriteAttributeString("g", Percent(color.afk.G));
                writer.WriteAttributeString("b", Percent(color.afk.B));
                WriteColorChanges(writer, color.afk);
                writer.WriteEndElement();
            }
            else if (color.afl != null)
            {
                WriteStartElement(writer, "a", "srgbClr", ANamespaceUri);
                writer.WriteAttributeString("val", Hex(color.afl.ValHex));
                WriteColorChanges(writer, color.afl);
                writer.WriteEndElement();
            }
            else if (color.afm != null)
            {
                WriteStartElement(writer, "a", "hslClr", ANamespaceUri);
                writer.WriteAttributeString("hue", color.afm.Hue.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("sat", Percent(color.afm.Saturation));
                writer.WriteAttributeString("lum", Percent(color.afm.Luminance));
                WriteColorChanges(writer, color.afm);
                writer.WriteEndElement();
            }
            else if (color.afn != null)
            {
                WriteStartElement(writer, "a", "sysClr", ANamespaceUri);
                writer.WriteAttributeString("val", color.afn.Value.ToString());
                if (color.afn.LastClr != null)
                {
                    writer.WriteAttributeString("lastClr", Hex(color.afn.LastClr));
                }
                WriteColorChanges(writer, color.afn);
                writer.WriteEndElement();
            }
            else if (color.afo != null)
            {
                // The entry keeps its scheme colour in this slot: bf is the scheme colour's name.
                WriteStartElement(writer, "a", "schemeClr", ANamespaceUri);
                writer.WriteAttributeString("val", color.afo.bf.ToString());
                WriteColorChanges(writer, color.afo);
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
