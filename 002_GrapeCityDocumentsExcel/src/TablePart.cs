/*
 * Writes one table as a JSON object. The constructor registers an AutoFilterPart child only when
 * the table's auto filter is in auto filter mode. WriteAttributes writes the table's own
 * properties and leaves out those that hold their default (one header row, no totals rows, false
 * flags, null texts, unset formats). WriteContent writes one child array: the registered children,
 * then the sort state, the columns and the style options. The helpers Flag, Text and Dxf apply
 * those omissions, and Dxf renumbers format indices through the parent's Maps.RowMap when it has
 * them.
 */
using System.Globalization;
using GrapeCity.Documents.Excel.Core.Table;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A table's part of the JSON package ("tables/tableN.json"): the table element with what the
    /// table part reader (Reader/TableReader) reads back: its id, names, range, header and totals
    /// rows, differential formats (numbered as the save's style part numbers them, Maps.RowMap)
    /// and cell style names, flags and the lossless block; its auto filter (AutoFilterPart, the header row
    /// taken out of the ref), sort state, columns (ids, names, totals function and label,
    /// formats, calculated and totals formulas, the data field) and style options.
    /// </summary>
    internal class TablePart : ExportPart
    {
        /// <summary>
        /// The table both write methods read from; the part never changes it.
        /// </summary>
        private readonly TableDefinition table;

        public TablePart(TableDefinition table, WorkbookExportContext context)
            : base("table", context)
        {
            this.table = table;
            // The child is added here, so WriteContent writes the auto filter before anything else
            // in the child array; a table whose filter is not in auto filter mode gets no filter
            // object.
            if (table.AutoFilter != null && table.AutoFilter.AutoFilterMode)
            {
                Serializers.Add(new AutoFilterPart(table.AutoFilter.AutoFilter, true));
            }
        }

        public override void WriteAttributes(JsonWriterBase writer)
        {
            writer.WriteIntProperty("id", table.ID);
            writer.WriteStringProperty("name", table.Name);
            // displayName takes the same Name as name, so the two are always equal in the output.
            writer.WriteStringProperty("displayName", table.Name);
            // A comment is written only when it is not empty.
            if (!string.IsNullOrEmpty(table.CommentArea))
            {
                writer.WriteStringProperty("comment", table.CommentArea);
            }
            writer.WriteStringProperty("ref", table.ActualRange.ToString());
            // The table type and its connection id are written together, and only when the type
            // differs from the enum's default value.
            if (table.TableType != default(TableSourceType))
            {
                writer.WriteStringProperty("tableType", table.TableType.ToString());
                writer.WriteIntProperty("connectionId", table.ConnectionID);
            }
            // One header row is the implied default and is left out; a table with 0 header rows
            // writes 0.
            if (table.HeaderRowCount != 1)
            {
                writer.WriteIntProperty("headerRowCount", table.HeaderRowCount);
            }
            if (table.TotalsRowCount > 0)
            {
                writer.WriteIntProperty("totalsRowCount", table.TotalsRowCount);
            }
            // Only a hidden totals row is written, as "0"; a shown one writes nothing.
            if (!table.TotalsRowShown)
            {
                writer.WriteStringProperty("totalsRowShown", "0");
            }
            Flag(writer, "insertRow", table.IsInsertRow);
            Flag(writer, "insertRowShift", table.IsInsertRowShift);
            Flag(writer, "published", table.IsPublished);
            // Each differential format is skipped when its index is negative; otherwise Dxf
            // renumbers it.
            Dxf(writer, "headerRowDxfId", table.HeaderRowDxfId);
            Dxf(writer, "dataDxfId", table.DataDxfId);
            Dxf(writer, "totalsRowDxfId", table.TotalsRowDxfId);
            Text(writer, "headerRowCellStyle", table.HeaderRowCellStyle);
            Text(writer, "dataCellStyle", table.DataCellStyle);
            Text(writer, "totalsRowCellStyle", table.TotalsRowCellStyle);
            // The lossless block appears only when one of these eight values is true or non-null.
            // Inside it the four booleans are always written, even when false, while null strings
            // are skipped. For example, with only CanAutoExpand set, the block holds four booleans
            // with only allowAutoExpand true, and no binding paths.
            if (table.IsExpandBoundRows || table.CanAutoExpand || table.BindingPath != null || table.AutoColumnGeneration
                || table.UseFooterDropDownList || table.IsShowResizeHandle || table.DataManagerTableBinding != null || table.DataManagerViewBinding != null)
            {
                writer.WritePropertyName2(XmlNames.LosslessFormat);
                writer.BeginObject();
                writer.WriteBoolProperty("expandBoundRows", table.IsExpandBoundRows);
                writer.WriteBoolProperty("allowAutoExpand", table.CanAutoExpand);
                Text(writer, "bindingPath", table.BindingPath);
                writer.WriteBoolProperty("autoGenerateColumns", table.AutoColumnGeneration);
                writer.WriteBoolProperty("useFooterDropDownList", table.UseFooterDropDownList);
                writer.WriteBoolProperty("showResizeHandle", table.IsShowResizeHandle);
                Text(writer, "dataManagerTableBinding", table.DataManagerTableBinding);
                Text(writer, "dataManagerViewBinding", table.DataManagerViewBinding);
                writer.EndObject();
            }
        }

        /// <summary>The auto filter (the serializers), then the sort state, the columns and the style options.</summary>
        public override void WriteContent(JsonWriterBase writer)
        {
            // The child array opens here and closes at the end of the method, so every object
            // below lands inside it in the order written.
            writer.WritePropertyName2(XmlNames.ColorPrefix);
            writer.BeginArray();
            foreach (ExportPart child in Serializers)
            {
                child.Write(writer);
            }
            // A sort state with no conditions is left out entirely.
            if (table.SortState != null && table.SortState.SortConditions.Count > 0)
            {
                WriteSortState(writer, table.SortState);
            }
            writer.BeginObject();
            writer.WriteStringProperty(XmlNames.NodePrefix, "tableColumns");
            // count equals the number of tableColumn objects written just after it.
            writer.WriteIntProperty("count", table.TableColumns.Count);
            writer.WritePropertyName2(XmlNames.ColorPrefix);
            writer.BeginArray();
            foreach (Core.Table.TableColumn column in table.TableColumns)
            {
                WriteColumn(writer, column);
            }
            writer.EndArray();
            writer.EndObject();
            TableStyleOptions style = table.TableStyleInfo;
            // With no style options the tableStyleInfo object is left out. An empty style name is
            // written as "none", and the four show flags are always written as "1" or "0".
            if (style != null)
            {
                writer.BeginObject();
                writer.WriteStringProperty(XmlNames.NodePrefix, "tableStyleInfo");
                writer.WriteStringProperty("name", string.IsNullOrEmpty(style.StyleName) ? "none" : style.StyleName);
                writer.WriteStringProperty("showFirstColumn", style.ShowFirstColumn ? "1" : "0");
                writer.WriteStringProperty("showLastColumn", style.ShowLastColumn ? "1" : "0");
                writer.WriteStringProperty("showRowStripes", style.ShowRowStripes ? "1" : "0");
                writer.WriteStringProperty("showColumnStripes", style.ShowColumnStripes ? "1" : "0");
                writer.EndObject();
            }
            writer.EndArray();
        }

        private void WriteColumn(JsonWriterBase writer, Core.Table.TableColumn column)
        {
            writer.BeginObject();
            writer.WriteStringProperty(XmlNames.NodePrefix, "tableColumn");
            // The column id comes from column.Options.
            writer.WriteIntProperty("id", column.Options);
            // uniqueName is written only when Caption is not empty, while name is written every
            // time, even when it is null.
            if (!string.IsNullOrEmpty(column.Caption))
            {
                writer.WriteStringProperty("uniqueName", column.Caption);
            }
            writer.WriteStringProperty("name", column.Name);
            // A totals function of none is left out; any other value is written by its enum name.
            if (column.TotalsFunctionValue != TotalsRowFunction.none)
            {
                writer.WriteStringProperty("totalsRowFunction", column.TotalsFunctionValue.ToString());
            }
            Text(writer, "totalsRowLabel", column.totalLabel);
            // The column's three formats come from SourceIndex, UniqueId and TargetIndex, each
            // skipped or renumbered by Dxf.
            Dxf(writer, "headerRowDxfId", column.SourceIndex);
            Dxf(writer, "dataDxfId", column.UniqueId);
            Dxf(writer, "totalsRowDxfId", column.TargetIndex);
            Text(writer, "headerRowCellStyle", column.XmlDataName);
            Text(writer, "dataCellStyle", column.DataStyleName);
            Text(writer, "totalsRowCellStyle", column.TotalStyleName);
            // The data field goes into its own lossless block, only when ColumnFormula is not
            // empty.
            if (!string.IsNullOrEmpty(column.ColumnFormula))
            {
                writer.WritePropertyName2(XmlNames.LosslessFormat);
                writer.BeginObject();
                writer.WriteStringProperty("dataField", column.ColumnFormula);
                writer.EndObject();
            }
            string data = column.DataFormulaText;
            string totals = column.TotalFormulaText;
            // The formula array is written only when at least one formula exists. The calculated
            // formula comes before the totals formula, and each text is wrapped as a one-element
            // string array.
            if (!string.IsNullOrEmpty(data) || !string.IsNullOrEmpty(totals))
            {
                writer.WritePropertyName2(XmlNames.ColorPrefix);
                writer.BeginArray();
                if (!string.IsNullOrEmpty(data))
                {
                    writer.BeginObject();
                    writer.WriteStringProperty(XmlNames.NodePrefix, "calculatedColumnFormula");
                    // The array flag is written only for an array formula.
                    if (column.IsArrayFormula)
                    {
                        writer.WriteStringProperty("array", "1");
                    }
                    writer.WritePropertyName2(XmlNames.ColorPrefix);
                    writer.WriteStringArray(new[] { data });
                    writer.EndObject();
                }
                if (!string.IsNullOrEmpty(totals))
                {
                    writer.BeginObject();
                    writer.WriteStringProperty(XmlNames.NodePrefix, "totalsRowFormula");
                    writer.WritePropertyName2(XmlNames.ColorPrefix);
                    writer.WriteStringArray(new[] { totals });
                    writer.EndObject();
                }
                writer.EndArray();
            }
            writer.EndObject();
        }

        /// <summary>The sort state; a condition's ref leaves out the header row, as the reader puts it back.</summary>
        private void WriteSortState(JsonWriterBase writer, SortState2 state)
        {
            writer.BeginObject();
            writer.WriteStringProperty(XmlNames.NodePrefix, "sortState");
            // columnSort and caseSensitive are written only when true, and sortMethod only when it
            // differs from the enum's default value.
            if (state.ColumnSort)
            {
                writer.WriteStringProperty("columnSort", "1");
            }
            if (state.IsCheckCase)
            {
                writer.WriteStringProperty("caseSensitive", "1");
            }
            if (state.SortMethod != default(SortMethod))
            {
                writer.WriteStringProperty("sortMethod", state.SortMethod.ToString());
            }
            // The state's own ref is written as it is; only the conditions' refs are shifted.
            writer.WriteStringProperty("ref", state.SortRange.ToString());
            writer.WritePropertyName2(XmlNames.ColorPrefix);
            writer.BeginArray();
            foreach (SortFieldData field in state.SortConditions)
            {
                writer.BeginObject();
                writer.WriteStringProperty(XmlNames.NodePrefix, "sortCondition");
                if (field.IsDescending)
                {
                    writer.WriteStringProperty("descending", "1");
                }
                // Only these three sort types write sortBy; any other type leaves it out.
                switch (field.Type)
                {
                    case SortOnType.CellColor:
                        writer.WriteStringProperty("sortBy", "cellColor");
                        break;
                    case SortOnType.FontColor:
                        writer.WriteStringProperty("sortBy", "fontColor");
                        break;
                    case SortOnType.CellIcon:
                        writer.WriteStringProperty("sortBy", "icon");
                        break;
                }
                CellRange5 range = field.RangeAddress;
                // The ref moves one row down and loses one row. For example, a range at row 0 with
                // 5 rows is written at row 1 with 4 rows.
                writer.WriteStringProperty("ref", new CellRange5(range.Row + 1, range.Column, range.RowCount - 1, range.ColumnCount).ToString());
                // A null or empty custom list is left out; otherwise its entries are joined with
                // commas.
                if (field.CustomList != null && field.CustomList.Length > 0)
                {
                    writer.WriteStringProperty("customList", string.Join(",", field.CustomList));
                }
                Dxf(writer, "dxfId", field.DxfId);
                // iconSet and iconId are written only for an icon sort.
                if (field.Type == SortOnType.CellIcon)
                {
                    writer.WriteStringProperty("iconSet", field.IconSet.ToName());
                    writer.WriteIntProperty("iconId", field.IconId);
                }
                writer.EndObject();
            }
            writer.EndArray();
            writer.EndObject();
        }

        private static void Flag(JsonWriterBase writer, string name, bool value)
        {
            // False writes nothing, so the absence of the property stands for false.
            if (value)
            {
                writer.WriteStringProperty(name, "1");
            }
        }

        private static void Text(JsonWriterBase writer, string name, string value)
        {
            // Only null is skipped; an empty string is still written.
            if (value != null)
            {
                writer.WriteStringProperty(name, value);
            }
        }

        /// <summary>A differential format as the save's style part numbers it (none when the index is unset).</summary>
        private void Dxf(JsonWriterBase writer, string name, int bookIndex)
        {
            // A negative index means the format is unset, and nothing is written.
            if (bookIndex < 0)
            {
                return;
            }
            int index;
            // Without a parent, without maps, or without an entry, the workbook's own index is
            // written unchanged. For example, with RowMap {3→0}, index 3 is written as 0 and index
            // 5 is written as 5.
            if (Parent == null || Parent.Maps == null || !Parent.Maps.RowMap.TryGetValue(bookIndex, out index))
            {
                index = bookIndex;
            }
            writer.WriteIntProperty(name, index);
        }
    }
}
