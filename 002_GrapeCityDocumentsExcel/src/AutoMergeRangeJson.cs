/*
 * Serializes a worksheet's auto-merge entries to and from a JSON array named
 * "autoMergeRangeInfos". The writer walks sheet.ChartObjects.AutoMergeManager.Entries and emits
 * one object per entry, holding its range and four enum fields as integers. The reader rebuilds
 * each object as a DrawingAnchor and appends it to that same Entries list. The JSON keys differ
 * from the members they carry: direction holds Axis, mode holds Protection, sheetArea holds Region
 * and selectionMode holds Source, so the two halves must be changed together.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class AutoMergeRangeJson
    {
        #region Write

        internal static void WriteAutoMergeRanges(Worksheet2 sheet, JsonWriter2 writer)
        {
            List<IPivotCellInfo> mgr = sheet.ChartObjects.AutoMergeManager.Entries;
            // An empty list writes nothing, not even the property name.
            if (mgr.Count > 0)
            {
                writer.WritePropertyName("autoMergeRangeInfos");
                writer.WriteStartArray();
                foreach (var autoMergeRangeInfo in mgr)
                {
                    writer.WriteStartObject();
                    writer.WritePropertyName("range");
                    StyleConverter3.WriteRangeAttributes(autoMergeRangeInfo.Range, writer);
                    writer.WriteProperty("direction", (int)autoMergeRangeInfo.Axis);
                    writer.WriteProperty("mode", (int)autoMergeRangeInfo.Protection);
                    writer.WriteProperty("sheetArea", (int)autoMergeRangeInfo.Region);
                    writer.WriteProperty("selectionMode", (int)autoMergeRangeInfo.Source);
                    writer.WriteEndObject();
                }
                writer.WriteEndArray();
            }
        }


        #endregion

        #region Read

        internal static void ReadAutoMergeRanges(JsonTokenReader reader, Worksheet2 worksheet)
        {
            ReadAutoMergeRangeInfoList(reader, worksheet);
        }

        private static void ReadAutoMergeRangeInfoList(JsonTokenReader reader, Worksheet2 sheet)
        {
            // This is the depth of the array start. The array's closing bracket returns to this
            // depth, while each entry object sits one level deeper, which is what the inner
            // EndObject test relies on.
            var _originalDepth = reader.Depth;
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType2.EndArray && _originalDepth == reader.Depth)
                    break;
                if (reader.TokenType == JsonTokenType2.StartObject)
                {
                    IPivotCellInfo autoMergeRangeInfo = new DrawingAnchor();
                    while (reader.Read())
                    {
                        if (reader.TokenType == JsonTokenType2.EndObject && reader.Depth == _originalDepth + 1)
                            break;
                        if (reader.TokenType == JsonTokenType2.PropertyName)
                        {
                            switch (reader.Value as string)
                            {
                                case "range":
                                    var range = StyleConverter3.ReadRange(reader);
                                    // When the range cannot be read, Range is left unset and
                                    // continue moves on to the next token; the entry is then
                                    // dropped by the IsEmpty check below.
                                    if (range is null)
                                        continue;
                                    autoMergeRangeInfo.Range = range.Value;
                                    break;
                                case "direction":
                                    // ReadAsInt32 yields a nullable int, and Convert.ToInt32 turns
                                    // a JSON null into 0, so a null here becomes the enum member
                                    // with value 0; the same holds for the three cases below.
                                    autoMergeRangeInfo.Axis = (PivotAxis)Convert.ToInt32(reader.ReadAsInt32());
                                    break;
                                case "mode":
                                    autoMergeRangeInfo.Protection = (ProtectionLevel)Convert.ToInt32(reader.ReadAsInt32());
                                    break;
                                case "sheetArea":
                                    autoMergeRangeInfo.Region = (PaneRegion2)Convert.ToInt32(reader.ReadAsInt32());
                                    break;
                                case "selectionMode":
                                    autoMergeRangeInfo.Source = (CellSourceType)Convert.ToInt32(reader.ReadAsInt32());
                                    break;
                            }
                        }

                    }
                    // Entries without a usable range are discarded rather than stored with an
                    // empty range.
                    if (!autoMergeRangeInfo.Range.IsEmpty)
                        sheet.ChartObjects.AutoMergeManager.Entries.Add(autoMergeRangeInfo);
                }
            }
        }

        #endregion Read
    }
}
