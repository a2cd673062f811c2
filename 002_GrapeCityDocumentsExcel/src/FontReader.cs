/*
 * Turns a font element of a workbook's XML into a FontInfo2 by walking its child elements once.
 * For each child it knows, it stores the value and adds that part's bit to ncr, so the result
 * records both what the element says and which parts it sets. Colours go through Color, which
 * reads a CT_Color's attributes through a lookup function, so the same rules serve an XmlReader or
 * any other attribute source. IsOn and Underline turn val strings into values, treating a missing
 * val as on or single.
 */
using System;
using System.Globalization;
using System.Xml;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Reads the fonts of a workbook's XML parts.
    /// </summary>
    internal static partial class FontReader
    {
        /// <summary>
        /// Reads a font element (a styles font, or a rich text run's rPr) the reader stands on: b,
        /// i, strike, outline, shadow, condense, extend (on unless val is "0" or "false"), u
        /// (single when it has no val), sz, color, name or rFont, family, charset, scheme and
        /// vertAlign. Flags records which of them the element sets. The reader ends on the
        /// element's last node.
        /// </summary>
        public static FontInfo2 ReadFont(XmlReader reader)
        {
            FontInfo2 font = new FontInfo2();
            // MoveToElement brings the reader back from any attribute it stands on, so
            // IsEmptyElement and Depth describe the font element itself.
            reader.MoveToElement();
            // An empty element such as <font/> has no children, so the new font is returned with
            // no flags set.
            if (reader.IsEmptyElement)
            {
                return font;
            }
            // Children lie deeper than this depth, so the first node back at or above it is the
            // end tag; the loop stops there and leaves the reader on it.
            int depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.Depth <= depth)
                {
                    break;
                }
                // Text, whitespace and end tags of the children are skipped, because only element
                // start nodes carry values.
                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                // Each child keeps its value in its val attribute, except color, which reads its
                // own attributes.
                string val = reader.GetAttribute("val");
                switch (reader.LocalName)
                {
                    case "b":
                        font.h = IsOn(val);
                        font.ncr |= FontProperties.Bold;
                        break;
                    case "i":
                        font.i = IsOn(val);
                        font.ncr |= FontProperties.Italic;
                        break;
                    case "strike":
                        font.k = IsOn(val);
                        font.ncr |= FontProperties.Strike;
                        break;
                    case "outline":
                        font.n = IsOn(val);
                        font.ncr |= FontProperties.Outline;
                        break;
                    case "shadow":
                        font.m = IsOn(val);
                        font.ncr |= FontProperties.Shadow;
                        break;
                    case "condense":
                        font.Condense = IsOn(val);
                        font.ncr |= FontProperties.Condense;
                        break;
                    case "extend":
                        font.Extend = IsOn(val);
                        font.ncr |= FontProperties.Extend;
                        break;
                    case "u":
                        font.j = Underline(val);
                        font.ncr |= FontProperties.Underline;
                        break;
                    case "sz":
                        // An sz without val leaves the size and its flag untouched, so the part
                        // stays unset rather than becoming zero; name, family and charset follow
                        // the same rule.
                        if (val != null)
                        {
                            // InvariantCulture keeps "10.5" read as ten and a half whatever the
                            // machine's culture is.
                            font.r = double.Parse(val, NumberStyles.Float, CultureInfo.InvariantCulture);
                            font.ncr |= FontProperties.Size;
                        }
                        break;
                    case "color":
                        font.ncs = Color(reader);
                        font.ncr |= FontProperties.Color;
                        break;
                    case "name":
                    // rFont is the name element of a rich text run's rPr, and both fill the same
                    // field.
                    case "rFont":
                        if (val != null)
                        {
                            font.ncu = val;
                            font.ncr |= FontProperties.Name;
                        }
                        break;
                    case "family":
                        if (val != null)
                        {
                            font.ncv = int.Parse(val, NumberStyles.Integer, CultureInfo.InvariantCulture);
                            font.ncr |= FontProperties.Family;
                        }
                        break;
                    case "charset":
                        if (val != null)
                        {
                            font.CharSet = int.Parse(val, NumberStyles.Integer, CultureInfo.InvariantCulture);
                            font.ncr |= FontProperties.CharSet;
                        }
                        break;
                    case "scheme":
                        // Any val other than major or minor, including a missing val, gives
                        // ThemeFont.None, but the Scheme flag is still set.
                        font.g = val == "major" ? ThemeFont.Major : val == "minor" ? ThemeFont.Minor : ThemeFont.None;
                        font.ncr |= FontProperties.Scheme;
                        break;
                    case "vertAlign":
                        // Any value other than superscript or subscript, including a missing val,
                        // gives Baseline with the flag still set.
                        font.l = val == "superscript" ? ScriptPosition.Superscript : val == "subscript" ? ScriptPosition.Subscript : ScriptPosition.Baseline;
                        font.ncr |= FontProperties.VertAlign;
                        break;
                }
            }
            return font;
        }

        /// <summary>
        /// A CT_Color: auto, an ARGB value (rgb), a palette index (indexed) or a theme colour
        /// (theme), each with its tint.
        /// </summary>
        internal static ThemeColor2 Color(XmlReader reader)
        {
            return Color(name => reader.GetAttribute(name));
        }

        /// <summary>
        /// A CT_Color from its attributes as the given lookup gives them (null for one left out).
        /// </summary>
        internal static ThemeColor2 Color(Func<string, string> attribute)
        {
            ThemeColor2 color = new ThemeColor2();
            string value;
            // auto is checked first and counts as "0" when absent, so an auto colour ignores any
            // rgb, theme or indexed attribute. Among those three, rgb wins over theme, and theme
            // wins over indexed.
            if (IsOn(attribute("auto") ?? "0"))
            {
                color.Kind = ColorKind.Auto;
            }
            else if ((value = attribute("rgb")) != null)
            {
                color.Kind = ColorKind.RGB;
                color.Value = ThemeColor2.ParseHex(value);
            }
            else if ((value = attribute("theme")) != null)
            {
                color.Kind = ColorKind.Theme;
                color.Value = int.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
            }
            else if ((value = attribute("indexed")) != null)
            {
                color.Kind = ColorKind.Index;
                color.Value = int.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
            }
            // Tint applies to every kind and is 0 when absent. For example, tint="-0.25" with
            // theme="1" keeps kind Theme, value 1 and tint -0.25.
            string tint = attribute("tint");
            color.Tint = tint != null ? double.Parse(tint, NumberStyles.Float, CultureInfo.InvariantCulture) : 0.0;
            // Every component is marked set, even when no attribute matched and the kind stays at
            // its default.
            color.Flags = ColorComponents.All;
            return color;
        }

        /// <summary>
        /// An xsd:boolean val: a missing val is on (the element itself says so).
        /// </summary>
        private static bool IsOn(string val)
        {
            // Only "0" and "false" turn a part off; "1", "true", null and any other string read as
            // on.
            return val == null || !(val == "0" || val == "false");
        }

        private static UnderlineType Underline(string val)
        {
            switch (val)
            {
                // A bare <u/> means a single underline.
                case null:
                case "single":
                    return UnderlineType.Single;
                case "double":
                    return UnderlineType.Double;
                case "singleAccounting":
                    return UnderlineType.SingleAccounting;
                case "doubleAccounting":
                    return UnderlineType.DoubleAccounting;
                // Unrecognised values, including "none", give no underline, while the caller still
                // sets the Underline flag.
                default:
                    return UnderlineType.None;
            }
        }
    }
}
