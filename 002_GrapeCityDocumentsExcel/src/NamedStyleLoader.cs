using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The built-in named cell styles a style sheet starts its named style list with: a(context)
    /// the styles every workbook has (Normal, the number styles Comma, Comma [0], Currency,
    /// Currency [0] and Percent, and Good, Bad and Neutral), b(context) the two that come with
    /// hyperlinks (Hyperlink, Followed Hyperlink), which the style sheet adds once a hyperlink is
    /// used. Each is a style state as the style sheet keeps named styles: its name
    /// (FormatCodeText), its built-in id (FontIndex), the parts it applies (Include*), its format,
    /// neither hidden (IncludeCellControl) nor a changed built-in (IncludeQuotePrefix). The number
    /// styles take the culture's codes of their built-in number formats (ids 41 to 44 and 9).
    /// </summary>
    internal static class NamedStyleLoader
    {
        public static List<CellFormatState> a(ICultureProvider context)
        {
            FormatContext culture = context?.Culture;
            return new List<CellFormatState>
            {
                Normal(),
                NumberStyle("Comma", 3, Code(culture, 43, "_(* #,##0.00_);_(* \\(#,##0.00\\);_(* \"-\"??_);_(@_)")),
                NumberStyle("Currency", 4, Code(culture, 44, "_(\"$\"* #,##0.00_);_(\"$\"* \\(#,##0.00\\);_(\"$\"* \"-\"??_);_(@_)")),
                NumberStyle("Percent", 5, Code(culture, 9, "0%")),
                NumberStyle("Comma [0]", 6, Code(culture, 41, "_(* #,##0_);_(* \\(#,##0\\);_(* \"-\"_);_(@_)")),
                NumberStyle("Currency [0]", 7, Code(culture, 42, "_(\"$\"* #,##0_);_(\"$\"* \\(#,##0\\);_(\"$\"* \"-\"_);_(@_)")),
                FontAndFillStyle("Good", 26, unchecked((int)0xFF006100), unchecked((int)0xFFC6EFCE)),
                FontAndFillStyle("Bad", 27, unchecked((int)0xFF9C0006), unchecked((int)0xFFFFC7CE)),
                FontAndFillStyle("Neutral", 28, unchecked((int)0xFF9C5700), unchecked((int)0xFFFFEB9C)),
            };
        }

        public static List<CellFormatState> b(ICultureProvider context)
        {
            return new List<CellFormatState>
            {
                LinkStyle("Hyperlink", StyleSheet.HyperlinkStyleId, 10),
                LinkStyle("Followed Hyperlink", StyleSheet.HyperlinkStyleId + 1, 11),
            };
        }

        /// <summary>The culture's code of a built-in number format id, or the en-US one.</summary>
        private static string Code(FormatContext culture, int id, string fallback)
        {
            string[] codes = culture?.cp;
            if (codes != null && id - 1 < codes.Length && !string.IsNullOrEmpty(codes[id - 1]))
            {
                return codes[id - 1];
            }
            return fallback;
        }

        private static ThemeColor2 Rgb(int argb)
        {
            return new ThemeColor2 { Kind = ColorKind.RGB, Value = argb, Flags = ColorComponents.All };
        }

        private static ThemeColor2 Theme(int index)
        {
            return new ThemeColor2 { Kind = ColorKind.Theme, Value = index, Flags = ColorComponents.All };
        }

        private static CellFormatState State(string name, int id, CellFormat4 format)
        {
            return new CellFormatState
            {
                Format = format,
                FormatCodeText = name,
                FontIndex = id,
                IncludeFont = false,
                IncludeFill = false,
                IncludeBorder = false,
                IncludeAlignment = false,
                IncludeProtection = false,
                IncludeFormatCode = false,
            };
        }

        /// <summary>Normal: the workbook's body font (Calibri 11, the text colour of the theme, the minor font), every part applied.</summary>
        private static CellFormatState Normal()
        {
            FontInfo2 font = new FontInfo2();
            font.ncu = "Calibri";
            font.r = 11;
            font.ncs = Theme(1);
            font.ncv = 2;
            font.g = ThemeFont.Minor;
            font.ncr = FontProperties.Name | FontProperties.Size | FontProperties.Color | FontProperties.Family | FontProperties.Scheme;
            CellFormat4 format = new CellFormat4
            {
                Font = font,
                Fill = new PatternFill(),
                Border = new BorderCollection(),
                Alignment = new AlignmentInfo(),
                FormatCode = "General",
            };
            CellFormatState state = State("Normal", 0, format);
            state.IncludeFont = true;
            state.IncludeFill = true;
            state.IncludeBorder = true;
            state.IncludeAlignment = true;
            state.IncludeProtection = true;
            state.IncludeFormatCode = true;
            return state;
        }

        /// <summary>A number style: only its number format applies.</summary>
        private static CellFormatState NumberStyle(string name, int id, string code)
        {
            CellFormat4 format = new CellFormat4 { FormatCode = code, appliedFlags = StyleParts.FormatCode };
            CellFormatState state = State(name, id, format);
            state.IncludeFormatCode = true;
            return state;
        }

        /// <summary>Good, Bad, Neutral: a font colour on a solid fill.</summary>
        private static CellFormatState FontAndFillStyle(string name, int id, int fontColor, int fillColor)
        {
            FontInfo2 font = new FontInfo2();
            font.ncs = Rgb(fontColor);
            font.ncr = FontProperties.Color;
            PatternFill fill = new PatternFill();
            fill.PatternType = PatternType2.Solid;
            fill.ForegroundColor = Rgb(fillColor);
            fill.Flags = FillParts.PatterType | FillParts.Foreground;
            CellFormat4 format = new CellFormat4 { Font = font, Fill = fill, appliedFlags = StyleParts.Font | StyleParts.Fill };
            CellFormatState state = State(name, id, format);
            state.IncludeFont = true;
            state.IncludeFill = true;
            return state;
        }

        /// <summary>Hyperlink styles: the theme's link colour, underlined.</summary>
        private static CellFormatState LinkStyle(string name, int id, int themeColor)
        {
            FontInfo2 font = new FontInfo2();
            font.ncs = Theme(themeColor);
            font.j = UnderlineType.Single;
            font.ncr = FontProperties.Color | FontProperties.Underline;
            CellFormat4 format = new CellFormat4 { Font = font, appliedFlags = StyleParts.Font };
            CellFormatState state = State(name, id, format);
            state.IncludeFont = true;
            return state;
        }
    }
}
