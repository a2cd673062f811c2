using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ct = GrapeCity.Documents.Excel.Core.Table;

namespace GrapeCity.Documents.Excel.Reader
{
    /// <summary>
    /// The tables of a sheet in the sheet JSON (SheetSerializer's "tables"): an array with one object
    /// a table, under the names the table's own JSON form uses (TableFacades' ToJson/FromJson: name,
    /// range, comment, style, the shown parts, bindingPath, columns with name and totals) and the id
    /// of the table part ("id"). Read back, a table whose name is taken in the workbook gets a free
    /// one (name_1, name_2, ... as the table part reader does) and the sheet's formulas that name it
    /// are pointed at the new name once the whole sheet is read (ResolveTableRenames).
    /// </summary>
    internal partial class TableReader
    {
        /// <summary>Writes the sheet's tables as the "tables" array.</summary>
        public static void WriteTables(Worksheet2 sheet, TableCollection2 tables, JsonWriter2 writer)
        {
            writer.WriteStartArray();
            foreach (ct.TableDefinition table in tables.Tables)
            {
                writer.WriteStartObject();
                writer.WriteProperty("id", table.ID);
                writer.WriteProperty("name", table.Name);
                writer.WriteProperty("range", table.Range.ToString());
                if (!string.IsNullOrEmpty(table.CommentArea))
                {
                    writer.WriteProperty("comment", table.CommentArea);
                }
                if (!string.IsNullOrEmpty(table.TableStyle))
                {
                    writer.WriteProperty("style", table.TableStyle);
                }
                writer.WriteProperty("showHeaders", table.ShowHeaderRow);
                writer.WriteProperty("showTotals", table.ShowTotals);
                writer.WriteProperty("showAutoFilterDropDown", table.ShowAutoFilter);
                writer.WriteProperty("showFirstColumn", table.ShowFirstColumn);
                writer.WriteProperty("showLastColumn", table.ShowLastColumn);
                writer.WriteProperty("showRowStripes", table.ShowRowStripes);
                writer.WriteProperty("showColumnStripes", table.ShowColumnStripes);
                if (!string.IsNullOrEmpty(table.BindingPath))
                {
                    writer.WriteProperty("bindingPath", table.BindingPath);
                }
                writer.WritePropertyName("columns");
                writer.WriteStartArray();
                foreach (ct.TableColumn column in table.Columns)
                {
                    writer.WriteStartObject();
                    writer.WriteProperty("name", column.Name);
                    writer.WriteProperty("totals", (int)column.TotalsFunctionValue);
                    writer.WriteEndObject();
                }
                writer.WriteEndArray();
                writer.WriteEmptyProperty();
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Reads the "tables" array (the reader on its start; a null value gives none) into tables of the sheet. A table whose
        /// name is taken gets a free one, recorded in tableNames (old name to new). With ignore (the
        /// import takes values only) the array is passed over. A table without a range, or whose
        /// range meets a table of the sheet, is not added; it is reported in errors when given.
        /// </summary>
        public static void ReadTables(Worksheet2 sheet, Dictionary<string, string> tableNames, JsonTokenReader reader, bool ignore, IList<JsonError> errors)
        {
            if (reader.TokenType != JsonTokenType2.StartArray)
            {
                return;
            }
            int depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType2.EndArray && depth == reader.Depth)
                {
                    break;
                }
                if (reader.TokenType != JsonTokenType2.StartObject)
                {
                    continue;
                }
                Newtonsoft.Json.Linq.JObject data = Newtonsoft.Json.Linq.JObject.Load(reader);
                if (!ignore)
                {
                    AddTable(sheet, data, tableNames, errors);
                }
            }
        }

