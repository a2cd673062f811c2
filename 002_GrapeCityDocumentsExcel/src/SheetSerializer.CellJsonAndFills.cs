/*
 * Converts worksheet cells between the in-memory sheet and a JSON layout keyed first by row index
 * and then by column index. It also turns JSON data for styles, fills, row and column styles, the
 * sheet view, cell ranges and pictures into sheet settings. Reading is driven by a forward-only
 * JsonTokenReader: most reader methods note the depth of the token they start on and stop at the
 * end token of that same depth, so nested or unknown content is consumed and the caller resumes
 * right after the element. WriteCells and WriteCellValue emit the same row/column/"v"/"f" shape
 * that ReadCellBlocks and ReadCellValue consume. ApplyCellFormat maps a style dictionary onto a
 * CellFormat4, building fills through CreateSolidFill, CreateGradientFill and ReadGradientStops.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace GrapeCity.Documents.Excel
{
    internal partial class SheetSerializer
    {
        /// <summary>
        /// Re-serializes the JSON subtree the reader is positioned on into compact text, without
        /// the opening bracket and with a trailing comma after the closing one. For example,
        /// starting on the StartObject of {"a":1,"b":[true]}, it appends "a":1,"b":[true]}, to the
        /// builder, and ReadJsonString then adds the missing '{' and drops the final comma.
        /// </summary>
        internal static void AppendJson(JsonTokenReader reader, StringBuilder builder)
        {
            // The depth of the start token is kept so that only its matching end token ends this
            // call. This relies on the reader reporting the same Depth for a start token and its
            // matching end token, which is how nested containers are told apart.
            int i = reader.Depth;
            // If the input ends before the matching end token, the loop simply stops and no
            // closing bracket is appended.
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType2.EndObject && i == reader.Depth)
                {
                    // Every value and nested container writes a comma after itself, so the last
                    // one is trimmed before the closing brace. An empty object thus becomes just
                    // "},", which yields "{}" after ReadJsonString adds its prefix.
                    if (builder.Length > 0 && builder[builder.Length - 1] == ',')
                    {
                        builder.Length--;
                    }

                    builder.Append("},");
                    return;
                }
                if (reader.TokenType == JsonTokenType2.EndArray && i == reader.Depth)
                {
                    if (builder.Length > 0 && builder[builder.Length - 1] == ',')
                    {
                        builder.Length--;
                    }

                    builder.Append("],");
                    return;
                }
                switch (reader.TokenType)
                {
                    case JsonTokenType2.PropertyName:
                        JsonStringBuilder.WriteStringValue(builder, reader.Value as string);
                        builder.Append(':');
                        break;
                    // A nested container writes its own opening bracket, and the recursive call
                    // appends the closing bracket and a comma, so the parent sees it as one more
                    // comma-terminated element.
                    case JsonTokenType2.StartObject:
                        builder.Append('{');
                        AppendJson(reader, builder);
                        break;
                    case JsonTokenType2.StartArray:
                        builder.Append('[');
                        AppendJson(reader, builder);
                        break;
                    case JsonTokenType2.String:
                        JsonStringBuilder.WriteStringValue(builder, reader.Value as string);
                        builder.Append(',');
                        break;
                    case JsonTokenType2.Null:
                        builder.Append("null").Append(',');
                        break;
                    case JsonTokenType2.Boolean:
                        // Boolean.ToString gives "True" or "False", so it is lowercased to produce
                        // the JSON literals true and false.
                        builder.Append(reader.Value.ToString().ToLowerInvariant()).Append(',');
                        break;

                    case JsonTokenType2.Float:
                        // G17 with the invariant culture keeps enough digits to round-trip the
                        // double and always uses '.' as the decimal separator; for example 0.1
                        // becomes 0.10000000000000001.
                        builder.Append(((double)reader.Value).ToString("G17", CultureInfo.InvariantCulture)).Append(',');
                        break;

                    default:
                        // Integers and any other scalar token types are appended through their
                        // ToString form.
                        builder.Append(reader.Value).Append(',');
                        break;
                }
            }
        }

        /// <summary>
        /// Turns an object or array cell value back into text with ReadJsonString and hands that
        /// text to a serializer picked by SerializerFactory. The factory receives both the text and
        /// the array flag, and the reader ends up past the value's closing token.
        /// </summary>
        public static object DeserializeValue(JsonTokenReader reader, Worksheet2 sheet, bool isArray)
        {
            var s = ReadJsonString(reader, isArray);
            return new SerializerFactory().CreateSerializer(s, isArray).Deserialize(s);
        }

        /// <summary>
        /// Reads the container the reader is currently on and returns it as a complete JSON string,
        /// using isArray to choose the opening bracket.
        /// </summary>
        public static string ReadJsonString(JsonTokenReader reader, bool isArray)
        {
            StringBuilder builder = new StringBuilder();
            AppendJson(reader, builder);
            // AppendJson starts after the start token, so it never writes the outer opening
            // bracket; it is inserted here. The trailing comma that AppendJson leaves after the
            // closing bracket is removed.
            char b = isArray == true ? '[' : '{';
            builder.Insert(0, b);
            builder.Remove(builder.Length - 1, 1);
            return builder.ToString();
        }

        /// <summary>
        /// Encodes the string as UTF-8 into a memory stream and reads the row-keyed cell object
        /// from it. Disposing the stream at the end of the using block finishes the read.
        /// </summary>
        public static void LoadJson(string json, Worksheet2 sheet)
        {
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                JsonTokenReader reader = new JsonTokenReader(new StreamReader(ms));
                ReadCellBlocks(sheet, reader);
            }
        }

        /// <summary>
        /// Expects an object whose keys are row numbers, each holding an object whose keys are
        /// column numbers, each holding a cell object with optional "v" and "f" entries, e.g.
        /// {"2":{"0":{"v":5}}} sets row 2, column 0 to 5.
        /// </summary>
        private static void ReadCellBlocks(Worksheet2 sheet, JsonTokenReader reader)
        {
            // The chart dependency collection is cleared before any cell is set from the JSON.
            sheet.ChartObjects.Dependencies.Clear();
            int depth = reader.Depth;
            int row = 0;
            int column = 0;
            while (reader.Read())
            {
                // Stops at the end of the outer object; a top-level null at the starting depth
                // also ends the read, so a null cell block loads nothing.
                if ((reader.TokenType == JsonTokenType2.EndObject || reader.TokenType == JsonTokenType2.Null) && depth == reader.Depth)
                {
                    break;
                }

                if (reader.TokenType == JsonTokenType2.PropertyName)
                {
                    // Row keys must parse as integers; a non-numeric key makes Convert.ToInt32
                    // throw FormatException.
                    row = Convert.ToInt32(reader.Value);
                    int rowDepth = reader.Depth;
                    // This extra Read consumes the row's StartObject, which sits at the same depth
                    // as its property name, so the inner loop ends on that row's EndObject.
                    reader.Read();
                    while (reader.Read())
                    {
                        if (reader.TokenType == JsonTokenType2.EndObject && rowDepth == reader.Depth)
                        {
                            break;
                        }

                        if (reader.TokenType == JsonTokenType2.PropertyName)
                        {
                            // The column set here carries over to the following tokens.
                            // ReadCellValue is called for every token but acts only on a
                            // StartObject, so the property-name token itself is passed through
                            // with no effect.
                            column = Convert.ToInt32(reader.Value);
                        }

                        ReadCellValue(sheet, reader, row, column);
                    }
                }
            }
        }

        /// <summary>
        /// Reads one cell object and applies it to the given row and column when its closing brace
        /// is reached. It returns at once unless the reader is on a StartObject.
        /// </summary>
        private static void ReadCellValue(Worksheet2 sheet, JsonTokenReader reader, int row, int column)
        {
            if (reader.TokenType != JsonTokenType2.StartObject)
            {
                return;
            }

            int depth = reader.Depth;
            string formula = null;
            object value = null;
            // Only the EndObject at the starting depth ends the cell. Tokens of unknown
            // properties, including their nested objects, are read and ignored.
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType2.EndObject && depth == reader.Depth)
                {
                    // A formula takes precedence: when "f" is non-empty, any "v" in the same cell
                    // is not stored. With no formula, a null or missing value leaves the cell
                    // untouched.
                    if (string.IsNullOrEmpty(formula))
                    {
                        if (value != null)
                        {
                            sheet.SetCellOrigin(row, column, value);
                        }
                    }
                    else
                    {
                        // Only one leading '=' is stripped, so "=A1+2" becomes "A1+2" and "==A1"
                        // becomes "=A1".
                        if (formula.StartsWith("="))
                        {
                            formula = formula.Substring(1);
                        }

                        // The formula text is applied to a one-row, one-column range at the cell's
                        // position.
                        sheet.SetRangesStyleText(new List<CellRange5>() { new CellRange5(row, column, 1, 1) }, formula, false, true, null);
                    }

                    formula = null;
                    value = null;
                    return;
                }

                if (reader.TokenType == JsonTokenType2.PropertyName)
                {
                    switch (reader.Value as string)
                    {
                        case "v":
                            reader.Read();
                            // Object or array values are rebuilt as JSON text and deserialized,
                            // which also moves the reader past the value's closing token. Scalar
                            // values are taken as the reader reports them.
                            if (reader.TokenType == JsonTokenType2.StartObject || reader.TokenType == JsonTokenType2.StartArray)
                            {
                                value = DeserializeValue(reader, sheet, reader.TokenType == JsonTokenType2.StartArray);
                            }
                            else
                            {
                                value = reader.Value;
                            }
                            break;
                        case "f":
                            reader.Read();
                            // The formula is passed through XmlEntities.Unescape before it is
                            // stored; a non-string token gives null here, which counts as no
                            // formula.
                            formula = XmlEntities.Unescape(reader.Value as string);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Produces the row/column/"v"/"f" JSON that LoadJson reads, limited to rows below rowCount
        /// and columns below columnCount.
        /// </summary>
        public static string GetCellsJson(Worksheet2 sheet, int rowCount, int columnCount)
        {
            JsonStringBuilder builder = new JsonStringBuilder();
            WriteCells(sheet, rowCount, columnCount, builder);
            return builder.ToString();
        }

        /// <summary>
        /// Walks the populated row spans and their column spans from the sheet's cell index and
        /// writes one object per existing cell. A row key is written only if at least one of its
        /// cells exists within the limits.
        /// </summary>
        private static void WriteCells(Worksheet2 sheet, int rowCount, int columnCount, JsonWriter2 writer)
        {
            RangeMap<int> rows = sheet.PageSetup.Cells.Index.Rows.ToRangeMap();
            writer.WriteStartObject();
            // The range map is compacted before it is walked.
            rows.Compact();
            global::CellData cell = null;
            foreach (RowSpan<int> rowSpan in rows)
            {
                // A span that starts at or past rowCount is skipped. Within a span the walk stops
                // at the limit, so with rowCount 5 a span covering rows 3 to 7 writes only rows 3
                // and 4. Columns are limited the same way below.
                if (rowSpan.Start >= rowCount)
                {
                    continue;
                }

                for (int row = rowSpan.Start; row < rowSpan.End; row++)
                {
                    if (row >= rowCount)
                    {
                        break;
                    }

                    bool rowStarted = false;
                    foreach (RangeEntry<int> columnSpan in rowSpan.Columns)
                    {
                        if (columnSpan.Start >= columnCount)
                        {
                            continue;
                        }

                        for (int column = columnSpan.Start; column < columnSpan.End; column++)
                        {
                            if (column >= columnCount)
                            {
                                break;
                            }

                            // Positions inside a span that have no stored cell come back as null
                            // and are skipped.
                            cell = sheet.PageSetup.Cells.GetCell(row, column, false);
                            if (cell == null)
                            {
                                continue;
                            }

                            // The row key and its object are opened lazily on the first existing
                            // cell, so rows whose cells are all missing produce no empty object.
                            if (!rowStarted)
                            {
                                writer.WritePropertyName(row.ToString(FormatContext.Culture));
                                writer.WriteStartObject();
                                rowStarted = true;
                            }

                            writer.WritePropertyName(column.ToString(FormatContext.Culture));
                            writer.WriteStartObject();
                            object value = cell.GetValue();
                            // For formula cells, the formula text goes into "f", and the value
                            // written to "v" is either a cached result or a fresh evaluation.
                            if (cell.Kind == ValueKind2.Formula)
                            {
                                // The BoolCells flag for the cell decides whether the result
                                // stored in ChartObjects is used instead of evaluating the
                                // formula.
                                bool hasCachedResult = sheet.BoolCells.Get(row, column, false);
                                string formula = ((IFormulaService)sheet.Formulas).ToFormulaString(cell.Formula.Text, row, column, null, OutputFormat.General, true);
                                if (!string.IsNullOrEmpty(formula))
                                {
                                    writer.WriteProperty("f", formula);
                                }

                                if (hasCachedResult)
                                {
                                    value = sheet.ChartObjects.GetCachedResult(row, column).Value;
                                }
                                else
                                {
                                    try
                                    {
                                        // A null evaluation result keeps the value the cell
                                        // already holds.
                                        value = ((IFormulaService)sheet.Formulas).Evaluate(formula, row, column, kind: FormulaKind.General) ?? value;
                                    }
                                    catch (Exception ex)
                                    {
                                        // An evaluation failure is logged as a warning with the
                                        // sheet name, cell position and formula, and the cell's
                                        // stored value is written instead, so one bad formula does
                                        // not stop the export.
                                        logger.LogWarning(ex, "Catch InvalidFormulaException in: sheet[" + sheet.Name + "], cell[" + row.ToString() + "," + column.ToString() + "], default formula[" + formula + "].");
                                    }
                                }
                            }

                            // Formula cells are flagged so that WriteSerializedValue knows the
                            // value came from a formula.
                            WriteCellValue(sheet, value, row, column, writer, cell.Kind == ValueKind2.Formula);
                            writer.WriteEndObject();
                            writer.WriteEmptyProperty();
                        }
                    }

                    if (rowStarted)
                    {
                        writer.WriteEndObject();
                        writer.WriteEmptyProperty();
                    }
                }
            }
            writer.WriteEndObject();
        }

        /// <summary>
        /// Writes the "v" property for one cell value, normalizing several .NET types first.
        /// Doubles, strings and booleans are written directly, CalcError values are written as
        /// their error text, and other non-null objects go to WriteSerializedValue.
        /// </summary>
        private static void WriteCellValue(Worksheet2 sheet, object value, int row, int column, JsonWriter2 writer, bool isFormula)
        {
            bool isDate = false;
            writer.WritePropertyName("v");
            // A NaN result is written as the #NUM error text rather than as a number.
            if (value is double number && double.IsNaN(number))
            {
                value = CalcError.Num;
            }
            else if (value is DateTime)
            {
                // Dates and times become OLE Automation day counts. A TimeSpan of 12 hours becomes
                // 0.5, which is written as the string "/OADate(0.5)/" when FormatContext.Culture
                // uses '.' as the decimal separator.
                value = ((DateTime)value).ToOADate();
                isDate = true;
            }
            else if (value is TimeSpan)
            {
                value = ((TimeSpan)value).TotalDays;
                isDate = true;
            }

            if (value is double || value is string || value is bool)
            {
                if (value is double)
                {
                    if (isDate)
                    {
                        // The day count is formatted with FormatContext.Culture and wrapped in an
                        // /OADate(...)/ marker, which tells a reader it is a date and not a plain
                        // number.
                        writer.WriteValue(string.Format(CultureInfo.InvariantCulture, "/OADate({0})/", ((double)value).ToString(FormatContext.Culture)));
                    }
                    else
                    {
                        writer.WriteValue((double)value);
                    }
                }
                else if (value is string)
                {
                    writer.WriteValue(Convert.ToString(value, FormatContext.Culture));
                }
                else if (value is bool)
                {
                    writer.WriteValue((bool)value);
                }
            }
            else if (value is CalcError error)
            {
                writer.WriteValue(CalcErrors.GetErrorText(error));
            }
            else if (value != null)
            {
                // A null value reaches none of these branches, so after the "v" name only the
                // WriteEmptyProperty call below is issued.
                WriteSerializedValue(sheet, writer, value, null, isFormula);
            }

            writer.WriteEmptyProperty();
        }

        /// <summary>
        /// Reads an array of per-row entries, where the array position is the row index, and
        /// records each row's style, tag and alternative text. Null elements still advance the
        /// index, so [null,{"style":"Heading"}] applies "Heading" to row 1.
        /// </summary>
        private void ReadRowStyles(Worksheet2 sheet, JsonTokenReader reader, Dictionary<string, StyleReference> styleDictionary, Dictionary<string, CacheSet> paramsDictionary)
        {
            int i = -1, depth = reader.Depth;
            while (reader.Read())
            {
                if ((reader.TokenType == JsonTokenType2.EndArray || reader.TokenType == JsonTokenType2.EndObject) && depth == reader.Depth)
                {
                    return;
                }

                // The index advances once per top-level element, because each object element is
                // fully consumed by the inner loop before the next outer Read.
                i++;
                if (reader.TokenType == JsonTokenType2.StartObject)
                {
                    int j = reader.Depth;
                    while (reader.Read())
                    {
                        if (reader.TokenType == JsonTokenType2.EndObject && j == reader.Depth)
                        {
                            break;
                        }

                        if (reader.TokenType == JsonTokenType2.PropertyName)
                        {
                            switch (reader.Value as string)
                            {
                                case "style":
                                    {
                                        reader.Read();
                                        // A row style covers one whole row: it starts at column 0
                                        // and spans int.MaxValue columns.
                                        CellRange5 range = new CellRange5(i, 0, 1, int.MaxValue);
                                        if (reader.TokenType == JsonTokenType2.Null)
                                        {
                                            break;
                                        }

                                        if (reader.TokenType != JsonTokenType2.String)
                                        {
                                            // The inline style is read before the filter check so
                                            // that its tokens are consumed even when the style is
                                            // then discarded.
                                            StyleReference style = ReadStyle(reader);
                                            if (HasFilterState())
                                            {
                                                break;
                                            }

                                            style.kind = StyleTargets.RowStyle;
                                            // When two rows carry inline styles with the same
                                            // name, the first one read is kept in the dictionary,
                                            // but each row's range is still recorded in
                                            // deferredItemsB.
                                            if (!styleDictionary.ContainsKey(style.name))
                                            {
                                                styleDictionary.Add(style.name, style);
                                            }

                                            NameStyleExtensions.Add(deferredItemsB, sheet.Name, style.name, range, StyleTargets.RowStyle);
                                            if (style.numberFormat != null)
                                            {
                                                sheet.CellTypes.Rows.Add(i, 0, style.numberFormat);
                                            }

                                            break;
                                        }

                                        // An empty style name, or an active filter state, skips
                                        // the named-style assignment.
                                        if (string.IsNullOrEmpty(reader.Value as string) || HasFilterState())
                                        {
                                            break;
                                        }

                                        string styleName = reader.Value as string;
                                        NameStyleExtensions.Add(deferredItemsB, sheet.Name, styleName, range, StyleTargets.NameStyle | StyleTargets.RowStyle);
                                        CacheSet cache;
                                        // Each style name gets one CacheSet, created the first
                                        // time the name is seen. The row is then recorded in its
                                        // Secondary set, at row i and column 0.
                                        if (!paramsDictionary.TryGetValue(styleName, out cache))
                                        {
                                            cache = new CacheSet();
                                            paramsDictionary.Add(styleName, cache);
                                        }

                                        cache.Secondary.AddRun(i, 0);
                                        break;
                                    }
                                case "tag":
                                    {
                                        // The tag value is read and stored for the row at row i,
                                        // column 0.
                                        var value = ReadTagValue(reader);
                                        sheet.RowOptions.Rows.Add(i, 0, value);
                                        break;
                                    }
                                case "altText":
                                    {
                                        var altText = ReadAltText(reader);
                                        // A null alternative text is not stored.
                                        if (altText != null)
                                        {
                                            sheet.ColumnOptions.Rows.Add(i, 0, altText);
                                        }

                                        break;
                                    }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors ReadRowStyles for columns: the array position is the column index, ranges span
        /// every row of one column, and entries are recorded in columnStyleRanges and at row 0,
        /// column i.
        /// </summary>
        private void ReadColumnStyles(Worksheet2 sheet, JsonTokenReader reader, Dictionary<string, StyleReference> styleDictionary, Dictionary<string, CacheSet> paramsDictionary)
        {
            int i = -1, depth = reader.Depth;
            while (reader.Read())
            {
                if ((reader.TokenType == JsonTokenType2.EndArray || reader.TokenType == JsonTokenType2.EndObject) && depth == reader.Depth)
                {
                    return;
                }

                i++;
                if (reader.TokenType == JsonTokenType2.StartObject)
                {
                    int j = reader.Depth;
                    while (reader.Read())
                    {
                        if (reader.TokenType == JsonTokenType2.EndObject && j == reader.Depth)
                        {
                            break;
                        }

                        if (reader.TokenType == JsonTokenType2.PropertyName)
                        {
                            switch (reader.Value as string)
                            {
                                case "style":
                                    {
                                        reader.Read();
                                        // A column style covers one whole column: it starts at row
                                        // 0 and spans int.MaxValue rows.
                                        CellRange5 range = new CellRange5(0, i, int.MaxValue, 1);
                                        if (reader.TokenType == JsonTokenType2.Null)
                                        {
                                            break;
                                        }

                                        if (reader.TokenType != JsonTokenType2.String)
                                        {
                                            // As with rows, the style is read before the filter
                                            // check so the reader always ends past the style
                                            // value.
                                            StyleReference style = ReadStyle(reader);
                                            if (HasFilterState())
                                            {
                                                break;
                                            }

                                            style.kind = StyleTargets.ColumnStyle;
                                            if (!styleDictionary.ContainsKey(style.name))
                                            {
                                                styleDictionary.Add(style.name, style);
                                            }

                                            NameStyleExtensions.Add(columnStyleRanges, sheet.Name, style.name, range, StyleTargets.ColumnStyle);
                                            if (style.numberFormat != null)
                                            {
                                                sheet.CellTypes.Columns.Add(0, i, style.numberFormat);
                                            }

                                            break;
                                        }

                                        if (string.IsNullOrEmpty(reader.Value as string) || HasFilterState())
                                        {
                                            break;
                                        }

                                        string styleName = reader.Value as string;
                                        NameStyleExtensions.Add(columnStyleRanges, sheet.Name, styleName, range, StyleTargets.NameStyle | StyleTargets.ColumnStyle);
                                        CacheSet cache;
                                        if (!paramsDictionary.TryGetValue(styleName, out cache))
                                        {
                                            cache = new CacheSet();
                                            paramsDictionary.Add(styleName, cache);
                                        }

                                        // Named column styles are recorded in the CacheSet's
                                        // Tertiary set at row 0, column i, whereas rows use the
                                        // Secondary set.
                                        cache.Tertiary.AddRun(0, i);
                                        break;
                                    }
                                case "tag":
                                    {
                                        var value = ReadTagValue(reader);
                                        sheet.RowOptions.Columns.Add(0, i, value);
                                        break;
                                    }
                                case "altText":
                                    {
                                        var altText = ReadAltText(reader);
                                        if (altText != null)
                                        {
                                            sheet.ColumnOptions.Columns.Add(0, i, altText);
                                        }

                                        break;
                                    }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies sheet-view settings from an object with optional "color", "showVerticalGridline"
        /// and "showHorizontalGridline" entries. Other keys are skipped up to the object's end.
        /// </summary>
        private void ReadSheetView(Worksheet2 sheet, JsonTokenReader reader)
        {
            var depth = reader.Depth;
            bool showGridlinesV = true;
            bool showGridlinesH = true;
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType2.EndObject && depth == reader.Depth)
                {
                    break;
                }

                if (reader.TokenType == JsonTokenType2.PropertyName)
                {
                    switch (reader.Value as string)
                    {
                        case "color":
                            reader.Read();
                            // The parsed color is passed to apd together with 64; the result is
                            // stored in RowHeight, and o is set when that result equals 64.
                            int colorIndex = sheet.Book.Events.sr.apd(ColorValue.FromArgb(StyleConverter3.ParseColor((string)reader.Value).Value), 64);
                            sheet.SheetView.RowHeight = colorIndex;
                            sheet.SheetView.o = colorIndex == 64;
                            break;
                        case "showVerticalGridline":
                            reader.Read();
                            showGridlinesV = Convert.ToBoolean(reader.Value);
                            sheet.SheetView.ShowVerticalGridlines = showGridlinesV;
                            break;
                        case "showHorizontalGridline":
                            reader.Read();
                            showGridlinesH = Convert.ToBoolean(reader.Value);
                            sheet.SheetView.ShowHorizontalGridlines = showGridlinesH;
                            break;
                    }
                }
            }

            // A missing gridline flag counts as true, so ShowGridlines is false as soon as either
            // direction is turned off; for example, showVerticalGridline false alone gives
            // ShowGridlines false.
            sheet.SheetView.ShowGridlines = showGridlinesV & showGridlinesH;
        }

        /// <summary>
        /// Reads an array of range objects into mc, appending to whatever mc already holds.
        /// </summary>
        public void ReadCellRanges2(JsonTokenReader reader, List<CellRange5> mc)
        {
            var depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType2.EndArray && depth == reader.Depth)
                {
                    break;
                }

                if (reader.TokenType == JsonTokenType2.StartObject)
                {
                    var cellrange = StyleConverter3.ReadRange(reader);
                    if (cellrange.HasValue)
                    {
                        var value = cellrange.Value;
                        // Ranges that fail to parse or that have a zero or negative row or column
                        // count are dropped.
                        if (value.RowCount > 0 && value.ColumnCount > 0)
                        {
                            mc.Add(value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the cells of each range in list order; an empty list changes nothing.
        /// </summary>
        private void ApplyCellRanges(Worksheet2 sheet, List<CellRange5> ranges)
        {
            for (int j = 0; j < ranges.Count; j++)
            {
                CellRange5 mc = ranges[j];
                sheet.ClearCells(mc);
            }
        }

        /// <summary>
        /// Reads an array of objects, turns each into a PictureModel and returns them in input
        /// order. Elements that are not objects are skipped.
        /// </summary>
        private List<PictureModel> ReadCustomDataList(Worksheet2 sheet, JsonTokenReader reader)
        {
            int depth = reader.Depth;
            Dictionary<string, object> metadata = new Dictionary<string, object>();
            List<PictureModel> pictures = new List<PictureModel>();

            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType2.EndArray && depth == reader.Depth)
                {
                    break;
                }

                if (reader.TokenType == JsonTokenType2.StartObject)
                {
                    // One dictionary is reused for every element, so it is cleared first to keep
                    // keys from the previous element out of this one.
                    metadata.Clear();
                    StyleConverter3.ReadPropertiesInto(metadata, reader);
                    PictureModel picture = PictureSerializer.ReadPicture(sheet, metadata);
                    // Unless the picture's TypeName is "1", the element's full property set is
                    // kept as JSON text in Notes. This is serialized before the next element
                    // clears the dictionary.
                    if (picture.TypeName != "1")
                    {
                        picture.Notes = JsonConvert.SerializeObject(metadata);
                    }
                    pictures.Add(picture);
                }
            }

            return pictures;
        }

        #region style
        /// <summary>
        /// Overwrites the alignment, border and font of style with fresh instances and then applies
        /// each recognized key of styleData. Font-related keys are collected and applied together
        /// at the end, and the format is trimmed last. The sheet is used only for validators.
        /// </summary>
        internal static void ApplyCellFormat(Worksheet2 sheet, CellFormat4 style, Dictionary<string, object> styleData, CellRange5 range)
        {
            // Values from any earlier use of this format object are discarded, so only keys
            // present in styleData shape the new alignment, borders and font.
            style.Alignment = new AlignmentInfo();
            style.Border = new BorderCollection();
            style.Font = new FontInfo2();

            // Key presence is recorded separately from the value, so ApplyFont can tell a key
            // given with a null or non-string value apart from a missing key.
            var fontStyleSetted = styleData.ContainsKey("fontStyle");
            string fontStyle = null, fontWeight = null, fontSize = null, fontFamily = null;
            var fontWeightSetted = styleData.ContainsKey("fontWeight");
            var fontSizeSetted = styleData.ContainsKey("fontSize");
            var fontFamilySetted = styleData.ContainsKey("fontFamily");

            string fontStr = null;

            foreach (var entry in styleData)
            {
                switch (entry.Key)
                {
                    case "backColor":
                        // A string or null backColor becomes a solid fill; null produces an empty,
                        // normalized pattern fill.
                        if ((entry.Value is string) || entry.Value == null)
                        {
                            style.Fill = CreateSolidFill(entry.Value as string);
                        }
                        else
                        {
                            // A dictionary describes a pattern or gradient. Any other value type
                            // becomes null through the cast, so CreateGradientFill returns null
                            // and the fill is cleared.
                            style.Fill = CreateGradientFill(entry.Value as Dictionary<string, object>);
                        }
                        break;
                    case "foreColor":
                        // A non-string foreColor is passed to ParseColor as null.
                        style.Font.Color = StyleConverter3.ParseColor(entry.Value as string);
                        style.Font.Color.Normalize();
                        break;
                    case "hAlign":
                        if (entry.Value != null)
                        {
                            style.Alignment.HorizontalAlignment = StyleConverter3.ToHorizontalAlignment(Convert.ToInt32(entry.Value));
                        }
                        // The flag is set even for a null value, which marks horizontal alignment
                        // as specified while keeping the default from the fresh AlignmentInfo. The
                        // other alignment and protection keys below follow the same pattern.
                        style.Alignment.SetFlags |= AlignmentProperties.HAlignment;
                        break;
                    case "vAlign":
                        if (entry.Value != null)
                        {
                            style.Alignment.VerticalAlignment = StyleConverter3.ToVerticalAlignment(Convert.ToInt32(entry.Value));
                        }
                        style.Alignment.SetFlags |= AlignmentProperties.VAlignment;
                        break;
                    case "font":
                        // The font keys are only collected here; they take effect in ApplyFont
                        // after the loop, so the result does not depend on the order in which the
                        // dictionary's keys are enumerated.
                        fontStr = entry.Value is string ? entry.Value as string : null;
                        break;
                    case "fontStyle":
                        fontStyle = entry.Value is string ? (string)entry.Value : null;
                        break;
                    case "fontWeight":
                        fontWeight = entry.Value is string ? (string)entry.Value : null;
                        break;
                    case "fontSize":
                        fontSize = entry.Value is string ? (string)entry.Value : null;
                        break;
                    case "fontFamily":
                        fontFamily = entry.Value is string ? (string)entry.Value : null;
                        break;
                    case "themeFont":
                        StyleConverter3.ApplyThemeFont(ref style.Font, entry.Value as string);
                        break;
                    // A cached format string inside a formatter dictionary takes precedence.
                    // Otherwise only a plain string value is used as the format code, and a
                    // dictionary without "formatCached" sets nothing.
                    case "formatter":
                    case "autoFormatter":
                        var data = entry.Value as Dictionary<string, object>;
                        object item = null;
                        if (data != null && data.TryGetValue("formatCached", out item))
                        {
                            style.FormatCode = item as string;
                            style.appliedFlags |= StyleParts.FormatCode;
                        }
                        else
                        {
                            if (!(entry.Value is string))
                            {
                                break;
                            }

                            style.FormatCode = entry.Value as string;
                            style.appliedFlags |= StyleParts.FormatCode;
                        }
                        break;
                    case "borderLeft":
                        // Each border key is read into its edge field by reference and then
                        // normalized; the "borderLeft" entry goes into naz, "borderTop" into nbb,
                        // "borderRight" into nba and "borderBottom" into nbc.
                        ReadBorderDictionary(ref style.Border.naz, entry.Value as Dictionary<string, object>);
                        style.Border.naz.Normalize();
                        break;
                    case "borderTop":
                        ReadBorderDictionary(ref style.Border.nbb, entry.Value as Dictionary<string, object>);
                        style.Border.nbb.Normalize();
                        break;
                    case "borderRight":
                        ReadBorderDictionary(ref style.Border.nba, entry.Value as Dictionary<string, object>);
                        style.Border.nba.Normalize();
                        break;
                    case "borderBottom":
                        ReadBorderDictionary(ref style.Border.nbc, entry.Value as Dictionary<string, object>);
                        style.Border.nbc.Normalize();
                        break;
                    case "borderHorizontal":
                        ReadBorderDictionary(ref style.Border.f, entry.Value as Dictionary<string, object>);
                        style.Border.f.Normalize();
                        break;
                    case "borderVertical":
                        ReadBorderDictionary(ref style.Border.g, entry.Value as Dictionary<string, object>);
                        style.Border.g.Normalize();
                        break;
                    case "diagonalDown":
                        {
                            // Both diagonal directions share the single Diagonal edge, so if both
                            // are present with a line style, the one enumerated later supplies the
                            // edge, while each sets its own show flag.
                            BorderEdge item1 = default(BorderEdge);
                            if (ReadBorderDictionary(ref item1, entry.Value as Dictionary<string, object>))
                            {
                                if (item1.Style != BorderLineStyle.None)
                                {
                                    style.Border.Diagonal = item1;
                                    style.Border.ShowDiagonalDown = true;
                                }
                                else
                                {
                                    // An explicit None style removes the diagonal-down side from
                                    // SetSides instead of storing an invisible edge.
                                    style.Border.SetSides &= ~BorderSides.DiagonalDown;
                                }
                            }
                            // The Style part of h is marked as set whether or not the dictionary
                            // could be read.
                            style.Border.h.SetParts |= BorderPartFlags.Style;
                            break;
                        }
                    case "diagonalUp":
                        {
                            BorderEdge item2 = default(BorderEdge);
                            if (ReadBorderDictionary(ref item2, entry.Value as Dictionary<string, object>))
                            {
                                if (item2.Style != BorderLineStyle.None)
                                {
                                    style.Border.Diagonal = item2;
                                    style.Border.ShowDiagonalUp = true;
                                }
                                else
                                {
                                    style.Border.SetSides &= ~BorderSides.DiagonalUp;
                                }
                            }
                            style.Border.h.SetParts |= BorderPartFlags.Style;
                            break;
                        }
                    case "locked":
                        if (entry.Value != null)
                        {
                            // The value is unboxed directly, so a non-boolean value such as a
                            // number throws InvalidCastException.
                            style.Protection.IsLocked = (bool)entry.Value;
                        }
                        style.Protection.Flags |= ProtectionFlags.Locked;
                        style.appliedFlags |= StyleParts.Protection;
                        break;
                    case "hidden":
                        if (entry.Value != null)
                        {
                            style.Protection.IsHidden = (bool)entry.Value;
                        }
                        style.Protection.Flags |= ProtectionFlags.Hidden;
                        style.appliedFlags |= StyleParts.Protection;
                        break;
                    case "textIndent":
                        if (entry.Value != null)
                        {
                            style.Alignment.Indent = Convert.ToInt32(entry.Value);
                        }
                        style.Alignment.SetFlags |= AlignmentProperties.Indent;
                        break;
                    case "wordWrap":
                        if (entry.Value != null)
                        {
                            style.Alignment.WrapText = (bool)entry.Value;
                        }
                        style.Alignment.SetFlags |= AlignmentProperties.WrapText;
                        break;
                    case "shrinkToFit":
                        if (entry.Value != null)
                        {
                            style.Alignment.ShrinkToFit = (bool)entry.Value;
                        }
                        style.Alignment.SetFlags |= AlignmentProperties.ShrinkToFit;
                        break;
                    case "validator":
                        // Without a sheet there is nothing to attach a validator to, so the key is
                        // ignored.
                        if (sheet == null)
                        {
                            break;
                        }

                        ApplyValidator(sheet, range, entry.Value as Dictionary<string, object>);
                        break;
                    case "textDecoration":
                        if (entry.Value == null)
                        {
                            break;
                        }

                        // The integer value is turned into underline settings by
                        // ApplyUnderlineFlags; a null value changes nothing.
                        StyleConverter3.ApplyUnderlineFlags(style.Font, Convert.ToInt32(entry.Value));
                        break;
                    case "isVerticalText":
                        if (entry.Value != null && Convert.ToBoolean(entry.Value))
                        {
                            // A true value sets TextRotation to 255. False or null leaves the
                            // default rotation but still marks rotation as specified.
                            style.Alignment.TextRotation = 255d;
                        }
                        style.Alignment.SetFlags |= AlignmentProperties.TextRotation;
                        break;
                    case "quotePrefix":
                        if (entry.Value != null)
                        {
                            style.QuotePrefix = Convert.ToBoolean(entry.Value);
                        }
                        style.appliedFlags |= StyleParts.QuotePrefix;
                        break;
                }
            }

            // The collected font pieces and the presence flags are applied in one call, after
            // which Trim runs on the finished format.
            ApplyFont(style, fontStyleSetted, fontStyle, fontWeightSetted, fontWeight,
              fontSizeSetted, fontSize, fontFamilySetted, fontFamily, fontStr);
            style.Trim();
        }

        /// <summary>
        /// Builds a solid pattern fill whose foreground and background are the same parsed color. A
        /// null or empty color yields a pattern fill with no pattern type set.
        /// </summary>
        internal static SortFormat CreateSolidFill(string color)
        {
            PatternFill fill = new PatternFill();
            if (!string.IsNullOrEmpty(color))
            {
                fill.PatternType = PatternType2.Solid;
                fill.ForegroundColor = StyleConverter3.ParseColor(color);
                fill.BackgroundColor = fill.ForegroundColor;
            }
            fill.Normalize();
            return fill;
        }

        /// <summary>
        /// Builds a fill from a backColor dictionary. A numeric "type" wins and gives a pattern
        /// fill; otherwise a "type" of "path" gives a path gradient; otherwise any "stops" give a
        /// linear gradient; and with none of these an empty pattern fill is returned. A null
        /// dictionary returns null.
        /// </summary>
        internal static SortFormat CreateGradientFill(Dictionary<string, object> backColor)
        {
            if (backColor == null)
            {
                return null;
            }

            SortFormat fill = null;
            // -1 marks values that were absent. The path bounds keep -1 when their keys are
            // missing, and the angle falls back to 0 for a linear gradient.
            int type = -1;
            string gradientType = string.Empty;
            int angle = -1;
            double left = -1;
            double top = -1;
            double right = -1;
            double bottom = -1;
            List<GradientStop3> stops = null;
            ThemeColor2 backgroundColor = default(ThemeColor2);
            ThemeColor2 patternColor = default(ThemeColor2);

            foreach (var item in backColor)
            {
                switch (item.Key)
                {
                    case "type":
                        // Only a long counts as a numeric pattern type; a string selects the
                        // gradient kind, and other value types leave both unset.
                        if (item.Value is long)
                        {
                            type = Convert.ToInt32(item.Value);
                        }
                        else if (item.Value is string)
                        {
                            gradientType = (string)item.Value;
                        }
                        break;
                    case "stops":
                        stops = new List<GradientStop3>();
                        // A "stops" value that is not a list of dictionaries reaches
                        // ReadGradientStops as null, and the foreach there throws
                        // NullReferenceException.
                        ReadGradientStops(stops, item.Value as List<Dictionary<string, object>>);
                        break;
                    case "left":
                        left = Convert.ToDouble(item.Value, CultureInfo.InvariantCulture);
                        break;
                    case "top":
                        top = Convert.ToDouble(item.Value, CultureInfo.InvariantCulture);
                        break;
                    case "right":
                        right = Convert.ToDouble(item.Value, CultureInfo.InvariantCulture);
                        break;
                    case "bottom":
                        bottom = Convert.ToDouble(item.Value, CultureInfo.InvariantCulture);
                        break;
                    case "degree":
                        angle = Convert.ToInt32(item.Value);
                        break;
                    case "backgroundColor":
                        backgroundColor = StyleConverter3.ParseColor(item.Value as string);
                        break;
                    case "patternColor":
                        patternColor = StyleConverter3.ParseColor(item.Value as string);
                        break;
                }
            }

            // For a pattern fill, patternColor becomes the foreground and backgroundColor the
            // background; colors that were not given stay at their default ThemeColor2 value.
            if (type != -1)
            {
                fill = new PatternFill();
                ((PatternFill)fill).PatternType = StyleConverter3.FromPattern((Pattern)type);
                ((PatternFill)fill).BackgroundColor = backgroundColor;
                ((PatternFill)fill).ForegroundColor = patternColor;
            }
            else if ("path".Equals(gradientType))
            {
                // A path gradient takes the stops and the four bounds and ignores any degree; the
                // stops can be null when none were given.
                fill = new GradientFill3();
                ((GradientFill3)fill).Stops = stops;
                ((GradientFill3)fill).GradientType = GradientFillType.Path;
                ((GradientFill3)fill).Left = left;
                ((GradientFill3)fill).Right = right;
                ((GradientFill3)fill).Top = top;
                ((GradientFill3)fill).Bottom = bottom;
            }
            else if (stops != null)
            {
                // A linear gradient uses the given degree; a missing or negative degree gives 0,
                // so {"degree":90,"stops":[...]} yields a linear fill at 90.
                fill = new GradientFill3();
                ((GradientFill3)fill).Stops = stops;
                ((GradientFill3)fill).GradientType = GradientFillType.Linear;
                ((GradientFill3)fill).Angle = angle > -1 ? angle : 0;
            }
            else
            {
                // This empty fill is returned without Normalize, unlike the other branches.
                return new PatternFill();
            }
            fill.Normalize();

            return fill;
        }

        /// <summary>
        /// Appends one stop per dictionary, in order, reading "position" with the invariant culture
        /// and "color" through ParseColor. Unknown keys are ignored, and an empty dictionary still
        /// adds a default stop.
        /// </summary>
        internal static void ReadGradientStops(List<GradientStop3> stops, List<Dictionary<string, object>> jsonStops)
        {
            foreach (var item in jsonStops)
            {
                GradientStop3 stop = new GradientStop3();
                foreach (var item1 in item)
                {
                    switch (item1.Key)
                    {
                        case "position":
                            stop.Position = Convert.ToDouble(item1.Value, CultureInfo.InvariantCulture);
                            break;
                        case "color":
                            stop.Color = StyleConverter3.ParseColor(item1.Value as string);
                            break;
                    }
                }
                stops.Add(stop);
            }
        }

        /// <summary>
        /// Delegates to a new ValidatorReader for each call, applying the validator data to the
        /// given range.
        /// </summary>
        private static void ApplyValidator(Worksheet2 sheet, CellRange5 range, Dictionary<string, object> validatorData)
        {
            new ValidatorReader().Apply(sheet, range, validatorData);
        }

        #endregion

        /// <summary>
        /// Parses a style from a JSON string by wrapping it as a UTF-8 stream and reading it with
        /// no target range.
        /// </summary>
        internal static StyleReference ParseStyle(string json)
        {
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return ReadStyle(new JsonTokenReader(new StreamReader(ms)), null);
            }
        }

        /// <summary>
        /// Convenience overload that reads a style and discards the boolean the full ReadStyle
        /// overload reports through its out parameter.
        /// </summary>
        internal static StyleReference ReadStyle(JsonTokenReader reader, CellRange5? range = null)
        {
            bool _;
            return ReadStyle(reader, out _, range);
        }
    }
}
