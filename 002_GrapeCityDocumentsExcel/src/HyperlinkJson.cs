/*
 * Writes a cell hyperlink as a JSON object and reads one back into the worksheet. The writer
 * combines Hyperlink2 fields with the font of the hyperlink's first cell, emitting its color as
 * linkColor and a single underline as drawUnderline. The reader collects those two values into a
 * font-only CellFormat4, which is attached to the hyperlink only when at least one of them was
 * present. The url field packs Target and SubAddress into one of three forms. The reader reverses
 * the SjsPrefix form directly and hands the other forms to Hyperlink2.ParseAddress.
 */
using System;

namespace GrapeCity.Documents.Excel
{
    internal class HyperlinkJson
    {
        #region Write a TSheet

        internal static void WriteHyperlink(Worksheet2 worksheet, Hyperlink2 hyperLink, JsonWriter2 writer)
        {
            if (hyperLink == null)
                return;

            // The style comes from the range's first row and column, which is the only cell whose
            // font is consulted.
            var style = worksheet.GetCellFormat(hyperLink.Range.Row, hyperLink.Range.Column);

            writer.WriteStartObject();
            var url = "";
            // There are three url shapes. Target alone becomes SjsPrefix + Target. SubAddress and
            // Target together become SubAddress#Target, so "a" and "b" give "a#b". Anything else
            // is left to Hyperlink2.BuildUrl.
            if (string.IsNullOrEmpty(hyperLink.SubAddress) && !string.IsNullOrEmpty(hyperLink.Target))
            {
                url = SchemeHelper.SjsPrefix + hyperLink.Target;
            }
            else if (!string.IsNullOrEmpty(hyperLink.SubAddress) && !string.IsNullOrEmpty(hyperLink.Target))
            {
                url = hyperLink.SubAddress + "#" + hyperLink.Target;
            }
            else
            {
                url = Hyperlink2.BuildUrl(hyperLink);
            }
            writer.WriteProperty("url", url);
            if (style is not null && style.Font is not null)
                StyleConverter3.WriteColor(worksheet.Book, "linkColor", style.Font.Color, writer, true, false, false);

            writer.WriteProperty("visitedLinkColor", hyperLink.Moniker);
            writer.WriteProperty("tooltip", hyperLink.TextToDisplay);
            // A zero Position is omitted, so reading back does not set Position at all.
            if (hyperLink.Position != 0)
                writer.WriteProperty("target", hyperLink.Position);
            // drawUnderline is true only for a single underline; any other underline type, or a
            // missing style or font, writes false.
            if (style is not null && style.Font is not null && style.Font.Underline == UnderlineType.Single)
            {
                writer.WriteProperty("drawUnderline", true);
            }
            else
            {
                writer.WriteProperty("drawUnderline", false);
            }
            writer.WriteProperty("command", hyperLink.Id);
            writer.WriteEndObject();
        }
        #endregion

        #region Read

        internal static void ReadHyperlink(JsonTokenReader reader, Worksheet2 worksheet, int row, int column)
        {
            var hyperLink = new Hyperlink2();
            ThemeColor2? linkColor = null;
            UnderlineType drawUnderline = UnderlineType.None;
            // This is the depth of the hyperlink object; its closing brace at this depth ends the
            // loop.
            var _originalDepth = reader.Depth;
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType2.EndObject && _originalDepth == reader.Depth)
                    break;
                if (reader.TokenType == JsonTokenType2.PropertyName)
                {
                    switch (reader.Value as string)
                    {
                        case "url":
                            reader.Read();
                            var url = reader.Value as string;
                            // A url in the SjsPrefix scheme is the Target-only form written above,
                            // and stripping the prefix restores Target.
                            if (SchemeHelper.IsSjsScheme(url))
                            {
                                hyperLink.Target = url.Replace(SchemeHelper.SjsPrefix, "");
                            }
                            else
                            {
                                Hyperlink2.ParseAddress(hyperLink, url);
                            }
                            break;
                        case "linkColor":
                            reader.Read();
                            linkColor = StyleConverter3.ParseColor(reader.Value as string);
                            break;
                        case "visitedLinkColor":
                            reader.Read();
                            hyperLink.Moniker = reader.Value as string;
                            break;
                        case "tooltip":
                            reader.Read();
                            hyperLink.TextToDisplay = reader.Value as string;
                            break;
                        case "drawUnderline":
                            // A false value only moves on to the next token; only true sets
                            // drawUnderline.
                            if (!reader.ReadAsBoolean().Value)
                                continue;
                            else
                                drawUnderline = UnderlineType.Single;
                            break;
                        case "isVisited":
                            hyperLink.IsVisible = reader.ReadAsBoolean().Value;
                            break;
                        case "command":
                            reader.Read();
                            hyperLink.Id = reader.Value as string;
                            break;
                        case "target":
                            hyperLink.Position = reader.ReadAsInt32().Value;
                            break;
                    }
                }
            }
            // The hyperlink covers exactly one cell, at the given row and column.
            hyperLink.Range = new CellRange5(row, column, 1, 1);
            // The hyperlink is registered with the worksheet before its style is built, and Style
            // is set on the same object afterwards.
            worksheet.Names.Add(hyperLink);
            var style = new CellFormat4();
            style.Font = new FontInfo2();
            bool applyStyle = false;
            if (linkColor.HasValue)
            {
                style.Font.Color = linkColor.Value;
                style.Font.Flags |= FontProperties.Color;
                applyStyle = true;
            }
            if (drawUnderline == UnderlineType.Single)
            {
                style.Font.Underline = drawUnderline;
                style.Font.Flags |= FontProperties.Underline;
                applyStyle = true;
            }
            // appliedFlags marks only the font part. The Color and Underline font flags are set
            // only for values actually read, so other font settings stay unmarked.
            style.appliedFlags = StyleParts.Font;
            if (applyStyle)
                hyperLink.Style = style;
        }
        #endregion
    }
}