        private static void AddTable(Worksheet2 sheet, Newtonsoft.Json.Linq.JObject data, Dictionary<string, string> tableNames, IList<JsonError> errors)
        {
            string rangeText = data.Value<string>("range");
            CellRange5 range = string.IsNullOrEmpty(rangeText) ? CellRange5.Empty : CellRange5.Parse(rangeText);
            if (range.IsEmpty || sheet.Tables.GetIntersectedTables(new List<CellRange5>() { range }).Count > 0)
            {
                errors?.Add(new InvalidJsonError(data.ToString(Newtonsoft.Json.Formatting.None)));
                return;
            }
            ct.TableDefinition table = new ct.TableDefinition();
            sheet.Tables.Tables.Add(table);
            table.ID = data.Value<int?>("id") ?? 0;
            table.Range = range;
            table.CommentArea = data.Value<string>("comment");
            table.TableStyle = data.Value<string>("style");
            table.ShowHeaderRow = data.Value<bool?>("showHeaders") ?? true;
            table.ShowTotals = data.Value<bool?>("showTotals") ?? false;
            table.ShowAutoFilter = data.Value<bool?>("showAutoFilterDropDown") ?? true;
            table.ShowFirstColumn = data.Value<bool?>("showFirstColumn") ?? false;
            table.ShowLastColumn = data.Value<bool?>("showLastColumn") ?? false;
            table.ShowRowStripes = data.Value<bool?>("showRowStripes") ?? true;
            table.ShowColumnStripes = data.Value<bool?>("showColumnStripes") ?? false;
            table.BindingPath = data.Value<string>("bindingPath");
            string name = data.Value<string>("name");
            if (!string.IsNullOrEmpty(name))
            {
                string newName = name;
                INameCollection names = sheet.Book.CellMap?.AllNames;
                for (int i = 1; names != null && names.Contains(newName); i++)
                {
                    newName = name + "_" + i;
                }
                table.Name = newName;
                if (newName != name)
                {
                    tableNames[name] = newName;
                }
            }
            // One column a column of the range first (named Column1, Column2, ...), then the names read.
            table.FinishInitTableColumns();
            if (data["columns"] is Newtonsoft.Json.Linq.JArray columns)
            {
                for (int i = 0; i < columns.Count && i < table.Columns.Count; i++)
                {
                    table.Columns[i].Name = columns[i].Value<string>("name");
                    // The totals cells were read with the sheet's data: only the function is kept.
                    table.Columns[i].TotalsFunctionValue = (ct.TotalsRowFunction)(columns[i].Value<int?>("totals") ?? 0);
                }
            }
        }

        /// <summary>
        /// The tables renamed while the sheet was read (old name to new): every formula of the sheet
        /// that names one of them (Old[...], a structured reference) is set again with the new name.
        /// </summary>
        public static void ResolveTableRenames(Worksheet2 sheet, Dictionary<string, string> tableNames)
        {
            if (tableNames == null || tableNames.Count == 0)
            {
                return;
            }
            List<KeyValuePair<CellRange5, string>> changed = new List<KeyValuePair<CellRange5, string>>();
            foreach (RowSpan<int> rowSpan in sheet.ChartObjects.FindCells(true, false))
            {
                foreach (RangeEntry<int> columnSpan in rowSpan.Columns)
                {
                    if (columnSpan.ivb < 0)
                    {
                        continue;
                    }
                    for (int row = rowSpan.Start; row < rowSpan.End; row++)
                    {
                        for (int column = columnSpan.Start; column < columnSpan.End; column++)
                        {
                            string formula = ((IFormulaService)sheet.Formulas).ToText(columnSpan.ivb, row, column, false, OutputFormat.Json, false, false);
                            string renamed = RenameTables(formula, tableNames);
                            if (renamed != formula)
                            {
                                changed.Add(new KeyValuePair<CellRange5, string>(new CellRange5(row, column, 1, 1), renamed));
                            }
                        }
                    }
                }
            }
            foreach (KeyValuePair<CellRange5, string> cell in changed)
            {
                sheet.SetRangesStyleText(new List<CellRange5>() { cell.Key }, cell.Value, false, true, null);
            }
        }

        /// <summary>A formula with each renamed table's name before a '[' (not part of a longer name) replaced by its new name.</summary>
        private static string RenameTables(string formula, Dictionary<string, string> tableNames)
        {
            if (string.IsNullOrEmpty(formula))
            {
                return formula;
            }
            string result = formula;
            foreach (KeyValuePair<string, string> rename in tableNames)
            {
                string pattern = "(?<![\\w.])" + Regex.Escape(rename.Key) + "(?=\\[)";
                result = Regex.Replace(result, pattern, rename.Value.Replace("$", "$$"), RegexOptions.IgnoreCase);
            }
            return result;
        }
    }
}
