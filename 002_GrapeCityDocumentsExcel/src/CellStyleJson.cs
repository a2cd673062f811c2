/*
 * Converts per-cell style options between the worksheet model and JSON. The read side parses a
 * "cellButtons" array into CellButton objects, converting point sizes to pixels. The write side
 * emits a CellStyleOptions member only when it is set, and emits each of the four flags in one
 * direction only. Nested objects are handed to StyleJsonSerializer through JsonHelper2.WriteJson,
 * which produces raw JSON text. Because each list item goes out as raw text, the array writers
 * insert the separating commas themselves, and decorations and masks collapse to a bare object
 * when there is only one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GrapeCity.Documents.Excel.AutoIo;
using GrapeCity.Documents.Excel.AutoIo.Styles;
using GrapeCity.Documents.Excel.AutoIo.WorksheetStyles;

namespace GrapeCity.Documents.Excel
{
    internal class CellStyleJson
    {
        #region Constants
        private static readonly string ShowEllipsisProperty = "showEllipsis";
        private static readonly string AllowEditInCellProperty = "allowEditInCell";
        private static readonly string ShowTipProperty = "showTip";
        private static readonly string TabStopProperty = "tabStop";
        private static readonly string CellButtonsProperty = "cellButtons";
        private static readonly string DropDownsProperty = "dropDowns";
        private const string HoverBackColorProperty = "hoverBackColor";
        private const string ButtonBackColorProperty = "buttonBackColor";
        private const string IdProperty = "id";
        #endregion Constants

        #region ReadMethod

        internal static void ReadCellButtons(JsonTokenReader reader, List<CellButton> buttons)
        {
            // Only an EndArray back at this starting depth ends the button list.
            var _originalDepth = reader.Depth;

            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType2.EndArray && _originalDepth == reader.Depth)
                    break;
                if (reader.TokenType == JsonTokenType2.StartObject)
                {
                    CellButton button = new CellButton();
                    while (reader.Read())
                    {
                        // Ends the button at the first EndObject, with no depth check. This works
                        // because the imageSize case consumes its own nested object, closing brace
                        // included, before control returns to this loop.
                        if (reader.TokenType == JsonTokenType2.EndObject)
                            break;

                        if (reader.TokenType == JsonTokenType2.PropertyName)
                        {
                            var token = reader.Value as string;
                            switch (token)
                            {
                                case "imageType":
                                    reader.Read();
                                    // Convert.ToInt32 turns a JSON null into 0, so a null
                                    // imageType, visibility or position reads as 0.
                                    button.ImageType = Convert.ToInt32(reader.Value);
                                    break;
                                case "visibility":
                                    reader.Read();
                                    button.Visibility = Convert.ToInt32(reader.Value);
                                    break;
                                case "position":
                                    reader.Read();
                                    button.Position = Convert.ToInt32(reader.Value);
                                    break;
                                case "command":
                                    button.Command = reader.ReadAsString();
                                    break;
                                case "useButtonStyle":
                                    button.UseButtonStyle = reader.ReadAsBoolean();
                                    break;
                                case "width":
                                    reader.Read();
                                    if (reader.Value != null)
                                    {
                                        // Widths arrive in points and are stored in pixels through
                                        // FontMetrics.PointsToPixels. InvariantCulture makes a
                                        // textual number such as "1.5" parse the same under any
                                        // current culture. A JSON null clears the width.
                                        button.Width = FontMetrics.PointsToPixels(Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture), -1);
                                    }
                                    else
                                    {
                                        button.Width = null;
                                    }
                                    break;
                                case "caption":
                                    button.Caption = reader.ReadAsString();
                                    break;
                                case "imageSrc":
                                    button.ImageSrc = reader.ReadAsString();
                                    break;
                                case "enabled":
                                    button.Enabled = reader.ReadAsBoolean();
                                    break;
                                case "imageSize":
                                    reader.Read();
                                    // The if guards the whole while loop, so a null or scalar
                                    // imageSize skips it and leaves ImageSize unchanged.
                                    if (reader.TokenType == JsonTokenType2.StartObject)
                                    while (reader.Read())
                                    {
                                        if (reader.TokenType == JsonTokenType2.EndObject)
                                            break;

                                        switch (reader.Value as string)
                                        {
                                            case "width":
                                                reader.Read();
                                                if (reader.Value != null)
                                                {
                                                    // ButtonSize is created on the first non-null
                                                    // dimension, so an imageSize object holding only
                                                    // nulls leaves ImageSize null.
                                                    if (button.ImageSize == null)
                                                        button.ImageSize = new ButtonSize();
                                                    button.ImageSize.Width = FontMetrics.PointsToPixels(Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture), -1);
                                                }
                                                break;
                                            case "height":
                                                reader.Read();
                                                if (reader.Value != null)
                                                {
                                                    if (button.ImageSize == null)
                                                        button.ImageSize = new ButtonSize();
                                                    button.ImageSize.Height = FontMetrics.PointsToPixels(Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture), -1);
                                                }
                                                break;
                                        }
                                    }
                                    break;
                                case "captionAlign":
                                    button.CaptionAlign = reader.ReadAsInt32();
                                    break;
                                case "hoverBackColor":
                                    button.HoverBackColor = reader.ReadAsString();
                                    break;
                                case "buttonBackColor":
                                    button.BackColor = reader.ReadAsString();
                                    break;
                            }
                        }
                    }
                    // Every object in the array yields a button, even one with no recognized
                    // properties.
                    buttons.Add(button);
                }
            }
        }
        #endregion
        #region write

        internal static void WriteCellStyle(JsonWriter2 writer, CellStyleOptions options)
        {
            // A null options object writes nothing, so the surrounding style object gets none of
            // these keys.
            if (options == null)
                return;
            // showEllipsis and showTip are written only when true; tabStop and allowEditInCell
            // below are written only when false.
            if (options.ShowEllipsis)
                writer.WriteProperty(ShowEllipsisProperty, options.ShowEllipsis);
            if (options.ShowTip)
                writer.WriteProperty(ShowTipProperty, options.ShowTip);
            if (!options.TabStop)
                writer.WriteProperty(TabStopProperty, options.TabStop);
            if (!options.AllowEditInCell)
                writer.WriteProperty(AllowEditInCellProperty, options.AllowEditInCell);
            // A null or empty list is skipped entirely instead of being written as an empty array.
            if (options.CellButtons != null && options.CellButtons.Count > 0)
            {
                writer.WritePropertyName(CellButtonsProperty);
                WriteCellButtons(writer, options);
                writer.WriteEmptyProperty();
            }
            if (options.DropDowns != null && options.DropDowns.Count > 0)
            {
                writer.WritePropertyName(DropDownsProperty);
                WriteDropDowns(writer, options);
                writer.WriteEmptyProperty();
            }
            if (!string.IsNullOrEmpty(options.CellPadding))
                writer.WriteProperty("cellPadding", PaddingParser.Parse(options.CellPadding).ToString());
            if (!string.IsNullOrEmpty(options.WaterMark))
                writer.WriteProperty("watermark", options.WaterMark);
            if (options.LabelData != null)
            {
                writer.WritePropertyName("labelOptions");
                JsonHelper2.WriteJson<AutoIo.WorksheetStyles.LabelOptions>(writer, options.LabelData, StyleJsonSerializer.WriteLabelOptions);
                writer.WriteEmptyProperty();
            }
            if (options.BackgroundImage != null && options.BackgroundImage.Source != null)
            {
                // The layout is written only together with an image source; a layout with no
                // source emits neither key.
                writer.WriteProperty("backgroundImage", options.BackgroundImage.Source);
                writer.WriteProperty("backgroundImageLayout", (int)options.ImageLayout);
            }
            if (options.Decorations != null && options.Decorations.Count > 0)
            {
                writer.WritePropertyName("decoration");
                // WriteDecorations emits a bare object for a single decoration and an array
                // otherwise, so a reader of "decoration" must accept both shapes; the same holds
                // for "mask".
                WriteDecorations(writer, options.Decorations);
                writer.WriteEmptyProperty();
            }
            if (options.Masks != null && options.Masks.Count > 0)
            {
                writer.WritePropertyName("mask");
                WriteMasks(writer, options.Masks);
                writer.WriteEmptyProperty();
            }
            // The null-conditional covers a missing Format as well as a missing formatter.
            if (options.Format?.Formatter != null)
                writer.WriteProperty("formatter", options.Format.Formatter);
        }

        private static void WriteCellButtons(JsonWriter2 writer, CellStyleOptions options)
        {
            // Writes a JSON null when there are no buttons; WriteCellStyle calls this only for a
            // non-empty list.
            if (options == null || options.CellButtons == null)
            {
                writer.WriteNull();
                return;
            }
            bool isFirst = true;
            writer.WriteStartArray();
            foreach (CellButton button in options.CellButtons)
            {
                // Each button is emitted as raw text by JsonHelper2.WriteJson, so the comma
                // between items is written by hand. isFirst keeps it off the first item, so three
                // buttons give obj,obj,obj inside the brackets.
                if (!isFirst)
                    writer.WriteRawValue(",");
                JsonHelper2.WriteJson<CellButton>(writer, button, StyleJsonSerializer.WriteButtonOptions);
                isFirst = false;
            }
            writer.WriteEndArray();
        }

        private static void WriteDecorations(JsonWriter2 writer, List<BorderSource> decorations)
        {
            // Exactly one decoration is written without brackets; zero or several decorations
            // produce an array.
            if (decorations.Count == 1)
            {
                JsonHelper2.WriteJson<BorderSource>(writer, decorations[0], StyleJsonSerializer.WriteDecorationInfo);
                return;
            }
            bool isFirst = true;
            writer.WriteStartArray();
            foreach (BorderSource decoration in decorations)
            {
                if (!isFirst)
                    writer.WriteRawValue(",");
                JsonHelper2.WriteJson<BorderSource>(writer, decoration, StyleJsonSerializer.WriteDecorationInfo);
                isFirst = false;
            }
            writer.WriteEndArray();
        }

        private static void WriteMasks(JsonWriter2 writer, List<BorderStyleEntry> masks)
        {
            // Uses the same single-item shortcut as WriteDecorations: one mask is written as a
            // bare object.
            if (masks.Count == 1)
            {
                JsonHelper2.WriteJson<BorderStyleEntry>(writer, masks[0], StyleJsonSerializer.WritePatternOptions);
                return;
            }
            bool isFirst = true;
            writer.WriteStartArray();
            foreach (BorderStyleEntry mask in masks)
            {
                if (!isFirst)
                    writer.WriteRawValue(",");
                JsonHelper2.WriteJson<BorderStyleEntry>(writer, mask, StyleJsonSerializer.WritePatternOptions);
                isFirst = false;
            }
            writer.WriteEndArray();
        }

        private static void WriteDropDowns(JsonWriter2 writer, CellStyleOptions options)
        {
            // There is no null check here, unlike in WriteCellButtons; WriteCellStyle calls this
            // only after checking that DropDowns is non-null and non-empty.
            bool isFirst = true;
            writer.WriteStartArray();
            foreach (CellDropDown dropDown in options.DropDowns)
            {
                if (!isFirst)
                    writer.WriteRawValue(",");
                JsonHelper2.WriteJson<CellDropDown>(writer, dropDown, StyleJsonSerializer.WriteCellTypeWithOption);
                isFirst = false;
            }
            writer.WriteEndArray();
        }

        public static void SetCellPadding(CellStyleOptions options, PaddingParser padding)
        {
            if (options == null)
            {
                options = new CellStyleOptions() { CellPadding = padding.ToString() };
                return;
            }
            // Stores the padding in its ToString form, which is the text WriteCellStyle later
            // re-parses with PaddingParser.Parse.
            options.CellPadding = padding.ToString();
        }

        public static void SetWatermark(CellStyleOptions options, string watermark)
        {
            if (options == null)
            {
                options = new CellStyleOptions() { WaterMark = watermark };
                return;
            }
            // Stores the watermark as given; WriteCellStyle writes it only when it is non-empty.
            options.WaterMark = watermark;
        }
        #endregion write
    }
}
