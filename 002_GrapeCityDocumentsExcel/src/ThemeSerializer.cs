/*
 * Writes the workbook theme to JSON and reads a theme back, either from a built-in theme name or
 * from an object with name, colour and font properties. WriteTheme emits the name, a font object
 * through WriteFont, the colour scheme through ThemeColorSerializer and the heading and body font
 * names. ReadTheme accepts those keys plus headingFontList and bodyFontList, sending the font
 * object to ReadFont and font lists to ReadScriptFonts. A name given as a string passes through
 * GetBuiltinThemeName, which turns display names, Japanese ones when the workbook culture flag is
 * set, into ThemeName enum names. Unless reading detached, gaps are filled from the built-in
 * OfficeTheme and the theme is installed on the workbook when the sheet's Index is 0 or less.
 */
using GrapeCity.Documents.Excel.Resources;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Stateless; all members are static and share only the logger and the key constants.
    /// </summary>
    internal class ThemeSerializer
    {
        private static readonly ILogger logger = AppLogger.CreateLogger<ThemeSerializer>();
        /// <summary>
        /// Keys used by WriteTheme, WriteFont, ReadTheme and ReadScriptFonts; ReadFont matches its
        /// keys with literal strings instead, so renaming a constant does not reach it.
        /// </summary>
        private const string NameKey = "name";
        private const string ThemeColorKey = "themeColor";
        private const string HeadingFontKey = "headingFont";
        private const string BodyFontKey = "bodyFont";
        private const string HeadingFontScriptTypefacesKey = "headingFontScriptTypefaces";
        private const string BodyFontScriptTypefacesKey = "bodyFontScriptTypefaces";
        private const string HeadingEastAsianFontKey = "headingEastAsianFont";
        private const string BodyEastAsianFontKey = "bodyEastAsianFont";
        private const string HeadingFontListKey = "headingFontList";
        private const string BodyFontListKey = "bodyFontList";
        private const string ScriptKey = "script";
        private const string TypefaceKey = "typeface";
        private const string FontKey = "font";

        /// <summary>
        /// Writes the theme as one object; the heading and body font names appear both at the top
        /// level and inside the font object.
        /// </summary>
        internal static void WriteTheme(IWorkbookDocument workbook, JsonWriter2 writer)
        {
            Theme2 theme = workbook.Events.WorkbookTheme.vh;
            writer.WriteStartObject();
            string themeName = theme.j;
            // Office2013 is written as Office; GetBuiltinThemeName maps Office back to Office2013
            // when a theme is given by name.
            if (themeName == "Office2013")
            {
                themeName = "Office";
            }

            writer.WriteProperty(NameKey, themeName);
            WriteFont(theme, writer);
            writer.WritePropertyName(ThemeColorKey);
            ThemeColorSerializer.Write(theme, writer);
            writer.WriteEmptyProperty();
            writer.WriteProperty(HeadingFontKey, theme.n.sn.nim.c);
            writer.WriteProperty(BodyFontKey, theme.n.so.nim.c);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Writes only the bare array of script and typeface objects; the caller writes the
        /// property name before it and WriteEmptyProperty after it, as WriteFont does.
        /// </summary>
        private static void WriteScriptFonts(List<ScriptFont> fonts, JsonWriter2 writer)
        {
            writer.WriteStartArray();
            foreach (ScriptFont item in fonts)
            {
                writer.WriteStartObject();
                writer.WriteProperty(ScriptKey, item.c);
                writer.WriteProperty(TypefaceKey, item.d);
                writer.WriteEndObject();
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// A string token is taken as a built-in theme name; any other token is read as a theme
        /// object, with the reader on its opening token.
        /// </summary>
        public static void ReadTheme(Worksheet2 sheet, JsonTokenReader reader, bool detached = false)
        {
            Theme2 theme = new Theme2();
            if (reader.nw == JsonTokenType2.String)
            {
                bool isJapanese = sheet.Book.Culture.co;
                string name = reader.nx as string;
                ThemeName builtinTheme;
                // When the mapped name does not parse, a warning is logged and builtinTheme keeps
                // the default value Enum.TryParse leaves in its out argument, so that theme is
                // loaded instead.
                if (!Enum.TryParse<ThemeName>(GetBuiltinThemeName(isJapanese, name), out builtinTheme))
                {
                    logger.LogWarning("Unsupported BuiltinTheme: " + name);
                }

                theme = BuiltinThemes.Get(builtinTheme);
                // For OfficeTheme the theme is fetched again through CloneWithOwnColors and its
                // Accent1 and Accent5 colours are exchanged through two System.Drawing.Color
                // temporaries.
                if (builtinTheme == ThemeName.OfficeTheme)
                {
                    theme = BuiltinThemes.Get(builtinTheme).CloneWithOwnColors();
                    System.Drawing.Color accent1 = (System.Drawing.Color)theme.m[ThemeColor.Accent1];
                    System.Drawing.Color accent5 = (System.Drawing.Color)theme.m[ThemeColor.Accent5];
                    theme.m[ThemeColor.Accent1] = (ColorValue)accent5;
                    theme.m[ThemeColor.Accent5] = (ColorValue)accent1;
                }
            }
            else
            {
                // An object starts from new heading and body font scheme entries and a format
                // scheme with empty style lists, so the property cases below have objects to
                // assign into.
                theme.n.sn = new FontSchemeFonts();
                theme.n.so = new FontSchemeFonts();
                theme.o = new ThemeFormatScheme
                {
                    b = Theme2.EmptyStyleLists()
                };
                int depth = reader.nz;
                while (reader.abq())
                {
                    if (reader.nw == JsonTokenType2.EndObject && depth == reader.nz)
                    {
                        break;
                    }

                    if (reader.nw != JsonTokenType2.PropertyName)
                    {
                        continue;
                    }

                    // ReSharper disable once PossibleNullReferenceException
                    switch (reader.nx.ToString())
                    {
                        case NameKey:
                            {
                                reader.abq();
                                string name = reader.nx as string;
                                // Office is stored as Office Theme in theme.j, while the other
                                // three name fields keep the text exactly as given.
                                theme.j = ((name == "Office") ? "Office Theme" : name);
                                theme.m.d = name;
                                theme.n.sm = name;
                                theme.o.nis = name;
                                break;
                            }
                        case ThemeColorKey:
                            reader.abq();
                            ThemeColorSerializer.Read(theme, reader);
                            break;
                        case HeadingFontKey:
                            reader.abq();
                            theme.n.sn.nim.c = StyleConverter3.UnquoteName(reader.nx as string);
                            break;
                        case BodyFontKey:
                            reader.abq();
                            theme.n.so.nim.c = StyleConverter3.UnquoteName(reader.nx as string);
                            break;
                        case HeadingFontListKey:
                            reader.abq();
                            theme.n.sn.nip = ReadScriptFonts(reader);
                            break;
                        case BodyFontListKey:
                            reader.abq();
                            theme.n.so.nip = ReadScriptFonts(reader);
                            break;
                        case FontKey:
                            reader.abq();
                            ReadFont(theme, reader);
                            break;
                    }
                }
            }

            // A detached read neither fills gaps nor installs the theme.
            if (!detached)
            {
                FillMissingThemeParts(theme);
                // Only a sheet whose Index is 0 or below replaces the workbook theme.
                if (sheet.Index <= 0)
                {
                    sheet.Book.Events.WorkbookTheme.vh = theme;
                }
            }
        }

        /// <summary>
        /// Reads the nested font object written by WriteFont; keys other than the seven matched
        /// here are ignored. The name, font and east-asian cases take their value from reader.abs()
        /// with no separate abq() step, while the script typeface cases advance with abq() and hand
        /// the array to ReadScriptFonts.
        /// </summary>
        private static void ReadFont(Theme2 theme, JsonTokenReader reader)
        {
            int depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && reader.nz == depth)
                {
                    break;
                }

                if (reader.nw != JsonTokenType2.PropertyName)
                {
                    continue;
                }

                // ReSharper disable once PossibleNullReferenceException
                switch (reader.nx.ToString())
                {
                    case "headerFont":
                        theme.n.sn.nim.c = StyleConverter3.UnquoteName(reader.abs());
                        break;
                    case "headingFontScriptTypefaces":
                        reader.abq();
                        theme.n.sn.nip = ReadScriptFonts(reader);
                        break;
                    case "bodyFont":
                        theme.n.so.nim.c = StyleConverter3.UnquoteName(reader.abs());
                        break;
                    case "bodyFontScriptTypefaces":
                        reader.abq();
                        theme.n.so.nip = ReadScriptFonts(reader);
                        break;
                    case "name":
                        theme.n.sm = reader.abs();
                        break;
                    case "headingEastAsianFont":
                        theme.n.sn.nin = new EastAsianFont
                        {
                            c = StyleConverter3.UnquoteName(reader.abs())
                        };
                        break;
                    case "bodyEastAsianFont":
                        theme.n.so.nin = new EastAsianFont
                        {
                            c = StyleConverter3.UnquoteName(reader.abs())
                        };
                        break;
                }
            }
        }

        /// <summary>
        /// East-asian font names are written as an empty string when any link in their chain is
        /// null, and each script typeface array is written only when its list is non-null and
        /// non-empty, which matches ReadScriptFonts returning null for an empty array.
        /// </summary>
        private static void WriteFont(Theme2 theme, JsonWriter2 writer)
        {
            writer.WritePropertyName(FontKey);
            writer.WriteStartObject();
            writer.WriteProperty(NameKey, theme.n.sm);
            writer.WriteProperty(HeadingFontKey, theme.n.sn.nim.c);
            writer.WriteProperty(BodyFontKey, theme.n.so.nim.c);
            writer.WriteProperty(HeadingEastAsianFontKey, theme.n?.sn?.nin?.c ?? "");
            writer.WriteProperty(BodyEastAsianFontKey, theme.n?.so?.nin?.c ?? "");
            if (theme.n.sn.nip != null && theme.n.sn.nip.Count != 0)
            {
                writer.WritePropertyName(HeadingFontScriptTypefacesKey);
                WriteScriptFonts(theme.n.sn.nip, writer);
                writer.WriteEmptyProperty();
            }

            if (theme.n.so.nip != null && theme.n.so.nip.Count != 0)
            {
                writer.WritePropertyName(BodyFontScriptTypefacesKey);
                WriteScriptFonts(theme.n.so.nip, writer);
                writer.WriteEmptyProperty();
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Fills gaps from the built-in OfficeTheme: a null theme.m is taken from it, and an empty
        /// heading or body font name replaces that whole entry with OfficeTheme's.
        /// </summary>
        internal static void FillMissingThemeParts(Theme2 theme)
        {
            Theme2 officeTheme = BuiltinThemes.Get(ThemeName.OfficeTheme);
            if (theme.m == null)
            {
                theme.m = officeTheme.m;
            }

            if (string.IsNullOrEmpty(theme.n.sn.nim.c))
            {
                theme.n.sn.nim = officeTheme.n.sn.nim;
            }

            if (string.IsNullOrEmpty(theme.n.so.nim.c))
            {
                theme.n.so.nim = officeTheme.n.so.nim;
            }

            // theme.l is cleared when its first nja entry has any of niw, niy or d null or empty;
            // with no nja entries it is kept as is.
            if (theme.l != null && theme.l.nja != null && theme.l.nja.Count > 0 && (string.IsNullOrEmpty(theme.l.nja[0].b.niw) || string.IsNullOrEmpty(theme.l.nja[0].b.niy) || string.IsNullOrEmpty(theme.l.nja[0].b.d)))
            {
                theme.l = null;
            }
        }

        /// <summary>
        /// Office is checked before the culture flag and becomes Office2013 in either case. With
        /// isJapanese true, the listed Japanese display names map to enum names and anything else,
        /// spaced English names included, comes back unchanged; otherwise only four spaced names
        /// lose their spaces, e.g. Vapor Trail becomes VaporTrail.
        /// </summary>
        public static string GetBuiltinThemeName(bool isJapanese, string name)
        {
            if ("Office" == name)
            {
                return "Office2013";
            }

            if (isJapanese)
            {
                if ("Office テーマ" == name)
                {
                    return "OfficeTheme";
                }

                if ("バッジ" == name)
                {
                    return "Badge";
                }

                if ("縞模様" == name)
                {
                    return "Banded";
                }

                if ("基礎" == name)
                {
                    return "Basis";
                }

                if ("ベルリン" == name)
                {
                    return "Berlin";
                }

                if ("回路" == name)
                {
                    return "Circuit";
                }

                if ("トリミング" == name)
                {
                    return "Crop";
                }

                if ("配当" == name)
                {
                    return "Dividend";
                }

                if ("しずく" == name)
                {
                    return "Droplet";
                }

                if ("ファセット" == name)
                {
                    return "Facet";
                }

                if ("フレーム" == name)
                {
                    return "Frame";
                }

                if ("ギャラリー" == name)
                {
                    return "Gallery";
                }

                if ("インテグラル" == name)
                {
                    return "Integral";
                }

                if ("イオン ボードルーム" == name)
                {
                    return "IonBoardroom";
                }

                if ("イオン" == name)
                {
                    return "Ion";
                }

                if ("メイン イベント" == name)
                {
                    return "MainEvent";
                }

                if ("メッシュ" == name)
                {
                    return "Mesh";
                }

                if ("メトロポリタン" == name)
                {
                    return "Metropolitan";
                }

                if ("オーガニック" == name)
                {
                    return "Organic";
                }

                if ("パーセル" == name)
                {
                    return "Parcel";
                }

                if ("視差" == name)
                {
                    return "Parallax";
                }

                if ("クォータブル" == name)
                {
                    return "Quotable";
                }

                if ("レトロスペクト" == name)
                {
                    return "Retrospect";
                }

                if ("シャボン" == name)
                {
                    return "Savon";
                }

                if ("石版" == name)
                {
                    return "Slate";
                }

                if ("スライス" == name)
                {
                    return "Slice";
                }

                if ("飛行機雲" == name)
                {
                    return "VaporTrail";
                }

                if ("ビュー" == name)
                {
                    return "View";
                }

                if ("ウィスプ" == name)
                {
                    return "Wisp";
                }

                if ("木版活字" == name)
                {
                    return "WoodType";
                }

                // An unmatched name is returned as given and left for Enum.TryParse in ReadTheme
                // to accept or reject.
                return name;
            }

            if ("Ion Boardroom" == name)
            {
                return "IonBoardroom";
            }

            if ("Main Event" == name)
            {
                return "MainEvent";
            }

            if ("Vapor Trail" == name)
            {
                return "VaporTrail";
            }

            if ("Wood Type" == name)
            {
                return "WoodType";
            }

            return name;
        }

        /// <summary>
        /// Reads an array of script and typeface objects; other keys in an element are ignored and
        /// typeface names are unquoted.
        /// </summary>
        private static List<ScriptFont> ReadScriptFonts(JsonTokenReader reader)
        {
            List<ScriptFont> fonts = new List<ScriptFont>();
            int arrayDepth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndArray && arrayDepth == reader.nz)
                {
                    break;
                }

                if (reader.nw == JsonTokenType2.StartObject)
                {
                    ScriptFont font = new ScriptFont();
                    // The inner loop stops at the EndObject met when reader.nz returns to its
                    // value at the element's start, so each element is read in full before it is
                    // added.
                    int objectDepth = reader.nz;
                    while (reader.abq())
                    {
                        if (reader.nw == JsonTokenType2.EndObject && objectDepth == reader.nz)
                        {
                            break;
                        }

                        if (reader.nw != JsonTokenType2.PropertyName)
                        {
                            continue;
                        }

                        // ReSharper disable once PossibleNullReferenceException
                        switch (reader.nx.ToString())
                        {
                            case ScriptKey:
                                font.c = reader.abs();
                                break;
                            case TypefaceKey:
                                font.d = StyleConverter3.UnquoteName(reader.abs());
                                break;
                        }
                    }

                    fonts.Add(font);
                }
            }

            // An array with no object elements returns null rather than an empty list, so the
            // theme property stays null and WriteFont omits it.
            if (fonts.Count != 0)
            {
                return fonts;
            }

            return null;
        }
    }
}
