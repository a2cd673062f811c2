/*
 * Loads the workbook's theme part, when present, into a Theme2 and hands it to the workbook
 * through ThemeStore. One forward pass over the theme XML sends the color, font and format schemes
 * to depth-bounded helpers, each of which consumes one element's subtree. objectDefaults is kept
 * as raw inner XML, and extLst is read for theme family data. After parsing, each relationship of
 * the theme part is followed, and the target's bytes are stored as a theme image keyed by
 * relationship id, target and type.
 */
using GrapeCity.Documents.Excel.Drawing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Themes file 읽기 담당
    /// </summary>
    internal static class ThemeXmlReader
    {
        internal const string DrawingMlNamespace = @"http://schemas.openxmlformats.org/drawingml/2006/main";
        /// <summary>
        /// LoadTheme opens a literal equal to ThemePartPath. ThemeRelsPartPath is the only
        /// relationship part consulted when reading theme images.
        /// </summary>
        internal const string ThemePartPath = @"xl/theme/theme1.xml";
        internal const string ThemeRelsPartPath = @"xl/theme/_rels/theme1.xml.rels";

        /// <summary>
        /// If the theme entry is absent, the method returns without touching workbook.ThemeStore,
        /// so any earlier value remains. ThemeStore is assigned only after both parsing and image
        /// loading finish.
        /// </summary>
        internal static void LoadTheme(IPackage ipackage, IThemeColorSource workbook)
        {
            const string themePath = "xl/theme/theme1.xml";
            var themePart = ipackage.GetEntry(themePath);
            if (themePart != null)
            {
                var theme = new Theme2();

                // The using declaration keeps the reader open until the end of the enclosing if
                // block, which covers image loading as well.
                using var themeReader = XmlReader.Create(themePart.Open());

                while (themeReader.Read())
                {

                    if (themeReader.NodeType == XmlNodeType.Element)
                    {
                        if (themeReader.LocalName == "theme")
                        {
                            // GetAttribute returns null when the root has no name attribute, so
                            // Theme2.Name can be null.
                            theme.Name = themeReader.GetAttribute("name");
                        }
                        else if (themeReader.LocalName == "themeElements")
                        {
                            // The depth of themeElements bounds the inner loop, which stops at the
                            // first node back at that depth, the themeElements end tag.
                            int elmDepth = themeReader.Depth;
                            while (themeReader.Read())
                            {
                                if (themeReader.Depth <= elmDepth)
                                    break;
                                if (themeReader.NodeType == XmlNodeType.Element)
                                {
                                    if (themeReader.LocalName == "clrScheme")
                                    {
                                        theme.ClrScheme = ReadClrScheme(themeReader);
                                    }
                                    if (themeReader.LocalName == "fontScheme")
                                    {
                                        theme.FontScheme = ReadFontScheme(themeReader);
                                        // HasFixedFontScheme is set only when both the major and
                                        // the minor font carry at least one supplemental font
                                        // entry. Otherwise it keeps its default value.
                                        if (theme.FontScheme.MajorFont.SupplementalFont != null && theme.FontScheme.MajorFont.SupplementalFont.Count > 0
                                            && theme.FontScheme.MinorFont.SupplementalFont != null && theme.FontScheme.MinorFont.SupplementalFont.Count > 0)
                                        {
                                            theme.HasFixedFontScheme = true;
                                        }
                                    }
                                    if (themeReader.LocalName == "fmtScheme")
                                    {
                                        theme.FormatScheme = ReadFormatScheme(themeReader);
                                    }
                                    if (themeReader.Depth <= elmDepth &&
                                        themeReader.NodeType == XmlNodeType.EndElement)
                                        break;
                                }
                            }
                        }
                        // These checks run for elements reached by the outer loop, including
                        // elements that follow the themeElements subtree.
                        if (themeReader.LocalName == "objectDefaults")
                        {
                            // ReadInnerXml consumes the whole element and stores its children as
                            // an unparsed string.
                            theme.Defaults = themeReader.ReadInnerXml();
                        }
                        if (themeReader.LocalName == "extLst")
                        {
                            theme.Ext = ReadExt(themeReader);
                        }
                    }
                }

                // Images are read whatever the theme XML contained, because they come from the
                // separate relationship part.
                ReadThemeImage(themePart, ipackage, theme);
                workbook.ThemeStore = theme;
            }
        }

        /// <summary>
        /// Returns true when a non-empty default namespace is in scope at the current node, as
        /// reported by LookupNamespace("").
        /// </summary>
        private static bool IsXmlns(XmlReader r)
        {
            return !string.IsNullOrEmpty(r.LookupNamespace(""));
        }

        #region theme image
        /// <summary>
        /// Reads the theme's relationships and stores each resolvable target's bytes. If there are
        /// no relationships, it returns before ThemeImages is created. Targets that cannot be
        /// combined into a path, or whose entry is missing, are skipped without error.
        /// </summary>
        private static void ReadThemeImage(IPackageEntry part, IPackage ipackage, Theme2 theme)
        {
            var rels = RelationshipReader.ReadRelationships(ipackage.GetEntry(ThemeRelsPartPath));
            if (rels == null) return;
            theme.ThemeImages = new ThemePartStore();
            // The folder part of the theme's own name is the base against which every relative
            // relationship target is resolved.
            var path = part.Name;
            var pos = XmlEscaping.FindLastSeparator(path, out _);
            // ThemeImages is already assigned at this point, so a name without a separator leaves
            // an empty image store rather than null.
            if (pos == -1) return;
            var rootPath = path.Remove(pos);
            foreach (var rel in rels)
            {
                // A null from CombinePartPath marks a target that could not be resolved, and that
                // relationship is skipped.
                var filepath = XmlEscaping.CombinePartPath(rootPath, rel.Target);
                if (filepath != null)
                {
                    var imgPart = ipackage.GetEntry(filepath);
                    if (imgPart != null)
                    {
                        var img = ReadImage(imgPart, ipackage);
                        theme.ThemeImages.Images.Add(new PartRelationshipKey
                            {
                                Id = rel.Id,
                                Target = rel.Target,
                                Type = rel.Type
                            },
                            img);
                    }
                }
            }
        }
        /// <summary>
        /// Reads the entire entry into memory, and the stream is disposed once the bytes are
        /// copied.
        /// </summary>
        private static byte[] ReadImage(IPackageEntry imgPart, IPackage ipackage)
        {
            using (var stream = imgPart.Open())
            {
                return XmlEscaping.ReadAllBytes(stream);
            }
        }

        #endregion

        #region ext

        /// <summary>
        /// Collects every ext element inside extLst, in document order.
        /// </summary>
        private static ThemeExtensionList ReadExt(XmlReader r)
        {
            var ret = new ThemeExtensionList();

            // A self-closing extLst returns null instead of the empty list created above, so
            // Theme2.Ext is null in that case.
            if (r.IsEmptyElement) return null;
            int extsDepth = r.Depth;
            while (r.Read())
            {
                if (r.Depth <= extsDepth)
                    break;
                if (r.NodeType == XmlNodeType.Element)
                {
                    if (r.LocalName == "ext")
                    {
                        var ext = ReadExtInner(r);
                        ret.Ext.Add(ext);
                    }
                }
            }

            return ret;
        }
        /// <summary>
        /// Reads one ext element and fills ThemeFamily when it contains a themeFamily child. A
        /// self-closing ext returns an extension with no family.
        /// </summary>
        private static ThemeExtension ReadExtInner(XmlReader r)
        {
            var ret = new ThemeExtension();

            if (r.IsEmptyElement) return ret;
            int extDepth = r.Depth;
            while (r.Read())
            {
                if (r.Depth <= extDepth)
                    break;
                // The match uses the qualified name, so the element is found only when it is
                // written with exactly the "thm15" prefix.
                if (r.NodeType == XmlNodeType.Element && r.Name == "thm15:themeFamily")
                {
                    ret.ThemeFamily = ReadThemeFamily(r);
                }
            }

            return ret;
        }
        /// <summary>
        /// Reads only the name, id and vid attributes, each null when absent, and leaves the reader
        /// where it is.
        /// </summary>
        private static ThemeFamilyInfo ReadThemeFamily(XmlReader r)
        {
            var ret = new ThemeFamilyInfo
            {
                Name = r.GetAttribute("name"),
                Id = r.GetAttribute("id"),
                Vid = r.GetAttribute("vid")
            };
            return ret;
        }

        #endregion

        #region ct_baseStyles

        /// <summary>
        /// Keeps the format scheme both as raw inner XML and as a parsed FormatStyleList built from
        /// that same string.
        /// </summary>
        private static ThemeFormatScheme ReadFormatScheme(XmlReader r)
        {
            // The initializer order matters: Xmlns and Name must be read while the reader is still
            // on the element, before ReadInnerXml moves past it.
            var formatScheme = new ThemeFormatScheme
            {
                Xmlns = IsXmlns(r),
                Name = r.GetAttribute("name"),
                OuterXml = r.ReadInnerXml()
            };
            // Wrapping the fragment in a bare fmtScheme root gives it the single root element it
            // needs to be parsed as a standalone document.
            formatScheme.Scheme = ReadFormatSchemeOuterXml(formatScheme.OuterXml.Insert(0, "<fmtScheme>") + "</fmtScheme>");
            return formatScheme;
        }
        private static FormatStyleList ReadFormatSchemeOuterXml(string outerXml)
        {
            var scheme = new FormatStyleList();
            using var reader = XmlReader.Create(new StringReader(outerXml));
            if (reader.IsEmptyElement && !reader.HasAttributes) return scheme;
            // Depth is never below zero, so this bound never triggers and the loop ends only when
            // the string is exhausted.
            int depth = -1;
            while (reader.Read())
            {
                if (reader.Depth <= depth) break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "fillStyleLst":
                            scheme.FillStyleLst = ReadFillStyleLst(reader);
                            // The list helpers leave the reader on their list's end tag, and
                            // continue lets the next Read move on from there.
                            continue;
                        case "lnStyleLst":
                            scheme.LineStyleLst = ReadLineStyleLst(reader);
                            continue;
                        case "bgFillStyleLst":
                            scheme.BgFillStyleLst = ReadFillStyleLst(reader);
                            continue;
                        default:
                            continue;
                    }
                }
            }

            return scheme;
        }
        /// <summary>
        /// Parses each fill child through ShapeXmlParser according to its element name, keeping
        /// document order, so a fill's index in the list matches its position in the theme. Unknown
        /// names add nothing, and a self-closing list yields an empty list.
        /// </summary>
        private static List<object> ReadFillStyleLst(XmlReader r)
        {
            var fillStyleLst = new List<object>();

            r.MoveToElement();
            if (r.IsEmptyElement) return fillStyleLst;
            int fillStyleLst_Depth = r.Depth;
            while (r.Read())
            {
                if (r.Depth <= fillStyleLst_Depth)
                    break;

                if (r.NodeType == XmlNodeType.Element)
                {
                    switch (r.LocalName)
                    {
                        case "noFill":
                            fillStyleLst.Add(ShapeXmlParser.ParseNoFill(r));
                            continue;
                        case "solidFill":
                            fillStyleLst.Add(ShapeXmlParser.ParseSolidFill(r));
                            continue;
                        case "gradFill":
                            fillStyleLst.Add(ShapeXmlParser.ParseGradientFill(r));
                            continue;
                        case "blipFill":
                            fillStyleLst.Add(ShapeXmlParser.ParseBlipFill(r));
                            continue;
                        case "pattFill":
                            fillStyleLst.Add(ShapeXmlParser.ParsePatternFill(r));
                            continue;
                        case "grpFill":
                            fillStyleLst.Add(ShapeXmlParser.ParseGroupFill(r));
                            continue;
                    }
                }

                // Depth is checked again after dispatch, so the loop stops if a parser has left
                // the reader at the list's closing level.
                if (r.Depth <= fillStyleLst_Depth)
                    break;
            }
            r.MoveToElement();
            return fillStyleLst;
        }
        /// <summary>
        /// Follows the same depth-bounded pattern as ReadFillStyleLst, adding one entry per ln
        /// child in document order.
        /// </summary>
        private static List<object> ReadLineStyleLst(XmlReader r)
        {
            var LineStyleLst = new List<object>();
            r.MoveToElement();
            if (r.IsEmptyElement) return LineStyleLst;
            int LineStyleLst_Depth = r.Depth;
            while (r.Read())
            {
                if (r.Depth <= LineStyleLst_Depth)
                    break;

                if (r.NodeType == XmlNodeType.Element)
                {
                    if (r.LocalName == "ln")
                    {
                        LineStyleLst.Add(ShapeXmlParser.ParseLine(r));
                    }
                }

                if (r.Depth <= LineStyleLst_Depth)
                    break;
            }
            r.MoveToElement();
            return LineStyleLst;

        }

        #endregion

        #region ct_colorScheme

        /// <summary>
        /// Fills up to twelve named slots, from dk1 through folHlink, each from ReadColorValue,
        /// which consumes that slot's subtree. Children with other names are ignored, and a slot
        /// that never appears keeps the ColorTint default.
        /// </summary>
        private static ColorTint ReadClrScheme(XmlReader r)
        {
            var clrScheme = new ColorTint();
            clrScheme.Name = r.GetAttribute("name");

            if (r.IsEmptyElement) return clrScheme;

            var clrScheme_Depth = r.Depth;
            while (r.Read())
            {
                if (r.Depth <= clrScheme_Depth)
                    break;
                if (r.NodeType == XmlNodeType.Element)
                {
                    if (r.LocalName == "dk1")
                    {
                        clrScheme[ThemeColor.Dark1] = ReadColorValue(r);
                    }
                    else if (r.LocalName == "lt1")
                    {
                        clrScheme[ThemeColor.Light1] = ReadColorValue(r);
                    }
                    else if (r.LocalName == "dk2")
                    {
                        clrScheme[ThemeColor.Dark2] = ReadColorValue(r);
                    }
                    else if (r.LocalName == "lt2")
                    {
                        clrScheme[ThemeColor.Light2] = ReadColorValue(r);
                    }
                    else if (r.LocalName == "accent1")
                    {
                        clrScheme[ThemeColor.Accent1] = ReadColorValue(r);
                    }
                    else if (r.LocalName == "accent2")
                    {
                        clrScheme[ThemeColor.Accent2] = ReadColorValue(r);
                    }
                    else if (r.LocalName == "accent3")
                    {
                        clrScheme[ThemeColor.Accent3] = ReadColorValue(r);
                    }
                    else if (r.LocalName == "accent4")
                    {
                        clrScheme[ThemeColor.Accent4] = ReadColorValue(r);
                    }
                    else if (r.LocalName == "accent5")
                    {
                        clrScheme[ThemeColor.Accent5] = ReadColorValue(r);
                    }
                    else if (r.LocalName == "accent6")
                    {
                        clrScheme[ThemeColor.Accent6] = ReadColorValue(r);
                    }
                    else if (r.LocalName == "hlink")
                    {
                        clrScheme[ThemeColor.Hyperlink] = ReadColorValue(r);
                    }
                    else if (r.LocalName == "folHlink")
                    {
                        clrScheme[ThemeColor.FollowedHyperlink] = ReadColorValue(r);
                    }
                }
            }

            return clrScheme;
        }
        /// <summary>
        /// Reads majorFont and minorFont into ThemeElements. If either element is missing, that
        /// property is never assigned.
        /// </summary>
        private static ThemeElements ReadFontScheme(XmlReader r)
        {
            var fontScheme = new ThemeElements();
            fontScheme.Name = r.GetAttribute("name");

            if (r.IsEmptyElement) return fontScheme;

            var fontScheme_Depth = r.Depth;
            while (r.Read())
            {
                if (r.Depth <= fontScheme_Depth)
                    break;
                if (r.NodeType == XmlNodeType.Element)
                {
                    if (r.LocalName == "majorFont")
                    {
                        fontScheme.MajorFont = ReadFontCollection(r);
                    }
                    else if (r.LocalName == "minorFont")
                    {
                        fontScheme.MinorFont = ReadFontCollection(r);
                    }
                }
            }

            return fontScheme;
        }
        /// <summary>
        /// latin, ea and cs each go to a single field, so a repeated element overwrites the earlier
        /// one. font elements accumulate in SupplementalFont.
        /// </summary>
        private static FontSchemeFonts ReadFontCollection(XmlReader r)
        {
            var fontCollection = new FontSchemeFonts();

            if (r.IsEmptyElement) return fontCollection;

            var fontCollection_Depth = r.Depth;
            while (r.Read())
            {
                if (r.Depth <= fontCollection_Depth)
                    break;
                if (r.NodeType == XmlNodeType.Element)
                {
                    if (r.LocalName == "latin")
                    {
                        fontCollection.LatinFont = ReadTextFont(r);
                    }
                    else if (r.LocalName == "ea")
                    {
                        fontCollection.EastAsianFont = ReadTextFont(r);
                    }
                    else if (r.LocalName == "cs")
                    {
                        fontCollection.ComplexScriptFont = ReadTextFont(r);
                    }
                    else if (r.LocalName == "font")
                    {
                        // The list is created on the first font element, so it stays null when
                        // there is none, which is what LoadTheme tests.
                        if (fontCollection.SupplementalFont == null)
                            fontCollection.SupplementalFont = new List<ScriptFont>();
                        fontCollection.SupplementalFont.Add(ReadSupplementalFont(r));
                    }
                }
            }

            return fontCollection;
        }
        /// <summary>
        /// Reads only the script and typeface attributes, then returns the reader to the element so
        /// the caller's loop continues from it.
        /// </summary>
        private static ScriptFont ReadSupplementalFont(XmlReader r)
        {
            var supplementalFont = new ScriptFont();
            if (r.MoveToFirstAttribute())
            {
                do
                {
                    if (r.LocalName == "script")
                    {
                        supplementalFont.Script = r.ReadContentAsString();
                    }
                    else if (r.LocalName == "typeface")
                    {
                        supplementalFont.Typeface = r.ReadContentAsString();
                    }
                }
                while (r.MoveToNextAttribute());

                r.MoveToElement();
            }
            return supplementalFont;
        }
        /// <summary>
        /// Used for the latin, ea and cs elements alike. It reads typeface and panose and restores
        /// the reader to the element.
        /// </summary>
        private static EastAsianFont ReadTextFont(XmlReader r)
        {
            var textFont = new EastAsianFont();
            if (r.MoveToFirstAttribute())
            {
                do
                {
                    if (r.LocalName == "typeface")
                    {
                        textFont.Typeface = r.ReadContentAsString();
                    }
                    else if (r.LocalName == "panose")
                    {
                        textFont.Panose = r.ReadContentAsString();
                    }
                }
                while (r.MoveToNextAttribute());

                r.MoveToElement();
            }
            return textFont;
        }

        /// <summary>
        /// Returns the color from the last sysClr or srgbClr child. A self-closing slot yields a
        /// default ColorValue, and other children, including modifiers nested inside the color
        /// element, are ignored.
        /// </summary>
        private static ColorValue ReadColorValue(XmlReader r)
        {
            var ret = new ColorValue();
            if (r.IsEmptyElement) return ret;
            int color_Depth = r.Depth;
            while (r.Read())
            {
                if (r.Depth <= color_Depth)
                    break;
                if (r.NodeType == XmlNodeType.Element)
                {
                    if (r.LocalName == "sysClr")
                    {
                        string val = r.GetAttribute("val");
                        // The match is case-insensitive, but a missing or unknown val throws from
                        // Enum.Parse and aborts theme loading.
                        var sysClr = (NamedColor)Enum.Parse(typeof(NamedColor), val, true);
                        ret = new ColorValue(sysClr);
                    }
                    else if (r.LocalName == "srgbClr")
                    {
                        // The alpha byte is forced to 0xFF. For example, a parsed value of
                        // 0x4472C4 becomes 0xFF4472C4, a fully opaque color.
                        ret = ColorValue.FromArgb(unchecked((int)0xFF000000) | ObjectConverter.ParseHex(r.GetAttribute("val")));
                    }
                }
            }
            return ret;
        }

        #endregion
    }
}
