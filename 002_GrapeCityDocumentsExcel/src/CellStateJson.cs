/*
 * Serializes per-cell state styles held in sheet.Comments4.CellIndex, a two-level map from an
 * outer integer key to an inner integer key to a list of ResolvedStyle. The JSON shape is
 * "cellStates": { outerKey: { innerKey: [ { "range": ..., "style": { ... } } ] } }. Each style
 * object merges format properties, a null backColor marker, cell style options and a cell type.
 * Reading parses the two keys as row and column indexes and rebuilds the map entry by entry,
 * creating inner maps and lists on demand. IsDefault is written as the backColor marker and read
 * back from the isCalcBackColor flag that SheetSerializer.ReadStyle reports.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class CellStateJson
    {
        #region Write

        internal static void WriteCellStates(Worksheet2 sheet, JsonWriter2 writer)
        {
            var data = sheet.Comments4.CellIndex;
            // An empty index writes nothing, not even the "cellStates" name.
            if (sheet.Comments4.CellIndex.Count == 0)
                return;

            writer.WritePropertyName("cellStates");
            writer.WriteStartObject();
            foreach (var pair in data)
            {
                writer.WritePropertyName(pair.Key.ToString());
                writer.WriteStartObject();
                foreach (var pane in pair.Value)
                {
                    writer.WritePropertyName(pane.Key.ToString());
                    writer.WriteStartArray();
                    foreach (var cellState in pane.Value)
                    {
                        writer.WriteStartObject();
                        writer.WritePropertyName("range");
                        StyleConverter3.WriteRangeArray(cellState.Owner, writer);
                        writer.WritePropertyName("style");
                        // The style object is opened even when the state has no format, options or
                        // cell type, so every entry carries a "style" key, which may be empty.
                        writer.WriteStartObject();
                        if (cellState.Style != null)
                        {
                            StyleConverter3.WriteFormatProperties(sheet.Book, cellState.Style, writer, true, false, null, false);
                        }
                        // An explicit null backColor marks a default state, but only when the
                        // format has no applied fill of its own.
                        if (cellState.IsDefault && !HasFillStyle(cellState.Style))
                            writer.WriteProperty("backColor", (string)null);
                        if (cellState.Data != null)
                        {
                            CellStyleJson.WriteCellStyle(writer, cellState.Data);
                        }
                        if (cellState.NumberFormat != null)
                        {
                            CellTypeJson.WriteCellType(sheet.Book, cellState.NumberFormat, writer);
                        }
                        writer.WriteEndObject();
                        // The first call closes the style object and the second closes the state
                        // object opened for this list item.
                        writer.WriteEndObject();
                    }
                    writer.WriteEndArray();

                }
                writer.WriteEndObject();
            }
            writer.WriteEndObject();
        }
        #endregion

        #region Read

        internal static void ReadCellStates(Worksheet2 sheet, JsonTokenReader reader)
        {
            var _originalDepth = reader.Depth;
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType2.EndObject && _originalDepth == reader.Depth)
                    break;
                if (reader.TokenType == JsonTokenType2.PropertyName)
                {
                    // The property name is the outer key, parsed with Convert.ToInt32, so a
                    // non-numeric key throws FormatException.
                    var rowIndex = Convert.ToInt32(reader.Value);
                    var _rowDepth = reader.Depth;
                    // Steps from the key onto the opening brace of the column map. That brace and
                    // its closing brace sit at the same depth as the key, which is why _rowDepth
                    // ends the inner loop.
                    reader.Read();
                    while (reader.Read())
                    {
                        if (reader.TokenType == JsonTokenType2.EndObject && _rowDepth == reader.Depth)
                            break;
                        if (reader.TokenType == JsonTokenType2.PropertyName)
                        {
                            var columnIndex = Convert.ToInt32(reader.Value);
                            // ReadStateList consumes the array under this inner key before control
                            // returns here.
                            ReadStateList(sheet, reader, rowIndex, columnIndex);
                        }
                    }
                }
            }
        }
        private static void ReadStateList(Worksheet2 worksheet, JsonTokenReader reader, int rowIndex, int columnIndex)
        {
            while (reader.Read())
            {
                var _cellStateDepth = reader.Depth;
                if (reader.TokenType == JsonTokenType2.EndArray && _cellStateDepth == reader.Depth)
                    break;
                if (reader.TokenType == JsonTokenType2.StartObject)
                {
                    var _cellStateDetailDepth = reader.Depth;
                    // range and styleInfo start out null, so a state is built only once both have
                    // been read, in either order.
                    CellRange5? range = null;
                    StyleReference styleInfo = null;
                    bool isCalcBackColor = false;
                    while (reader.Read())
                    {
                        if (reader.TokenType == JsonTokenType2.EndObject && _cellStateDetailDepth == reader.Depth)
                            break;
                        if (reader.TokenType == JsonTokenType2.PropertyName)
                        {
                            switch (reader.Value as string)
                            {
                                case "range":
                                    reader.Read();
                                    range = StyleConverter3.ReadRange(reader);
                                    break;
                                case "style":
                                    // isCalcBackColor receives the flag that becomes IsDefault on
                                    // the built state.
                                    styleInfo = SheetSerializer.ReadStyle(reader, out isCalcBackColor, null);
                                    break;
                            }
                        }
                        if (range != null && styleInfo != null)
                        {
                            var cellState = new ResolvedStyle()
                            {
                                Owner = range.Value,
                                IsDefault = isCalcBackColor
                            };
                            // Only the non-null parts of the parsed style are copied; the other
                            // ResolvedStyle members keep their defaults.
                            if (styleInfo.numberFormat != null)
                            {
                                cellState.NumberFormat = styleInfo.numberFormat;
                            }
                            if (styleInfo.data != null)
                            {
                                cellState.Data = styleInfo.data;
                            }

                            if (styleInfo.style != null)
                            {
                                cellState.Style = styleInfo.style;
                            }
                            var set = worksheet.Comments4.CellIndex;
                            // Creates the row map and the column list when they are missing. For
                            // example, the first state read for row 3, column 0 adds set[3] = {0:
                            // [state]}, and a later state for the same pair is appended to that
                            // list.
                            if (set.ContainsKey(rowIndex))
                            {
                                var paneMap = set[rowIndex];
                                if (paneMap.ContainsKey(columnIndex))
                                {
                                    paneMap[columnIndex].Add(cellState);
                                }
                                else
                                {
                                    paneMap.Add(columnIndex, new List<ResolvedStyle>() { cellState });
                                }
                            }
                            else
                            {
                                var paneMap = new Dictionary<int, List<ResolvedStyle>>()
                                    {
                                        {columnIndex,new List<ResolvedStyle>(){ cellState } }
                                    };
                                set.Add(rowIndex, paneMap);
                            }


                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the format marks Fill as applied and actually holds a Fill; a
        /// null format counts as having no fill.
        /// </summary>
        static bool HasFillStyle(CellFormat4 style)
        {
            return style != null
                && ((style.appliedFlags & StyleParts.Fill) == StyleParts.Fill)
                && style.Fill != null;
        }
        #endregion

    }
}
