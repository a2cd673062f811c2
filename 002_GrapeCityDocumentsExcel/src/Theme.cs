// The drawing host's name for the workbook's theme.
global using ThemeSchemeInfo = GrapeCity.Documents.Excel.Theme2;

using System;
using System.Collections.Generic;
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A workbook's theme as xl/theme/theme1.xml holds it: its colour scheme, font scheme, format
    /// scheme, object defaults, extensions and the images its parts refer to. The JSON form names
    /// the same parts j (name), m (colours), n (fonts), o (formats) and l (extensions).
    /// </summary>
    internal class Theme2
    {
        public string Name { get; set; }

        public ColorTint ClrScheme { get; set; } = new ColorTint();

        public ThemeElements FontScheme { get; set; } = new ThemeElements();

        public ThemeFormatScheme FormatScheme { get; set; }

        /// <summary>
        /// Set when both the major and the minor font name fonts for other scripts.
        /// </summary>
        public bool HasFixedFontScheme { get; set; }

        /// <summary>
        /// The objectDefaults element's inner markup, kept as written.
        /// </summary>
        public string Defaults { get; set; }

        public ThemeExtensionList Ext { get; set; }

        public ThemePartStore ThemeImages { get; set; }

        /// <summary>
        /// Whether the theme is a built-in one (not read from a document's theme part): a built-in
        /// theme is taken again when the workbook's culture changes.
        /// </summary>
        public bool IsBuiltIn { get; set; }

        public bool p
        {
            get => IsBuiltIn;
            set => IsBuiltIn = value;
        }

        public string j
        {
            get => Name;
            set => Name = value;
        }

        public ColorTint m
        {
            get => ClrScheme;
            set => ClrScheme = value;
        }

        public ThemeElements n
        {
            get => FontScheme;
            set => FontScheme = value;
        }

        public ThemeFormatScheme o
        {
            get => FormatScheme;
            set => FormatScheme = value;
        }

        public ThemeExtensionList l
        {
            get => Ext;
            set => Ext = value;
        }

        /// <summary>
        /// A format scheme's style lists as a theme that brings none starts them: empty fill,
        /// line and background fill lists.
        /// </summary>
        public static FormatStyleList EmptyStyleLists()
        {
            return new FormatStyleList();
        }

        /// <summary>
        /// A copy whose colour scheme is its own (a built-in theme is copied before its colours
        /// are changed); the fonts, format scheme and extensions are shared.
        /// </summary>
        public Theme2 CloneWithOwnColors()
        {
            Theme2 copy = (Theme2)MemberwiseClone();
            if (ClrScheme != null)
            {
                ColorTint colors = new ColorTint { Name = ClrScheme.Name };
                for (ThemeColor color = ThemeColor.Light1; color <= ThemeColor.FollowedHyperlink; color++)
                {
                    colors[color] = ClrScheme[color];
                }
                copy.ClrScheme = colors;
            }
            return copy;
        }
    }

    /// <summary>
    /// The theme's font scheme: the major (headings) and minor (body) fonts. sm, sn and so are the
    /// JSON form's names of Name, MajorFont and MinorFont.
    /// </summary>
    internal class ThemeElements
    {
        public string Name { get; set; }

        public FontSchemeFonts MajorFont { get; set; }

        public FontSchemeFonts MinorFont { get; set; }

        public string sm
        {
            get => Name;
            set => Name = value;
        }

        public FontSchemeFonts sn
        {
            get => MajorFont;
            set => MajorFont = value;
        }

        public FontSchemeFonts so
        {
            get => MinorFont;
            set => MinorFont = value;
        }

        /// <summary>
        /// The font names by theme font (FontNames[font, workbook]): this scheme's indexer.
        /// </summary>
        public ThemeElements FontNames => this;

        /// <summary>
        /// The font name a theme font stands for in a workbook: the font the scheme gives the
        /// script of the workbook's culture (Japanese, Korean, Chinese), else its Latin font; null
        /// for <see cref="ThemeFont.None"/>.
        /// </summary>
        public string this[ThemeFont font, Workbook workbook]
        {
            get
            {
                FontSchemeFonts fonts = font == ThemeFont.Major ? MajorFont : font == ThemeFont.Minor ? MinorFont : null;
                if (fonts == null)
                {
                    return null;
                }
                string script = ScriptOf(workbook != null ? workbook.Culture : null);
                if (script != null && fonts.SupplementalFont != null)
                {
                    foreach (ScriptFont scriptFont in fonts.SupplementalFont)
                    {
                        if (scriptFont != null && scriptFont.Script == script && !string.IsNullOrEmpty(scriptFont.Typeface))
                        {
                            return scriptFont.Typeface;
                        }
                    }
                }
                return fonts.LatinFont != null ? fonts.LatinFont.Typeface : null;
            }
        }

        /// <summary>
        /// The script code a font scheme names the fonts of a culture's writing by (ISO 15924),
        /// for the cultures whose text Latin fonts do not cover; null for the others.
        /// </summary>
        private static string ScriptOf(CultureInfo culture)
        {
            if (culture == null)
            {
                return null;
            }
            switch (culture.TwoLetterISOLanguageName)
            {
                case "ja":
                    return "Jpan";
                case "ko":
                    return "Hang";
                case "zh":
                    return culture.Name.IndexOf("Hant", StringComparison.OrdinalIgnoreCase) >= 0
                        || culture.Name.EndsWith("TW", StringComparison.OrdinalIgnoreCase)
                        || culture.Name.EndsWith("HK", StringComparison.OrdinalIgnoreCase)
                        || culture.Name.EndsWith("MO", StringComparison.OrdinalIgnoreCase) ? "Hant" : "Hans";
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// A font of a font scheme (latin, ea or cs): its typeface (c in the JSON form) and PANOSE.
    /// </summary>
    internal class EastAsianFont
    {
        public string Typeface { get; set; }

        public string Panose { get; set; }

        public string c
        {
            get => Typeface;
            set => Typeface = value;
        }
    }

    /// <summary>
    /// A font a font scheme gives one script: the script code (c) and its typeface (d).
    /// </summary>
    internal class ScriptFont
    {
        public string Script { get; set; }

        public string Typeface { get; set; }

        public string c
        {
            get => Script;
            set => Script = value;
        }

        public string d
        {
            get => Typeface;
            set => Typeface = value;
        }
    }

    /// <summary>
    /// The theme's format scheme: its name, whether it declared a default namespace, its inner
    /// markup as written and the fill, line and background fill styles read from it.
    /// </summary>
    internal class ThemeFormatScheme
    {
        public bool Xmlns { get; set; }

        public string Name { get; set; }

        public string OuterXml { get; set; }

        public FormatStyleList Scheme { get; set; }

        public FormatStyleList b
        {
            get => Scheme;
            set => Scheme = value;
        }

        public string nis
        {
            get => Name;
            set => Name = value;
        }
    }

    /// <summary>
    /// The theme's extLst: its ext elements in order (nja in the JSON form).
    /// </summary>
    internal class ThemeExtensionList
    {
        public List<ThemeExtension> Ext { get; } = new List<ThemeExtension>();

        public List<ThemeExtension> nja => Ext;
    }

    /// <summary>
    /// One ext of the theme: the theme family it names (b in the JSON form).
    /// </summary>
    internal class ThemeExtension
    {
        public ThemeFamilyInfo ThemeFamily { get; set; }

        public ThemeFamilyInfo b
        {
            get => ThemeFamily;
            set => ThemeFamily = value;
        }
    }

    /// <summary>
    /// The thm15:themeFamily of a theme: name, id and vid (niw, niy and d in the JSON form).
    /// </summary>
    internal class ThemeFamilyInfo
    {
        public string Name { get; set; }

        public string Id { get; set; }

        public string Vid { get; set; }

        public string niw
        {
            get => Name;
            set => Name = value;
        }

        public string niy
        {
            get => Id;
            set => Id = value;
        }

        public string d
        {
            get => Vid;
            set => Vid = value;
        }
    }

    /// <summary>
    /// The images the theme part refers to, by the relationship that names each.
    /// </summary>
    internal class ThemePartStore
    {
        public Dictionary<PartRelationshipKey, byte[]> Images { get; } = new Dictionary<PartRelationshipKey, byte[]>();
    }

    /// <summary>
    /// A relationship of a part: its id, target and type, kept to write the relationship back.
    /// </summary>
    internal class PartRelationshipKey
    {
        public string Id { get; set; }

        public string Target { get; set; }

        public string Type { get; set; }
    }

    /// <summary>
    /// The themes a workbook can take without a theme part of its own (f). This library carries
    /// the Office theme, the theme a new workbook has: its colour scheme (window text and
    /// window, the dark and light second colours, six accents, the hyperlink colours) and its
    /// font scheme (Calibri Light for headings, Calibri for the body). A theme name it does not
    /// carry gives the Office theme as well, as the theme readers do for a name they do not
    /// know. Callers copy the theme (CloneWithOwnColors()) before they change it.
    /// </summary>
    internal static class BuiltinThemes
    {
        private static Theme2 officeTheme;

        public static Theme2 Get(ThemeName name)
        {
            if (officeTheme == null)
            {
                officeTheme = CreateOfficeTheme();
            }
            return officeTheme;
        }

        private static Theme2 CreateOfficeTheme()
        {
            ColorTint colors = new ColorTint { Name = "Office" };
            colors[ThemeColor.Dark1] = ColorValue.FromValue(0x000000);
            colors[ThemeColor.Light1] = ColorValue.FromValue(0xFFFFFF);
            colors[ThemeColor.Dark2] = ColorValue.FromValue(0x44546A);
            colors[ThemeColor.Light2] = ColorValue.FromValue(0xE7E6E6);
            colors[ThemeColor.Accent1] = ColorValue.FromValue(0x4472C4);
            colors[ThemeColor.Accent2] = ColorValue.FromValue(0xED7D31);
            colors[ThemeColor.Accent3] = ColorValue.FromValue(0xA5A5A5);
            colors[ThemeColor.Accent4] = ColorValue.FromValue(0xFFC000);
            colors[ThemeColor.Accent5] = ColorValue.FromValue(0x5B9BD5);
            colors[ThemeColor.Accent6] = ColorValue.FromValue(0x70AD47);
            colors[ThemeColor.Hyperlink] = ColorValue.FromValue(0x0563C1);
            colors[ThemeColor.FollowedHyperlink] = ColorValue.FromValue(0x954F72);
            Theme2 theme = new Theme2
            {
                Name = "Office Theme",
                ClrScheme = colors,
                FormatScheme = new ThemeFormatScheme { Name = "Office", Scheme = Theme2.EmptyStyleLists() },
                IsBuiltIn = true,
            };
            theme.FontScheme.Name = "Office";
            theme.FontScheme.MajorFont = SchemeFonts("Calibri Light");
            theme.FontScheme.MinorFont = SchemeFonts("Calibri");
            return theme;
        }

        private static FontSchemeFonts SchemeFonts(string latin)
        {
            return new FontSchemeFonts
            {
                LatinFont = new EastAsianFont { Typeface = latin },
                EastAsianFont = new EastAsianFont { Typeface = string.Empty },
                ComplexScriptFont = new EastAsianFont { Typeface = string.Empty },
                nip = new List<ScriptFont>(),
            };
        }
    }
}
