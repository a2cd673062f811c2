using System;
using System.Collections.Generic;
using System.Globalization;

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// A fill of a theme's style matrix (an entry of a:fillStyleLst or a:bgFillStyleLst, as
    /// ThemeXmlReader reads it): the fill element as written (noFill, solidFill, gradFill,
    /// blipFill, pattFill or grpFill). Shapes take it by their style's fill reference
    /// (ShapeCollection.ApplyThemeStyles, ExtendedFillFormat.ApplyFillStyle); its colours may be
    /// the placeholder (phClr) that stands for the reference's own colour.
    /// </summary>
    internal sealed class LineColorChoice
    {
        public LineColorChoice(XmlElementForm form)
        {
            this.Form = form;
        }

        /// <summary>The fill element as read.</summary>
        public XmlElementForm Form { get; }

        /// <summary>The kind of fill: the element's local name.</summary>
        public string Kind => this.Form?.Name;

        /// <summary>
        /// The fill as the shape's fill model: no fill, a solid colour, a gradient, a pattern or
        /// the group's fill (a placeholder colour is kept as the scheme colour phClr). A picture
        /// fill of the theme (blipFill) names its picture by the theme part's relationships, which
        /// the kept element does not reach: it gives no model.
        /// </summary>
        public ShapeFillBase ToFill()
        {
            switch (this.Kind)
            {
                case "noFill":
                    return new AxisLineFormat();
                case "solidFill":
                    return ThemeStyleForms.ReadSolidFill(this.Form);
                case "gradFill":
                    return ThemeStyleForms.ReadGradientFill(this.Form);
                case "pattFill":
                    return ThemeStyleForms.ReadPatternFill(this.Form);
                case "grpFill":
                    return new GroupFill();
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// A line of a theme's style matrix (an a:ln of a:lnStyleLst, as ThemeXmlReader reads it):
    /// the line element as written. Shapes take it by their style's line reference
    /// (ShapeCollection.ApplyThemeStyles: LineFormat.ApplyLineStyle of ToLineFormat).
    /// </summary>
    internal sealed class LineStyleEntry
    {
        public LineStyleEntry(XmlElementForm form)
        {
            this.Form = form;
        }

        /// <summary>The line element as read.</summary>
        public XmlElementForm Form { get; }

        /// <summary>
        /// The line as the shape's line model (a:ln): its width, cap, compound kind and alignment,
        /// its fill (no fill, a solid colour, a gradient or a pattern; a placeholder colour is kept
        /// as the scheme colour phClr), its preset dash and its join.
        /// </summary>
        public AxisStyleSettings ToLineFormat()
        {
            AxisStyleSettings line = new AxisStyleSettings();
            if (this.Form == null)
            {
                return line;
            }
            string width = ThemeStyleForms.Attribute(this.Form, "w");
            if (width != null)
            {
                line.ad = long.Parse(width, CultureInfo.InvariantCulture);
            }
            ThemeStyleForms.TryEnum(ThemeStyleForms.Attribute(this.Form, "cap"), ref line.ae);
            ThemeStyleForms.TryEnum(ThemeStyleForms.Attribute(this.Form, "cmpd"), ref line.af);
            ThemeStyleForms.TryEnum(ThemeStyleForms.Attribute(this.Form, "algn"), ref line.ag);
            foreach (XmlElementForm child in ThemeStyleForms.Elements(this.Form))
            {
                switch (child.Name)
                {
                    case "noFill":
                        line.q = new AxisLineFormat();
                        break;
                    case "solidFill":
                        line.r = ThemeStyleForms.ReadSolidFill(child);
                        break;
                    case "gradFill":
                        line.s = ThemeStyleForms.ReadGradientFill(child);
                        break;
                    case "pattFill":
                        line.t = ThemeStyleForms.ReadPatternFill(child);
                        break;
                    case "prstDash":
                        PresetDashType dash = PresetDashType.solid;
                        ThemeStyleForms.TryEnum(ThemeStyleForms.Attribute(child, "val"), ref dash);
                        line.u = new PresetDash { c = dash };
                        break;
                    case "round":
                        line.x = new RoundJoin();
                        break;
                    case "bevel":
                        line.y = new BevelJoin();
                        break;
                    case "miter":
                        line.z = new MiterJoin();
                        break;
                }
            }
            return line;
        }
    }

    /// <summary>
    /// Reads the fills and colours of a theme's style matrix from their element forms into the
    /// DrawingML models the shapes' fill and line formats load (ColorReference, ColorChoice,
    /// GradientFillProperties, GradientFillModel). A colour is an sRGB, scheme or system colour
    /// with the changes the formats keep (tint, shade, luminance modulation and offset, alpha,
    /// saturation modulation); the placeholder colour is the scheme colour phClr.
    /// </summary>
    internal static class ThemeStyleForms
    {
        public static string Attribute(XmlElementForm form, string name)
        {
            foreach (KeyValuePair<string, string> attribute in form.Attributes)
            {
                if (attribute.Key == name)
                {
                    return attribute.Value;
                }
            }
            return null;
        }

        public static IEnumerable<XmlElementForm> Elements(XmlElementForm form)
        {
            foreach (object child in form.Children)
            {
                if (child is XmlElementForm element)
                {
                    yield return element;
                }
            }
        }

        public static void TryEnum<T>(string text, ref T value) where T : struct
        {
            if (text != null && Enum.TryParse(text, false, out T parsed))
            {
                value = parsed;
            }
        }

        /// <summary>A solid fill (a:solidFill) and its colour.</summary>
        public static ColorReference ReadSolidFill(XmlElementForm form)
        {
            ColorReference fill = new ColorReference();
            foreach (XmlElementForm child in Elements(form))
            {
                if (ReadColor(child, out ExtendedColor rgb, out PresetColor scheme, out SystemColor system))
                {
                    fill.afq = rgb;
                    fill.aft = scheme;
                    fill.afs = system;
                    break;
                }
            }
            return fill;
        }

        /// <summary>The colour of a colour element's parent (a stop, a pattern's fore or back colour) as a colour choice.</summary>
        public static void ReadChoice(XmlElementForm form, ColorChoice choice)
        {
            foreach (XmlElementForm child in Elements(form))
            {
                if (ReadColor(child, out ExtendedColor rgb, out PresetColor scheme, out SystemColor system))
                {
                    choice.afq = rgb;
                    choice.aft = scheme;
                    choice.afs = system;
                    return;
                }
            }
        }

        /// <summary>
        /// A gradient fill (a:gradFill): its stops (a:gsLst, pos in thousandths of a percent), its
        /// linear direction (a:lin ang, scaled) or path (a:path), and whether it turns with the shape.
        /// </summary>
        public static GradientFillProperties ReadGradientFill(XmlElementForm form)
        {
            GradientFillProperties gradient = new GradientFillProperties();
            string rotate = Attribute(form, "rotWithShape");
            if (rotate != null)
            {
                gradient.g = rotate == "1" || rotate == "true";
            }
            foreach (XmlElementForm child in Elements(form))
            {
                switch (child.Name)
                {
                    case "gsLst":
                        gradient.a = new GradientStopList();
                        foreach (XmlElementForm stopForm in Elements(child))
                        {
                            if (stopForm.Name != "gs")
                            {
                                continue;
                            }
                            GradientStopModel stop = new GradientStopModel();
                            string position = Attribute(stopForm, "pos");
                            stop.a = new PercentageValue { b = position != null ? Percentage(position) : 0 };
                            ReadChoice(stopForm, stop);
                            gradient.a.c.Add(stop);
                        }
                        break;
                    case "lin":
                        string angle = Attribute(child, "ang");
                        string scaled = Attribute(child, "scaled");
                        gradient.b = new LinearGradient
                        {
                            e = angle != null ? int.Parse(angle, CultureInfo.InvariantCulture) : 0,
                            g = scaled == "1" || scaled == "true",
                        };
                        break;
                    case "path":
                        GradientPathType path = GradientPathType.rect;
                        TryEnum(Attribute(child, "path"), ref path);
                        gradient.c = new GradientPath { e = path };
                        break;
                }
            }
            return gradient;
        }

        /// <summary>A pattern fill (a:pattFill): its preset pattern and its fore (fgClr) and back (bgClr) colours.</summary>
        public static GradientFillModel ReadPatternFill(XmlElementForm form)
        {
            GradientFillModel pattern = new GradientFillModel();
            PresetGeometry preset = PresetGeometry.pct5;
            TryEnum(Attribute(form, "prst"), ref preset);
            pattern.c = preset;
            foreach (XmlElementForm child in Elements(form))
            {
                if (child.Name == "fgClr")
                {
                    pattern.a = new ColorChoice();
                    ReadChoice(child, pattern.a);
                }
                else if (child.Name == "bgClr")
                {
                    pattern.b = new ColorChoice();
                    ReadChoice(child, pattern.b);
                }
            }
            return pattern;
        }

        /// <summary>
        /// A colour element (srgbClr, schemeClr, sysClr) with its changes; false for another
        /// element.
        /// </summary>
        private static bool ReadColor(XmlElementForm form, out ExtendedColor rgb, out PresetColor scheme, out SystemColor system)
        {
            rgb = null;
            scheme = null;
            system = null;
            ColorTransformLists changes;
            string value = Attribute(form, "val");
            switch (form.Name)
            {
                case "srgbClr":
                    rgb = new ExtendedColor { ValHex = Hex(value) };
                    changes = rgb;
                    break;
                case "schemeClr":
                    OoThemeColorKind kind = OoThemeColorKind.phClr;
                    TryEnum(value, ref kind);
                    scheme = new PresetColor { bf = kind };
                    changes = scheme;
                    break;
                case "sysClr":
                    system = new SystemColor { LastClr = Hex(Attribute(form, "lastClr")) };
                    SystemColorName name = system.Value;
                    TryEnum(value, ref name);
                    system.Value = name;
                    changes = system;
                    break;
                default:
                    return false;
            }
            foreach (XmlElementForm change in Elements(form))
            {
                string amount = Attribute(change, "val");
                if (amount == null)
                {
                    continue;
                }
                int percentage = Percentage(amount);
                switch (change.Name)
                {
                    case "tint":
                        changes.TintSequence.Add(new FactorTransform { b = new PercentageValue { b = percentage } });
                        break;
                    case "shade":
                        changes.ShadeSequence.Add(new FactorTransform { b = new PercentageValue { b = percentage } });
                        break;
                    case "alpha":
                        changes.AlphaSequence.Add(new FactorTransform { b = new PercentageValue { b = percentage } });
                        break;
                    case "lumMod":
                        changes.LumModSequence.Add(new PercentageTransform { b = percentage });
                        break;
                    case "lumOff":
                        changes.LumOffSequence.Add(new PercentageTransform { b = percentage });
                        break;
                    case "satMod":
                        changes.SatModSequence.Add(new PercentageTransform { b = percentage });
                        break;
                }
            }
            return true;
        }

        /// <summary>A percentage in thousandths of a percent ("50000", or "50%" as the strict form writes it).</summary>
        private static int Percentage(string text)
        {
            if (text.EndsWith("%", StringComparison.Ordinal))
            {
                return (int)Math.Round(double.Parse(text.Substring(0, text.Length - 1), CultureInfo.InvariantCulture) * 1000d);
            }
            return int.Parse(text, CultureInfo.InvariantCulture);
        }

        private static byte[] Hex(string text)
        {
            if (text == null || text.Length != 6)
            {
                return null;
            }
            return new byte[]
            {
                byte.Parse(text.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture),
                byte.Parse(text.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture),
                byte.Parse(text.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture),
            };
        }
    }
}

namespace GrapeCity.Documents.Excel.Drawing
{
    using GrapeCity.Documents.Excel.Drawing.OOModels;

    /// <summary>
    /// A shape's style reference takes a fill of the theme's style matrix that its fill reference
    /// names (ShapeCollection.ApplyThemeStyles): the fill format loads the entry's fill model as a
    /// style fill (ExtendedFillFormat.ApplyFillStyle over ShapeFillBase, whose phColor makes the
    /// placeholder colour the reference's own).
    /// </summary>
    internal static class ThemeStyleApply
    {
        public static void ApplyFillStyle(this ExtendedFillFormat format, LineColorChoice fill, ICultureProvider context, bool phColor)
        {
            ShapeFillBase model = fill?.ToFill();
            if (model != null)
            {
                format.ApplyFillStyle(model, context, phColor);
            }
        }
    }
}
