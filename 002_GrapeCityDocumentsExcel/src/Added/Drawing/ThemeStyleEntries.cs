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
                        line.s = ThemeStyleForms.ReadGradientFill(child, null);
                        break;
                    case "pattFill":
                        line.t = ThemeStyleForms.ReadPatternFill(child, null);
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
    /// with the changes the formats keep (tint, shade, luminance modulation and offset, alpha);
    /// the placeholder colour phClr is the given colour (the style reference's) when one is given,
    /// else the scheme colour phClr.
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
                if (ReadColor(child, null, out ExtendedColor rgb, out PresetColor scheme, out SystemColor system))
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
        public static void ReadChoice(XmlElementForm form, ColorEntry placeholder, ColorChoice choice)
        {
            foreach (XmlElementForm child in Elements(form))
            {
                if (ReadColor(child, placeholder, out ExtendedColor rgb, out PresetColor scheme, out SystemColor system))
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
        public static GradientFillProperties ReadGradientFill(XmlElementForm form, ColorEntry placeholder)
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
                            ReadChoice(stopForm, placeholder, stop);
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
        public static GradientFillModel ReadPatternFill(XmlElementForm form, ColorEntry placeholder)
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
                    ReadChoice(child, placeholder, pattern.a);
                }
                else if (child.Name == "bgClr")
                {
                    pattern.b = new ColorChoice();
                    ReadChoice(child, placeholder, pattern.b);
                }
            }
            return pattern;
        }

        /// <summary>Whether a colour is the style matrix's placeholder (the scheme colour phClr).</summary>
        public static bool IsPlaceholder(PresetColor scheme)
        {
            return scheme != null && scheme.bf == OoThemeColorKind.phClr;
        }

        /// <summary>
        /// A colour element (srgbClr, schemeClr, sysClr) with its changes. The placeholder phClr
        /// becomes the given colour with the element's changes after its own, when one is given.
        /// </summary>
        private static bool ReadColor(XmlElementForm form, ColorEntry placeholder, out ExtendedColor rgb, out PresetColor scheme, out SystemColor system)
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
                    if (kind == OoThemeColorKind.phClr && placeholder != null && (placeholder.afl != null || placeholder.afo != null || placeholder.afn != null))
                    {
                        if (placeholder.afo != null)
                        {
                            scheme = new PresetColor { bf = placeholder.afo.bf };
                            CopyChanges(placeholder.afo, scheme);
                            changes = scheme;
                        }
                        else if (placeholder.afl != null)
                        {
                            rgb = new ExtendedColor { ValHex = placeholder.afl.ValHex };
                            CopyChanges(placeholder.afl, rgb);
                            changes = rgb;
                        }
                        else
                        {
                            system = new SystemColor { Value = placeholder.afn.Value, LastClr = placeholder.afn.LastClr };
                            CopyChanges(placeholder.afn, system);
                            changes = system;
                        }
                    }
                    else
                    {
                        scheme = new PresetColor { bf = kind };
                        changes = scheme;
                    }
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

        private static void CopyChanges(ColorTransformLists from, ColorTransformLists to)
        {
            to.TintSequence.AddRange(from.TintSequence);
            to.ShadeSequence.AddRange(from.ShadeSequence);
            to.AlphaSequence.AddRange(from.AlphaSequence);
            to.LumModSequence.AddRange(from.LumModSequence);
            to.LumOffSequence.AddRange(from.LumOffSequence);
            to.SatModSequence.AddRange(from.SatModSequence);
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
    /// A shape's style reference takes the theme's style matrix entries its fill and line
    /// references name (ShapeCollection.ApplyThemeStyles): the fill or line format loads the
    /// entry as it loads a shape's own fill or line, the entry's placeholder colour (phClr) being
    /// the colour the reference gave the format.
    /// </summary>
    internal static class ThemeStyleApply
    {
        /// <summary>
        /// The fill takes a fill of the style matrix. With resolvePlaceholder, the placeholder
        /// colour is the fill's own colour (the reference's); without it, it stays the scheme
        /// colour phClr. A picture fill of the theme (blipFill) names its picture by the theme
        /// part's relationships, which the kept entry does not reach: the fill keeps its solid
        /// colour then.
        /// </summary>
        public static void ApplyFillStyle(this ExtendedFillFormat format, LineColorChoice fill, ICultureProvider context, bool resolvePlaceholder)
        {
            if (fill == null || fill.Form == null)
            {
                return;
            }
            ColorEntry placeholder = resolvePlaceholder ? format.azu(context, false) : null;
            switch (fill.Kind)
            {
                case "noFill":
                    ShapeColor color = (ShapeColor)format.Color;
                    color.BeginUpdate();
                    color.ColorType = SolidColorType.None;
                    color.EndUpdate();
                    break;
                case "solidFill":
                    GradientStopModel choice = new GradientStopModel();
                    ThemeStyleForms.ReadChoice(fill.Form, placeholder, choice);
                    if (resolvePlaceholder && ThemeStyleForms.IsPlaceholder(choice.aft))
                    {
                        // The reference gave the fill no colour to stand for the placeholder:
                        // the fill is solid in the colour it has.
                        format.Solid();
                        break;
                    }
                    format.baf(new ColorReference { afq = choice.afq, aft = choice.aft, afs = choice.afs }, context);
                    break;
                case "gradFill":
                    format.baf(ThemeStyleForms.ReadGradientFill(fill.Form, placeholder), context);
                    break;
                case "pattFill":
                    format.baf(ThemeStyleForms.ReadPatternFill(fill.Form, placeholder), context);
                    break;
                case "grpFill":
                    format.baf(new GroupFill(), context);
                    break;
                case "blipFill":
                    format.Solid();
                    break;
            }
        }

        /// <summary>
        /// The line takes a line of the style matrix (its width, compound kind, cap, join and dash,
        /// and its fill). With keepPlaceholderColor, a solid fill of the placeholder colour leaves
        /// the line its own colour (the reference's), with the placeholder's changes applied to it.
        /// </summary>
        public static void ApplyLineStyle(this LineFormat format, AxisStyleSettings line, ICultureProvider context, bool keepPlaceholderColor)
        {
            if (line == null)
            {
                return;
            }
            if (keepPlaceholderColor && line.r != null && ThemeStyleForms.IsPlaceholder(line.r.aft))
            {
                ColorEntry own = format.u.azu(context, false);
                PresetColor changes = line.r.aft;
                if (own != null && own.afo != null)
                {
                    PresetColor scheme = new PresetColor { bf = own.afo.bf };
                    Append(own.afo, changes, scheme);
                    line.r = new ColorReference { aft = scheme };
                }
                else if (own != null && own.afl != null)
                {
                    ExtendedColor rgb = new ExtendedColor { ValHex = own.afl.ValHex };
                    Append(own.afl, changes, rgb);
                    line.r = new ColorReference { afq = rgb };
                }
                else if (own != null && own.afn != null)
                {
                    SystemColor system = new SystemColor { Value = own.afn.Value, LastClr = own.afn.LastClr };
                    Append(own.afn, changes, system);
                    line.r = new ColorReference { afs = system };
                }
                else
                {
                    line.r = null;
                }
            }
            format.baf(line, context);
        }

        private static void Append(ColorTransformLists own, ColorTransformLists changes, ColorTransformLists to)
        {
            foreach (ColorTransformLists from in new[] { own, changes })
            {
                to.TintSequence.AddRange(from.TintSequence);
                to.ShadeSequence.AddRange(from.ShadeSequence);
                to.AlphaSequence.AddRange(from.AlphaSequence);
                to.LumModSequence.AddRange(from.LumModSequence);
                to.LumOffSequence.AddRange(from.LumOffSequence);
                to.SatModSequence.AddRange(from.SatModSequence);
            }
        }
    }
}
