/*
 * Serializes external workbook references to JSON and reads them back. Each reference is written
 * under its index as an object with three parts: an "option" part holding the file name and
 * directory path, a "sheetNames" array, and a "data" object mapping each sheet name to rows, then
 * columns, then cell values. Reading creates a new WorkbookBuilder for each entry and registers it
 * in ExternalReferences. It fills sheets from sheetNames and data in whatever order they appear.
 * It also records a value map per sheet, which is applied only after the whole entry has been
 * read. The "isNew" flag is carried by IsSelected2 and mirrored into the builder entry's IsHidden
 * on read.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class WorkbookJson
    {
        #region Constants

        private const string OptionProperty = "option";
        private const string NameProperty = "name";
        private const string PathProperty = "path";

        private const string SheetNamesProperty = "sheetNames";

        private const string DataProperty = "data";

        #endregion Constants

        #region WriteMethod

        internal static void WriteSheet(int sheetIndex, WorkbookBuilder sheet, JsonWriter2 writer)
        {
            writer.WritePropertyName(sheetIndex.ToString());
            writer.WriteStartObject();

            #region Write Option

            writer.WritePropertyName("option");
            writer.WriteStartObject();

            writer.WriteProperty("name", sheet.FileName);
            var path = sheet.DirectoryName;
            if (string.IsNullOrEmpty(path))
            {
                // An empty or null directory is written as an empty string rather than omitted.
                writer.WriteProperty("path", "");
            }
            else
            {
                // Paths starting with "http" are joined with '/', and other paths with
                // PathHelper.DirectorySeparator. The separator is appended only when it is
                // missing, so "dir" becomes "dir\" on a backslash platform while "dir\" stays as
                // it is.
                var slash = path.StartsWith("http") ? '/' : PathHelper.DirectorySeparator;
                path = path.EndsWith(slash) ? path : path + slash.ToString();
                writer.WriteProperty("path", path);
            }
            writer.WriteEndObject();
            writer.WriteEmptyProperty();
            writer.WritePropertyName("sheetNames");
            // The workbook returned by Build supplies both the names array and the data section,
            // so the two list sheets in the same order.
            var sheetNames = sheet.Build();
            string[] names = new string[sheetNames.Worksheets2.Count];
            for (int i = 0; i < sheetNames.Worksheets2.Count; i++)
            {
                names[i] = sheetNames.Worksheets2[i].Name;
            }
            writer.WriteArray(names);
            writer.WriteEmptyProperty();
            #endregion

            #region Write Data
            writer.WritePropertyName("data");
            writer.WriteStartObject();
            for (int i = 0; i < sheetNames.Worksheets2.Count; i++)
            {
                WriteWorksheet(sheetNames.Worksheets2[i], writer);
            }
            writer.WriteEndObject();
            writer.WriteEmptyProperty();
            #endregion

            writer.WriteEndObject();
            writer.WriteEmptyProperty();
        }

        #endregion WriteMethod

        #region Write Worksheet

        private static void WriteWorksheet(Worksheet2 sheet, JsonWriter2 writer)
        {
            writer.WritePropertyName(sheet.Name);
            writer.WriteStartObject();

            CalcOperand dataManager = sheet.ChartObjects.GetIndexMap().av();
            dataManager.Transpose();
            // The outer index i is written as the row key and j as the column key, which is the
            // layout ReadRows and ReadColumns read back.
            foreach (CellRun rec in dataManager)
            {
                // End is exclusive, so a run with Start 2 and End 5 writes rows 2, 3 and 4.
                for (int i = rec.Start; i < rec.End; i++)
                {
                    writer.WritePropertyName(i.ToString());
                    writer.WriteStartObject();
                    foreach (IndexSpan dataNode in dataManager.FindRun(i).e)
                    {
                        for (int j = dataNode.Start; j < dataNode.End; j++)
                        {
                            var cell = sheet.GetCellTarget(i, j);
                            // Positions inside a run that have no cell target are skipped, so a
                            // row object may be empty.
                            if (cell != null)
                            {
                                writer.WritePropertyName(j.ToString());
                                SheetSerializer.WriteObjectValue(sheet, cell.Value, i, j, writer);
                                writer.WriteEmptyProperty();
                            }
                        }
                    }
                    writer.WriteEmptyProperty();
                    writer.WriteEndObject();
                }
            }
            // isNew is written only when true; when the key is absent, reading leaves IsSelected2
            // unchanged.
            if (sheet.IsSelected2)
            {
                writer.WriteProperty("isNew", true);
            }

            writer.WriteEmptyProperty();
            writer.WriteEndObject();
        }

        #endregion Write Worksheet
        internal static void ReadSheets(SpreadsheetDocument workbook, JsonTokenReader reader)
        {
            var _originalDepth = reader.Depth;
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType2.EndObject && _originalDepth == reader.Depth)
                    break;
                if (reader.TokenType == JsonTokenType2.PropertyName)
                {
                    // Each entry gets its own SpreadsheetDocument sharing the parent's Options and
                    // Culture. The property name, which is the index written by WriteSheet, is not
                    // used, so entries are added in document order.
                    WorkbookBuilder sheet = new WorkbookBuilder(new SpreadsheetDocument(workbook.Options, workbook.Culture));
                    workbook.ExternalReferences.Add(sheet);
                    ReadSheet(sheet, reader);
                }
            }
        }
        private static void ReadSheet(WorkbookBuilder workbook, JsonTokenReader reader)
        {
            // Collects, per sheet name, the value map filled while that sheet's rows are read; all
            // of these maps are applied together after the loop.
            Dictionary<string, RangeMap<string>> dataNodeRecMap = new Dictionary<string, RangeMap<string>>();
            var _originalDepth = reader.Depth;
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType2.EndObject && _originalDepth == reader.Depth)
                    break;
                if (reader.TokenType == JsonTokenType2.PropertyName)
                {
                    switch (reader.Value as string)
                    {
                        case OptionProperty:
                            ReadOption(workbook, reader);
                            break;
                        case SheetNamesProperty:
                            ReadSheetNames(workbook, reader);
                            break;
                        case DataProperty:
                            ReadWorkSheet(workbook, reader, dataNodeRecMap);
                            break;
                    }
                }
            }
            foreach (var sheet in workbook.Sheets)
            {
                if (dataNodeRecMap.TryGetValue(sheet.Name, out var dataMgr))
                    sheet.Sheet.Charts.SetItemNames(dataMgr, true);

                // The builder entry's IsHidden mirrors the isNew flag read into IsSelected2.
                sheet.IsHidden = sheet.Sheet.IsSelected2;
            }
        }

        private static void ReadOption(WorkbookBuilder workbook, JsonTokenReader reader)
        {
            var _originalDepth = reader.Depth;
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType2.EndObject && _originalDepth == reader.Depth)
                    break;
                if (reader.TokenType == JsonTokenType2.PropertyName)
                {
                    switch (reader.Value as string)
                    {
                        case NameProperty:
                            workbook.FileName = reader.ReadAsString();
                            break;
                        case PathProperty:
                            var path = reader.ReadAsString();
                            // Non-http paths are rewritten to the current platform's separator, so
                            // a path written with either slash style resolves locally; http paths
                            // keep their slashes.
                            if (!path.StartsWith("http", StringComparison.Ordinal))
                            {
                                if (PathHelper.DirectorySeparator == '/')
                                {
                                    path = path.Replace("\\", "/");
                                }
                                else if (PathHelper.DirectorySeparator == '\\')
                                {
                                    path = path.Replace("/", "\\");
                                }
                            }
                            workbook.DirectoryName = path;
                            break;
                    }
                }
            }
        }
        private static void ReadSheetNames(WorkbookBuilder workbook, JsonTokenReader reader)
        {
            var _originalDepth = reader.Depth;
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType2.EndArray && _originalDepth == reader.Depth)
                    break;
                if (reader.TokenType == JsonTokenType2.String)
                {
                    // Names already present are ignored, so a duplicate in the array adds only one
                    // sheet.
                    if (workbook.GetSheetByName(reader.Value.ToString()) == null)
                    {
                        workbook.AddSheetEntry(reader.Value.ToString());
                    }
                }
            }
        }
        private static void ReadWorkSheet(WorkbookBuilder workbook, JsonTokenReader reader, Dictionary<string, RangeMap<string>> dataNodeRecMap)
        {
            var _originalDepth = reader.Depth;
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType2.EndObject && _originalDepth == reader.Depth)
                    break;
                if (reader.TokenType == JsonTokenType2.PropertyName)
                {
                    RangeMap<string> record = new RangeMap<string>();
                    var sheetName = reader.Value.ToString();
                    Worksheet2 worksheet = workbook.GetSheetByName(sheetName);
                    // A sheet that appears under data but not in sheetNames is created here, so
                    // the two sections may come in either order.
                    if (worksheet == null)
                    {
                        worksheet = workbook.AddSheetEntry(sheetName).Sheet;
                    }
                    ReadRows(worksheet, reader, record);
                    // Dictionary.Add throws if the same sheet name appears twice under data.
                    dataNodeRecMap.Add(worksheet.Name, record);
                }
            }
        }

        private static void ReadRows(Worksheet2 worksheet, JsonTokenReader reader, RangeMap<string> dataRecord)
        {
            var _originalDepth = reader.Depth;
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType2.EndObject && _originalDepth == reader.Depth)
                    break;
                if (reader.TokenType == JsonTokenType2.PropertyName)
                {
                    var propertyName = reader.Value.ToString();
                    if (int.TryParse(propertyName, out int row))
                    {
                        // Row keys grow RowCount to cover them, so key "9" with RowCount 5 sets
                        // RowCount to 10; smaller keys never shrink it.
                        if (row >= worksheet.Data.RowCount)
                        {
                            worksheet.Data.RowCount = row + 1;
                        }
                        ReadColumns(worksheet, reader, row, dataRecord);

                    }
                    else if (propertyName.Equals("isNew"))
                    {
                        worksheet.IsSelected2 = reader.ReadAsBoolean().Value;
                    }
                }
            }
        }
        private static void ReadColumns(Worksheet2 worksheet, JsonTokenReader reader, int row, RangeMap<string> dataRecord)
        {
            var _originalDepth = reader.Depth;
            object jobj = null;
            var column = -1;
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType2.EndObject && _originalDepth == reader.Depth)
                    break;
                if (reader.TokenType == JsonTokenType2.PropertyName)
                {
                    column = Convert.ToInt32(reader.Value);
                    // Columns follow the same growth rule, so key "3" with two columns sets
                    // ColumnCount to 4.
                    if (column >= worksheet.Data.Columns.Count)
                    {
                        worksheet.Data.ColumnCount = column + 1;
                    }

                    reader.Read();
                    // Objects and arrays go to SheetSerializer.DeserializeValue, which is told
                    // whether it starts on an array; scalars are taken as the raw token value.
                    if (reader.TokenType == JsonTokenType2.StartObject || reader.TokenType == JsonTokenType2.StartArray)
                        jobj = SheetSerializer.DeserializeValue(reader, worksheet, reader.TokenType == JsonTokenType2.StartArray);
                    else
                        jobj = reader.Value;
                    // JSON null values are skipped, so no cell value is written for them.
                    if (jobj != null && column >= 0)
                    {
                        SheetSerializer.WriteCellValue(worksheet, jobj, dataRecord, row, column, false, null);
                    }
                }
            }
        }
    }
}
