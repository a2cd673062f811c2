/*
 * Reads a token stream describing sheet parts into the workbook model: pivot fields and their
 * items, named and default styles, data validations, row and column settings, cell-data sections,
 * and an auto filter with its conditions. The list and object readers record the reader's depth at
 * the opening token. Each then loops until the matching EndArray or EndObject at that same depth,
 * skipping tokens it does not handle, so the caller resumes after the section. A named style whose
 * name clashes with a different existing style is renamed with the sheet name appended, and its
 * references in the selector lists and the cache map move with it. ReadData stores the style map
 * in nodeDataMap, which ResolveStyleName reads, so ReadData must run first. Auto-filter reading
 * gathers properties into locals, builds the sort state, then hands grouped condition dictionaries
 * to ApplyFilterConditions, which sends each one by its conType to the filter builders.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GrapeCity.Documents.Excel.AutoIo.Styles;
using Microsoft.Extensions.Logging;

namespace GrapeCity.Documents.Excel
{
    internal partial class SheetSerializer
    {
        /// <summary>
        /// Advances one token, from a property name onto its value, and converts that value with
        /// Convert.ToBoolean, so the caller must be standing on the property name.
        /// </summary>
        private static bool ReadNextBoolean(JsonTokenReader reader)
        {
            reader.Read();
            return Convert.ToBoolean(reader.Value);
        }

        /// <summary>
        /// Same step as ReadNextBoolean but converts with Convert.ToInt32; a value outside the
        /// Int32 range throws OverflowException from Convert.
        /// </summary>
        private static int ReadNextInt32(JsonTokenReader reader)
        {
            reader.Read();
            return Convert.ToInt32(reader.Value);
        }

        /// <summary>
        /// Entered on the fields StartArray; builds one PivotField per object and appends them to
        /// pivot.fields in order. index counts only objects, so a non-object entry takes no slot:
        /// [{...}, null, {...}] gives fields 0 and 1.
        /// </summary>
        private void ReadPivotFields(JsonTokenReader reader, PivotTableModel pivot)
        {
            int depth = reader.Depth;
            int index = 0;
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

                int fieldDepth = reader.Depth;
                PivotField field = new PivotField(pivot, index);
                // isLoaded is true only while this loop assigns properties, and it is cleared
                // before the field joins pivot.fields.
                field.isLoaded = true;
                // Set before the properties are read, so a field with no "showAll" key stays
                // visible; a later "showAll" value overwrites it.
                field.IsVisibleInLayout = true;
                while (reader.Read())
                {
                    if (reader.TokenType == JsonTokenType2.EndObject && fieldDepth == reader.Depth)
                    {
                        break;
                    }
                    if (reader.TokenType != JsonTokenType2.PropertyName)
                    {
                        continue;
                    }

                    // Each listed key sets one PivotField member; other keys are not matched, and
                    // their scalar value tokens are passed over by the PropertyName check above.
                    switch (reader.Value as string)
                    {
                        case "allDrilled": field.IsLayoutLocked = ReadNextBoolean(reader); break;
                        case "autoShow": field.IsFilterLocked = ReadNextBoolean(reader); break;
                        case "avgSubtotal": field.HasAverageSubtotal = ReadNextBoolean(reader); break;
                        case "axis":
                            // Enum.Parse matches the name case-insensitively and throws
                            // ArgumentException for a name the enum lacks; the exception
                            // propagates out of ReadPivotFields.
                            field.Axis = (PivotFieldPlacement)Enum.Parse(typeof(PivotFieldPlacement), reader.ReadAsString(), true);
                            break;
                        case "compact": field.IsCompact = ReadNextBoolean(reader); break;
                        case "countASubtotal": field.HasCountSubtotal = ReadNextBoolean(reader); break;
                        case "countSubtotal": field.HasCountNumsSubtotal = ReadNextBoolean(reader); break;
                        case "dataField": field.IsDataField = ReadNextBoolean(reader); break;
                        case "dataSourceSort": field.ShowDetail = ReadNextBoolean(reader); break;
                        case "defaultAttributeDrillState": field.ShowSubtotalsAtTop = ReadNextBoolean(reader); break;
                        case "defaultSubtotal": field.IsAutomaticSubtotal = ReadNextBoolean(reader); break;
                        case "dragOff": field.AllowHiddenAxis = ReadNextBoolean(reader); break;
                        case "dragToCol": field.AllowColumnAxis = ReadNextBoolean(reader); break;
                        case "dragToData": field.AllowValuesAxis = ReadNextBoolean(reader); break;
                        case "dragToPage": field.AllowPageAxis = ReadNextBoolean(reader); break;
                        case "dragToRow": field.AllowRowAxis = ReadNextBoolean(reader); break;
                        case "hiddenLevel": field.IsCalculated = ReadNextBoolean(reader); break;
                        case "hideNewItems": field.IsMissingItemsHidden = ReadNextBoolean(reader); break;
                        case "includeNewItemsInFilter": field.IsRepeatLabels = ReadNextBoolean(reader); break;
                        case "insertBlankRow": field.ShowEmptyItems = ReadNextBoolean(reader); break;
                        case "insertPageBreak": field.IsOutline = ReadNextBoolean(reader); break;
                        case "itemPageCount": field.TopNCount = ReadNextInt32(reader); break;
                        case "maxSubtotal": field.HasMaxSubtotal = ReadNextBoolean(reader); break;
                        case "measureFilter": field.IsSorted = ReadNextBoolean(reader); break;
                        case "minSubtotal": field.HasMinSubtotal = ReadNextBoolean(reader); break;
                        case "multipleItemSelectionAllowed": field.NeedsRebuild = ReadNextBoolean(reader); break;
                        case "name": field.DisplayName = reader.ReadAsString(); break;
                        case "nonAutoSortDefault": field.IsSortedByValue = ReadNextBoolean(reader); break;
                        // The format string is registered through the sheet layout, and the
                        // returned index, not the string, is stored on the field.
                        case "numberFormat": field.NumberFormatId = this.GetNumberFormatIndex(pivot, reader.ReadAsString()); break;
                        case "outline": field.UseTabularLayout = ReadNextBoolean(reader); break;
                        case "productSubtotal": field.HasProductSubtotal = ReadNextBoolean(reader); break;
                        case "rankBy": field.ValueSortIndex = ReadNextInt32(reader); break;
                        case "serverField": field.IsTopTen = ReadNextBoolean(reader); break;
                        case "showAll": field.IsVisibleInLayout = ReadNextBoolean(reader); break;
                        case "showDropDowns": field.IsPaginated = ReadNextBoolean(reader); break;
                        case "showPropAsCaption": field.IsFiltered = ReadNextBoolean(reader); break;
                        case "showPropCell": field.IsDateGrouped = ReadNextBoolean(reader); break;
                        case "showPropTip": field.HasCustomFormat = ReadNextBoolean(reader); break;
                        case "sortType":
                            field.LayoutMode = (PivotSortMode)Enum.Parse(typeof(PivotSortMode), reader.ReadAsString(), true);
                            break;
                        case "stdDevPSubtotal": field.HasStdDevPSubtotal = ReadNextBoolean(reader); break;
                        case "stdDevSubtotal": field.HasStdDevSubtotal = ReadNextBoolean(reader); break;
                        case "subtotalCaption": field.CustomName = reader.ReadAsString(); break;
                        case "subtotalTop": field.IsIncluded = ReadNextBoolean(reader); break;
                        case "sumSubtotal": field.HasSumSubtotal = ReadNextBoolean(reader); break;
                        case "topAutoShow": field.ShowTotals = ReadNextBoolean(reader); break;
                        case "uniqueMemberProperty": field.Caption = reader.ReadAsString(); break;
                        case "varPSubtotal": field.HasVarPSubtotal = ReadNextBoolean(reader); break;
                        case "varSubtotal": field.HasVarSubtotal = ReadNextBoolean(reader); break;
                        case "items":
                            // Moves onto the items StartArray so that ReadPivotItems records that
                            // array's depth as its stopping point.
                            reader.Read();
                            this.ReadPivotItems(reader, field);
                            break;
                        case "fillDownLabels": field.IsOutlineCollapsed = ReadNextBoolean(reader); break;
                        case "autoSortScope": field.Filter = ReadPivotArea(reader); break;
                    }
                }
                // IsBuilt is set only when at least one item was read; a field whose "items" array
                // is empty or absent keeps its default.
                if (field.Items != null && field.Items.Count > 0)
                {
                    field.IsBuilt = true;
                }
                field.isLoaded = false;
                pivot.fields.Add(field);
                index++;
            }
        }

        /// <summary>
        /// Casts the host's Charts object to IWorksheetOperations and adds the format to its
        /// layout; the int returned is what PivotField.NumberFormatId holds.
        /// </summary>
        private int GetNumberFormatIndex(PivotTableModel pivot, string format)
        {
            return ((IWorksheetOperations)pivot.Host.Charts).Layout.AddNumberFormat(format);
        }

        /// <summary>
        /// Called with the reader on the items StartArray; FilterItems are appended to field.Items,
        /// which must already exist because nothing here creates it.
        /// </summary>
        private void ReadPivotItems(JsonTokenReader reader, PivotField field)
        {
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

                FilterItem item = new FilterItem(field);
                // IsLoading brackets the property assignments for an item, the same way isLoaded
                // does for a field.
                item.IsLoading = true;
                int itemDepth = reader.Depth;
                while (reader.Read())
                {
                    if (reader.TokenType == JsonTokenType2.EndObject && itemDepth == reader.Depth)
                    {
                        // An item is added only when its own closing EndObject is reached, so an
                        // object cut off by the end of the stream is dropped.
                        item.IsLoading = false;
                        field.Items.Add(item);
                        break;
                    }
                    if (reader.TokenType != JsonTokenType2.PropertyName)
                    {
                        continue;
                    }

                    switch (reader.Value as string)
                    {
                        case "indexValue":
                            item.Index = ReadNextInt32(reader);
                            break;
                        case "type":
                            item.ItemType = (PivotSummaryFunction)Enum.Parse(typeof(PivotSummaryFunction), reader.ReadAsString(), true);
                            break;
                        case "hidden":
                            item.Hidden = ReadNextBoolean(reader);
                            break;
                        case "collapse":
                            // "collapse" is stored inverted: collapse true gives ShowDetails
                            // false.
                            item.ShowDetails = !ReadNextBoolean(reader);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads an array of named style objects into styles, keyed by name, and records each
        /// style's number format in numberFormats under the name the style ends up with.
        /// </summary>
        internal void ReadNamedStyles(Worksheet2 sheet, JsonTokenReader reader, Dictionary<string, StyleReference> styles, Dictionary<string, CacheSet> caches, Dictionary<string, CellStyle> numberFormats)
        {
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

                StyleReference style = ReadStyle(reader, null);
                // While HasFilterState is true, the parsed style is discarded and nothing is
                // recorded for it.
                if (HasFilterState())
                {
                    continue;
                }

                style.kind = StyleTargets.NameStyle;
                // The first occurrence of a name is stored as it is.
                if (!styles.ContainsKey(style.name))
                {
                    styles.Add(style.name, style);
                }
                else
                {
                    bool isSame = false;
                    StyleReference existing = styles[style.name];
                    // A repeat counts as identical only when base name, style, data and number
                    // format all match; an identical repeat is not added again, and the first
                    // entry stays.
                    if (existing != null && existing.basedOnName == style.basedOnName && style.style.Equals(existing.style)
                        && object.Equals(style.data, existing.data) && object.Equals(style.numberFormat, existing.numberFormat))
                    {
                        isSame = true;
                    }
                    string oldName = style.name;
                    // A differing style with a taken name is renamed by appending a space and the
                    // sheet name, so "Heading" read on sheet "Data" becomes "Heading Data". If
                    // that name is also taken, the style is not added at all.
                    string newName = style.name + " " + sheet.Name;
                    if (!isSame && !styles.ContainsKey(newName))
                    {
                        // The scan over deferredItemsC stops at the first selector that names
                        // oldName (renamed), names a style not in styles, or names a style based
                        // on oldName (base name rewritten), so at most one entry changes.
                        foreach (StyleRangeSelector selector in deferredItemsC)
                        {
                            if (selector.Description == oldName)
                            {
                                selector.Description = newName;
                                break;
                            }
                            if (!styles.ContainsKey(selector.Description))
                            {
                                break;
                            }
                            if (styles[selector.Description].basedOnName == oldName)
                            {
                                styles[selector.Description].basedOnName = newName;
                                break;
                            }
                        }
                        // In columnStyleRanges, and in deferredItemsB below, only the first
                        // selector naming oldName is renamed.
                        foreach (StyleRangeSelector selector in columnStyleRanges)
                        {
                            if (selector.Description == oldName)
                            {
                                selector.Description = newName;
                                break;
                            }
                        }
                        foreach (StyleRangeSelector selector in deferredItemsB)
                        {
                            if (selector.Description == oldName)
                            {
                                selector.Description = newName;
                                break;
                            }
                        }
                        CacheSet cache;
                        // The cache entry moves to the new key; Dictionary.Add throws
                        // ArgumentException if newName is already a key in caches.
                        if (caches.ContainsKey(oldName) && caches.TryGetValue(oldName, out cache))
                        {
                            caches.Add(newName, cache);
                            caches.Remove(oldName);
                        }
                        style.name = newName;
                        styles.Add(style.name, style);
                    }
                }
                // Runs for every style that was not filtered out, including identical repeats and
                // styles dropped by a second clash; in those cases the entry is written under the
                // unrenamed name and overwrites any earlier one.
                if (style.numberFormat != null)
                {
                    numberFormats[style.name] = style.numberFormat;
                }
            }
        }

        /// <summary>
        /// Each object in the array is parsed by ValidatorReader.ReadRule; null results, and rules
        /// read while HasFilterState is true, are dropped, and the rest are appended in order.
        /// </summary>
        internal void ReadDataValidations(Worksheet2 sheet, JsonTokenReader reader)
        {
            int depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType2.EndArray && depth == reader.Depth)
                {
                    break;
                }
                if (reader.TokenType == JsonTokenType2.StartObject)
                {
                    DataValidationRule rule = ValidatorReader.ReadRule(null, reader);
                    if (rule != null && !HasFilterState())
                    {
                        sheet.DataValidations.Rules.Add(rule);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the active cell only when the sheet is active and its selection holds a 1x1 range
        /// at (row, column); X takes the row and Y the column.
        /// </summary>
        private void UpdateActiveCell(Worksheet2 sheet, bool isActive, int row, int column)
        {
            if (sheet.Selection != null && isActive && sheet.Selection.Ranges.Contains(new CellRange5(row, column, 1, 1)))
            {
                sheet.Selection.ActiveCell.X = row;
                sheet.Selection.ActiveCell.Y = column;
            }
        }

        /// <summary>
        /// A null count means that axis is not frozen. With both null the pane is left untouched;
        /// otherwise the pane is created if needed and set to Frozen.
        /// </summary>
        private void SetFrozenPane(Worksheet2 sheet, int? columnCount, int? rowCount)
        {
            if (!columnCount.HasValue && !rowCount.HasValue)
            {
                return;
            }
            if (sheet.SheetView.Pane == null)
            {
                sheet.SheetView.Pane = new PaneSettings();
            }
            sheet.SheetView.Pane.State = PaneType.Frozen;
            // Columns only: columnCount 2 gives FrozenColumns 2, anchor BottomLeft and
            // FreezeOffset (2, 0).
            if (columnCount.HasValue && !rowCount.HasValue)
            {
                sheet.SheetView.Pane.FrozenColumns = columnCount.Value;
                sheet.SheetView.Pane.Anchor = PaneRegion.BottomLeft;
                sheet.SheetView.Pane.FreezeOffset = new IntPoint { X = columnCount.Value, Y = 0 };
                return;
            }
            // rowCount must have a value here; rows only: rowCount 3 gives FrozenRows 3, anchor
            // TopRight and FreezeOffset (0, 3).
            if (!columnCount.HasValue)
            {
                sheet.SheetView.Pane.FrozenRows = rowCount.Value;
                sheet.SheetView.Pane.Anchor = PaneRegion.TopRight;
                sheet.SheetView.Pane.FreezeOffset = new IntPoint { X = 0, Y = rowCount.Value };
                return;
            }
            // Both axes: columns 2 and rows 3 give anchor BottomRight and FreezeOffset X=2, Y=3.
            sheet.SheetView.Pane.FrozenColumns = columnCount.Value;
            sheet.SheetView.Pane.FrozenRows = rowCount.Value;
            sheet.SheetView.Pane.Anchor = PaneRegion.BottomRight;
            sheet.SheetView.Pane.FreezeOffset = new IntPoint { X = columnCount.Value, Y = rowCount.Value };
        }

        /// <summary>
        /// Reads an array of per-row objects in which the array position is the row index.
        /// </summary>
        private void ReadRows(Worksheet2 sheet, JsonTokenReader reader)
        {
            ISheet rows = sheet.Rows;
            rows.HeightOverrideValue.TrimExcess();
            sheet.DefaultRowHeight4 = -1d;
            int index = -1;
            int depth = reader.Depth;
            while (reader.Read())
            {
                // index advances on every token the outer loop sees, and the inner loop consumes
                // each object up to its EndObject, so that is one step per array element: [null,
                // {"size":20}] sets row 1, not row 0.
                index++;
                if (reader.TokenType == JsonTokenType2.EndArray && depth == reader.Depth)
                {
                    break;
                }
                // Elements at index 1048576 and beyond are not applied; the loop below reads on
                // until an EndArray at or above the array's depth, or until the stream ends, and
                // then returns.
                if (index >= 1048576)
                {
                    while (reader.TokenType != JsonTokenType2.EndArray || depth < reader.Depth)
                    {
                        if (!reader.Read())
                        {
                            return;
                        }
                    }
                    return;
                }
                if (reader.TokenType != JsonTokenType2.StartObject)
                {
                    continue;
                }

                int rowDepth = reader.Depth;
                while (reader.Read())
                {
                    if (reader.TokenType == JsonTokenType2.EndObject && rowDepth == reader.Depth)
                    {
                        break;
                    }
                    if (reader.TokenType != JsonTokenType2.PropertyName)
                    {
                        continue;
                    }

                    switch (reader.Value as string)
                    {
                        case "size":
                            reader.Read();
                            // The size is parsed with the invariant culture and applied to the
                            // single row at index.
                            double size = Convert.ToDouble(reader.Value, FormatContext.Invariant);
                            rows.SetSize(index, 1, size);
                            // A height of 0 hides the row the same way as "visible": false, in
                            // both Visibility and the hidden rows (aw, as Worksheet2.HideRow marks them).
                            if (size == 0d)
                            {
                                rows.SetHidden(index, 1, true, false);
                                rows.aw.p(index, 1);
                            }
                            break;
                        case "visible":
                            if (!ReadNextBoolean(reader))
                            {
                                rows.SetHidden(index, 1, true, false);
                                rows.aw.p(index, 1);
                            }
                            break;
                        case "pageBreak":
                            if (ReadNextBoolean(reader))
                            {
                                // A manual break at this row's index spanning columns 0 to 16383,
                                // the last index below the 16384-column cap that ReadColumns
                                // keeps.
                                sheet.PrintSetup.RowBreaks.Add(new Annotation { Index = index, IsManual = true, Min = 0, Max = 16383 });
                            }
                            break;
                        case "isFilter":
                            // ReadAsBoolean().Value throws InvalidOperationException when the
                            // value is null rather than a boolean.
                            if (reader.ReadAsBoolean().Value)
                            {
                                rows.ay.p(index, 1);
                            }
                            break;
                        case "starSize":
                            // The string is stored as read, without parsing.
                            string starSize = reader.ReadAsString();
                            rows.aq.SetValue(index, 1, starSize);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Walks the array the same way ReadRows does, capped at 16384 columns; besides size,
        /// visibility and page breaks, per-column metadata is gathered into one ExpressionValue per
        /// column.
        /// </summary>
        private void ReadColumns(Worksheet2 sheet, JsonTokenReader reader)
        {
            ISheet columns = sheet.Columns;
            columns.HeightOverrideValue.TrimExcess();
            columns.Sizes.DefaultSize = -1d;
            int index = -1;
            int depth = reader.Depth;
            while (reader.Read())
            {
                index++;
                if (reader.TokenType == JsonTokenType2.EndArray && depth == reader.Depth)
                {
                    break;
                }
                if (index >= 16384)
                {
                    while (reader.TokenType != JsonTokenType2.EndArray || depth < reader.Depth)
                    {
                        if (!reader.Read())
                        {
                            return;
                        }
                    }
                    return;
                }
                if (reader.TokenType != JsonTokenType2.StartObject)
                {
                    continue;
                }

                // info is stored only when at least one of resizable, name, displayName, formatter
                // or cellType sets hasInfo, so a column with only size or visibility stores
                // nothing extra.
                ExpressionValue info = new ExpressionValue();
                bool hasInfo = false;
                int columnDepth = reader.Depth;
                while (reader.Read())
                {
                    if (reader.TokenType == JsonTokenType2.EndObject && reader.Depth == columnDepth)
                    {
                        break;
                    }
                    if (reader.TokenType != JsonTokenType2.PropertyName)
                    {
                        continue;
                    }

                    switch (reader.Value as string)
                    {
                        case "size":
                            reader.Read();
                            double width = Convert.ToDouble(reader.Value, FormatContext.Invariant);
                            columns.SetSize(index, 1, width);
                            break;
                        case "visible":
                            if (!ReadNextBoolean(reader))
                            {
                                columns.SetHidden(index, 1, true, false);
                            }
                            break;
                        case "resizable":
                            // A null "resizable" leaves info untouched and does not set hasInfo.
                            bool? resizable = reader.ReadAsBoolean();
                            if (resizable.HasValue)
                            {
                                info.Resizable = resizable.Value;
                                hasInfo = true;
                            }
                            break;
                        case "name":
                            info.Name = reader.ReadAsString();
                            hasInfo = true;
                            break;
                        case "displayName":
                            info.DisplayName = reader.ReadAsString();
                            hasInfo = true;
                            break;
                        case "formatter":
                            info.Formatter = reader.ReadAsString();
                            hasInfo = true;
                            break;
                        case "cellType":
                            // The cell type value is taken as JSON text by ReadJsonText and parsed
                            // by CellTypeJson into a CellStyle.
                            string cellTypeJson = ReadJsonText(reader);
                            CellStyle cellType = new CellTypeJson().ParseCellType(cellTypeJson);
                            info.CellType = cellType;
                            hasInfo = true;
                            break;
                        case "pageBreak":
                            if (ReadNextBoolean(reader))
                            {
                                // A manual break at this column's index spanning rows 0 to
                                // 1048575, the last index below the row cap that ReadRows keeps.
                                sheet.PrintSetup.ColumnBreaks.Add(new Annotation { Index = index, IsManual = true, Min = 0, Max = 1048575 });
                            }
                            break;
                    }
                }
                if (hasInfo)
                {
                    // Stored at row 0 under this column's index.
                    sheet.CellFormats.g.Add(0, index, info);
                }
            }
        }

        /// <summary>
        /// Sends the sub-sections of a sheet's data object to their readers. For three of them,
        /// reader.Read first moves onto the value's opening token, while "dataTable" hands over the
        /// reader still on the property name.
        /// </summary>
        private void ReadData(Worksheet2 sheet, JsonTokenReader reader, Dictionary<string, StyleReference> styles, Dictionary<string, CacheSet> caches, RangeMap<string> dataTable, IList<JsonError> errors, List<PendingAttachment> attachments, bool flag)
        {
            int depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType2.EndObject && depth == reader.Depth)
                {
                    break;
                }
                if (reader.TokenType != JsonTokenType2.PropertyName)
                {
                    continue;
                }

                switch (reader.Value as string)
                {
                    case "defaultDataNode":
                        reader.Read();
                        this.ReadDefaultData(sheet, reader, styles);
                        break;
                    case "columnDataArray":
                        reader.Read();
                        this.ReadColumnStyles(sheet, reader, styles, caches);
                        break;
                    case "rowDataArray":
                        reader.Read();
                        this.ReadRowStyles(sheet, reader, styles, caches);
                        break;
                    case "dataTable":
                        this.ReadRowData(sheet, reader, styles, caches, dataTable, errors, attachments, flag);
                        break;
                }
            }
            // The cell store works out its spills again from the formula results just read
            // (Worksheet4.Refresh, over its SpillStore).
            sheet.ChartObjects.Refresh();
            // ResolveStyleName looks names up in nodeDataMap, so it depends on this assignment
            // having been made.
            nodeDataMap = styles;
        }

        /// <summary>
        /// Picks the style name to use for a pair: empty when either name is null or neither is in
        /// nodeDataMap, second when only second is known, and first otherwise. When both are known,
        /// second's style is merged into first's stored style, so the stored entry itself changes:
        /// ("A","B") with both present gives A the merge and returns "A", while ("X","B") with X
        /// missing returns "B".
        /// </summary>
        private string ResolveStyleName(string first, string second)
        {
            if (first == null || second == null)
            {
                return string.Empty;
            }
            StyleReference firstStyle = null;
            nodeDataMap.TryGetValue(first, out firstStyle);
            StyleReference secondStyle = null;
            nodeDataMap.TryGetValue(second, out secondStyle);
            if (firstStyle == null)
            {
                if (secondStyle == null)
                {
                    return string.Empty;
                }
                return second;
            }
            if (secondStyle != null)
            {
                firstStyle.style.Add(secondStyle.style, false);
            }
            return first;
        }

        /// <summary>
        /// Reads the sheet's default-data object: an object-valued "style", a "tag" and an
        /// "altText".
        /// </summary>
        private void ReadDefaultData(Worksheet2 sheet, JsonTokenReader reader, Dictionary<string, StyleReference> styles)
        {
            int depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType2.EndObject && depth == reader.Depth)
                {
                    break;
                }
                if (reader.TokenType != JsonTokenType2.PropertyName)
                {
                    continue;
                }

                switch (reader.Value as string)
                {
                    case "style":
                        reader.Read();
                        // A null or string style value is not read here.
                        if (reader.TokenType == JsonTokenType2.Null || reader.TokenType == JsonTokenType2.String)
                        {
                            break;
                        }
                        StyleReference style = ReadStyle(reader, null);
                        if (HasFilterState())
                        {
                            break;
                        }
                        bool hasDefault = false;
                        // Only one default style is registered: if styles already holds any entry
                        // of kind DefaultStyle, this one is not added, though its number format
                        // below still applies to the sheet.
                        foreach (KeyValuePair<string, StyleReference> pair in styles)
                        {
                            if (pair.Value.kind == StyleTargets.DefaultStyle)
                            {
                                hasDefault = true;
                                break;
                            }
                        }
                        if (!hasDefault)
                        {
                            style.kind = StyleTargets.DefaultStyle;
                            // Dictionary.Add throws ArgumentException if another style already
                            // uses this name.
                            styles.Add(style.name, style);
                            if (style.data != null)
                            {
                                sheet.CellStyles.d = style.data;
                            }
                        }
                        if (style.numberFormat != null)
                        {
                            sheet.CellType = style.numberFormat;
                        }
                        break;
                    case "tag":
                        // An existing tag is kept; the tag is read only when none is set yet.
                        if (sheet.Tag == null)
                        {
                            sheet.Tag = this.ReadTagValue(reader);
                        }
                        break;
                    case "altText":
                        // As with the tag, the alt text is read only while its target is still
                        // null.
                        if (sheet.ColumnOptions.d == null)
                        {
                            sheet.ColumnOptions.d = this.ReadAltText(reader);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the sheet's auto filter in stages: properties go into locals, then the range is
        /// set and bounded, then the sort state, button visibility, flags and conditions are filled
        /// in. If HasFilterState is true, nothing past the range step runs.
        /// </summary>
        private void ReadAutoFilter(Worksheet2 sheet, JsonTokenReader reader)
        {
            bool descending = false;
            int sortColumn = -1;
            List<int> filteredColumns = new List<int>();
            List<RowBatch> filterItemMaps = new List<RowBatch>();
            Dictionary<string, object> buttonVisibility = new Dictionary<string, object>();
            AutoFilterColumn.FilterFlags flags = new AutoFilterColumn.FilterFlags();
            AutoFilterColumn autoFilter = sheet.Hyperlinks.AutoFilter;
            CellRange5? range = null;
            ReadAutoFilterProperties(reader, ref descending, ref sortColumn, filteredColumns, filterItemMaps, buttonVisibility, flags, ref range);
            this.SetAutoFilterRange(autoFilter, range);
            if (HasFilterState())
            {
                return;
            }
            if (autoFilter.Definition == null)
            {
                autoFilter.Definition = new SortState2();
            }
            sheet.AutoFilterMode = true;
            CellRange5 filterRange = autoFilter.Range;
            // The stored range includes the header row, so the sort-state range starts one row
            // lower and has one row fewer: Range at row 4 with 10 rows gives Definition.Range at
            // row 5 with 9 rows. A single-row range still gives one data row.
            int dataRowCount = filterRange.RowCount - 1;
            if (dataRowCount < 1)
            {
                dataRowCount = 1;
            }
            autoFilter.Definition.Range = new CellRange5(filterRange.Row + 1, filterRange.Column, dataRowCount, filterRange.ColumnCount);
            if (sortColumn >= 0)
            {
                // The sort field spans the whole range height, header included, in the single
                // column sortColumn; sortColumn stays -1 without sortInfo, and then no field is
                // added.
                autoFilter.Definition.SortFields.Add(new SortFieldData { Descending = descending, Range = new CellRange5(filterRange.Row, sortColumn, filterRange.RowCount, 1) });
            }
            foreach (FilterColumn column in autoFilter.Items)
            {
                // Visibility keys are absolute sheet column numbers written as invariant strings,
                // so a range starting at column 2 with ColumnIndex 1 looks up "3". ShowButton is
                // set to the negation of the stored value.
                int columnIndex = filterRange.Column + column.ColumnIndex;
                object visible = null;
                if (buttonVisibility.TryGetValue(columnIndex.ToString(FormatContext.Invariant), out visible))
                {
                    bool isVisible = Convert.ToBoolean(visible);
                    column.ShowButton = !isVisible;
                }
            }
            autoFilter.Flags = flags;
            ApplyFilterConditions(sheet, autoFilter, filterItemMaps);
        }

        /// <summary>
        /// Reads the auto filter object's properties into the caller's locals and lists; which keys
        /// fill which argument is fixed by the switch below.
        /// </summary>
        private static void ReadAutoFilterProperties(JsonTokenReader reader, ref bool descending, ref int sortColumn, List<int> filteredColumns, List<RowBatch> filterItemMaps, Dictionary<string, object> buttonVisibility, AutoFilterColumn.FilterFlags flags, ref CellRange5? range)
        {
            int depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType2.EndObject && depth == reader.Depth)
                {
                    break;
                }
                if (reader.TokenType != JsonTokenType2.PropertyName)
                {
                    continue;
                }

                switch (reader.Value as string)
                {
                    case "range":
                        reader.Read();
                        range = StyleConverter3.ReadRange(reader);
                        break;
                    case "filterItemMap":
                        reader.Read();
                        ReadConditionGroups(reader, filterItemMaps);
                        break;
                    case "filteredColumns":
                        reader.Read();
                        ReadIntegerList(reader, filteredColumns);
                        break;
                    case "sortInfo":
                        reader.Read();
                        ReadSortOrder(reader, ref descending, ref sortColumn);
                        break;
                    case "showFilterButton":
                        // The showFilterButton value is stepped over and not stored.
                        reader.Read();
                        break;
                    case "filterButtonVisibleInfo":
                        reader.Read();
                        StyleConverter3.ReadPropertiesInto(buttonVisibility, reader);
                        break;
                    case "dialogVisibleInfo":
                        reader.Read();
                        // A non-object dialogVisibleInfo value is stepped over. For an object, the
                        // inner loop stops at the first EndObject, and each listed key sets one
                        // FilterFlags member through ReadAsBoolean().Value, which throws on null.
                        if (reader.TokenType != JsonTokenType2.StartObject)
                        {
                            break;
                        }
                        while (reader.Read())
                        {
                            if (reader.TokenType == JsonTokenType2.EndObject)
                            {
                                break;
                            }
                            if (reader.TokenType != JsonTokenType2.PropertyName)
                            {
                                continue;
                            }
                            string name = reader.Value as string;
                            if (name == "sortByValue")
                            {
                                flags.Filterable = reader.ReadAsBoolean().Value;
                            }
                            else if (name == "sortByColor")
                            {
                                flags.Visible = reader.ReadAsBoolean().Value;
                            }
                            else if (name == "filterByColor")
                            {
                                flags.ShowButton = reader.ReadAsBoolean().Value;
                            }
                            else if (name == "filterByValue")
                            {
                                flags.Sortable = reader.ReadAsBoolean().Value;
                            }
                            else if (name == "listFilterArea")
                            {
                                flags.Enabled = reader.ReadAsBoolean().Value;
                            }
                        }
                        break;
                    default:
                        // Unhandled property names are only logged at debug level.
                        logger.LogDebug("Unknow node: " + reader.Value?.ToString());
                        break;
                }
            }
        }

        /// <summary>
        /// Widens the range by one row above for the header: row 5 with 9 rows becomes row 4 with
        /// 10 rows. A range starting at row 0 gives row -1, which sets IsDirty before the result is
        /// intersected with the 1048576 by 16384 sheet range. Nothing is set when range is null or
        /// HasFilterState is true.
        /// </summary>
        private void SetAutoFilterRange(AutoFilterColumn autoFilter, CellRange5? range)
        {
            if (range.HasValue && !HasFilterState())
            {
                CellRange5 filterRange = range.Value;
                filterRange = new CellRange5(filterRange.Row - 1, filterRange.Column, filterRange.RowCount + 1, filterRange.ColumnCount);
                if (filterRange.Row == -1)
                {
                    autoFilter.IsDirty = true;
                }
                filterRange.Intersect(new CellRange5(0, 0, 1048576, 16384));
                autoFilter.Range = filterRange;
            }
        }

        /// <summary>
        /// Each RowBatch holds the conditions for one filter column; that column is the first of
        /// autoFilter.Items that the matcher's IsInRange accepts, and batches matching no column
        /// are skipped.
        /// </summary>
        public static void ApplyFilterConditions(Worksheet3 sheet, AutoFilterColumn autoFilter, List<RowBatch> filterItemMaps)
        {
            FilterColumnSource context = new FilterColumnSource();
            context.Source = autoFilter;
            foreach (RowBatch itemMap in filterItemMaps)
            {
                ShapeRangeMatcher matcher = new ShapeRangeMatcher();
                matcher.Context = context;
                matcher.Anchor = itemMap;
                FilterColumn column = matcher.Context.Source.Items.FirstOrDefault(matcher.IsInRange);
                if (column == null)
                {
                    continue;
                }
                // When ValidateConditions accepts the batch, ApplyFilterOptions handles all of its
                // rows and the per-condition dispatch below is not run.
                if (ValidateConditions(matcher.Anchor.Rows))
                {
                    ApplyFilterOptions(column, matcher.Anchor.Rows);
                    continue;
                }
                foreach (Dictionary<string, object> condition in matcher.Anchor.Rows)
                {
                    object conType;
                    if (!condition.TryGetValue("conType", out conType))
                    {
                        continue;
                    }
                    // Conditions without conType, or with a value not listed, are ignored. Compare
                    // and OR conditions add to the column's CustomFilter, while the color, top-10
                    // and dynamic builders replace the column's filter.
                    switch (Convert.ToInt32(conType))
                    {
                        case 0:
                            ApplyCompareFilter(column, condition);
                            break;
                        case 1:
                        case 2:
                        case 5:
                        case 11:
                            AddOrCondition(column, condition);
                            break;
                        case 3:
                            ApplyColorFilter(sheet, column, condition);
                            break;
                        case 8:
                            ApplyTop10Filter(column, condition);
                            break;
                        case 6:
                        case 10:
                            ApplyDynamicFilter(column, condition);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads "compareType", "item1" and "item2" through the indexer, so a missing key throws
        /// KeyNotFoundException. compareType 1 makes a new filter And and any other value Or; an
        /// existing filter keeps its operator, and both items are added to it.
        /// </summary>
        internal static void ApplyCompareFilter(FilterColumn column, Dictionary<string, object> condition)
        {
            int compareType = Convert.ToInt32(condition["compareType"]);
            if (column.Filter == null)
            {
                column.Filter = new CustomFilter(compareType == 1 ? AutoFilterOperator.And : AutoFilterOperator.Or);
            }
            CustomFilter filter = column.Filter as CustomFilter;
            AddCondition(filter, condition["item1"] as Dictionary<string, object>);
            AddCondition(filter, condition["item2"] as Dictionary<string, object>);
        }

        internal static void ApplyDynamicFilter(FilterColumn column, Dictionary<string, object> condition)
        {
            // Always replaces the column's filter, starting with DynamicFilterType.None.
            column.Filter = new DynamicFilter(DynamicFilterType.None);
            DynamicFilter filter = column.Filter as DynamicFilter;
            int expected = -1;
            int expectTypeId = 0;
            foreach (KeyValuePair<string, object> pair in condition)
            {
                switch (pair.Key)
                {
                    case "type":
                        filter.DynamicType = Convert.ToInt32(pair.Value) == 0 ? DynamicFilterType.AboveAverage : DynamicFilterType.BelowAverage;
                        break;
                    case "expected":
                        expected = Convert.ToInt32(pair.Value);
                        break;
                    case "expectTypeId":
                        expectTypeId = Convert.ToInt32(pair.Value);
                        break;
                }
                // Once "expected" has been seen, the table below runs after every key, using
                // expectTypeId as known so far (default 0), and overrides any "type" value
                // whenever the table has an entry. {"expected":1,"expectTypeId":2} passes through
                // Yesterday and ends as Q2; "type" decides only when "expected" is absent or
                // missing from the table used.
                if (expected == -1)
                {
                    continue;
                }

                if (expectTypeId == 0)
                {
                    switch (expected)
                    {
                        case 0: filter.DynamicType = DynamicFilterType.Today; break;
                        case 1: filter.DynamicType = DynamicFilterType.Yesterday; break;
                        case 2: filter.DynamicType = DynamicFilterType.Tomorrow; break;
                        case 4: filter.DynamicType = DynamicFilterType.ThisMonth; break;
                        case 5: filter.DynamicType = DynamicFilterType.LastMonth; break;
                        case 6: filter.DynamicType = DynamicFilterType.NextMonth; break;
                        case 7: filter.DynamicType = DynamicFilterType.ThisWeek; break;
                        case 8: filter.DynamicType = DynamicFilterType.LastWeek; break;
                        case 9: filter.DynamicType = DynamicFilterType.NextWeek; break;
                        case 10: filter.DynamicType = DynamicFilterType.NextQuarter; break;
                        case 11: filter.DynamicType = DynamicFilterType.ThisQuarter; break;
                        case 12: filter.DynamicType = DynamicFilterType.LastQuarter; break;
                        case 13: filter.DynamicType = DynamicFilterType.NextYear; break;
                        case 14: filter.DynamicType = DynamicFilterType.ThisYear; break;
                        case 15: filter.DynamicType = DynamicFilterType.LastYear; break;
                    }
                }
                else if (expectTypeId == 2)
                {
                    switch (expected)
                    {
                        case 0: filter.DynamicType = DynamicFilterType.Q1; break;
                        case 1: filter.DynamicType = DynamicFilterType.Q2; break;
                        case 2: filter.DynamicType = DynamicFilterType.Q3; break;
                        case 3: filter.DynamicType = DynamicFilterType.Q4; break;
                    }
                }
                else if (expectTypeId == 3)
                {
                    switch (expected)
                    {
                        case 0: filter.DynamicType = DynamicFilterType.M1; break;
                        case 1: filter.DynamicType = DynamicFilterType.M2; break;
                        case 2: filter.DynamicType = DynamicFilterType.M3; break;
                        case 3: filter.DynamicType = DynamicFilterType.M4; break;
                        case 4: filter.DynamicType = DynamicFilterType.M5; break;
                        case 5: filter.DynamicType = DynamicFilterType.M6; break;
                        case 6: filter.DynamicType = DynamicFilterType.M7; break;
                        case 7: filter.DynamicType = DynamicFilterType.M8; break;
                        case 8: filter.DynamicType = DynamicFilterType.M9; break;
                        case 9: filter.DynamicType = DynamicFilterType.M10; break;
                        case 10: filter.DynamicType = DynamicFilterType.M11; break;
                        case 11: filter.DynamicType = DynamicFilterType.M12; break;
                    }
                }
                else if (expectTypeId == 6)
                {
                    filter.DynamicType = DynamicFilterType.YearToDate;
                }
            }
        }

        internal static void ApplyTop10Filter(FilterColumn column, Dictionary<string, object> condition)
        {
            column.Filter = new Top10Filter(-1, false, true);
            Top10Filter filter = (Top10Filter)column.Filter;
            // type 0 means top and any other value bottom; isPercent is false when absent. Amount
            // comes from the invariant string of "expected", so 10 gives 10, while "10.5" makes
            // Convert.ToInt32 throw FormatException.
            filter.IsTop = Convert.ToInt32(condition["type"]) == 0;
            object isPercent;
            if (condition.TryGetValue("isPercent", out isPercent))
            {
                filter.IsPercent = Convert.ToBoolean(isPercent);
            }
            else
            {
                filter.IsPercent = false;
            }
            filter.Amount = Convert.ToInt32(Convert.ToString(condition["expected"], FormatContext.Invariant));
        }

        /// <summary>
        /// A missing or null "expected" gives a ColorFilter with no color and operator None,
        /// returned before Apply. compareType 0 filters by cell fill, with the color as the
        /// foreground of a solid pattern fill that has its Foreground and PatterType parts marked;
        /// any other value filters by font color.
        /// </summary>
        internal static void ApplyColorFilter(Worksheet3 sheet, FilterColumn column, Dictionary<string, object> condition)
        {
            int compareType = Convert.ToInt32(condition["compareType"]);
            object expected;
            if (!condition.TryGetValue("expected", out expected) || expected == null)
            {
                column.Filter = new ColorFilter(null, AutoFilterOperator.None);
                return;
            }
            ThemeColor2 color = StyleConverter3.ParseColor(expected.ToString());
            if (compareType == 0)
            {
                PatternFill fill = new PatternFill();
                fill.Pattern = PatternType2.Solid;
                fill.ForegroundColor = color;
                fill.Parts = FillParts.Foreground | FillParts.PatterType;
                column.Filter = new ColorFilter(fill, AutoFilterOperator.CellColor);
            }
            else
            {
                column.Filter = new ColorFilter(color, AutoFilterOperator.FontColor);
            }
            ((ColorFilter)column.Filter).Apply(sheet as ICalcHost);
        }

        /// <summary>
        /// An Or filter is created only when the column has none; otherwise the condition joins the
        /// existing filter, which keeps its operator.
        /// </summary>
        internal static void AddOrCondition(FilterColumn column, Dictionary<string, object> condition)
        {
            if (column.Filter == null)
            {
                column.Filter = new CustomFilter(AutoFilterOperator.Or);
            }
            AddCondition(column.Filter as CustomFilter, condition);
        }

        /// <summary>
        /// Adds one condition built from "expected" and "compareType"; a condition without
        /// "expected" adds nothing.
        /// </summary>
        private static void AddCondition(CustomFilter filter, Dictionary<string, object> condition)
        {
            object expected;
            if (!condition.TryGetValue("expected", out expected))
            {
                return;
            }
            string criteria = Convert.ToString(expected, FormatContext.Invariant);
            // A string containing "OADate" is turned into a number by ParseOADate. A result of -1
            // leaves the string as it is, and it then takes the text path.
            if (criteria.Contains("OADate"))
            {
                double date = StyleConverter3.ParseOADate(criteria);
                if (date != -1d)
                {
                    expected = date;
                    criteria = Convert.ToString(expected, FormatContext.Invariant);
                }
            }
            int compareType = Convert.ToInt32(condition["compareType"]);
            ComparisonOperator comparison = ComparisonOperator.Equal;
            double number;
            // Numeric values use the compareType mapping, reversed when conType is 5.
            // NumberStyles.Float accepts "1e3" and "-2.5" but not "1,000", which goes to
            // ResolveTextCriteria instead.
            if (double.TryParse(Convert.ToString(expected, FormatContext.Invariant), NumberStyles.Float, FormatContext.Invariant, out number))
            {
                bool reversed = false;
                object conType;
                if (condition.TryGetValue("conType", out conType))
                {
                    reversed = Convert.ToInt32(conType) == 5;
                }
                comparison = reversed ? ToReversedComparisonOperator(compareType) : ToComparisonOperator(compareType);
            }
            else
            {
                // ResolveTextCriteria may rewrite criteria, passed by ref, before ParseCriteria
                // reads it.
                comparison = ResolveTextCriteria(ref criteria, compareType);
            }
            filter.ParseCriteria(criteria);
            // ParseCriteria must leave the condition it added at the end of the list, because the
            // operator and IsExactMatch are written to the last entry.
            filter.Conditions[filter.Conditions.Count - 1].Operator = comparison;
            // IsExactMatch (the negated match) is true only for NotEqual.
            filter.Conditions[filter.Conditions.Count - 1].IsExactMatch = comparison == ComparisonOperator.NotEqual;
        }
    }
}
