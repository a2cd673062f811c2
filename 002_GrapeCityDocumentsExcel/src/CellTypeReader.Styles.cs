/*
 * Reads cell style and cell type JSON back through a tree of small readers, one per type, all of
 * the same shape. An object reader returns null when StartObject returns false. Otherwise it
 * creates the value and lets ReadProperties hand each key to a switch. The switch reads the value
 * with Text, Number, Integer, Boolean or a nested reader and returns true for a key it took.
 * ReadJsonList turns every array-valued key into a list, while readers for values with several
 * forms pick a member by the current token. The readers nest and recurse: a cell style holds a
 * cell type whose layout holds cell items with cell styles again, so reading goes as deep as the
 * JSON does.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GrapeCity.Documents.Excel.AutoIo;
using GrapeCity.Documents.Excel.AutoIo.Styles;
using GrapeCity.Documents.Excel.AutoIo.WorksheetStyles;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The cell style, cell type and drop-down JSON objects read back as StyleJsonSerializer writes
    /// them (WriteCellStyle, WriteCellTypeOptions, WriteCellTypeWithOption and the writers they
    /// call), one reader per writer, property by property under the writer's names: ReadCellStyle a cell
    /// style (CellStyleData), ReadCellType (also bg) a cell type (the "cellType" object), ReadDropDown a
    /// drop-down. A value the writer writes in one of several forms (a colour text or a gradient,
    /// a format text or its details, ...) is told apart by its JSON token. Keys a reader does not
    /// know are reported to the context and passed over (a cell type's own extra keys are kept in
    /// its extension object, as the writer writes them back). A cell style's buttons and its
    /// decoration are read by the readers beside these (ReadCellButton, ReadDecoration).
    /// </summary>
    internal static partial class CellTypeReader
    {
        /// <summary>
        /// Entry for a "cellType" value. The reader may be handed over on the property name or
        /// already on the value; after SkipPropertyName both cases read the same object. Null comes
        /// back when ReadJsonCellTypeOptions turns the value down.
        /// </summary>
        public static global::GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle ReadCellType(JsonReader reader, ReaderContext context)
        {
            SkipPropertyName(reader);
            return ReadJsonCellTypeOptions(reader, context);
        }

        /// <summary>
        /// Gives exactly ReadCellType's result for the same reader and context; nothing else
        /// happens here.
        /// </summary>
        public static global::GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle bg(JsonReader reader, ReaderContext context)
        {
            return ReadCellType(reader, context);
        }

        /// <summary>
        /// Entry for a whole cell style. Like ReadCellType it accepts the reader on the name or on
        /// the value, and it returns null when the value is not read as an object.
        /// </summary>
        public static global::GrapeCity.Documents.Excel.AutoIo.Styles.CellStyleData ReadCellStyle(JsonReader reader, ReaderContext context)
        {
            SkipPropertyName(reader);
            return ReadJsonCellStyle(reader, context);
        }

        /// <summary>
        /// Entry for a single drop-down object. The same inner reader also reads each entry of a
        /// style's "dropDowns" array, where the reader is already on the value.
        /// </summary>
        public static global::GrapeCity.Documents.Excel.AutoIo.Styles.CellDropDown ReadDropDown(JsonReader reader, ReaderContext context)
        {
            SkipPropertyName(reader);
            return ReadJsonCellTypeWithOption(reader, context);
        }

        /// <summary>A reader handed over on the property's name is moved onto its value.</summary>
        private static void SkipPropertyName(JsonReader reader)
        {
            // Any other token is left untouched, so calling this on a reader already on the value
            // changes nothing.
            if (reader.TokenType == JsonToken.PropertyName)
            {
                reader.Read();
            }
        }

        /// <summary>An array of values, each read by readItem (null for a JSON null).</summary>
        private static List<T> ReadJsonList<T>(JsonReader reader, ReaderContext context, string typeName, Func<JsonReader, ReaderContext, T> readItem)
        {
            // A reader that has not read any token yet is first moved onto one. An input with
            // nothing in it gives null.
            if (reader.TokenType == JsonToken.None && !reader.Read())
            {
                return null;
            }
            // A JSON null gives a null list while [] gives an empty one, so the two stay apart for
            // whoever writes the value back.
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            // A scalar or an object where an array should be is reported under typeName as not a
            // sequence. Null comes back with the reader left on that token.
            if (reader.TokenType != JsonToken.StartArray)
            {
                context.ReportUnexpectedToken(typeName, ReaderContext.ExpectedToken.Sequence, reader);
                return null;
            }
            List<T> list = new List<T>();
            // Each Read steps onto the next item's first token, so readItem must end on that
            // item's last token for the following Read to reach the next item or EndArray. A null
            // result from readItem is added as a null entry, so the list's count matches the
            // array's length and items keep their order.
            while (reader.Read() && reader.TokenType != JsonToken.EndArray)
            {
                list.Add(readItem(reader, context));
            }
            return list;
        }

        /// <summary>
        /// The keys of every kind of cell type share this one switch. An object sets only the
        /// members for the keys it has, and all others keep their defaults. Nested parts go to
        /// their own readers: caption, layout, resolvers, box size, items, item spacing and the
        /// text styles.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle ReadJsonCellTypeOptions(JsonReader reader, ReaderContext context)
        {
            if (!StartObject(reader, "CellStyle", context))
            {
                return null;
            }
            global::GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle value = new global::GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle();
            ReadProperties(reader, "CellStyle", context, name =>
            {
                switch (name)
                {
                    case "marginTop": value.MarginTop = Number(reader); return true;
                    case "marginRight": value.MarginRight = Number(reader); return true;
                    case "marginBottom": value.MarginBottom = Number(reader); return true;
                    case "marginLeft": value.MarginLeft = Number(reader); return true;
                    case "buttonBackColor": value.ButtonBackColor = Text(reader); return true;
                    case "padding": value.Padding = Text(reader); return true;
                    case "selectedBackColor": value.SelectedBackColor = Text(reader); return true;
                    case "selectedForeColor": value.SelectedForeColor = Text(reader); return true;
                    case "selectionMode": value.SelectionMode = Integer(reader); return true;
                    // A caption may be plain text or any other JSON value; ReadJsonCaptionInfo
                    // keeps the two forms in separate members.
                    case "caption": value.Caption = ReadJsonCaptionInfo(reader, context); return true;
                    case "textTrue": value.TextTrue = Text(reader); return true;
                    case "textIndeterminate": value.TextIndeterminate = Text(reader); return true;
                    case "textFalse": value.TextFalse = Text(reader); return true;
                    case "isThreeState": value.IsThreeState = Boolean(reader); return true;
                    case "mode": value.Mode = Text(reader); return true;
                    case "hitTestMode": value.HitTestMode = Text(reader); return true;
                    case "textEditable": value.TextEditable = Boolean(reader); return true;
                    case "editorValueType": value.EditorValueType = Integer(reader); return true;
                    case "itemHeight": value.ItemHeight = Integer(reader); return true;
                    case "editable": value.Editable = Boolean(reader); return true;
                    case "maxDropDownItems": value.MaxDropDownItems = Integer(reader); return true;
                    case "linkColor": value.LinkColor = Text(reader); return true;
                    case "visitedLinkColor": value.VisitedLinkColor = Text(reader); return true;
                    case "linkToolTip": value.LinkToolTip = Text(reader); return true;
                    case "target": value.Target = Integer(reader); return true;
                    case "link": value.Link = Text(reader); return true;
                    case "activeOnClick": value.ActiveOnClick = Boolean(reader); return true;
                    case "layout": value.Layout = ReadJsonCellTypeLayout(reader, context); return true;
                    // "resolver" and "resolvor" are both read as a CellTypeBody but land in
                    // different members, Resolver and LegacyResolver, so an object may carry both.
                    case "resolver": value.Resolver = ReadJsonCellTypeBody(reader, context); return true;
                    case "resolvor": value.LegacyResolver = ReadJsonCellTypeBody(reader, context); return true;
                    case "editorType": value.EditorType = Integer(reader); return true;
                    case "format": value.Format = Text(reader); return true;
                    case "boxSize": value.BoxSize = ReadJsonBoxSizeInfo(reader, context); return true;
                    case "direction": value.Direction = Integer(reader); return true;
                    case "isFlowLayout": value.IsFlowLayout = Boolean(reader); return true;
                    // Items may mix texts, numbers, booleans, objects and arrays;
                    // ReadJsonValueEntry sorts each one by its token.
                    case "items": value.Items = ReadJsonValueEntries(reader, context); return true;
                    case "itemSpacing": value.ItemSpacing = ReadJsonCellTypeSpacing(reader, context); return true;
                    case "maxColumnCount": value.MaxColumnCount = Number(reader); return true;
                    case "maxRowCount": value.MaxRowCount = Number(reader); return true;
                    case "text": value.Text = Text(reader); return true;
                    case "textAlign": value.TextAlign = Integer(reader); return true;
                    case "typeName": value.bh = Text(reader); return true;
                    case "allowFloat": value.AllowFloat = Boolean(reader); return true;
                    case "forStartDate": value.ForStartDate = Boolean(reader); return true;
                    case "leftTextStyle": value.LeftTextStyle = ReadJsonTextStyle(reader, context); return true;
                    case "topTextStyle": value.TopTextStyle = ReadJsonTextStyle(reader, context); return true;
                    case "rightTextStyle": value.RightTextStyle = ReadJsonTextStyle(reader, context); return true;
                    case "bottomTextStyle": value.BottomTextStyle = ReadJsonTextStyle(reader, context); return true;
                    case "insideTextStyle": value.InsideTextStyle = ReadJsonTextStyle(reader, context); return true;
                    case "showDefaultTips": value.ShowDefaultTips = Boolean(reader); return true;
                    case "allowMoveOrResizeTask": value.AllowMoveOrResizeTask = Boolean(reader); return true;
                    case "allowLinkTask": value.AllowLinkTask = Boolean(reader); return true;
                    case "allowChangeProgress": value.AllowChangeProgress = Boolean(reader); return true;
                    case "allowDragNewTask": value.AllowDragNewTask = Boolean(reader); return true;
                    case "backColor": value.BackColor = Text(reader); return true;
                    case "topTierTextStyle": value.TopTierTextStyle = ReadJsonTextStyle(reader, context); return true;
                    case "middleTierTextStyle": value.MiddleTierTextStyle = ReadJsonTextStyle(reader, context); return true;
                    case "bottomTierTextStyle": value.BottomTierTextStyle = ReadJsonTextStyle(reader, context); return true;
                    case "allowDragScroll": value.AllowDragScroll = Boolean(reader); return true;
                    case "maxSize": value.MaxSize = Integer(reader); return true;
                    case "accept": value.Accept = Text(reader); return true;
                    case "isPreviewEnabled": value.IsPreviewEnabled = Boolean(reader); return true;
                    case "isDownloadEnabled": value.IsDownloadEnabled = Boolean(reader); return true;
                    case "isClearEnabled": value.IsClearEnabled = Boolean(reader); return true;
                    // An explicit null sets WriteNullValuePath instead of ValuePath. So
                    // "valuePath": null differs from an absent key, which touches neither member.
                    case "valuePath":
                        if (reader.TokenType == JsonToken.Null)
                        {
                            value.WriteNullValuePath = true;
                        }
                        else
                        {
                            value.ValuePath = Text(reader);
                        }
                        return true;
                    // Keys outside the switch are not reported. Each one's whole token, objects
                    // and arrays included, is read with JToken.ReadFrom into a JObject made on the
                    // first such key. A repeated key replaces the earlier value.
                    default:
                        if (value.ch == null)
                        {
                            value.ch = new JObject();
                        }
                        value.ch[name] = JToken.ReadFrom(reader);
                        return true;
                }
            });
            return value;
        }

        /// <summary>
        /// Unlike the cell type reader, this switch returns false for keys it does not know, so
        /// those keys are not kept in the result.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.Styles.CellStyleData ReadJsonCellStyle(JsonReader reader, ReaderContext context)
        {
            if (!StartObject(reader, "CellStyleData", context))
            {
                return null;
            }
            global::GrapeCity.Documents.Excel.AutoIo.Styles.CellStyleData value = new global::GrapeCity.Documents.Excel.AutoIo.Styles.CellStyleData();
            ReadProperties(reader, "CellStyleData", context, name =>
            {
                switch (name)
                {
                    // An explicit null sets at to true and leaves @as unset. A style with
                    // "backColor": null therefore differs from one without the key, where neither
                    // member is touched. Any other value goes to ReadJsonBackColorValue.
                    case "backColor":
                        if (reader.TokenType == JsonToken.Null)
                        {
                            value.at = true;
                        }
                        else
                        {
                            value.@as = ReadJsonBackColorValue(reader, context);
                        }
                        return true;
                    case "foreColor": value.ForeColor = Text(reader); return true;
                    // Both alignments are integers cast straight to the enums with no range check
                    // here, so an unlisted number becomes an unnamed enum value.
                    case "hAlign": value.HAlign = (HorizontalAlignment2?)Integer(reader); return true;
                    case "vAlign": value.VAlign = (VerticalAlignment2?)Integer(reader); return true;
                    // The font arrives as a CSS font text and is parsed by ParseCssFont; a label's
                    // font is read the same way.
                    case "font": value.Font = ParseCssFont(Text(reader)); return true;
                    case "themeFont": value.ThemeFont = Text(reader); return true;
                    // A formatter is either a format text or a details object;
                    // ReadJsonCellFormatWrapper picks by token.
                    case "formatter": value.Formatter = ReadJsonCellFormatWrapper(reader, context); return true;
                    // All six border keys share ReadJsonBorderSide, so each side is an object with
                    // a colour text and an integer style.
                    case "borderLeft": value.BorderLeft = ReadJsonBorderSide(reader, context); return true;
                    case "borderTop": value.BorderTop = ReadJsonBorderSide(reader, context); return true;
                    case "borderRight": value.BorderRight = ReadJsonBorderSide(reader, context); return true;
                    case "borderBottom": value.BorderBottom = ReadJsonBorderSide(reader, context); return true;
                    case "diagonalUp": value.DiagonalUp = ReadJsonBorderSide(reader, context); return true;
                    case "diagonalDown": value.DiagonalDown = ReadJsonBorderSide(reader, context); return true;
                    case "locked": value.Locked = Boolean(reader); return true;
                    case "textIndent": value.TextIndent = Number(reader); return true;
                    case "hidden": value.Hidden = Boolean(reader); return true;
                    case "wordWrap": value.WordWrap = Boolean(reader); return true;
                    case "showEllipsis": value.ShowEllipsis = Boolean(reader); return true;
                    case "shrinkToFit": value.ShrinkToFit = Boolean(reader); return true;
                    case "isVerticalText": value.IsVerticalText = Boolean(reader); return true;
                    case "backgroundImage": value.BackgroundImage = Text(reader); return true;
                    case "backgroundImageLayout": value.BackgroundImageLayout = Integer(reader); return true;
                    // A nested "cellType" goes to the same reader ReadCellType uses, here with the
                    // reader already on the value.
                    case "cellType": value.CellType = ReadJsonCellTypeOptions(reader, context); return true;
                    case "tabStop": value.TabStop = Boolean(reader); return true;
                    case "name": value.Name = Text(reader); return true;
                    case "parentName": value.ParentName = Text(reader); return true;
                    // The integer is cast to FontUnderlineKinds without a range check, as for the
                    // alignments.
                    case "textDecoration": value.TextDecoration = (FontUnderlineKinds?)Integer(reader); return true;
                    case "decoration": value.Decoration = ReadDecoration(reader, context); return true;
                    // Buttons and drop-downs are arrays; a JSON null gives a null list rather than
                    // an empty one.
                    case "cellButtons": value.CellButtons = ReadJsonCellButtons(reader, context); return true;
                    case "dropDowns": value.DropDowns = ReadJsonCellDropDowns(reader, context); return true;
                    case "imeMode": value.ImeMode = Integer(reader); return true;
                    case "watermark": value.Watermark = Text(reader); return true;
                    case "cellPadding": value.CellPadding = Text(reader); return true;
                    case "labelOptions": value.LabelOptions = ReadJsonLabelOptions(reader, context); return true;
                    case "quotePrefix": value.QuotePrefix = Boolean(reader); return true;
                    case "textOrientation": value.TextOrientation = Number(reader); return true;
                    case "applyFont": value.ApplyFont = Boolean(reader); return true;
                    case "applyFill": value.ApplyFill = Boolean(reader); return true;
                    case "applyAlignment": value.ApplyAlignment = Boolean(reader); return true;
                    case "applyBorder": value.ApplyBorder = Boolean(reader); return true;
                    case "applyProtection": value.ApplyProtection = Boolean(reader); return true;
                    case "applyNumberFormat": value.ApplyNumberFormat = Boolean(reader); return true;
                    default: return false;
                }
            });
            return value;
        }

        /// <summary>
        /// Reads a drop-down: an integer "type", a "submitCommand" text and an "option" object read
        /// by ReadJsonButtonOption. Other keys are not kept.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.Styles.CellDropDown ReadJsonCellTypeWithOption(JsonReader reader, ReaderContext context)
        {
            if (!StartObject(reader, "CellDropDown", context))
            {
                return null;
            }
            global::GrapeCity.Documents.Excel.AutoIo.Styles.CellDropDown value = new global::GrapeCity.Documents.Excel.AutoIo.Styles.CellDropDown();
            ReadProperties(reader, "CellDropDown", context, name =>
            {
                switch (name)
                {
                    case "type": value.adv = Integer(reader); return true;
                    case "submitCommand": value.adw = Text(reader); return true;
                    case "option": value.adx = ReadJsonButtonOption(reader, context); return true;
                    default: return false;
                }
            });
            return value;
        }

        /// <summary>
        /// A caption is either a string, kept as Text, or any other JSON value kept whole as
        /// CaptionObject.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.CaptionInfo ReadJsonCaptionInfo(JsonReader reader, ReaderContext context)
        {
            // Same first step as ReadJsonList: a reader that has not started is moved onto its
            // first token, and null comes back when there is none.
            if (reader.TokenType == JsonToken.None && !reader.Read())
            {
                return null;
            }
            switch (reader.TokenType)
            {
                case JsonToken.Null:
                    return null;
                case JsonToken.String:
                    return new global::GrapeCity.Documents.Excel.CaptionInfo { Text = Text(reader) };
                default:
                    // A default JsonSerializer reads objects, arrays, numbers and booleans alike
                    // and moves the reader past the whole value. Objects and arrays come back as
                    // JToken trees.
                    return new global::GrapeCity.Documents.Excel.CaptionInfo { CaptionObject = JsonSerializer.CreateDefault().Deserialize<object>(reader) };
            }
        }

        /// <summary>
        /// Reads a cell type's layout. Row and column counts are integers, and the row and column
        /// sizes are CellTypeSegment arrays. The cell style list is an array of arrays of cell
        /// items, and the total width and height are numbers.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.Styles.CellTypeLayout ReadJsonCellTypeLayout(JsonReader reader, ReaderContext context)
        {
            if (!StartObject(reader, "CellTypeLayout", context))
            {
                return null;
            }
            global::GrapeCity.Documents.Excel.AutoIo.Styles.CellTypeLayout value = new global::GrapeCity.Documents.Excel.AutoIo.Styles.CellTypeLayout();
            ReadProperties(reader, "CellTypeLayout", context, name =>
            {
                switch (name)
                {
                    case "rowCount": value.i = Integer(reader); return true;
                    case "colCount": value.j = Integer(reader); return true;
                    case "rowSize": value.k = ReadJsonCellTypeSegments(reader, context); return true;
                    case "colSize": value.l = ReadJsonCellTypeSegments(reader, context); return true;
                    case "cellStyleList": value.m = ReadJsonCellStyleEntries(reader, context); return true;
                    // The sparklines value is not interpreted: JsonSerializer reads it whole into
                    // a JToken, whatever its shape.
                    case "sparklines": value.n = JsonSerializer.CreateDefault().Deserialize<JToken>(reader); return true;
                    case "totalWidth": value.o = Number(reader); return true;
                    case "totalHeight": value.p = Number(reader); return true;
                    default: return false;
                }
            });
            return value;
        }

        /// <summary>
        /// Reads a resolver: bounds lists under "spillRanges" and "spillRangs", kept in separate
        /// members, plus a dynamic-array flag, a single range and a "templatejson" text.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.Styles.CellTypeBody ReadJsonCellTypeBody(JsonReader reader, ReaderContext context)
        {
            if (!StartObject(reader, "CellTypeBody", context))
            {
                return null;
            }
            global::GrapeCity.Documents.Excel.AutoIo.Styles.CellTypeBody value = new global::GrapeCity.Documents.Excel.AutoIo.Styles.CellTypeBody();
            ReadProperties(reader, "CellTypeBody", context, name =>
            {
                switch (name)
                {
                    case "spillRanges": value.e = ReadJsonCellTypeBoundsList(reader, context); return true;
                    case "spillRangs": value.f = ReadJsonCellTypeBoundsList(reader, context); return true;
                    case "allowDynamicArray": value.g = Boolean(reader); return true;
                    case "range": value.h = ReadJsonCellTypeBounds(reader, context); return true;
                    case "templatejson": value.i = Text(reader); return true;
                    default: return false;
                }
            });
            return value;
        }

        /// <summary>
        /// A box size is a number or a text.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.BoxSizeInfo ReadJsonBoxSizeInfo(JsonReader reader, ReaderContext context)
        {
            if (reader.TokenType == JsonToken.None && !reader.Read())
            {
                return null;
            }
            switch (reader.TokenType)
            {
                case JsonToken.Null:
                    return null;
                // Integer and Float both go through Number into the same member, so 3 and 3.5 are
                // read alike; a string fills the other member.
                case JsonToken.Integer:
                    return new global::GrapeCity.Documents.Excel.BoxSizeInfo { c = Number(reader) };
                case JsonToken.Float:
                    return new global::GrapeCity.Documents.Excel.BoxSizeInfo { c = Number(reader) };
                case JsonToken.String:
                    return new global::GrapeCity.Documents.Excel.BoxSizeInfo { d = Text(reader) };
                // Booleans, arrays and objects are reported and give null, with the reader left on
                // that token.
                default:
                    context.ReportUnexpectedToken("BoxSizeInfo", "a value", reader);
                    return null;
            }
        }

        private static List<global::GrapeCity.Documents.Excel.AutoIo.Styles.ValueEntry> ReadJsonValueEntries(JsonReader reader, ReaderContext context)
        {
            return ReadJsonList(reader, context, "ValueEntry", ReadJsonValueEntry);
        }

        /// <summary>
        /// Horizontal and vertical spacing are both numbers; other keys are not kept.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.CellTypeSpacing ReadJsonCellTypeSpacing(JsonReader reader, ReaderContext context)
        {
            if (!StartObject(reader, "CellTypeSpacing", context))
            {
                return null;
            }
            global::GrapeCity.Documents.Excel.CellTypeSpacing value = new global::GrapeCity.Documents.Excel.CellTypeSpacing();
            ReadProperties(reader, "CellTypeSpacing", context, name =>
            {
                switch (name)
                {
                    case "horizontal": value.Horizontal = Number(reader); return true;
                    case "vertical": value.Vertical = Number(reader); return true;
                    default: return false;
                }
            });
            return value;
        }

        /// <summary>
        /// A text style keeps its font and colour as texts and its decoration as an integer. Unlike
        /// a cell style's font, the font here is not parsed.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.Styles.TextStyle ReadJsonTextStyle(JsonReader reader, ReaderContext context)
        {
            if (!StartObject(reader, "TextStyle", context))
            {
                return null;
            }
            global::GrapeCity.Documents.Excel.AutoIo.Styles.TextStyle value = new global::GrapeCity.Documents.Excel.AutoIo.Styles.TextStyle();
            ReadProperties(reader, "TextStyle", context, name =>
            {
                switch (name)
                {
                    case "font": value.d = Text(reader); return true;
                    case "color": value.e = Text(reader); return true;
                    case "textDecoration": value.f = Integer(reader); return true;
                    default: return false;
                }
            });
            return value;
        }

        /// <summary>
        /// A background is a colour text or a gradient object; the token decides which member is
        /// set, and the other stays null.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.Styles.BackColorValue ReadJsonBackColorValue(JsonReader reader, ReaderContext context)
        {
            if (reader.TokenType == JsonToken.None && !reader.Read())
            {
                return null;
            }
            switch (reader.TokenType)
            {
                case JsonToken.Null:
                    return null;
                case JsonToken.String:
                    return new global::GrapeCity.Documents.Excel.AutoIo.Styles.BackColorValue { c = Text(reader) };
                case JsonToken.StartObject:
                    return new global::GrapeCity.Documents.Excel.AutoIo.Styles.BackColorValue { d = ReadJsonGradientFill(reader, context) };
                default:
                    context.ReportUnexpectedToken("BackColorValue", "a value", reader);
                    return null;
            }
        }

        /// <summary>
        /// A format is either its code as text, such as "0.00", or an object of details read by
        /// ReadJsonCellFormatDetails. Only one of the two members is set.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.WorksheetStyles.CellFormatWrapper ReadJsonCellFormatWrapper(JsonReader reader, ReaderContext context)
        {
            if (reader.TokenType == JsonToken.None && !reader.Read())
            {
                return null;
            }
            switch (reader.TokenType)
            {
                case JsonToken.Null:
                    return null;
                case JsonToken.String:
                    return new global::GrapeCity.Documents.Excel.AutoIo.WorksheetStyles.CellFormatWrapper { c = Text(reader) };
                case JsonToken.StartObject:
                    return new global::GrapeCity.Documents.Excel.AutoIo.WorksheetStyles.CellFormatWrapper { d = ReadJsonCellFormatDetails(reader, context) };
                default:
                    context.ReportUnexpectedToken("CellFormatWrapper", "a value", reader);
                    return null;
            }
        }

        /// <summary>
        /// A border side keeps its colour as text and its line style as an integer; other keys are
        /// not kept.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.Styles.BorderSide ReadJsonBorderSide(JsonReader reader, ReaderContext context)
        {
            if (!StartObject(reader, "BorderSide", context))
            {
                return null;
            }
            global::GrapeCity.Documents.Excel.AutoIo.Styles.BorderSide value = new global::GrapeCity.Documents.Excel.AutoIo.Styles.BorderSide();
            ReadProperties(reader, "BorderSide", context, name =>
            {
                switch (name)
                {
                    case "color": value.Color = Text(reader); return true;
                    case "style": value.Style = Integer(reader); return true;
                    default: return false;
                }
            });
            return value;
        }

        private static List<global::GrapeCity.Documents.Excel.AutoIo.Styles.CellButton> ReadJsonCellButtons(JsonReader reader, ReaderContext context)
        {
            return ReadJsonList(reader, context, "CellButton", ReadCellButton);
        }

        private static List<global::GrapeCity.Documents.Excel.AutoIo.Styles.CellDropDown> ReadJsonCellDropDowns(JsonReader reader, ReaderContext context)
        {
            return ReadJsonList(reader, context, "CellDropDown", ReadJsonCellTypeWithOption);
        }

        /// <summary>
        /// Reads a label's alignment as an integer, its visibility as an integer or text, its font
        /// parsed from CSS text, and its colour and margin as texts.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.WorksheetStyles.LabelOptions ReadJsonLabelOptions(JsonReader reader, ReaderContext context)
        {
            if (!StartObject(reader, "LabelOptions", context))
            {
                return null;
            }
            global::GrapeCity.Documents.Excel.AutoIo.WorksheetStyles.LabelOptions value = new global::GrapeCity.Documents.Excel.AutoIo.WorksheetStyles.LabelOptions();
            ReadProperties(reader, "LabelOptions", context, name =>
            {
                switch (name)
                {
                    case "alignment": value.f = Integer(reader); return true;
                    case "visibility": value.g = ReadJsonElementModel(reader, context); return true;
                    case "font": value.h = ParseCssFont(Text(reader)); return true;
                    case "foreColor": value.i = Text(reader); return true;
                    case "margin": value.j = Text(reader); return true;
                    default: return false;
                }
            });
            return value;
        }

        /// <summary>
        /// Every kind of drop-down option shares this switch. Keys it does not name are kept whole
        /// in a JObject created on the first such key, a repeated key replacing the earlier value.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.Styles.ButtonOption ReadJsonButtonOption(JsonReader reader, ReaderContext context)
        {
            if (!StartObject(reader, "ButtonOption", context))
            {
                return null;
            }
            global::GrapeCity.Documents.Excel.AutoIo.Styles.ButtonOption value = new global::GrapeCity.Documents.Excel.AutoIo.Styles.ButtonOption();
            ReadProperties(reader, "ButtonOption", context, name =>
            {
                switch (name)
                {
                    case "colorBlockSize": value.p = Integer(reader); return true;
                    case "groups": value.q = ReadJsonColorScaleRules(reader, context); return true;
                    case "showTime": value.r = Boolean(reader); return true;
                    case "calendarPage": value.s = Integer(reader); return true;
                    case "startDay": value.t = Integer(reader); return true;
                    // max, min and step are each a number or a time object, as ReadJsonLengthValue
                    // decides by token.
                    case "max": value.u = ReadJsonLengthValue(reader, context); return true;
                    case "min": value.v = ReadJsonLengthValue(reader, context); return true;
                    case "step": value.w = ReadJsonLengthValue(reader, context); return true;
                    case "formatString": value.x = Text(reader); return true;
                    case "height": value.y = Number(reader); return true;
                    case "startYear": value.z = Integer(reader); return true;
                    case "stopYear": value.aa = Integer(reader); return true;
                    case "text": value.ab = Text(reader); return true;
                    case "layout": value.ac = ReadJsonLayoutOptions(reader, context); return true;
                    case "multiSelect": value.ad = Boolean(reader); return true;
                    case "valueType": value.ae = Integer(reader); return true;
                    case "scaleVisible": value.af = Boolean(reader); return true;
                    case "tooltipVisible": value.ag = Boolean(reader); return true;
                    case "width": value.ah = Number(reader); return true;
                    case "direction": value.ai = Integer(reader); return true;
                    // Marks are a list of BoxSizeInfo values, so each mark is a number or a text.
                    case "marks": value.aj = ReadJsonBoxSizes(reader, context); return true;
                    case "items": value.ak = ReadJsonTreeItems(reader, context); return true;
                    // A data source may be text, an object read as a DataManagerSource, or any
                    // other JSON value kept whole.
                    case "dataSource": value.al = ReadJsonDataSourceValue(reader, context); return true;
                    case "bindingInfos": value.am = ReadJsonColumnInfos(reader, context); return true;
                    case "key": value.an = Text(reader); return true;
                    case "dropDownDirection": value.ao = Integer(reader); return true;
                    case "dropDownAlignment": value.ap = Integer(reader); return true;
                    case "textEllipsis": value.aq = Boolean(reader); return true;
                    case "showDateRange": value.ar = Boolean(reader); return true;
                    case "showBuiltInDateRange": value.@as = Boolean(reader); return true;
                    case "minDate": value.au = Text(reader); return true;
                    case "maxDate": value.av = Text(reader); return true;
                    // A default date is either a date text or an object with start and end texts.
                    case "defaultDateTime": value.at = ReadJsonDateTimeValue(reader, context); return true;
                    // Masks are read as EmptyValue objects, whose contents are passed over.
                    case "masks": value.aw = ReadJsonEmptyValues(reader, context); return true;
                    case "showNumberRange": value.ax = Boolean(reader); return true;
                    case "valuePath": value.ay = Text(reader); return true;
                    default:
                        if (value.az == null)
                        {
                            value.az = new JObject();
                        }
                        value.az[name] = JToken.ReadFrom(reader);
                        return true;
                }
            });
            return value;
        }

        private static List<global::GrapeCity.Documents.Excel.CellTypeSegment> ReadJsonCellTypeSegments(JsonReader reader, ReaderContext context)
        {
            return ReadJsonList(reader, context, "CellTypeSegment", ReadJsonCellTypeSegment);
        }

        /// <summary>
        /// Each entry of "cellStyleList" is itself an array of CellItem objects, so the whole value
        /// is an array of arrays.
        /// </summary>
        private static List<global::GrapeCity.Documents.Excel.AutoIo.Styles.CellStyleEntry> ReadJsonCellStyleEntries(JsonReader reader, ReaderContext context)
        {
            return ReadJsonList(reader, context, "CellStyleEntry", ReadJsonCellStyleEntry);
        }

        private static List<global::GrapeCity.Documents.Excel.AutoIo.Styles.CellTypeBounds> ReadJsonCellTypeBoundsList(JsonReader reader, ReaderContext context)
        {
            return ReadJsonList(reader, context, "CellTypeBounds", ReadJsonCellTypeBounds);
        }

        /// <summary>
        /// Reads a cell range as four integers under "row", "col", "rowCount" and "colCount"; a key
        /// left out keeps its member's default.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.Styles.CellTypeBounds ReadJsonCellTypeBounds(JsonReader reader, ReaderContext context)
        {
            if (!StartObject(reader, "CellTypeBounds", context))
            {
                return null;
            }
            global::GrapeCity.Documents.Excel.AutoIo.Styles.CellTypeBounds value = new global::GrapeCity.Documents.Excel.AutoIo.Styles.CellTypeBounds();
            ReadProperties(reader, "CellTypeBounds", context, name =>
            {
                switch (name)
                {
                    case "row": value.e = Integer(reader); return true;
                    case "col": value.f = Integer(reader); return true;
                    case "rowCount": value.g = Integer(reader); return true;
                    case "colCount": value.h = Integer(reader); return true;
                    default: return false;
                }
            });
            return value;
        }

        /// <summary>
        /// An item is stored by its JSON form, and each form fills a different member. A string
        /// fills one, an object is read as text and value, and an array becomes EmptyValue entries.
        /// Numbers and booleans fill their own members.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.Styles.ValueEntry ReadJsonValueEntry(JsonReader reader, ReaderContext context)
        {
            if (reader.TokenType == JsonToken.None && !reader.Read())
            {
                return null;
            }
            switch (reader.TokenType)
            {
                case JsonToken.Null:
                    return null;
                case JsonToken.String:
                    return new global::GrapeCity.Documents.Excel.AutoIo.Styles.ValueEntry { f = Text(reader) };
                case JsonToken.StartObject:
                    return new global::GrapeCity.Documents.Excel.AutoIo.Styles.ValueEntry { g = ReadJsonItemValue(reader, context) };
                case JsonToken.StartArray:
                    // An array is read as a list of EmptyValue items: [{},{}] gives two entries,
                    // and keys inside those objects are not kept.
                    return new global::GrapeCity.Documents.Excel.AutoIo.Styles.ValueEntry { h = ReadJsonEmptyValues(reader, context) };
                // Integer and Float share one member through Number, so 2 and 2.5 are stored
                // alike.
                case JsonToken.Integer:
                    return new global::GrapeCity.Documents.Excel.AutoIo.Styles.ValueEntry { i = Number(reader) };
                case JsonToken.Float:
                    return new global::GrapeCity.Documents.Excel.AutoIo.Styles.ValueEntry { i = Number(reader) };
                case JsonToken.Boolean:
                    return new global::GrapeCity.Documents.Excel.AutoIo.Styles.ValueEntry { j = Boolean(reader) };
                // Other tokens are reported and give null.
                default:
                    context.ReportUnexpectedToken("ValueEntry", "a value", reader);
                    return null;
            }
        }

        /// <summary>
        /// Reads a gradient: pattern and background colours as texts; degree and the four edges as
        /// numbers; stops as a list of colour and position pairs; and a type that is a number or a
        /// text.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.WorksheetStyles.GradientFill ReadJsonGradientFill(JsonReader reader, ReaderContext context)
        {
            if (!StartObject(reader, "GradientFill", context))
            {
                return null;
            }
            global::GrapeCity.Documents.Excel.AutoIo.WorksheetStyles.GradientFill value = new global::GrapeCity.Documents.Excel.AutoIo.WorksheetStyles.GradientFill();
            ReadProperties(reader, "GradientFill", context, name =>
            {
                switch (name)
                {
                    case "patternColor": value.PatternColor = Text(reader); return true;
                    case "backgroundColor": value.BackgroundColor = Text(reader); return true;
                    case "degree": value.Degree = Number(reader); return true;
                    case "left": value.Left = Number(reader); return true;
                    case "right": value.Right = Number(reader); return true;
                    case "top": value.Top = Number(reader); return true;
                    case "bottom": value.Bottom = Number(reader); return true;
                    case "stops": value.Stops = ReadJsonGradientStops(reader, context); return true;
                    case "type": value.Type = ReadJsonGradientTypeValue(reader, context); return true;
                    default: return false;
                }
            });
            return value;
        }

        /// <summary>
        /// Four keys are read as texts. Every other key is kept as a raw token in a JObject made on
        /// first need, so a format's extra details are kept rather than reported.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.Styles.CellFormatDetails ReadJsonCellFormatDetails(JsonReader reader, ReaderContext context)
        {
            if (!StartObject(reader, "CellFormatDetails", context))
            {
                return null;
            }
            global::GrapeCity.Documents.Excel.AutoIo.Styles.CellFormatDetails value = new global::GrapeCity.Documents.Excel.AutoIo.Styles.CellFormatDetails();
            ReadProperties(reader, "CellFormatDetails", context, name =>
            {
                switch (name)
                {
                    case "customerCultureName": value.CustomerCultureName = Text(reader); return true;
                    case "cultureName": value.CultureName = Text(reader); return true;
                    case "typeName": value.TypeName = Text(reader); return true;
                    case "formatCached": value.FormatCached = Text(reader); return true;
                    default:
                        if (value.adc == null)
                        {
                            value.adc = new JObject();
                        }
                        value.adc[name] = JToken.ReadFrom(reader);
                        return true;
                }
            });
            return value;
        }

        /// <summary>
        /// A visibility value is an integer, read through Number and cast to long?, or a text. A
        /// Float such as 1.5 is not taken here and is reported, unlike in the size readers.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.ElementModel ReadJsonElementModel(JsonReader reader, ReaderContext context)
        {
            if (reader.TokenType == JsonToken.None && !reader.Read())
            {
                return null;
            }
            switch (reader.TokenType)
            {
                case JsonToken.Null:
                    return null;
                case JsonToken.Integer:
                    return new global::GrapeCity.Documents.Excel.AutoIo.ElementModel { c = (long?)Number(reader) };
                case JsonToken.String:
                    return new global::GrapeCity.Documents.Excel.AutoIo.ElementModel { d = Text(reader) };
                default:
                    context.ReportUnexpectedToken("ElementModel", "a value", reader);
                    return null;
            }
        }

        private static List<global::GrapeCity.Documents.Excel.AutoIo.Styles.ColorScaleRule> ReadJsonColorScaleRules(JsonReader reader, ReaderContext context)
        {
            return ReadJsonList(reader, context, "ColorScaleRule", ReadJsonColorScaleRule);
        }

        /// <summary>
        /// A length is a number, Integer or Float alike, or a time object of hour, minute and
        /// second; a string is reported.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.Styles.LengthValue ReadJsonLengthValue(JsonReader reader, ReaderContext context)
        {
            if (reader.TokenType == JsonToken.None && !reader.Read())
            {
                return null;
            }
            switch (reader.TokenType)
            {
                case JsonToken.Null:
                    return null;
                case JsonToken.Integer:
                    return new global::GrapeCity.Documents.Excel.AutoIo.Styles.LengthValue { c = Number(reader) };
                case JsonToken.Float:
                    return new global::GrapeCity.Documents.Excel.AutoIo.Styles.LengthValue { c = Number(reader) };
                case JsonToken.StartObject:
                    return new global::GrapeCity.Documents.Excel.AutoIo.Styles.LengthValue { d = ReadJsonTimeValue(reader, context) };
                default:
                    context.ReportUnexpectedToken("LengthValue", "a value", reader);
                    return null;
            }
        }

        /// <summary>
        /// Shared by ButtonOption, TreeItem and ListItem: direction and display mode as integers
        /// and a collapsible flag.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.Styles.LayoutOptions ReadJsonLayoutOptions(JsonReader reader, ReaderContext context)
        {
            if (!StartObject(reader, "LayoutOptions", context))
            {
                return null;
            }
            global::GrapeCity.Documents.Excel.AutoIo.Styles.LayoutOptions value = new global::GrapeCity.Documents.Excel.AutoIo.Styles.LayoutOptions();
            ReadProperties(reader, "LayoutOptions", context, name =>
            {
                switch (name)
                {
                    case "direction": value.Direction = Integer(reader); return true;
                    case "displayAs": value.DisplayAs = Integer(reader); return true;
                    case "collapsible": value.Collapsible = Boolean(reader); return true;
                    default: return false;
                }
            });
            return value;
        }

        private static List<global::GrapeCity.Documents.Excel.BoxSizeInfo> ReadJsonBoxSizes(JsonReader reader, ReaderContext context)
        {
            return ReadJsonList(reader, context, "BoxSizeInfo", ReadJsonBoxSizeInfo);
        }

        private static List<global::GrapeCity.Documents.Excel.AutoIo.Styles.TreeItem> ReadJsonTreeItems(JsonReader reader, ReaderContext context)
        {
            return ReadJsonList(reader, context, "TreeItem", ReadJsonTreeItem);
        }

        /// <summary>
        /// A data source is a text, an object read as a DataManagerSource, or anything else; null
        /// gives null.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.Styles.DataSourceValue ReadJsonDataSourceValue(JsonReader reader, ReaderContext context)
        {
            if (reader.TokenType == JsonToken.None && !reader.Read())
            {
                return null;
            }
            switch (reader.TokenType)
            {
                case JsonToken.Null:
                    return null;
                case JsonToken.String:
                    return new global::GrapeCity.Documents.Excel.AutoIo.Styles.DataSourceValue { d = Text(reader) };
                case JsonToken.StartObject:
                    return new global::GrapeCity.Documents.Excel.AutoIo.Styles.DataSourceValue { f = ReadJsonDataManagerSource(reader, context) };
                default:
                    // Every other token, arrays, numbers and booleans included, is deserialized
                    // whole into a plain object by a default JsonSerializer instead of being
                    // reported.
                    return new global::GrapeCity.Documents.Excel.AutoIo.Styles.DataSourceValue { e = JsonSerializer.CreateDefault().Deserialize<object>(reader) };
            }
        }

        private static List<global::GrapeCity.Documents.Excel.AutoIo.Styles.ColumnInfo> ReadJsonColumnInfos(JsonReader reader, ReaderContext context)
        {
            return ReadJsonList(reader, context, "ColumnInfo", ReadJsonColumnInfo);
        }

        /// <summary>
        /// A default date is an object read as a start and end range or a date text; numbers and
        /// other tokens are reported.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.Styles.DateTimeValue ReadJsonDateTimeValue(JsonReader reader, ReaderContext context)
        {
            if (reader.TokenType == JsonToken.None && !reader.Read())
            {
                return null;
            }
            switch (reader.TokenType)
            {
                case JsonToken.Null:
                    return null;
                case JsonToken.StartObject:
                    return new global::GrapeCity.Documents.Excel.AutoIo.Styles.DateTimeValue { d = ReadJsonDateRange(reader, context) };
                case JsonToken.String:
                    return new global::GrapeCity.Documents.Excel.AutoIo.Styles.DateTimeValue { c = Text(reader) };
                default:
                    context.ReportUnexpectedToken("DateTimeValue", "a value", reader);
                    return null;
            }
        }

        /// <summary>
        /// Each entry must be an object; its contents are passed over by ReadJsonEmptyValue.
        /// </summary>
        private static List<global::GrapeCity.Documents.Excel.AutoIo.Styles.EmptyValue> ReadJsonEmptyValues(JsonReader reader, ReaderContext context)
        {
            return ReadJsonList(reader, context, "EmptyValue", ReadJsonEmptyValue);
        }

        /// <summary>
        /// A row or column segment keeps its start and size as numbers.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.CellTypeSegment ReadJsonCellTypeSegment(JsonReader reader, ReaderContext context)
        {
            if (!StartObject(reader, "CellTypeSegment", context))
            {
                return null;
            }
            global::GrapeCity.Documents.Excel.CellTypeSegment value = new global::GrapeCity.Documents.Excel.CellTypeSegment();
            ReadProperties(reader, "CellTypeSegment", context, name =>
            {
                switch (name)
                {
                    case "start": value.c = Number(reader); return true;
                    case "size": value.d = Number(reader); return true;
                    default: return false;
                }
            });
            return value;
        }

        /// <summary>
        /// A style entry must itself be an array of CellItem objects. A single object or scalar in
        /// its place is reported and gives null.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.Styles.CellStyleEntry ReadJsonCellStyleEntry(JsonReader reader, ReaderContext context)
        {
            if (reader.TokenType == JsonToken.None && !reader.Read())
            {
                return null;
            }
            switch (reader.TokenType)
            {
                case JsonToken.Null:
                    return null;
                case JsonToken.StartArray:
                    return new global::GrapeCity.Documents.Excel.AutoIo.Styles.CellStyleEntry { b = ReadJsonCellItems(reader, context) };
                default:
                    context.ReportUnexpectedToken("CellStyleEntry", "a value", reader);
                    return null;
            }
        }

        /// <summary>
        /// An item's text and its value; the value is read as a BoxSizeInfo, so it may be a number
        /// or a text.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.Styles.ItemValue ReadJsonItemValue(JsonReader reader, ReaderContext context)
        {
            if (!StartObject(reader, "ItemValue", context))
            {
                return null;
            }
            global::GrapeCity.Documents.Excel.AutoIo.Styles.ItemValue value = new global::GrapeCity.Documents.Excel.AutoIo.Styles.ItemValue();
            ReadProperties(reader, "ItemValue", context, name =>
            {
                switch (name)
                {
                    case "text": value.Text = Text(reader); return true;
                    case "value": value.Value = ReadJsonBoxSizeInfo(reader, context); return true;
                    default: return false;
                }
            });
            return value;
        }

        private static List<global::GrapeCity.Documents.Excel.AutoIo.Styles.GradientStop2> ReadJsonGradientStops(JsonReader reader, ReaderContext context)
        {
            return ReadJsonList(reader, context, "GradientStop2", ReadJsonGradientStop);
        }

        /// <summary>
        /// A gradient type is either an integer cast to FillPatternKind without a range check, or a
        /// text kept as it is.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.Styles.GradientTypeValue ReadJsonGradientTypeValue(JsonReader reader, ReaderContext context)
        {
            if (reader.TokenType == JsonToken.None && !reader.Read())
            {
                return null;
            }
            switch (reader.TokenType)
            {
                case JsonToken.Null:
                    return null;
                case JsonToken.Integer:
                    return new global::GrapeCity.Documents.Excel.AutoIo.Styles.GradientTypeValue { c = (FillPatternKind?)Integer(reader) };
                case JsonToken.String:
                    return new global::GrapeCity.Documents.Excel.AutoIo.Styles.GradientTypeValue { d = Text(reader) };
                default:
                    context.ReportUnexpectedToken("GradientTypeValue", "a value", reader);
                    return null;
            }
        }

        /// <summary>
        /// A colour group keeps its name, a needScaleColor flag and its colours. The colours are
        /// StyleLink entries, each an array of strings, so "colors" is an array of arrays.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.Styles.ColorScaleRule ReadJsonColorScaleRule(JsonReader reader, ReaderContext context)
        {
            if (!StartObject(reader, "ColorScaleRule", context))
            {
                return null;
            }
            global::GrapeCity.Documents.Excel.AutoIo.Styles.ColorScaleRule value = new global::GrapeCity.Documents.Excel.AutoIo.Styles.ColorScaleRule();
            ReadProperties(reader, "ColorScaleRule", context, name =>
            {
                switch (name)
                {
                    case "name": value.d = Text(reader); return true;
                    case "colors": value.e = ReadJsonStyleLinks(reader, context); return true;
                    case "needScaleColor": value.f = Boolean(reader); return true;
                    default: return false;
                }
            });
            return value;
        }

        /// <summary>
        /// Hour, minute and second are integers; a key left out keeps its member's default.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.Styles.TimeValue ReadJsonTimeValue(JsonReader reader, ReaderContext context)
        {
            if (!StartObject(reader, "TimeValue", context))
            {
                return null;
            }
            global::GrapeCity.Documents.Excel.AutoIo.Styles.TimeValue value = new global::GrapeCity.Documents.Excel.AutoIo.Styles.TimeValue();
            ReadProperties(reader, "TimeValue", context, name =>
            {
                switch (name)
                {
                    case "hour": value.Hour = Integer(reader); return true;
                    case "minute": value.Minute = Integer(reader); return true;
                    case "second": value.Second = Integer(reader); return true;
                    default: return false;
                }
            });
            return value;
        }

        /// <summary>
        /// A tree item's transitions are read as BoxSizeInfo values and its child items as ListItem
        /// entries, which may nest further.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.Styles.TreeItem ReadJsonTreeItem(JsonReader reader, ReaderContext context)
        {
            if (!StartObject(reader, "TreeItem", context))
            {
                return null;
            }
            global::GrapeCity.Documents.Excel.AutoIo.Styles.TreeItem value = new global::GrapeCity.Documents.Excel.AutoIo.Styles.TreeItem();
            ReadProperties(reader, "TreeItem", context, name =>
            {
                switch (name)
                {
                    case "transitions": value.Transitions = ReadJsonBoxSizes(reader, context); return true;
                    case "value": value.Value = Text(reader); return true;
                    case "icon": value.Icon = Text(reader); return true;
                    // Text and ValueType are set through the TreeItemBase view of the item, so the
                    // members declared on TreeItemBase receive the values.
                    case "text": ((global::GrapeCity.Documents.Excel.AutoIo.Styles.TreeItemBase)value).Text = Text(reader); return true;
                    case "id": value.Id = Text(reader); return true;
                    case "layout": value.Layout = ReadJsonLayoutOptions(reader, context); return true;
                    case "multiSelect": value.MultiSelect = Boolean(reader); return true;
                    case "valueType": ((global::GrapeCity.Documents.Excel.AutoIo.Styles.TreeItemBase)value).ValueType = Integer(reader); return true;
                    case "items": value.Items = ReadJsonListItems(reader, context); return true;
                    default: return false;
                }
            });
            return value;
        }

        /// <summary>
        /// A data source object: the "datamanagerTable" and "viewName" texts and a "columns" list
        /// of ColumnValue objects.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.Styles.DataManagerSource ReadJsonDataManagerSource(JsonReader reader, ReaderContext context)
        {
            if (!StartObject(reader, "DataManagerSource", context))
            {
                return null;
            }
            global::GrapeCity.Documents.Excel.AutoIo.Styles.DataManagerSource value = new global::GrapeCity.Documents.Excel.AutoIo.Styles.DataManagerSource();
            ReadProperties(reader, "DataManagerSource", context, name =>
            {
                switch (name)
                {
                    case "datamanagerTable": value.DatamanagerTable = Text(reader); return true;
                    case "columns": value.Columns = ReadJsonColumnValues(reader, context); return true;
                    case "viewName": value.ViewName = Text(reader); return true;
                    default: return false;
                }
            });
            return value;
        }

        /// <summary>
        /// A binding column: name, display name and formatter as texts, a size that may be a number
        /// or a text, and a visible flag.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.Styles.ColumnInfo ReadJsonColumnInfo(JsonReader reader, ReaderContext context)
        {
            if (!StartObject(reader, "ColumnInfo", context))
            {
                return null;
            }
            global::GrapeCity.Documents.Excel.AutoIo.Styles.ColumnInfo value = new global::GrapeCity.Documents.Excel.AutoIo.Styles.ColumnInfo();
            ReadProperties(reader, "ColumnInfo", context, name =>
            {
                switch (name)
                {
                    case "name": value.f = Text(reader); return true;
                    case "displayName": value.g = Text(reader); return true;
                    case "formatter": value.h = Text(reader); return true;
                    case "size": value.i = ReadJsonBoxSizeInfo(reader, context); return true;
                    case "visible": value.j = Boolean(reader); return true;
                    default: return false;
                }
            });
            return value;
        }

        /// <summary>
        /// Start and end are kept as texts; no date parsing happens here.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.Styles.DateRange ReadJsonDateRange(JsonReader reader, ReaderContext context)
        {
            if (!StartObject(reader, "DateRange", context))
            {
                return null;
            }
            global::GrapeCity.Documents.Excel.AutoIo.Styles.DateRange value = new global::GrapeCity.Documents.Excel.AutoIo.Styles.DateRange();
            ReadProperties(reader, "DateRange", context, name =>
            {
                switch (name)
                {
                    case "start": value.c = Text(reader); return true;
                    case "end": value.d = Text(reader); return true;
                    default: return false;
                }
            });
            return value;
        }

        /// <summary>
        /// The object's contents are passed over with reader.Skip instead of ReadProperties, so
        /// none of its keys are read or reported. Every call returns a new empty instance.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.Styles.EmptyValue ReadJsonEmptyValue(JsonReader reader, ReaderContext context)
        {
            if (!StartObject(reader, "EmptyValue", context))
            {
                return null;
            }
            reader.Skip();
            return new global::GrapeCity.Documents.Excel.AutoIo.Styles.EmptyValue();
        }

        private static List<global::GrapeCity.Documents.Excel.AutoIo.Styles.CellItem> ReadJsonCellItems(JsonReader reader, ReaderContext context)
        {
            return ReadJsonList(reader, context, "CellItem", ReadJsonCellItem);
        }

        /// <summary>
        /// A gradient stop keeps its colour as text and its position as a number.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.Styles.GradientStop2 ReadJsonGradientStop(JsonReader reader, ReaderContext context)
        {
            if (!StartObject(reader, "GradientStop2", context))
            {
                return null;
            }
            global::GrapeCity.Documents.Excel.AutoIo.Styles.GradientStop2 value = new global::GrapeCity.Documents.Excel.AutoIo.Styles.GradientStop2();
            ReadProperties(reader, "GradientStop2", context, name =>
            {
                switch (name)
                {
                    case "color": value.c = Text(reader); return true;
                    case "position": value.d = Number(reader); return true;
                    default: return false;
                }
            });
            return value;
        }

        private static List<global::GrapeCity.Documents.Excel.AutoIo.Styles.StyleLink> ReadJsonStyleLinks(JsonReader reader, ReaderContext context)
        {
            return ReadJsonList(reader, context, "StyleLink", ReadJsonStyleLink);
        }

        private static List<global::GrapeCity.Documents.Excel.AutoIo.Styles.ListItem> ReadJsonListItems(JsonReader reader, ReaderContext context)
        {
            return ReadJsonList(reader, context, "ListItem", ReadJsonListItem);
        }

        private static List<global::GrapeCity.Documents.Excel.ColumnValue> ReadJsonColumnValues(JsonReader reader, ReaderContext context)
        {
            return ReadJsonList(reader, context, "ColumnValue", ReadJsonColumnValue);
        }

        /// <summary>
        /// A layout cell keeps its own full cell style, read by ReadJsonCellStyle, so a style may
        /// nest inside a layout inside a cell type inside a style. Its span sizes, span flag and
        /// span range are kept alongside.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.Styles.CellItem ReadJsonCellItem(JsonReader reader, ReaderContext context)
        {
            if (!StartObject(reader, "CellItem", context))
            {
                return null;
            }
            global::GrapeCity.Documents.Excel.AutoIo.Styles.CellItem value = new global::GrapeCity.Documents.Excel.AutoIo.Styles.CellItem();
            ReadProperties(reader, "CellItem", context, name =>
            {
                switch (name)
                {
                    case "style": value.Style = ReadJsonCellStyle(reader, context); return true;
                    case "spanWidth": value.SpanWidth = Number(reader); return true;
                    case "spanHeight": value.SpanHeight = Number(reader); return true;
                    case "isSpan": value.IsSpan = Boolean(reader); return true;
                    case "span": value.Span = ReadJsonSpanRange(reader, context); return true;
                    default: return false;
                }
            });
            return value;
        }

        /// <summary>
        /// A colour entry must be an array of strings; a single string or an object in its place is
        /// reported and gives null.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.Styles.StyleLink ReadJsonStyleLink(JsonReader reader, ReaderContext context)
        {
            if (reader.TokenType == JsonToken.None && !reader.Read())
            {
                return null;
            }
            switch (reader.TokenType)
            {
                case JsonToken.Null:
                    return null;
                case JsonToken.StartArray:
                    return new global::GrapeCity.Documents.Excel.AutoIo.Styles.StyleLink { b = ReadJsonStrings(reader, context) };
                default:
                    context.ReportUnexpectedToken("StyleLink", "a value", reader);
                    return null;
            }
        }

        /// <summary>
        /// Child items are read again by ReadJsonListItems, so a list nests as deep as the JSON
        /// goes. valueType goes through the TreeItemBase view as in TreeItem.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.Styles.ListItem ReadJsonListItem(JsonReader reader, ReaderContext context)
        {
            if (!StartObject(reader, "ListItem", context))
            {
                return null;
            }
            global::GrapeCity.Documents.Excel.AutoIo.Styles.ListItem value = new global::GrapeCity.Documents.Excel.AutoIo.Styles.ListItem();
            ReadProperties(reader, "ListItem", context, name =>
            {
                switch (name)
                {
                    case "value": value.Value = Text(reader); return true;
                    case "icon": value.Icon = Text(reader); return true;
                    case "text": value.Text = Text(reader); return true;
                    case "id": value.Id = Text(reader); return true;
                    case "layout": value.Layout = ReadJsonLayoutOptions(reader, context); return true;
                    case "multiSelect": value.MultiSelect = Boolean(reader); return true;
                    case "valueType": ((global::GrapeCity.Documents.Excel.AutoIo.Styles.TreeItemBase)value).ValueType = Integer(reader); return true;
                    case "items": value.Items = ReadJsonListItems(reader, context); return true;
                    default: return false;
                }
            });
            return value;
        }

        /// <summary>
        /// The key "name" fills Caption, so there is no Name member to look for. Value is text and
        /// width a number.
        /// </summary>
        private static global::GrapeCity.Documents.Excel.ColumnValue ReadJsonColumnValue(JsonReader reader, ReaderContext context)
        {
            if (!StartObject(reader, "ColumnValue", context))
            {
                return null;
            }
            global::GrapeCity.Documents.Excel.ColumnValue value = new global::GrapeCity.Documents.Excel.ColumnValue();
            ReadProperties(reader, "ColumnValue", context, name =>
            {
                switch (name)
                {
                    case "value": value.Value = Text(reader); return true;
                    case "name": value.Caption = Text(reader); return true;
                    case "width": value.Width = Number(reader); return true;
                    default: return false;
                }
            });
            return value;
        }

        /// <summary>
        /// A span is four integers under "rowOffset", "colOffset", "rowCount" and "colCount".
        /// </summary>
        private static global::GrapeCity.Documents.Excel.AutoIo.Styles.SpanRange ReadJsonSpanRange(JsonReader reader, ReaderContext context)
        {
            if (!StartObject(reader, "SpanRange", context))
            {
                return null;
            }
            global::GrapeCity.Documents.Excel.AutoIo.Styles.SpanRange value = new global::GrapeCity.Documents.Excel.AutoIo.Styles.SpanRange();
            ReadProperties(reader, "SpanRange", context, name =>
            {
                switch (name)
                {
                    case "rowOffset": value.e = Integer(reader); return true;
                    case "colOffset": value.f = Integer(reader); return true;
                    case "rowCount": value.g = Integer(reader); return true;
                    case "colCount": value.h = Integer(reader); return true;
                    default: return false;
                }
            });
            return value;
        }

        /// <summary>
        /// Each item is read with Text; the context is not passed on to it.
        /// </summary>
        private static List<string> ReadJsonStrings(JsonReader reader, ReaderContext context)
        {
            return ReadJsonList(reader, context, "string", (r, c) => Text(r));
        }
    }
}
