/*
 * Writes cell values and rich text runs as JSON, and reads a sheet's JSON object back into a
 * Worksheet2. On the write side, WriteValue writes numbers, strings, booleans and errors itself
 * and passes every other non-null value to WriteSerializedValue, which wraps known object kinds
 * and serializes them with the IJsonSerializer that GetSerializer picks. Rich text goes through
 * three run writers that call each other, and the style array writers fill skipped positions with
 * empty objects. On the read side, ReadSheetData calls ReadSheetProperties, which loops over
 * property names at one depth and hands each one to a reader. The view settings it gathers are
 * applied only after that pass. Many branches read their value but do not apply it when
 * HasFilterState() is true, and the arrayFormulaKinds field is cleared before and after each
 * sheet.
 */
using GrapeCity.Documents.Excel.AutoIo.Styles;
using GrapeCity.Documents.Excel.Core.Table;
using GrapeCity.Documents.Excel.Resources;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace GrapeCity.Documents.Excel
{
    internal partial class SheetSerializer
    {
        /// <summary>
        /// Writes one cell value at the writer's current position as a single token or as a nested
        /// structure. A null value writes nothing at all, so a caller that needs a slot filled must
        /// handle null itself. A NaN double is first replaced by CalcError.Num, so it takes the
        /// error path instead of being written as a number.
        /// </summary>
        internal static void WriteValue(Worksheet2 sheet, object value, int row, int column, JsonWriter2 writer, StringCache cache, bool isTemplate)
        {
            // The is-double test must come first, because the unboxing cast would throw for a
            // boxed value of any other type.
            if (value is double && double.IsNaN((double)value))
            {
                value = CalcError.Num;
            }

            // The three primitive kinds are handled inline and each branch returns, so none of
            // them reaches the error path or the serializer path.
            if (value is double || value is string || value is bool)
            {
                if (value is double)
                {
                    // Only the cell position decides whether a double is a date; the same number
                    // is written either as a JSON number or as a marked string.
                    if (sheet.IsDateCell(row, column))
                    {
                        // The number is formatted with FormatContext.InvariantFormat and wrapped
                        // in "/OADate(...)/". For example, 45000.5 in a date cell becomes the
                        // string "/OADate(45000.5)/", while the same value in a plain cell is
                        // written as the number 45000.5.
                        string formatDouble = string.Format(CultureInfo.InvariantCulture, "/OADate({0})/", ((double)value).ToString(FormatContext.InvariantFormat));
                        writer.WriteValue(formatDouble);
                        return;
                    }
                    writer.WriteValue((double)value);
                    return;
                }
                else if (value is string)
                {
                    // Convert.ToString is given the invariant format provider; for a value that is
                    // already a string, this returns the same text.
                    writer.WriteValue(Convert.ToString(value, FormatContext.InvariantFormat));
                    return;
                }
                else if (value is bool)
                {
                    writer.WriteValue((bool)value);
                    return;
                }
            }
            else
            {
                // Errors are written by WriteError. This also covers NaN doubles, which were
                // turned into CalcError.Num above.
                if (value is CalcError)
                {
                    WriteError((CalcError)value, writer);
                    return;
                }

                // Any other non-null object, such as barcodes, sparklines, shapes, images,
                // pictures, arrays or custom objects, is serialized. A null value produces no
                // output.
                if (value != null)
                {
                    WriteSerializedValue(sheet, writer, value, cache, isTemplate);
                }
            }
        }

        /// <summary>
        /// First swaps some known value kinds for wrapper objects, then serializes the result to a
        /// JSON string. That string is replayed through the writer's own start, raw and end calls,
        /// so the writer keeps track of its nesting. The text must be one whole array or one whole
        /// object; anything else throws FormatException, and a null result is written as JSON null.
        /// </summary>
        private static void WriteSerializedValue(Worksheet2 sheet, JsonWriter2 writer, object value, StringCache cache, bool isTemplate)
        {
            string jsonData;

            // The type tests run in order: barcode, cascade sparkline, ShapeValue, ItemProperties,
            // then KeyedValue. Only the first match is wrapped, and a value that matches none is
            // serialized unchanged.
            if (value is BarcodeBase)
            {
                value = new BarcodeSparkline(value as BarcodeBase);
            }
            else if (value is CascadeSparkline)
            {
                value = new CascadeSparklineItem(value as CascadeSparkline);
            }
            else
            {
                ShapeValue shapeValue = value as ShapeValue;
                if (shapeValue != null)
                {
                    // The item type string is the name of the shape's Kind enum member, read
                    // through the ShapeInfo cast.
                    value = new SparklineExValueItem(((ShapeInfo)shapeValue).Kind.ToString(), shapeValue);
                }
                else
                {
                    ItemProperties image = value as ItemProperties;
                    if (image != null)
                    {
                        // cache may be null. In that case the image record is turned into an
                        // ImageBase with a null range text instead of a looked-up one.
                        string imageRange = cache == null ? null : cache.LookupStyleText(image);
                        ImageBase imageData = sheet.FromImageRecord(image, imageRange, isTemplate);
                        // isTemplate is passed to FromImageRecord and also decides the wrapper.
                        // Template output tags the image as an "IMAGE" SparklineExValueItem; other
                        // output puts it in a DataWrapper.
                        if (isTemplate)
                        {
                            value = new SparklineExValueItem("IMAGE", imageData);
                        }
                        else
                        {
                            value = new DataWrapper(imageData);
                        }
                    }
                    else
                    {
                        KeyedValue picture = value as KeyedValue;
                        if (picture != null)
                        {
                            // Follows the same null-cache rule as images, but the text comes from
                            // LookupText rather than LookupStyleText.
                            string pictureRange = cache == null ? null : cache.LookupText(picture);
                            value = new DataWrapper(sheet.CreateShapeData(picture, pictureRange));
                        }
                    }
                }
            }

            // The serializer is chosen after wrapping, so GetSerializer sees the wrapper's type
            // rather than the original value's type.
            jsonData = GetSerializer(value).Serialize(value);

            if (jsonData != null)
            {
                // The outer brackets are stripped and the inner text is written raw between
                // WriteStartArray and WriteEndArray. For example, "[1,2,3]" becomes start-array,
                // raw "1,2,3", end-array. The text "[]" gives an empty raw string between the two.
                if (jsonData.StartsWith("[", StringComparison.Ordinal) && jsonData.EndsWith("]", StringComparison.Ordinal))
                {
                    writer.WriteStartArray();
                    string jsonArray = jsonData.Substring(1, jsonData.Length - 2);
                    writer.WriteRawValue(jsonArray);
                    writer.WriteEndArray();
                    return;
                }
                // Objects are handled the same way: {"a":1} becomes start-object, raw "a":1,
                // end-object. Only the first and last characters are tested, so output with
                // leading or trailing whitespace fails both tests and throws.
                if (jsonData.StartsWith("{", StringComparison.Ordinal) && jsonData.EndsWith("}", StringComparison.Ordinal))
                {
                    writer.WriteStartObject();
                    string jsonObject = jsonData.Substring(1, jsonData.Length - 2);
                    writer.WriteRawValue(jsonObject);
                    writer.WriteEndObject();
                    return;
                }
                throw new FormatException(LocalizedMessages.ExceptionInvalidIJsonSerializerSerialize);
            }

            // A null serialization result is still written as JSON null, so the value keeps its
            // place in the surrounding structure.
            writer.WriteNull();
        }

        /// <summary>
        /// A RawJsonBase value always gets RawJsonSerializer.Instance, even when a serializer is
        /// configured. Otherwise the static SpreadsheetDocument.JsonSerializer is used when it is
        /// set. When it is null, a simple array gets a new CalcValueSerializer and every other
        /// value gets NullJsonSerializer.Instance.
        /// </summary>
        public static IJsonSerializer GetSerializer(object value)
        {
            if (value is RawJsonBase)
            {
                return RawJsonSerializer.Instance;
            }

            IJsonSerializer serializer = SpreadsheetDocument.JsonSerializer;
            if (serializer == null)
            {
                if (CalcValueSerializer.IsSimpleArray(value))
                {
                    return new CalcValueSerializer();
                }
                return NullJsonSerializer.Instance;
            }
            return serializer;
        }

        /// <summary>
        /// JObject.Parse is called only for its exception and the parsed result is discarded. The
        /// call throws a Newtonsoft JsonReaderException when the text is not valid JSON or its top
        /// level is not an object.
        /// </summary>
        private static void ValidateJson(string jsonData)
        {
            JObject.Parse(jsonData);
        }

        /// <summary>
        /// Must be called while the writer is inside an object. It writes a "value" property whose
        /// object holds one "richText" array of runs.
        /// </summary>
        private static void WriteValueRichText(Worksheet2 sheet, List<RichTextRun> runs, int row, int column, JsonWriter2 writer)
        {
            writer.WritePropertyName("value");
            writer.WriteStartObject();
            WriteRichTextRuns(sheet, runs, writer);
            writer.WriteEndObject();
            writer.WriteEmptyProperty();
        }

        /// <summary>
        /// Writes the "richText" property as an array with one object per run. This method and
        /// WriteRichTextRun call each other, so each level of Children becomes a nested "richText"
        /// array inside its parent run, as deep as the run tree goes.
        /// </summary>
        private static void WriteRichTextRuns(Worksheet2 sheet, List<RichTextRun> runs, JsonWriter2 writer)
        {
            writer.WritePropertyName("richText");
            writer.WriteStartArray();
            foreach (RichTextRun run in runs)
            {
                WriteRichTextRun(sheet, run, writer);
            }
            writer.WriteEndArray();
            writer.WriteEmptyProperty();
        }

        /// <summary>
        /// Writes only the parts of a run that are present: level and type when they have values,
        /// children when the list is non-empty, style when a font has any flag set, and text when
        /// it is non-empty. A bare run produces an object with none of these members.
        /// </summary>
        private static void WriteRichTextRun(Worksheet2 sheet, RichTextRun run, JsonWriter2 writer)
        {
            writer.WriteStartObject();
            if (run.Level.HasValue)
            {
                writer.WriteProperty("level", run.Level.Value);
            }
            if (run.Type.HasValue)
            {
                writer.WriteProperty("type", run.Type.Value);
            }
            // Children are written before style and text, so in the output a parent's nested runs
            // come ahead of its own text.
            if (run.Children != null && run.Children.Count > 0)
            {
                WriteRichTextRuns(sheet, run.Children, writer);
            }
            // A Font whose Flags are 0 counts as no font information, and the whole style object
            // is left out.
            if (run.Font != null && run.Font.Flags != 0)
            {
                writer.WritePropertyName("style");
                writer.WriteStartObject();
                StyleConverter3.WriteColor(sheet.Book, "foreColor", run.Font.Color, writer, false, false, false);
                StyleConverter3.WriteFont(sheet.Book.Events.sr, run.Font, writer, false, false, null, false, true);
                if (run.Font.ThemeFont != ThemeFont.None)
                {
                    // ThemeFont.Major is written as "Headings", and every other value except None
                    // is written as "Body".
                    writer.WriteProperty("themeFont", run.Font.ThemeFont == ThemeFont.Major ? "Headings" : "Body");
                }
                // vertAlign is always written as the enum's integer whenever a style object
                // exists. Outline and shadow are written only when their flag bit is set.
                writer.WriteProperty("vertAlign", (int)run.Font.VerticalAlignment);
                if (run.Font.Flags.HasFlag(FontProperties.Outline))
                {
                    writer.WriteProperty("isOutlineStyle", run.Font.IsOutline);
                }
                if (run.Font.Flags.HasFlag(FontProperties.Shadow))
                {
                    writer.WriteProperty("isShadowStyle", run.Font.IsShadow);
                }
                writer.WriteEndObject();
            }
            if (!string.IsNullOrEmpty(run.Text))
            {
                writer.WriteProperty("text", run.Text);
            }
            writer.WriteEmptyProperty();
            writer.WriteEndObject();
        }

        /// <summary>
        /// Writes a positional array with one slot per index. The style, tag and alt text are read
        /// at (0, index) from the style map and the ByColumn option maps. Only indexes that have
        /// something to keep get a filled object, and the gaps before them get empty objects.
        /// Trailing empty indexes are not written. For example, entries at only 1 and 4 give [{},
        /// {..}, {}, {}, {..}].
        /// </summary>
        private void WriteRowStyles(Worksheet2 sheet, int count, JsonWriter2 writer, RangeMap<string> styles)
        {
            writer.WriteStartArray();
            int written = 0;
            // The bound is the map's EndColumn capped at 16384, then raised to at least count. For
            // example, EndColumn 20000 with count 50 gives 16384, and EndColumn 10 with count 50
            // gives 50.
            int limit = Math.Min(styles.n.EndColumn, 16384);
            limit = Math.Max(limit, count);
            for (int index = 0; index < limit; index++)
            {
                string style = styles.GetValue(0, index);
                object tag = sheet.RowOptions.ByColumn.GetCellValue(0, index);
                object altText = sheet.ColumnOptions.ByColumn.GetCellValue(0, index);
                // && binds tighter than ||. An index is kept if it has a non-empty style that is
                // not a generated name, or if it has a tag or alt text whatever its style is.
                if (!string.IsNullOrEmpty(style) && !WorkbookJsonSerializer.IsGeneratedStyleName(style) || (tag != null || altText != null))
                {
                    // written is the first index not yet emitted. This loop writes one empty
                    // object for each skipped index so that later entries stay at their array
                    // position.
                    for (int gap = written; gap < index; gap++)
                    {
                        writer.WriteStartObject();
                        writer.WriteEndObject();
                    }
                    writer.WriteStartObject();
                    // When IsTabularLayoutSet() is true, no "style" member is written, so an index
                    // kept only for its style becomes an empty object. Otherwise "style" is
                    // written even when it is null or a generated name, if the index was kept for
                    // a tag or alt text.
                    if (!IsTabularLayoutSet())
                    {
                        writer.WriteProperty("style", style);
                    }
                    if (tag != null)
                    {
                        WriteTag(writer, tag);
                    }
                    if (altText != null)
                    {
                        WriteAltText(writer, altText);
                    }
                    writer.WriteEndObject();
                    // written moves past the index just emitted, so the next padding loop starts
                    // after it.
                    written = index + 1;
                }
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Looks only at the map's last span. A value is returned only when that span's End is
        /// int.MaxValue, and it is read at index through the span's e member. An empty map, or a
        /// last span with any other End, gives null.
        /// </summary>
        private static string GetLatestStyleValue(RangeMap<string> map, int index)
        {
            if (map.IsEmpty)
            {
                return null;
            }
            string value = null;
            RowSpan<string> last = map[map.Count - 1];
            if (last.End == int.MaxValue)
            {
                value = last.e.GetValue(index);
            }
            return value;
        }

        /// <summary>
        /// FindIndex locates the span for index, and a negative result gives null. The span must
        /// also start at or before index and have items, and only its last item counts; its Value
        /// is returned only when that item's End is int.MaxValue. For example, if FindIndex returns
        /// a span starting at 5, index 7 can get a value but index 3 gets null.
        /// </summary>
        private static string GetStyleValueAt(RangeMap<string> map, int index)
        {
            if (map.IsEmpty)
            {
                return null;
            }
            string value = null;
            int position = map.FindIndex(index);
            if (position >= 0)
            {
                RowSpan<string> span = map[position];
                if (span.Start <= index && span.Items != null && span.Items.Count > 0)
                {
                    RangeEntry<string> entry = span.Items[span.Items.Count - 1];
                    if (entry.End == int.MaxValue)
                    {
                        value = entry.Value;
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Follows the same rules as WriteRowStyles with the axes swapped. Values are read at
        /// (index, 0) from the style map and the ByRow option maps. The loop stops at count, with
        /// no bound taken from the map.
        /// </summary>
        private void WriteColumnStyles(Worksheet2 sheet, int count, JsonWriter2 writer, RangeMap<string> styles)
        {
            writer.WriteStartArray();
            int written = 0;
            for (int index = 0; index < count; index++)
            {
                string style = styles.GetValue(index, 0);
                object tag = sheet.RowOptions.ByRow.GetCellValue(index, 0);
                object altText = sheet.ColumnOptions.ByRow.GetCellValue(index, 0);
                if (!string.IsNullOrEmpty(style) && !WorkbookJsonSerializer.IsGeneratedStyleName(style) || (tag != null || altText != null))
                {
                    for (int gap = written; gap < index; gap++)
                    {
                        writer.WriteStartObject();
                        writer.WriteEndObject();
                    }
                    writer.WriteStartObject();
                    if (!IsTabularLayoutSet())
                    {
                        writer.WriteProperty("style", style);
                    }
                    if (tag != null)
                    {
                        WriteTag(writer, tag);
                    }
                    if (altText != null)
                    {
                        WriteAltText(writer, altText);
                    }
                    writer.WriteEndObject();
                    written = index + 1;
                }
            }
            writer.WriteEndArray();
        }

        private void FlushPendingLayout(Worksheet2 sheet)
        {
            sheet.Data.Flush();
        }

        /// <summary>
        /// Starts as true and becomes false when the row lies strictly inside a filter's data rows.
        /// The sheet-level filter is checked only when it exists and FilterMode is on. For a range
        /// with StartRow 2 and EndRow 10, rows up to 2 and rows 10 and above give true, and rows 3
        /// to 9 give false.
        /// </summary>
        private bool IsRowInFilter(Worksheet2 sheet, int row)
        {
            bool result = true;
            if (sheet.Hyperlinks.AutoFilter != null && sheet.Hyperlinks.FilterMode)
            {
                result = row < sheet.Hyperlinks.AutoFilter.Range.StartRow + 1 || !(row < sheet.Hyperlinks.AutoFilter.Range.EndRow);
            }
            if (result)
            {
                // Tables are checked only if the sheet filter left the result true. Because &= is
                // used, the first table whose range holds the row sets false and it stays false.
                foreach (TableDefinition table in sheet.Tables.Tables)
                {
                    result &= row < table.AutoFilter.AutoFilter.Range.StartRow + 1 || !(row < table.AutoFilter.AutoFilter.Range.EndRow);
                }
            }
            return result;
        }

        /// <summary>
        /// The reader's Value on entry becomes the initial sheet name. ReadSheetProperties then
        /// reads up to the first EndObject at the entry depth. The locals declared below collect
        /// frozen counts, the active cell, spans, default sizes, the selection flag, sheet-level
        /// named styles and table renames during that pass. They are all applied afterwards, in the
        /// order below.
        /// </summary>
        public void ReadSheetData(
            Worksheet2 sheet,
            JsonTokenReader reader,
            Dictionary<CellStyle, CacheSet> styleCaches,
            List<StyleRangeSelector> styleRanges,
            Dictionary<string, StyleReference> namedStyles,
            List<PageSetupData> pageSetups,
            List<PictureModel> pictures,
            List<CommentRecord> comments,
            List<AttributeBag> charts,
            List<AttributeBag> shapes,
            RangeMap<string> styles,
            ref int index,
            IList<JsonError> errors,
            bool deferCalculation)
        {
            int activeRow = 0;
            int activeColumn = 0;
            int? frozenRowCount = default(int?);
            int? frozenColumnCount = default(int?);
            bool hasSelection = false;
            List<CellRange5> spans = new List<CellRange5>();
            double defaultRowHeight = 0d;
            double defaultColumnWidth = 0d;
            Dictionary<string, CacheSet> namedStyleCaches = new Dictionary<string, CacheSet>();
            Dictionary<string, CellStyle> namedStyleMap = new Dictionary<string, CellStyle>();
            Dictionary<string, string> tableNames = new Dictionary<string, string>();
            // arrayFormulaKinds is an instance field. Clearing it before the pass keeps a previous
            // sheet's entries out, and clearing it after leaves it empty for the next caller.
            arrayFormulaKinds.Clear();
            sheet.SetName(reader.Value as string);
            this.ReadSheetProperties(sheet, reader, styleCaches, styleRanges, namedStyles, pageSetups, pictures, comments, charts, shapes, styles, ref index, errors, ref activeRow, ref activeColumn, ref frozenRowCount, ref frozenColumnCount, spans, ref defaultRowHeight, ref defaultColumnWidth, ref hasSelection, namedStyleCaches, namedStyleMap, tableNames, deferCalculation);
            arrayFormulaKinds.Clear();
            // The three deferred instance lists are added to the caller's styleRanges after the
            // pass, so they hold whatever the property readers collected. They are added in order:
            // column style ranges, deferredItemsB, then deferredItemsC.
            styleRanges.AddRange(columnStyleRanges);
            styleRanges.AddRange(deferredItemsB);
            styleRanges.AddRange(deferredItemsC);
            // Sheet-level named-style caches are merged into the caller's styleCaches, keyed by
            // the CellStyle mapped to the same name. A cache whose name has no mapped style is
            // dropped. A style not yet present gets a new CacheSet before Primary, Secondary and
            // Tertiary are merged separately.
            foreach (KeyValuePair<string, CacheSet> namedCache in namedStyleCaches)
            {
                CellStyle cellStyle;
                if (namedStyleMap.TryGetValue(namedCache.Key, out cellStyle))
                {
                    CacheSet cacheSet;
                    if (!styleCaches.TryGetValue(cellStyle, out cacheSet))
                    {
                        cacheSet = new CacheSet();
                        styleCaches.Add(cellStyle, cacheSet);
                    }
                    cacheSet.Primary.MergeFrom(namedCache.Value.Primary);
                    cacheSet.Secondary.MergeFrom(namedCache.Value.Secondary);
                    cacheSet.Tertiary.MergeFrom(namedCache.Value.Tertiary);
                }
            }
            // Frozen panes and spans are applied only when HasFilterState() is false. The active
            // cell is updated in both cases.
            if (!HasFilterState())
            {
                this.SetFrozenPane(sheet, frozenRowCount, frozenColumnCount);
                this.ApplyCellRanges(sheet, spans);
            }
            this.UpdateActiveCell(sheet, hasSelection, activeRow, activeColumn);
            // A missing or non-positive default row height falls back to the sheet's current
            // default row size, converted from pixels to points.
            if (defaultRowHeight <= 0d)
            {
                defaultRowHeight = FontMetrics.PixelsToPoints(sheet.Rows.DefaultSize);
            }
            // The overrides are copied before DefaultRowHeight4 is assigned, and each copied run
            // is put back afterwards with SetRun. This way the row heights read during the pass
            // are in the collection once the new default is in place.
            AnchorCollection<double> rowSizes = sheet.Rows.HeightOverrideValue.Copy();
            sheet.Rows.HeightOverrideValue.TrimExcess();
            sheet.DefaultRowHeight4 = defaultRowHeight;
            foreach (RangeEntry<double> rowSize in rowSizes)
            {
                sheet.Rows.HeightOverrideValue.SetRun(rowSize, true);
            }
            // A non-positive default column width sets DefaultValue to -1 instead of using a
            // fallback. Otherwise the same copy, trim, set default and re-apply steps as for rows
            // are used, with ColumnWidthPoints.
            if (defaultColumnWidth <= 0d)
            {
                sheet.Columns.HeightOverrideValue.DefaultValue = -1d;
            }
            else
            {
                AnchorCollection<double> columnSizes = sheet.Columns.HeightOverrideValue.Copy();
                sheet.Columns.HeightOverrideValue.TrimExcess();
                sheet.ColumnWidthPoints = defaultColumnWidth;
                foreach (RangeEntry<double> columnSize in columnSizes)
                {
                    sheet.Columns.HeightOverrideValue.SetRun(columnSize, true);
                }
            }
            // Table renames are resolved only after every property has been read. Defined names
            // then get the final sheet name, which "name" may have changed during the pass, and
            // filter mode is applied last.
            Reader.TableReader.ResolveTableRenames(sheet, tableNames);
            sheet.Formulas.Names.UpdateSheetName(sheet.Name);
            sheet.ApplyFilterMode();
        }

        /// <summary>
        /// Reads one JSON object body property by property and stops at the first EndObject at the
        /// starting depth. Deeper objects therefore do not end the loop, as long as each sub-reader
        /// stops within its own value. Each known name either reads its value or hands the reader
        /// to a dedicated reader; unknown names are logged and skipped. The method calls itself for
        /// "template", passing every ref and collection through, so template properties land in the
        /// same state.
        /// </summary>
        public void ReadSheetProperties(
            Worksheet2 sheet,
            JsonTokenReader reader,
            Dictionary<CellStyle, CacheSet> styleCaches,
            List<StyleRangeSelector> styleRanges,
            Dictionary<string, StyleReference> namedStyles,
            List<PageSetupData> pageSetups,
            List<PictureModel> pictures,
            List<CommentRecord> comments,
            List<AttributeBag> charts,
            List<AttributeBag> shapes,
            RangeMap<string> styles,
            ref int index,
            IList<JsonError> errors,
            ref int activeRow,
            ref int activeColumn,
            ref int? frozenRowCount,
            ref int? frozenColumnCount,
            List<CellRange5> spans,
            ref double defaultRowHeight,
            ref double defaultColumnWidth,
            ref bool hasSelection,
            Dictionary<string, CacheSet> namedStyleCaches,
            Dictionary<string, CellStyle> namedStyleMap,
            Dictionary<string, string> tableNames,
            bool deferCalculation)
        {
            // The pending row and column indexes are set to 200 and 20 before any property is
            // read. "rowCount" and "columnCount" replace them. Because "template" re-enters this
            // method, both defaults are set again at that point.
            sheet.SetPendingRowIndex(new int?(200));
            sheet.SetPendingColumnIndex(new int?(20));
            int depth = reader.Depth;
            // This list is local to one call. "attachments" adds to it, and ReadData gets the list
            // as it stands when "data" is reached, so attachments read earlier in the object are
            // already present.
            List<PendingAttachment> pendingAttachments = new List<PendingAttachment>();
            while (reader.Read())
            {
                // The depth test keeps an EndObject from a nested value from ending the loop.
                if (reader.TokenType == JsonTokenType2.EndObject && depth == reader.Depth)
                {
                    break;
                }
                if (reader.TokenType == JsonTokenType2.PropertyName)
                {
                    string propertyName = reader.Value as string;
                    switch (propertyName)
                    {
                        // These names continue without reading their value. The next loop
                        // iteration reads the value token and ignores it because it is not a
                        // PropertyName, which works for scalar values.
                        case "referenceStyle":
                            continue;
                        case "allowCellOverflow":
                            continue;
                        case "keepUnknownFormulas":
                            continue;
                        case "name":
                            // ReadAsString moves the reader and returns the value in one step, so
                            // this branch needs no separate Read call.
                            sheet.SetName(reader.ReadAsString());
                            continue;
                        case "index":
                            reader.Read();
                            // index is the caller's ref output, not a sheet setting; "order" is
                            // what goes into SheetIndex.
                            index = Convert.ToInt32(reader.Value);
                            continue;
                        case "order":
                            reader.Read();
                            sheet.SheetIndex = Convert.ToInt32(reader.Value);
                            continue;
                        case "isSelected":
                            reader.Read();
                            sheet.SheetView.TabSelected = Convert.ToBoolean(reader.Value);
                            continue;
                        case "names":
                            reader.Read();
                            WorkbookJsonSerializer.ReadDefinedNames(sheet.Formulas.Names, reader);
                            continue;
                        case "rowFilter":
                            reader.Read();
                            this.ReadAutoFilter(sheet, reader);
                            continue;
                        case "columns":
                            reader.Read();
                            this.ReadColumns(sheet, reader);
                            continue;
                        case "rows":
                            reader.Read();
                            this.ReadRows(sheet, reader);
                            continue;
                        case "frozenRowCount":
                            reader.Read();
                            // Frozen counts are only stored here. ReadSheetData applies them after
                            // the pass, and only when HasFilterState() is false.
                            frozenRowCount = new int?(Convert.ToInt32(reader.Value));
                            continue;
                        case "frozenColCount":
                            reader.Read();
                            frozenColumnCount = new int?(Convert.ToInt32(reader.Value));
                            continue;
                        case "frozenTrailingRowCount":
                            reader.Read();
                            // The value is always read first and then dropped when
                            // HasFilterState() is true, so the reader is in the right place either
                            // way.
                            if (HasFilterState())
                            {
                                continue;
                            }
                            sheet.SheetView.FrozenTrailingRowCount = Convert.ToInt32(reader.Value);
                            continue;
                        case "frozenTrailingColCount":
                            reader.Read();
                            if (HasFilterState())
                            {
                                continue;
                            }
                            sheet.SheetView.FrozenTrailingColumnCount = Convert.ToInt32(reader.Value);
                            continue;
                        case "frozenTrailingColumnStickToEdge":
                            reader.Read();
                            if (HasFilterState())
                            {
                                continue;
                            }
                            sheet.SheetView.FrozenTrailingColumnStickToEdge = Convert.ToBoolean(reader.Value);
                            continue;
                        case "frozenTrailingRowStickToEdge":
                            reader.Read();
                            if (HasFilterState())
                            {
                                continue;
                            }
                            sheet.SheetView.FrozenTrailingRowStickToEdge = Convert.ToBoolean(reader.Value);
                            continue;
                        case "frozenlineColor":
                            // Here the HasFilterState() test comes before ReadAsString, so when it
                            // is true the value is not read in this branch and the loop steps over
                            // it as a scalar. The two selection color branches below work the same
                            // way.
                            if (HasFilterState())
                            {
                                continue;
                            }
                            // The text is parsed with ParseColor, resolved through the sheet's
                            // Culture, and then cast to ColorValue.
                            sheet.SheetView.FrozenLineColor = (ColorValue)sheet.Culture.ResolveColor(StyleConverter3.ParseColor(reader.ReadAsString()));
                            continue;
                        case "selectionBackColor":
                            if (HasFilterState())
                            {
                                continue;
                            }
                            sheet.TextOption7 = reader.ReadAsString();
                            continue;
                        case "selectionBorderColor":
                            if (HasFilterState())
                            {
                                continue;
                            }
                            sheet.TextOption8 = reader.ReadAsString();
                            continue;
                        case "rowCount":
                            {
                                reader.Read();
                                int rowCount = Convert.ToInt32(reader.Value);
                                sheet.RowCount = rowCount;
                                // rowCount sets both RowCount and the pending row index, replacing
                                // the 200 set at entry. columnCount does the same for columns and
                                // the 20 default.
                                sheet.SetPendingRowIndex(new int?(rowCount));
                                continue;
                            }
                        case "columnCount":
                            {
                                reader.Read();
                                int columnCount = Convert.ToInt32(reader.Value);
                                sheet.ColumnCount = columnCount;
                                sheet.SetPendingColumnIndex(new int?(columnCount));
                                continue;
                            }
                        case "sparklineGroups":
                            reader.Read();
                            // For sparklines and the theme, HasFilterState() is passed into the
                            // reader, which decides what to apply.
                            SparklineSerializer.ReadSparklineGroups(sheet, reader, HasFilterState());
                            continue;
                        case "comments":
                            {
                                reader.Read();
                                // Comments are always parsed so the reader moves past them. They
                                // are added to the caller's list only when HasFilterState() is
                                // false.
                                IList<CommentRecord> sheetComments = CommentSerializer.ReadComments(sheet, reader);
                                if (HasFilterState())
                                {
                                    continue;
                                }
                                comments.AddRange(sheetComments);
                                continue;
                            }
                        case "threadedComments":
                            reader.Read();
                            ReadThreadedComments(sheet, reader);
                            continue;
                        case "spans":
                            reader.Read();
                            // Spans are only collected here; ReadSheetData applies them after the
                            // pass.
                            this.ReadCellRanges2(reader, spans);
                            continue;
                        case "activeRow":
                            reader.Read();
                            activeRow = Convert.ToInt32(reader.Value);
                            continue;
                        case "activeCol":
                            reader.Read();
                            activeColumn = Convert.ToInt32(reader.Value);
                            continue;
                        case "gridline":
                            reader.Read();
                            this.ReadSheetView(sheet, reader);
                            continue;
                        case "zoomFactor":
                            reader.Read();
                            // The value is a fraction multiplied by 100 to give a whole
                            // percentage. Convert.ToInt32 rounds halves to the even number, so
                            // 1.25 gives 125 and a product of 76.5 gives 76.
                            sheet.SheetView.Zoom = Convert.ToInt32(Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture) * 100d);
                            continue;
                        case "theme":
                            reader.Read();
                            ThemeSerializer.ReadTheme(sheet, reader, HasFilterState());
                            continue;
                        case "conditionalFormats":
                            reader.Read();
                            new ConditionalFormatReader().Read(sheet, reader, HasFilterState());
                            continue;
                        case "states":
                            reader.Read();
                            sheet.TextOption9 = ReadJsonString(reader, false);
                            continue;
                        case "rowHeaderVisible":
                            reader.Read();
                            sheet.SheetView.ShowRowHeaders = Convert.ToBoolean(reader.Value);
                            continue;
                        case "colHeaderVisible":
                            reader.Read();
                            sheet.SheetView.ShowColumnHeaders = Convert.ToBoolean(reader.Value);
                            continue;
                        case "isProtected":
                            reader.Read();
                            sheet.RowHeaders.AllowFormatCells = Convert.ToBoolean(reader.Value);
                            sheet.RowHeaders.AllowFormatCells = sheet.RowHeaders.AllowFormatCells;
                            continue;
                        case "protectionOption":
                        // Both spellings of the property name go to the same protection reader.
                        case "protectionOptions":
                            reader.Read();
                            SheetProtectionSerializer.ReadProtectionAttributes(sheet.RowHeaders, reader);
                            continue;
                        case "addition":
                            {
                                // Captures the value as raw JSON text. The builder starts with the
                                // opening brace, AppendJson appends from the current token on, and
                                // the last character it leaves is removed before the text is
                                // stored under "addition". The other capture branches below follow
                                // the same steps.
                                reader.Read();
                                StringBuilder builder = new StringBuilder();
                                builder.Append('{');
                                AppendJson(reader, builder);
                                builder.Remove(builder.Length - 1, 1);
                                sheet.ExtraProperties.Add("addition", builder.ToString());
                                continue;
                            }
                        case "gantt":
                            {
                                reader.Read();
                                StringBuilder builder = new StringBuilder();
                                builder.Append('{');
                                AppendJson(reader, builder);
                                builder.Remove(builder.Length - 1, 1);
                                sheet.ExtraProperties.Add("gantt", builder.ToString());
                                continue;
                            }
                        case "templateSetting":
                            {
                                reader.Read();
                                StringBuilder builder = new StringBuilder();
                                builder.Append('{');
                                AppendJson(reader, builder);
                                builder.Remove(builder.Length - 1, 1);
                                // The text is stored under the key "templateLossless", not under
                                // the property's own name.
                                sheet.ExtraProperties.Add("templateLossless", builder.ToString());
                                continue;
                            }
                        case "dataRanges":
                            {
                                reader.Read();
                                StringBuilder builder = new StringBuilder();
                                // "dataRanges" holds an array, so the builder starts with '['
                                // instead of '{'.
                                builder.Append('[');
                                AppendJson(reader, builder);
                                builder.Remove(builder.Length - 1, 1);
                                sheet.ExtraProperties.Add("dataRanges", builder.ToString());
                                continue;
                            }
                        case "sheetType":
                            reader.Read();
                            sheet.OutlineLevel = Convert.ToInt32(reader.Value);
                            continue;
                        case "type":
                            reader.Read();
                            sheet.ReadOrder = Convert.ToInt32(reader.Value);
                            continue;
                        case "reportName":
                            sheet.DisplayPrefix = reader.ReadAsString();
                            continue;
                        case "renderMode":
                            // Enum.Parse ignores case. An unknown name throws ArgumentException,
                            // which ends the read of the whole sheet.
                            sheet.CalcState = (DisplayMode)Enum.Parse(typeof(DisplayMode), reader.ReadAsString(), true);
                            continue;
                        case "dirtyStyle":
                            {
                                reader.Read();
                                StringBuilder builder = new StringBuilder();
                                builder.Append('{');
                                AppendJson(reader, builder);
                                builder.Remove(builder.Length - 1, 1);
                                sheet.CachedKey = builder.ToString();
                                continue;
                            }
                        case "template":
                            // No Read is made before the nested call, so its loop starts at the
                            // property name's depth and ends at the first EndObject at that depth,
                            // the template's own end.
                            this.ReadSheetProperties(sheet, reader, styleCaches, styleRanges, namedStyles, pageSetups, pictures, comments, charts, shapes, styles, ref index, errors, ref activeRow, ref activeColumn, ref frozenRowCount, ref frozenColumnCount, spans, ref defaultRowHeight, ref defaultColumnWidth, ref hasSelection, namedStyleCaches, namedStyleMap, tableNames, deferCalculation);
                            continue;
                        case "parameter":
                            {
                                reader.Read();
                                StringBuilder builder = new StringBuilder();
                                builder.Append('{');
                                AppendJson(reader, builder);
                                builder.Remove(builder.Length - 1, 1);
                                sheet.TextOption11 = builder.ToString();
                                continue;
                            }
                        case "parameterUI":
                            {
                                reader.Read();
                                StringBuilder builder = new StringBuilder();
                                builder.Append('{');
                                AppendJson(reader, builder);
                                builder.Remove(builder.Length - 1, 1);
                                sheet.TextOption12 = builder.ToString();
                                continue;
                            }
                        case "printAllPages":
                            {
                                // A null from ReadAsBoolean leaves IsDirty unchanged.
                                bool? printAllPages = reader.ReadAsBoolean();
                                if (!printAllPages.HasValue)
                                {
                                    continue;
                                }
                                sheet.IsDirty = printAllPages.Value;
                                continue;
                            }
                        case "hiddenRowColStyle":
                            {
                                // ReadStyle is called with no range. Its style and data parts are
                                // applied separately, each only when it is not null.
                                StyleReference hiddenStyle = ReadStyle(reader, default(CellRange5?));
                                if (hiddenStyle.style != null)
                                {
                                    sheet.DataProvider.Format = hiddenStyle.style;
                                }
                                if (hiddenStyle.data == null)
                                {
                                    continue;
                                }
                                sheet.DataProvider.Extension = hiddenStyle.data;
                                continue;
                            }
                        case "showHiddenRowCol":
                            {
                                bool? showHidden = reader.ReadAsBoolean();
                                if (!showHidden.HasValue)
                                {
                                    continue;
                                }
                                sheet.IsLoading = showHidden.Value;
                                continue;
                            }
                        case "tables":
                            reader.Read();
                            Reader.TableReader.ReadTables(sheet, tableNames, reader, HasFilterState(), null);
                            continue;
                        case "visible":
                            {
                                // Accepts either an integer or a boolean string. Integers 0 to 2
                                // are cast directly to Visibility and other integers are ignored.
                                // Among boolean strings, only false hides the sheet; true or
                                // unparsable text leaves Visible unchanged. For example, "2" gives
                                // (Visibility)2, "5" is ignored, "false" gives Hidden and "true"
                                // changes nothing.
                                string visible = reader.ReadAsString();
                                int visibleValue = 0;
                                if (int.TryParse(visible, out visibleValue))
                                {
                                    if (visibleValue < 0 || visibleValue > 2)
                                    {
                                        continue;
                                    }
                                    sheet.Visible = (Visibility)visibleValue;
                                    continue;
                                }
                                bool isVisible;
                                if (!bool.TryParse(visible, out isVisible) || isVisible)
                                {
                                    continue;
                                }
                                sheet.Visible = Visibility.Hidden;
                                continue;
                            }
                        case "rowHeaderData":
                            sheet.TextOption1 = ReadJsonText(reader);
                            continue;
                        case "colHeaderData":
                            sheet.TextOption2 = ReadJsonText(reader);
                            continue;
                        case "rowHeaderAutoText":
                            reader.Read();
                            sheet.IntOption3 = new int?(Convert.ToInt32(reader.Value));
                            continue;
                        case "colHeaderAutoText":
                            reader.Read();
                            sheet.IntOption5 = new int?(Convert.ToInt32(reader.Value));
                            continue;
                        case "rowHeaderAutoTextIndex":
                            reader.Read();
                            sheet.IntOption4 = new int?(Convert.ToInt32(reader.Value));
                            continue;
                        case "colHeaderAutoTextIndex":
                            reader.Read();
                            sheet.IntOption6 = new int?(Convert.ToInt32(reader.Value));
                            continue;
                        case "data":
                            reader.Read();
                            // ReadData sees the named-style state and pending attachments as they
                            // are when "data" is reached in the object. Entries from properties
                            // that come later are not yet present.
                            this.ReadData(sheet, reader, namedStyles, namedStyleCaches, styles, errors, pendingAttachments, deferCalculation);
                            continue;
                        case "rowOutlines":
                            reader.Read();
                            new OutlineReader().Read(sheet.Rows, reader, HasFilterState());
                            continue;
                        case "columnOutlines":
                            reader.Read();
                            new OutlineReader().Read(sheet.Columns, reader, HasFilterState());
                            continue;
                        case "outlineColumnOptions":
                            reader.Read();
                            this.ReadOutlineColumn(sheet, reader);
                            continue;
                        case "sharedFormulas":
                            // No Read is made first, so ReadCellFormulas starts on the property
                            // name. The same holds for charts, shapes, validations, tag, altText,
                            // selections, autoMergeRangeInfos and shapeCollectionOption.
                            this.ReadCellFormulas(sheet, reader, errors, deferCalculation);
                            continue;
                        case "printInfo":
                            reader.Read();
                            PageSetupSerializer.ReadPageSetup(sheet, reader);
                            continue;
                        case "sheetAreaOffset":
                            reader.Read();
                            ReadPosition(sheet, reader);
                            continue;
                        case "backgroundImage":
                            reader.Read();
                            this.ReadBackgroundImage(sheet, reader);
                            continue;
                        case "slicers":
                            reader.Read();
                            new SlicerSerializer().ReadSlicers(sheet, reader, pageSetups, HasFilterState());
                            continue;
                        case "sheetTabColor":
                            reader.Read();
                            // An empty value, or one that is not a string, is ignored. Otherwise
                            // it is parsed with ParseColor into sheet.Protection.Sheet.
                            if (string.IsNullOrEmpty(reader.Value as string))
                            {
                                continue;
                            }
                            sheet.Protection.Sheet = StyleConverter3.ParseColor(reader.Value as string);
                            continue;
                        case "selections":
                            // hasSelection is always overwritten through out, so a later
                            // "selections" property replaces an earlier flag. UpdateActiveCell
                            // reads it after the pass.
                            this.ReadSelection(sheet, reader, out hasSelection);
                            continue;
                        case "defaults":
                            reader.Read();
                            // Both default sizes are overwritten through out each time. A zero or
                            // negative result triggers the fallbacks in ReadSheetData.
                            this.ReadSheetSizes(sheet, reader, out defaultRowHeight, out defaultColumnWidth);
                            continue;
                        case "namedStyles":
                            reader.Read();
                            // This fills namedStyleCaches and namedStyleMap, which ReadSheetData
                            // merges into styleCaches afterwards.
                            this.ReadNamedStyles(sheet, reader, namedStyles, namedStyleCaches, namedStyleMap);
                            continue;
                        case "floatingObjects":
                            {
                                reader.Read();
                                // Floating objects are always parsed and are added only when
                                // HasFilterState() is false. Charts and shapes instead pass the
                                // flag into their readers and always add what comes back.
                                IList<PictureModel> floatingObjects = this.ReadCustomDataList(sheet, reader);
                                if (HasFilterState())
                                {
                                    continue;
                                }
                                pictures.AddRange(floatingObjects);
                                continue;
                            }
                        case "charts":
                            charts.AddRange(ChartSerializer.ReadCharts(sheet, reader, HasFilterState()));
                            continue;
                        case "shapes":
                            shapes.AddRange(ShapeSerializer.ReadShapes(sheet, reader, HasFilterState()));
                            continue;
                        case "validations":
                            this.ReadDataValidations(sheet, reader);
                            continue;
                        case "tag":
                            sheet.Tag = this.ReadTagValue(reader);
                            continue;
                        case "altText":
                            {
                                object altText = this.ReadAltText(reader);
                                // A null alt text leaves sheet.ColumnOptions.d unchanged.
                                if (altText == null)
                                {
                                    continue;
                                }
                                sheet.ColumnOptions.d = altText;
                                continue;
                            }
                        case "autoGenerateColumns":
                            {
                                bool? autoGenerateColumns = reader.ReadAsBoolean();
                                if (!autoGenerateColumns.HasValue)
                                {
                                    continue;
                                }
                                sheet.AutoGenerateColumns = autoGenerateColumns.Value;
                                continue;
                            }
                        case "showRowOutline":
                            reader.Read();
                            if (HasFilterState())
                            {
                                continue;
                            }
                            sheet.ShowRowOutline = Convert.ToBoolean(reader.Value);
                            continue;
                        case "showColumnOutline":
                            reader.Read();
                            if (HasFilterState())
                            {
                                continue;
                            }
                            sheet.ShowColumnOutline = Convert.ToBoolean(reader.Value);
                            continue;
                        case "autoMergeRangeInfos":
                            AutoMergeRangeJson.ReadAutoMergeRanges(reader, sheet);
                            continue;
                        case "rowHeaderColCount":
                            reader.Read();
                            sheet.IntOption1 = new int?(Convert.ToInt32(reader.Value));
                            continue;
                        case "colHeaderRowCount":
                            reader.Read();
                            sheet.IntOption2 = new int?(Convert.ToInt32(reader.Value));
                            continue;
                        case "showFormulas":
                            reader.Read();
                            sheet.SheetView.ShowFormulas = Convert.ToBoolean(reader.Value);
                            continue;
                        case "showZeros":
                            reader.Read();
                            sheet.SheetView.ShowScrollBars = Convert.ToBoolean(reader.Value);
                            continue;
                        case "cellStates":
                            reader.Read();
                            CellStateJson.ReadCellStates(sheet, reader);
                            continue;
                        case "pivotTables":
                            reader.Read();
                            this.ReadTableList(reader, sheet);
                            continue;
                        case "shapeCollectionOption":
                            this.ReadSnapMode(reader, sheet);
                            continue;
                        case "rowHeaderSpan":
                            sheet.TextOption3 = ReadJsonText(reader);
                            continue;
                        case "colHeaderSpan":
                            sheet.TextOption4 = ReadJsonText(reader);
                            continue;
                        case "rowHeaderColInfos":
                            sheet.TextOption5 = ReadJsonText(reader);
                            continue;
                        case "colHeaderRowInfos":
                            sheet.TextOption6 = ReadJsonText(reader);
                            continue;
                        case "defaultData":
                            sheet.TextOption10 = ReadJsonText(reader);
                            continue;
                        case "attachments":
                            // An extra Read check turns early end of input into a FormatException
                            // before the object is parsed.
                            if (!reader.Read())
                            {
                                throw new FormatException("Error reading from JsonReader. File was truncated.");
                            }
                            // The parsed node's entries are applied to sheet.Alignments together
                            // with this call's pendingAttachments list.
                            ReadObject(reader).ApplyTo(sheet.Alignments, pendingAttachments, null);
                            continue;
                        case "rightToLeft":
                            // GetValueOrDefault turns a null into false. printAllPages and
                            // showHiddenRowCol instead keep the old value on null.
                            sheet.SheetView.RightToLeft = reader.ReadAsBoolean().GetValueOrDefault();
                            continue;
                    }
                    // Only names that match no case reach this point, because every handled case
                    // continues. The unknown name is logged at debug level and then skipped with
                    // SkipCurrentToken.
                    logger.LogDebug(string.Concat("Read unknow node: ", reader.Value?.ToString()));
                    StyleConverter3.SkipCurrentToken(reader, false);
                }
            }
        }

        /// <summary>
        /// Accepts a reader that has not started yet, which is advanced once, or one on a
        /// StartObject; anything else throws. The properties go into a JObjectNode. The reader must
        /// then be back at the starting depth, on the matching EndObject, or a FormatException is
        /// thrown.
        /// </summary>
        private static JObjectNode ReadObject(JsonTokenReader reader)
        {
            if (reader.TokenType == JsonTokenType2.None)
            {
                reader.Read();
            }
            if (reader.TokenType != JsonTokenType2.StartObject)
            {
                throw new FormatException($"Error reading JObject from JsonReader. Current JsonReader item is not an object: {reader.TokenType}");
            }
            JObjectNode node = new JObjectNode();
            int depth = reader.Depth;
            if (!reader.Read())
            {
                throw new FormatException("Error reading from JsonReader. File was truncated.");
            }
            ReadObjectProperties(reader, node);
            if (reader.Depth != depth)
            {
                throw new FormatException("Unexpected end of content while loading.");
            }
            return node;
        }

        /// <summary>
        /// Starts on the first token inside the object and returns while on its EndObject. Every
        /// non-null property value must be an object, and ReadNestedObject throws otherwise. A null
        /// value leaves the property out, and any token other than a property name or EndObject
        /// throws.
        /// </summary>
        private static void ReadObjectProperties(JsonTokenReader reader, JObjectNode node)
        {
            do
            {
                switch (reader.TokenType)
                {
                    case JsonTokenType2.PropertyName:
                        string propertyName = (string)reader.Value;
                        if (!reader.Read())
                        {
                            throw new FormatException("Error reading from JsonReader.");
                        }
                        // For null values the Read above has already consumed the null, so the
                        // loop's next Read moves on to the following property.
                        if (reader.TokenType != JsonTokenType2.Null)
                        {
                            node.Properties[propertyName] = ReadNestedObject(reader);
                        }
                        break;
                    case JsonTokenType2.EndObject:
                        return;
                    default:
                        throw new FormatException("Unexpected token while loading JObject.");
                }
            } while (reader.Read());
        }

        /// <summary>
        /// Follows the same entry and exit rules as ReadObject, but builds an AttachmentData2 from
        /// the nested properties.
        /// </summary>
        private static AttachmentData2 ReadNestedObject(JsonTokenReader reader)
        {
            if (reader.TokenType == JsonTokenType2.None)
            {
                reader.Read();
            }
            if (reader.TokenType != JsonTokenType2.StartObject)
            {
                throw new FormatException($"Error reading JObject from JsonReader. Current JsonReader item is not an object: {reader.TokenType}");
            }
            AttachmentData2 data = new AttachmentData2();
            int depth = reader.Depth;
            if (!reader.Read())
            {
                throw new FormatException("Error reading from JsonReader. File was truncated.");
            }
            ReadNestedProperties(reader, data);
            if (reader.Depth != depth)
            {
                throw new FormatException("Unexpected end of content while loading.");
            }
            return data;
        }

        /// <summary>
        /// Keeps only type, name and dataUrl, each as an invariant-culture string from any scalar
        /// token. For example, {"type":"image","size":3,"name":5} gives Type "image" and Name "5",
        /// and size is skipped. A null leaves the field unset, and an object or array throws.
        /// </summary>
        private static void ReadNestedProperties(JsonTokenReader reader, AttachmentData2 data)
        {
            do
            {
                switch (reader.TokenType)
                {
                    case JsonTokenType2.PropertyName:
                        switch ((string)reader.Value)
                        {
                            case "type":
                                if (!reader.Read())
                                {
                                    throw new FormatException("Error reading from JsonReader.");
                                }
                                if (reader.TokenType != JsonTokenType2.Null)
                                {
                                    if (reader.TokenType == JsonTokenType2.StartObject || reader.TokenType == JsonTokenType2.StartArray)
                                    {
                                        throw new FormatException($"Unexpected token type '{reader.TokenType}'.");
                                    }
                                    data.Type = Convert.ToString(reader.Value, CultureInfo.InvariantCulture);
                                }
                                break;
                            case "name":
                                if (!reader.Read())
                                {
                                    throw new FormatException("Error reading from JsonReader.");
                                }
                                if (reader.TokenType != JsonTokenType2.Null)
                                {
                                    if (reader.TokenType == JsonTokenType2.StartObject || reader.TokenType == JsonTokenType2.StartArray)
                                    {
                                        throw new FormatException($"Unexpected token type '{reader.TokenType}'.");
                                    }
                                    data.Name = Convert.ToString(reader.Value, CultureInfo.InvariantCulture);
                                }
                                break;
                            case "dataUrl":
                                if (!reader.Read())
                                {
                                    throw new FormatException("Error reading from JsonReader.");
                                }
                                if (reader.TokenType != JsonTokenType2.Null)
                                {
                                    if (reader.TokenType == JsonTokenType2.StartObject || reader.TokenType == JsonTokenType2.StartArray)
                                    {
                                        throw new FormatException($"Unexpected token type '{reader.TokenType}'.");
                                    }
                                    data.DataUrl = Convert.ToString(reader.Value, CultureInfo.InvariantCulture);
                                }
                                break;
                            default:
                                StyleConverter3.SkipCurrentToken(reader, false);
                                // Inside the do-while, continue jumps to the loop condition. The
                                // next Read therefore happens just as it does after break for the
                                // known names.
                                continue;
                        }
                        break;
                    case JsonTokenType2.EndObject:
                        return;
                    default:
                        throw new FormatException("Unexpected token while loading JObject.");
                }
            } while (reader.Read());
        }

        /// <summary>
        /// Entered on the StartArray, it reads until the matching EndArray. Object elements are
        /// read into sheet.Conditions by ReadPivotTable, and other tokens are passed over.
        /// </summary>
        private void ReadTableList(JsonTokenReader reader, Worksheet2 sheet)
        {
            IPivotEngine engine = sheet.Conditions;
            int depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType2.EndArray && depth == reader.Depth)
                {
                    break;
                }
                if (reader.TokenType == JsonTokenType2.StartObject)
                {
                    this.ReadPivotTable(reader, engine);
                }
            }
            // The array is always parsed so the reader moves past it. When HasFilterState() is
            // true, the engine's whole Tables collection is cleared afterwards.
            if (HasFilterState())
            {
                engine.Tables.Clear();
            }
        }

        /// <summary>
        /// Entered on the property name, it reads until the EndObject at that depth and ignores
        /// every token except "snapMode".
        /// </summary>
        private void ReadSnapMode(JsonTokenReader reader, Worksheet2 sheet)
        {
            int depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType2.EndObject && depth == reader.Depth)
                {
                    break;
                }
                // There is no depth test here, so a "snapMode" name inside a deeper nested object
                // would also match. ReadAsInt32 stores null for a JSON null.
                if (reader.TokenType == JsonTokenType2.PropertyName && reader.Value as string == "snapMode")
                {
                    sheet.IntOption7 = reader.ReadAsInt32();
                }
            }
        }
    }
}
