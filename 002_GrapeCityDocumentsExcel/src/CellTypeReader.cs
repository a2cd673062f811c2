/*
 * Turns the JSON of a cell style's cell type parts back into model objects. Each public reader
 * checks the current token with StartObject, then hands ReadProperties a switch that maps each
 * known key to a model member and reads its value with the small Text, Integer, Boolean or Number
 * helpers. Nested objects, such as a button's image size or a decoration's corner fold, are read
 * by the same pair, so every reader stops on its own EndObject and the caller's loop carries on
 * with the next key. ParseCssFont turns the label font's CSS text into a font object, and
 * ReadElementModel keeps a value that may be a number or text. All readers share one JsonReader
 * and one ReaderContext, which receives unexpected tokens and unknown keys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using GrapeCity.Documents.Excel.AutoIo;
using GrapeCity.Documents.Excel.AutoIo.Styles;
using ElementModel = GrapeCity.Documents.Excel.AutoIo.ElementModel;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Reads the JSON objects of a cell style's cell type parts back as StyleJsonSerializer writes
    /// them (WriteButtonOptions, WriteDecorationInfo, WritePatternOptions): a cell button, the
    /// decoration of a cell (its corner fold and icons) and an input mask. Each reader takes the
    /// reader on the object (or, on a fresh reader, before it), reads to its end and returns null
    /// for a JSON null; keys it does not know are reported to the context and passed over.
    /// </summary>
    internal static partial class CellTypeReader
    {
        public static CellButton ReadCellButton(JsonReader reader, ReaderContext context)
        {
            if (!StartObject(reader, "CellButton", context))
            {
                return null;
            }
            CellButton button = new CellButton();
            // Each case reads its value and returns true so the key is not reported, and a key
            // with no case falls to default. Every value reader must leave the reader on the
            // value's last token, because ReadProperties reads on from there.
            ReadProperties(reader, "CellButton", context, name =>
            {
                switch (name)
                {
                    case "buttonBackColor": button.add = Text(reader); return true;
                    case "caption": button.ade = Text(reader); return true;
                    case "command": button.adg = Text(reader); return true;
                    case "captionAlign": button.adf = Integer(reader); return true;
                    case "enabled": button.adh = Boolean(reader); return true;
                    case "hoverBackColor": button.adj = Text(reader); return true;
                    // imageSize is a nested object. ReadButtonSize reads it to its closing brace,
                    // so the outer loop resumes at the next key, and a JSON null gives a null
                    // size.
                    case "imageSize": button.adk = ReadButtonSize(reader, context); return true;
                    case "imageType": button.adm = Integer(reader); return true;
                    case "imageSrc": button.adl = Text(reader); return true;
                    case "position": button.adn = Integer(reader); return true;
                    case "useButtonStyle": button.ado = Boolean(reader); return true;
                    case "visibility": button.adp = Integer(reader); return true;
                    // width is read with Number, so a fractional width such as 40.5 is kept, while
                    // the other numeric keys go through Integer.
                    case "width": button.adq = Number(reader); return true;
                    case "hasOverLay": button.HasOverlay = Boolean(reader); return true;
                    default: return false;
                }
            });
            // Keys missing from the JSON leave their members untouched, so an empty object gives a
            // button with nothing read into it.
            return button;
        }

        public static BorderSource ReadDecoration(JsonReader reader, ReaderContext context)
        {
            if (!StartObject(reader, "BorderSource", context))
            {
                return null;
            }
            BorderSource decoration = new BorderSource();
            ReadProperties(reader, "BorderSource", context, name =>
            {
                switch (name)
                {
                    // cornerFold and icons each read their own nested value. A null for either
                    // gives null, and an icons value that is neither an array nor null is reported
                    // and gives null.
                    case "cornerFold": decoration.CornerFold = ReadCornerFold(reader, context); return true;
                    case "icons": decoration.Icons = ReadIconImages(reader, context); return true;
                    default: return false;
                }
            });
            return decoration;
        }

        public static BorderStyleEntry ReadMask(JsonReader reader, ReaderContext context)
        {
            if (!StartObject(reader, "BorderStyleEntry", context))
            {
                return null;
            }
            // pattern and placeholder come through Text, so a number there is kept as its
            // invariant text, e.g. 5 as "5".
            BorderStyleEntry mask = new BorderStyleEntry();
            ReadProperties(reader, "BorderStyleEntry", context, name =>
            {
                switch (name)
                {
                    case "pattern": mask.Pattern = Text(reader); return true;
                    case "placeholder": mask.Placeholder = Text(reader); return true;
                    case "excludeLiteral": mask.ExcludeLiteral = Boolean(reader); return true;
                    case "excludePlaceholder": mask.ExcludePlaceholder = Boolean(reader); return true;
                    default: return false;
                }
            });
            return mask;
        }

        /// <summary>
        /// The label options of a cell style (alignment, visibility, font, colour and margin, as
        /// StyleJsonSerializer.WriteLabelOptions writes them); the font is its CSS text.
        /// </summary>
        public static AutoIo.WorksheetStyles.LabelOptions ReadLabelOptions(JsonReader reader, ReaderContext context)
        {
            if (!StartObject(reader, "LabelOptions", context))
            {
                return null;
            }
            AutoIo.WorksheetStyles.LabelOptions options = new AutoIo.WorksheetStyles.LabelOptions();
            ReadProperties(reader, "LabelOptions", context, name =>
            {
                switch (name)
                {
                    case "alignment": options.f = Integer(reader); return true;
                    // visibility may be a whole number or text, and ReadElementModel keeps either
                    // form.
                    case "visibility": options.g = ReadElementModel(reader); return true;
                    // ParseCssFont gives null for a blank string, and also for the null that Text
                    // returns on a JSON null.
                    case "font": options.h = ParseCssFont(Text(reader)); return true;
                    case "foreColor": options.i = Text(reader); return true;
                    case "margin": options.j = Text(reader); return true;
                    default: return false;
                }
            });
            return options;
        }

        /// <summary>A number or a text value (an integer when the JSON holds a whole number).</summary>
        private static ElementModel ReadElementModel(JsonReader reader)
        {
            // Called with the reader already on the value, so a JSON null gives no model at all
            // rather than an empty one.
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            // Only a whole number lands in c, widened to Int64. A fractional number such as 1.5 is
            // not an Integer token and falls through to d as the text "1.5", and so does a
            // boolean, as "True".
            if (reader.TokenType == JsonToken.Integer)
            {
                return new ElementModel { c = Convert.ToInt64(reader.Value, CultureInfo.InvariantCulture) };
            }
            return new ElementModel { d = Text(reader) };
        }

        /// <summary>
        /// A font as FontSource writes it, "[italic ][bold ]{size}pt {families}" (the families
        /// separated by commas, a name quoted when it holds a space or comma); null for no text.
        /// </summary>
        internal static AutoIo.Styles.FontInfo2 ParseCssFont(string css)
        {
            if (string.IsNullOrWhiteSpace(css))
            {
                return null;
            }
            AutoIo.Styles.FontInfo2 font = new AutoIo.Styles.FontInfo2();
            // The loop takes leading words one at a time: style and weight words set flags, the
            // first size word ends the prefix, and any other word starts the family list. Example:
            // "italic bold 12pt Arial, \"Times New Roman\"" sets e and f, sets g to 12 and leaves
            // "Arial, \"Times New Roman\"" for the families.
            string rest = css.Trim();
            while (true)
            {
                int space = rest.IndexOf(' ');
                string word = space < 0 ? rest : rest.Substring(0, space);
                string lower = word.ToLowerInvariant();
                if (lower == "italic" || lower == "oblique")
                {
                    font.e = true;
                }
                else if (lower == "bold" || lower == "bolder")
                {
                    font.f = true;
                }
                else if (lower == "normal")
                {
                }
                else if (lower.EndsWith("pt", StringComparison.Ordinal) || lower.EndsWith("px", StringComparison.Ordinal))
                {
                    // A word ending in pt or px is the size, while "normal" above sets nothing and
                    // is passed over like a style word. A size that does not parse leaves g unset
                    // but still ends the prefix. For example, "16px" gives 16 * 72 / 96 = 12.
                    double size;
                    if (double.TryParse(lower.Substring(0, lower.Length - 2), NumberStyles.Float, CultureInfo.InvariantCulture, out size))
                    {
                        // A pixel size is taken at 96 to the inch, as the sheet's sizes are.
                        font.g = lower.EndsWith("px", StringComparison.Ordinal) ? size * 72.0 / 96.0 : size;
                    }
                    // The words after the size are the families. With nothing after the size, e.g.
                    // "12pt", the family list is empty.
                    rest = space < 0 ? string.Empty : rest.Substring(space + 1);
                    break;
                }
                else
                {
                    // An unknown word, such as a family named without a size ("Arial"), ends the
                    // prefix with rest left whole, so that word is read as a family.
                    break;
                }
                // A flag word with nothing after it, e.g. "bold", leaves no families.
                if (space < 0)
                {
                    rest = string.Empty;
                    break;
                }
                // TrimStart lets runs of spaces between words pass. Otherwise IndexOf would return
                // 0, the empty word would match no branch, and the prefix would end early.
                rest = rest.Substring(space + 1).TrimStart();
            }
            List<string> families = new List<string>();
            foreach (string part in rest.Split(','))
            {
                // Each comma-separated part is trimmed and stripped of double or single quotes.
                // Empty parts, e.g. from a trailing comma, are dropped.
                string family = part.Trim().Trim('"', '\'');
                if (family.Length > 0)
                {
                    families.Add(family);
                }
            }
            // h is always set, as an empty array when no family was found.
            font.h = families.ToArray();
            return font;
        }

        private static ButtonSize ReadButtonSize(JsonReader reader, ReaderContext context)
        {
            if (!StartObject(reader, "ButtonSize", context))
            {
                return null;
            }
            ButtonSize size = new ButtonSize();
            ReadProperties(reader, "ButtonSize", context, name =>
            {
                switch (name)
                {
                    case "width": size.c = Integer(reader); return true;
                    case "height": size.d = Integer(reader); return true;
                    default: return false;
                }
            });
            return size;
        }

        private static CornerFold2 ReadCornerFold(JsonReader reader, ReaderContext context)
        {
            if (!StartObject(reader, "CornerFold", context))
            {
                return null;
            }
            CornerFold2 fold = new CornerFold2();
            ReadProperties(reader, "CornerFold", context, name =>
            {
                switch (name)
                {
                    case "size": fold.d = Integer(reader); return true;
                    case "color": fold.e = Text(reader); return true;
                    case "position": fold.f = Integer(reader); return true;
                    default: return false;
                }
            });
            return fold;
        }

        private static IReadOnlyList<IconImage> ReadIconImages(JsonReader reader, ReaderContext context)
        {
            // Reached with the reader on the value of the icons key, so no StartObject check is
            // needed. A JSON null gives no list, while [] gives an empty one.
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            if (reader.TokenType != JsonToken.StartArray)
            {
                context.ReportUnexpectedToken("IconImage", ReaderContext.ExpectedToken.Sequence, reader);
                return null;
            }
            List<IconImage> icons = new List<IconImage>();
            // Reads items until the array's EndArray. Each object is read to its own EndObject, so
            // the next Read lands on the next item.
            while (reader.Read() && reader.TokenType != JsonToken.EndArray)
            {
                if (reader.TokenType == JsonToken.StartObject)
                {
                    IconImage icon = new IconImage();
                    ReadProperties(reader, "IconImage", context, name =>
                    {
                        switch (name)
                        {
                            case "src": icon.e = Text(reader); return true;
                            case "width": icon.f = Integer(reader); return true;
                            case "height": icon.g = Integer(reader); return true;
                            case "position": icon.h = Integer(reader); return true;
                            default: return false;
                        }
                    });
                    icons.Add(icon);
                }
                else if (reader.TokenType == JsonToken.Null)
                {
                    // A null item is kept as a null entry, so the later icons keep their positions
                    // in the list.
                    icons.Add(null);
                }
                else
                {
                    // Any other item is reported and left out of the list.
                    context.ReportUnexpectedToken("IconImage", ReaderContext.ExpectedToken.Object, reader);
                }
            }
            return icons;
        }

        /// <summary>Moves a fresh reader to its first token; true on an object, false on null or anything else (reported and passed over by the context).</summary>
        private static bool StartObject(JsonReader reader, string typeName, ReaderContext context)
        {
            // A reader already on a token, as inside ReadProperties, is not moved. Only a fresh
            // reader (TokenType None) is advanced, and empty input gives false without a report.
            if (reader.TokenType == JsonToken.None && !reader.Read())
            {
                return false;
            }
            if (reader.TokenType == JsonToken.StartObject)
            {
                return true;
            }
            // A JSON null stands for an absent value and is not reported.
            if (reader.TokenType != JsonToken.Null)
            {
                context.ReportUnexpectedToken(typeName, ReaderContext.ExpectedToken.Object, reader);
            }
            return false;
        }

        /// <summary>Reads the properties of the object the reader stands on to its end, each value by readProperty (false: an unknown key).</summary>
        private static void ReadProperties(JsonReader reader, string typeName, ReaderContext context, Func<string, bool> readProperty)
        {
            // This is the depth of the StartObject. In Json.NET its matching EndObject has the
            // same Depth, while the ends of nested objects lie deeper, so only the object's own
            // end stops the loop.
            int depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.TokenType == JsonToken.EndObject && reader.Depth == depth)
                {
                    return;
                }
                // Tokens other than property names, such as the last token of a value a property
                // reader left behind, or a comment, are passed over.
                if (reader.TokenType != JsonToken.PropertyName)
                {
                    continue;
                }
                string name = (string)reader.Value;
                // Moves onto the value so that readProperty and HandleUnknownProperty both see it.
                // Input that ends right after a name stops reading and keeps what was gathered.
                if (!reader.Read())
                {
                    return;
                }
                if (!readProperty(name))
                {
                    context.HandleUnknownProperty(typeName, name, reader);
                }
            }
        }

        private static string Text(JsonReader reader)
        {
            // A nested object or array has no scalar text. Skip moves to its closing token, so
            // ReadProperties does not take the nested keys as this object's own.
            if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray)
            {
                reader.Skip();
                return null;
            }
            // Scalars become invariant text, e.g. 12.5 as "12.5" and true as "True", and a JSON
            // null gives null.
            return reader.Value == null ? null : Convert.ToString(reader.Value, CultureInfo.InvariantCulture);
        }

        private static bool? Boolean(JsonReader reader)
        {
            if (reader.Value == null)
            {
                return null;
            }
            // A bool is taken as it is. Other values go through Convert.ToBoolean, so the text
            // "true" or "False" converts, and a number gives true unless it is 0.
            return reader.Value is bool value ? value : Convert.ToBoolean(reader.Value, CultureInfo.InvariantCulture);
        }

        private static int? Integer(JsonReader reader)
        {
            if (reader.Value == null)
            {
                return null;
            }
            // Convert.ToInt32 rounds a fractional value to the nearest even integer, e.g. 2.5 to 2
            // and 3.5 to 4, and it parses numeric text such as "7".
            return Convert.ToInt32(reader.Value, CultureInfo.InvariantCulture);
        }

        private static double? Number(JsonReader reader)
        {
            if (reader.Value == null)
            {
                return null;
            }
            // Numbers and numeric text become doubles under the invariant culture, so "1.5" parses
            // the same whatever the thread's culture.
            return Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
        }
    }
}
