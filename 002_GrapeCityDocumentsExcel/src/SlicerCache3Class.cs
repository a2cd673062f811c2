/*
 * Models a slicer cache and the items its slicers show. A cache is backed by a worksheet table
 * column when Filter is set, or by pivot tables listed in Sources. SlicerCache3 builds its
 * SlicerItem2 list lazily from that backing source and pushes selection changes back as a table
 * value filter or a pivot item filter. Refresh either drops the cached items so they rebuild, or
 * removes slicers whose source has gone. SlicerCacheCollection2 validates and creates caches, with
 * SlicerNameGenerator producing unique names. The small data classes each provide a Clone, and
 * CloneForWorkbook relies on those copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Documents.Excel.Core;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Core.Table;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Most members branch on Filter first. A non-null Filter sends selection, loading and refresh
    /// down the table path, and a non-empty Sources list sends them down the pivot path. The lazily
    /// built items list is shared by all of them.
    /// </summary>
    internal class SlicerCache3 : IRefreshable, ISlicerCache2
    {
        /// <summary>
        /// Each entry names one pivot table by host sheet id and table name. The Tables getter
        /// turns these entries into PivotTableModel instances by scanning the workbook.
        /// </summary>
        public List<SlicerCacheSource> Sources;
        /// <summary>
        /// Set by the table overload of SlicerCacheCollection2.Add. Its TableIndex picks the table,
        /// and its ColumnId picks the column inside that table.
        /// </summary>
        public SlicerCacheFilter Filter;
        /// <summary>
        /// For pivot-backed caches, SortItems gives both the order and the selection state of the
        /// items. LoadPivotItems produces nothing while this is null.
        /// </summary>
        public SlicerSortState SortState;
        public SlicerCacheExtension ExtensionData;
        /// <summary>
        /// When true, AddPivotItems and AddCacheFieldItems drop hidden sort items even if
        /// SortState.ShowMissingItems is set.
        /// </summary>
        public bool IsFiltered;
        private string name;


        private string sourceName;
        public IWorkbook2 Workbook;
        /// <summary>
        /// Backing list for ItemList2. Null means it has not been built yet, and Refresh resets it
        /// to null to force a rebuild on the next read.
        /// </summary>
        private SlicerItemList items;

        /// <summary>
        /// The false state is stored as a marker: the "showItemsWithNoData" filter name or the
        /// ShowItemsWithNoData sort kind. Filter takes priority over SortState.
        /// </summary>
        public bool ShowItemsWithNoData
        {
            get
            {
                // Example: FilterName "" returns true, and FilterName "showItemsWithNoData"
                // returns false. With neither Filter nor SortState, the getter returns true.
                if (this.Filter != null)
                {
                    return this.Filter.FilterName != "showItemsWithNoData";
                }
                return this.SortState == null
                    || this.SortState.SortKind != SlicerSortOrderKind.ShowItemsWithNoData;
            }
            // When both Filter and SortState are null, the setter changes nothing, and the getter
            // keeps returning true.
            set
            {
                if (!value)
                {
                    if (this.Filter != null)
                    {
                        this.Filter.FilterName = "showItemsWithNoData";
                    }
                    else if (this.SortState != null)
                    {
                        this.SortState.SortKind = SlicerSortOrderKind.ShowItemsWithNoData;
                    }
                }
                else
                {
                    if (this.Filter != null)
                    {
                        this.Filter.FilterName = "";
                    }
                    else if (this.SortState != null)
                    {
                        // Writing true resets the kind to ShowItemsWithDataAtTop rather than to
                        // None.
                        this.SortState.SortKind = SlicerSortOrderKind.ShowItemsWithDataAtTop;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same FilterName and SortKind fields as ShowItemsWithNoData, so writing either
        /// property replaces the marker the other one stored.
        /// </summary>
        public bool IsNoneSortOrder
        {
            get
            {
                if (this.Filter != null)
                {
                    return this.Filter.FilterName != "none";
                }
                return this.SortState == null
                    || this.SortState.SortKind != SlicerSortOrderKind.None;
            }
            set
            {
                if (!value)
                {
                    // Writing false stores the "none" marker, after which the getter returns
                    // false.
                    if (this.Filter != null)
                    {
                        this.Filter.FilterName = "none";
                    }
                    else if (this.SortState != null)
                    {
                        this.SortState.SortKind = SlicerSortOrderKind.None;
                    }
                }
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// Field name this cache slices on. It is matched against a table column name, or against
        /// pivot field DisplayName, SourceName or cache field Text, depending on the method.
        /// </summary>
        public string SourceName
        {
            get
            {
                return this.sourceName;
            }
            set
            {
                this.sourceName = value;
            }
        }

        /// <summary>
        /// Sources starts as an empty list while Filter and SortState stay null. The caller must
        /// attach a table filter or pivot sources before items can load.
        /// </summary>
        public SlicerCache3(IWorkbook2 workbook)
        {
            this.Workbook = workbook;
            this.Sources = new List<SlicerCacheSource>();
        }
        /// <summary>当前slice中的TableView,如果没有TableView,则返回null</summary>
        public TableDefinition Table
        {
            // Scans the tables of every worksheet for one whose Id equals Filter.TableIndex.
            // Returns null when Filter is null or nothing matches.
            get
            {
                TableDefinition result = null;
                foreach (Worksheet3 sheet in this.Workbook.Worksheets)
                {
                    foreach (TableDefinition tableView in ((TableContainer)sheet.ld).Tables)
                    {
                        if (this.Filter != null
                            && tableView.Id == this.Filter.TableIndex)
                        {
                            result = tableView;
                            break;
                        }
                    }
                }
                return result;
            }
        }
        /// <summary>当前slice关联的透视表,如果没有关联的透视表,则返回null</summary>
        public List<PivotTableModel> Tables
        {
            // Returns null when Sources is empty. Otherwise it returns a list that can be empty,
            // ordered by worksheet first and then by Sources order.
            get
            {
                List<PivotTableModel> result = null;
                if (this.Sources.Count > 0)
                {
                    result = new List<PivotTableModel>();
                    foreach (Worksheet3 sheet in this.Workbook.Worksheets)
                    {
                        foreach (var twf in this.Sources)
                        {
                            if (sheet.SheetId == twf.SheetId)
                            {
                                // A pivot table is added when it sits on the sheet whose SheetId
                                // the source records and its customListName equals the source's
                                // TableName.
                                foreach (PivotTableModel ptv in ((PivotSheet)sheet.kz).Tables)
                                {
                                    if (ptv.customListName == twf.TableName)
                                    {
                                        result.Add(ptv);
                                    }
                                }
                            }
                        }
                    }
                }
                return result;
            }
        }
        /// <summary>
        /// Builds a new SlicerList on each read, holding every Slicer3 on any worksheet whose
        /// CacheName equals this cache's Name.
        /// </summary>
        public SlicerList SlicerItemReferences
        {
            get
            {
                SlicerList tlcList = new SlicerList(this.Workbook);
                //遍历工作表
                foreach (Worksheet3 worksheet in this.Workbook.Worksheets)
                {
                    //遍历当前工作表的tlc
                    foreach (Slicer3 tlc in ((ShapeHolder)worksheet.le).Slicers)
                    {
                        //获取当前工作表tlc对应的slicer的名字
                        if (tlc.CacheName == this.Name)
                        {
                            // Overwrites the slicer's TableName with its worksheet name. Refresh
                            // later uses that value as the key into Workbook.Worksheets when
                            // removing slicers.
                            tlc.TableName = worksheet.Name;
                            tlcList.Add(tlc);
                        }
                    }
                }
                return tlcList;
            }
        }

        /// <summary>
        /// Through the interface, the cached items are the slicer shapes bound to this cache, not
        /// the SlicerItem2 list.
        /// </summary>
        ISlicerItemSource ISlicerCache2.CachedItems
        {
            get
            {
                return this.SlicerItemReferences;
            }
        }

        /// <summary>
        /// Builds items on first read: table items first when Filter is set, then pivot items when
        /// Sources is non-empty. The getter therefore never returns null.
        /// </summary>
        public SlicerItemList ItemList2
        {
            get
            {
                if (this.items == null)
                {
                    if (this.Filter != null)
                    {
                        this.LoadTableItems();
                    }
                    // When a cache has both a Filter and Sources, LoadPivotItems replaces the
                    // table items, unless SortState is null, in which case it leaves them
                    // untouched.
                    if (this.Sources != null && this.Sources.Count > 0)
                    {
                        this.LoadPivotItems();
                    }
                    if (this.items == null)
                    {
                        this.items = new SlicerItemList();
                    }
                }
                return this.items;
            }
            set
            {
                this.items = value;
            }
        }

        /// <summary>
        /// Reads the backing list directly, so ItemList2 must already have been read. An unknown
        /// key throws ArgumentException, and a null key finds the item whose Key is null.
        /// </summary>
        public void SetItemSelected(string key, bool selected)
        {
            if (this.items.GetByKey(key) == null)
            {
                throw new ArgumentException(LocalizedMessages.ExceptionSelectedItemNotFound);
            }
            // The filter is reapplied only when the state actually changes. Setting an item to the
            // state it already has does nothing.
            if (selected != this.items.GetByKey(key).IsSelected)
            {
                this.items.GetByKey(key).IsSelected = selected;
                // A table filter is applied when Filter exists, and otherwise a pivot filter. Only
                // one of the two ever runs.
                if (this.Filter != null)
                {
                    this.ApplyTableFilter();
                    return;
                }
                this.ApplyPivotFilter();
            }
        }

        /// <summary>
        /// Deselects every item and then applies the filter. With no selection, ApplyTableFilter
        /// takes its empty-selection branch and ApplyPivotFilter passes an empty key list.
        /// </summary>
        public void ClearSelection()
        {
            if (this.ItemList2 == null)
            {
                return;
            }
            foreach (SlicerItem2 item in this.ItemList2)
            {
                item.IsSelected = false;
            }
            if (this.Filter != null)
            {
                this.ApplyTableFilter();
                return;
            }
            this.ApplyPivotFilter();
        }

        /// <summary>
        /// Records the pivot table as a source, makes sure the field named SourceName has items
        /// (rebuilding them when empty), and subscribes this cache to the pivot table.
        /// </summary>
        public void Bind(PivotTableModel pivotTable)
        {
            SlicerCacheSource twf = new SlicerCacheSource();
            twf.SheetId = pivotTable.Host.SheetId;
            twf.TableName = pivotTable.customListName;
            // The source is appended before the field check, so it stays in Sources even when the
            // ArgumentException below is thrown.
            this.Sources.Add(twf);
            PivotField field = null;
            foreach (PivotField f in pivotTable.fields)
            {
                // Matching is on DisplayName with exact, case-sensitive equality.
                if (f.DisplayName == this.SourceName)
                {
                    if (f.Items.Count == 0)
                    {
                        f.RebuildItems();
                    }
                    field = f;
                    break;
                }
            }
            if (field == null)
            {
                throw new ArgumentException(LocalizedMessages.ExceptionSlicerPivotFieldMissing
                    + this.SourceName);
            }
            pivotTable.Subscribe(this);
        }

        /// <summary>
        /// Rebuilds SortItems from the first bound pivot table's field items. The pivot branch of
        /// Refresh and the pivot overload of Add depend on it.
        /// </summary>
        public void RefreshSortState()
        {
            // Creating the state reads Tables[0], so at least one bound pivot table must resolve
            // before this runs.
            if (this.SortState == null)
            {
                this.SortState = new SlicerSortState();
                PivotCache2 cache = this.Tables[0].cache;
                this.SortState.SourceColumnIndex = this.Tables[0].SheetIndex;
            }
            this.SortState.SortItems.Clear();
            foreach (FilterItem item in this.GetSourceFieldItems())
            {
                // Only field items of Kind Index become sort items. Their Index is later used to
                // find the FilterItem again or to index the cache field's EffectiveItems.
                if (item.Kind == PivotSummaryFunction.Index)
                {
                    SlicerSortItem sortItem = new SlicerSortItem();
                    sortItem.ItemIndex = item.Index;
                    // Descending receives the item's visibility: a visible field item gives true.
                    // AddPivotItems and AddCacheFieldItems copy this flag into IsSelected.
                    sortItem.Descending = !item.IsHidden;
                    this.SortState.SortItems.Add(sortItem);
                }
            }
            // Example: field items with indexes 0, 1, 2 under Descending order produce SortItems
            // 2, 1, 0, and slicer items are listed in that order.
            if (this.SortState.Order == SlicerSortOrder.Descending)
            {
                this.SortState.SortItems.Reverse();
            }
        }

        public void Initialize()
        {
        }

        /// <summary>
        /// True when Table resolves to nothing. Table is null whenever Filter is null, so a
        /// pivot-only cache reports true as well.
        /// </summary>
        public bool IsDetached()
        {
            return this.Table == null;
        }

        /// <summary>
        /// Builds table slicer items from the column's value map. It marks selection from the auto
        /// filter and data presence from the visible or raw cell values, then sorts and moves the
        /// blank item last.
        /// </summary>
        private void LoadTableItems()
        {
            TableDefinition table = this.Table;
            Core.Table.TableColumn column = table.Columns.FindByIndex(this.Filter.ColumnId);
            Dictionary<string, object> valueMap = column.GetValueMap();
            // This set uses null, not text, to stand for blank values, which is why blank keys are
            // turned into null before the Contains check below.
            HashSet<object> selectedValues = this.GetSelectedTableValues(table, column, valueMap);
            HashSet<object> valuesWithData;
            // When the table's auto filter is on, the values counted as having data come from the
            // auto filter for this column rather than from the raw cells.
            if (table.AutoFilter.AutoFilterMode)
            {
                valuesWithData = table.AutoFilter.GetFilterableValues(column.Index, table.Sheet, true);
            }
            else
            {
                CellRange5 dataRange = table.DataRange;
                // The column range spans all data rows of the table but just the one table column
                // matched by Filter.ColumnId.
                CellRange5 columnRange = new CellRange5(dataRange.Row, dataRange.Column + column.Index, dataRange.RowCount, 1);
                valuesWithData = new HashSet<object>(table.Sheet.GetValues(new CellRange5[] { columnRange }, false));
            }
            this.items = new SlicerItemList();
            int blankIndex = -1;
            int index = -1;
            foreach (KeyValuePair<string, object> pair in valueMap)
            {
                index++;
                SlicerItem2 item = new SlicerItem2();
                string key = pair.Key;
                // Null, empty and whitespace-only keys all count as blank. If more than one such
                // key exists, only the last one's index is remembered.
                if (string.IsNullOrWhiteSpace(key))
                {
                    key = null;
                    blankIndex = index;
                }
                item.IsSelected = selectedValues.Contains(key);
                // Data presence is checked with the original key, while selection is checked with
                // the null-normalized key.
                item.HasData = valuesWithData.Contains(pair.Key);
                if (key == null)
                {
                    // Blank items get a localized label as their Key, so their Key is never null
                    // here and GetByKey finds them by that label.
                    key = LocalizedMessages.GetSlicerEmptyItem(this.Workbook.Culture);
                }
                item.Key = key;
                item.Value = pair.Value;
                this.items.Add(item);
            }
            SlicerItem2 blankItem = null;
            // The blank item is removed before sorting and appended after it, so it ends up last
            // whatever the sort order.
            if (blankIndex >= 0)
            {
                blankItem = this.items[blankIndex];
                this.items.RemoveAt(blankIndex);
            }
            // Example: values "B", blank, "A" in ascending order give "A", "B", then the blank
            // label. Descending order gives "B", "A", then the blank label.
            this.items.SortItems(this.Filter.SortOrder);
            if (blankItem != null)
            {
                this.items.Add(blankItem);
            }
        }

        /// <summary>
        /// Returns the values counted as selected for the column. These are the auto filter's
        /// values when the column has a filter, and otherwise every key, since an unfiltered column
        /// shows everything.
        /// </summary>
        private HashSet<object> GetSelectedTableValues(TableDefinition table, Core.Table.TableColumn column, Dictionary<string, object> valueMap)
        {
            HashSet<object> result = new HashSet<object>();
            FilterColumn filterColumn = null;
            foreach (FilterColumn f in table.AutoFilter.AutoFilter.Items)
            {
                // Filter columns are matched by the table column's Index, not by its Options id.
                if (column.Index == f.ColumnIndex)
                {
                    filterColumn = f;
                    break;
                }
            }
            if (filterColumn != null && filterColumn.Filter != null)
            {
                foreach (object value in filterColumn.Filter.GetValues(table.Sheet, true))
                {
                    // Null values and values whose text is blank collapse into a single null
                    // entry, matching how LoadTableItems looks blank items up.
                    if (value != null && !string.IsNullOrWhiteSpace(value.ToString()))
                    {
                        result.Add(value);
                    }
                    else
                    {
                        result.Add(null);
                    }
                }
            }
            else
            {
                foreach (string key in valueMap.Keys)
                {
                    if (string.IsNullOrWhiteSpace(key))
                    {
                        result.Add(null);
                    }
                    else
                    {
                        result.Add(key);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Requires SortState. It loads items from the first bound pivot table's matching field
        /// when that field has items, and falls back to the pivot cache's field otherwise.
        /// </summary>
        private void LoadPivotItems()
        {
            if (this.SortState == null)
            {
                return;
            }
            PivotTableModel pivotTable = this.Tables[0];
            List<FilterItem> fieldItems = this.GetPivotFieldItems(pivotTable);
            this.items = new SlicerItemList();
            // An empty list means no pivot field matched SourceName or the field has no items. In
            // that case the shared items of the cache field are used.
            if (fieldItems.Count != 0)
            {
                this.AddPivotItems(fieldItems);
                return;
            }
            this.AddCacheFieldItems();
        }

        /// <summary>
        /// Emits one slicer item per sort item, in SortItems order. Sort items with no matching
        /// Index-kind field item are skipped.
        /// </summary>
        private void AddPivotItems(List<FilterItem> fieldItems)
        {
            foreach (SlicerSortItem sortItem in this.SortState.SortItems)
            {
                SlicerItem2 item = new SlicerItem2();
                FilterItem fieldItem = null;
                foreach (FilterItem f in fieldItems)
                {
                    if (f.Kind == PivotSummaryFunction.Index && f.Index == sortItem.ItemIndex)
                    {
                        fieldItem = f;
                        break;
                    }
                }
                if (fieldItem != null)
                {
                    item.Key = fieldItem.Name;
                    item.IsSelected = sortItem.Descending;
                    // Hidden items are kept only when the cache is not filtered and the sort state
                    // shows missing items. Example: IsFiltered true drops every hidden item.
                    bool showHidden = !this.IsFiltered && this.SortState.ShowMissingItems;
                    if (!sortItem.IsHidden || showHidden)
                    {
                        this.items.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Builds slicer items from the cache field's shared values, indexed by each sort item's
        /// ItemIndex, formatting each value into the text used as its Key.
        /// </summary>
        private void AddCacheFieldItems()
        {
            PivotTableModel pivotTable = this.Tables[0];
            CellFormula cacheField = this.FindCacheField(pivotTable);
            if (this.SortState == null)
            {
                return;
            }
            foreach (SlicerSortItem sortItem in this.SortState.SortItems)
            {
                SlicerItem2 item = new SlicerItem2();
                // ItemIndex must be a valid position in EffectiveItems. A null shared item is
                // skipped entirely.
                CellValue2 sharedItem = cacheField.EffectiveItems[sortItem.ItemIndex];
                if (sharedItem != null)
                {
                    object value = sharedItem.Value;
                    // Dates and time spans are turned into numbers before formatting. Example: a
                    // TimeSpan of 36 hours becomes 1.5.
                    if (value is DateTime)
                    {
                        value = OleDateConverter.ToOaDateRaw((DateTime)value);
                    }
                    else if (value is TimeSpan)
                    {
                        value = ((TimeSpan)value).TotalDays;
                    }
                    if (value != null)
                    {
                        // A positive cacheField.Length is passed as the style index for
                        // formatting. Otherwise style index 0 is used.
                        if (cacheField.Length > 0)
                        {
                            item.Key = ((Worksheet2)pivotTable.Host).FormatWithStyleIndex(cacheField.Length, value);
                        }
                        else
                        {
                            item.Key = ((Worksheet2)pivotTable.Host).FormatWithStyleIndex(0, value);
                        }
                    }
                    // Values that format to null, or that are null themselves, get the localized
                    // pivot blank label.
                    if (item.Key == null)
                    {
                        item.Key = LocalizedMessages.GetPivotBlank(pivotTable.Host.Workbook.Culture);
                    }
                    item.IsSelected = sortItem.Descending;
                    bool showHidden = !this.IsFiltered && this.SortState.ShowMissingItems;
                    if (!sortItem.IsHidden || showHidden)
                    {
                        this.items.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Matches the cache field's Text against SourceName ignoring case. Returns null for a null
        /// pivot table or when no field matches.
        /// </summary>
        private CellFormula FindCacheField(PivotTableModel pivotTable)
        {
            if (pivotTable == null)
            {
                return null;
            }
            foreach (CellFormula field in pivotTable.cache.CacheFields)
            {
                if (string.Equals(field.Text, this.SourceName, StringComparison.OrdinalIgnoreCase))
                {
                    return field;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches on DisplayName ignoring case. It returns an empty list, never null, when nothing
        /// matches.
        /// </summary>
        private List<FilterItem> GetPivotFieldItems(PivotTableModel pivotTable)
        {
            List<FilterItem> result = new List<FilterItem>();
            if (pivotTable == null)
            {
                return result;
            }
            foreach (PivotField field in pivotTable.fields)
            {
                if (string.Equals(field.DisplayName, this.SourceName, StringComparison.OrdinalIgnoreCase))
                {
                    // Returns the field's own Items list, not a copy, so changes made by the
                    // caller reach the field.
                    result = field.Items;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Matches on the field's SourceName ignoring case and rebuilds empty item lists. Returns
        /// null when no field matches, which Refresh treats as a missing field.
        /// </summary>
        private List<FilterItem> GetSourceFieldItems()
        {
            List<FilterItem> result = null;
            foreach (PivotField field in this.Tables[0].fields)
            {
                if (string.Equals(field.SourceName, this.SourceName, StringComparison.OrdinalIgnoreCase))
                {
                    if (field.Items.Count == 0)
                    {
                        field.RebuildItems();
                    }
                    result = field.Items;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Writes the current selection into the table's auto filter for the sliced column. An
        /// empty selection takes a separate SetRangeSize branch.
        /// </summary>
        private void ApplyTableFilter()
        {
            CellRange5 range = CellRange5.Empty;
            foreach (Core.Table.TableColumn column in this.Table.Columns)
            {
                // The column is found by comparing Options with Filter.ColumnId, the id stored
                // when the cache was created.
                if (column.Options == this.Filter.ColumnId)
                {
                    // The range is narrowed to the table's full height at that single column. When
                    // no column matches, it stays CellRange5.Empty.
                    range = this.Table.Range;
                    range.Column += column.Index;
                    range.ColumnCount = 1;
                    break;
                }
            }
            List<object> selectedKeys = new List<object>();
            foreach (SlicerItem2 item in this.ItemList2)
            {
                if (item.IsSelected)
                {
                    selectedKeys.Add(item.Key);
                }
            }
            // With nothing selected, no ValuesFilter is built. SetRangeSize is called with the
            // whole table range and the column index instead.
            if (selectedKeys.Count == 0)
            {
                this.Table.Sheet.SetRangeSize(this.Table.Range, this.Table.Columns.FindByIndex(this.Filter.ColumnId).Index);
                return;
            }
            ValuesFilter filter = new ValuesFilter(selectedKeys);
            // The drop-down flag passed on is the inverse of the existing filter column's
            // ShowButton, and defaults to true when the column has no filter entry yet.
            bool showDropDown = true;
            int columnIndex = this.Table.Columns.FindByIndex(this.Filter.ColumnId).Index;
            foreach (FilterColumn filterColumn in this.Table.AutoFilter.AutoFilter.Items)
            {
                if (filterColumn.ColumnIndex == columnIndex)
                {
                    showDropDown = !filterColumn.ShowButton;
                    break;
                }
            }
            this.Table.Sheet.SetRangeStyle(range, columnIndex, filter, showDropDown, false);
        }

        /// <summary>
        /// Sends the selected keys, as item text, to every bound pivot table as an item filter on
        /// the SourceName field.
        /// </summary>
        private void ApplyPivotFilter()
        {
            List<string> selectedKeys = new List<string>();
            foreach (SlicerItem2 item in this.ItemList2)
            {
                if (item.IsSelected)
                {
                    selectedKeys.Add(item.Key);
                }
            }
            foreach (PivotTableModel pivotTable in this.Tables)
            {
                pivotTable.FilterItems(this.SourceName, selectedKeys);
            }
        }

        /// <summary>
        /// Re-validates the backing source. When it still exists, cached items are dropped. When it
        /// is gone, the slicers bound to this cache are removed from their worksheets.
        /// </summary>
        public void Refresh()
        {
            if (this.Filter != null)
            {
                bool tableMissing = true;
                bool columnMissing = true;
                if (this.Table != null)
                {
                    tableMissing = false;
                    if (this.Table.Columns.FindByIndex(this.Filter.ColumnId) != null)
                    {
                        columnMissing = false;
                    }
                }
                // The shapes are removed, but the cache itself stays in the workbook on this table
                // path.
                if (tableMissing || columnMissing)
                {
                    foreach (Slicer3 slicer in this.SlicerItemReferences)
                    {
                        ((ShapeHolder)this.Workbook.Worksheets[slicer.TableName].le).RemoveShape(slicer, true);
                    }
                }
                else
                {
                    // Clearing items makes the next ItemList2 read rebuild them from the current
                    // table data.
                    this.items = null;
                }
            }
            if (this.Sources != null && this.Sources.Count > 0)
            {
                bool pivotMissing = false;
                bool fieldMissing = false;
                if (this.Tables == null || this.Tables.Count == 0)
                {
                    pivotMissing = true;
                }
                else if (this.GetSourceFieldItems() == null)
                {
                    fieldMissing = true;
                }
                // Unlike the table path, the pivot path also removes the slicers from each sheet's
                // Slicers list and removes this cache from the workbook's store.
                if (pivotMissing || fieldMissing)
                {
                    foreach (Slicer3 slicer in this.SlicerItemReferences)
                    {
                        ((ShapeHolder)this.Workbook.Worksheets[slicer.TableName].le).Slicers.Remove(slicer);
                    }
                    ((SlicerCacheStore)this.Workbook.Charts).pv.Remove(this);
                    // Returning here skips the sort-state refresh, which would otherwise read
                    // Tables[0] from an empty or null list.
                    return;
                }
                // Items are cleared first and the sort state rebuilt after, so the next lazy load
                // uses the new SortItems.
                this.items = null;
                this.RefreshSortState();
            }
        }

        /// <summary>
        /// Mirrors Filter.TableIndex. Without a Filter it reads -1 and ignores writes.
        /// </summary>
        public int SourceIndex
        {
            get
            {
                if (this.Filter != null)
                {
                    return this.Filter.TableIndex;
                }
                return -1;
            }
            set
            {
                if (this.Filter != null)
                {
                    this.Filter.TableIndex = value;
                }
            }
        }

        /// <summary>
        /// Copies this cache for another workbook, deep-copying sources, items, filter, sort state
        /// and extension data. The pivot source column index is re-resolved when the workbook
        /// changes.
        /// </summary>
        public SlicerCache3 CloneForWorkbook(IWorkbook2 workbook)
        {
            // The member-wise copy carries over name, sourceName and IsFiltered. Each reference
            // member is then replaced below so the two caches share no lists.
            SlicerCache3 other = (SlicerCache3)this.MemberwiseClone();
            other.Workbook = workbook;
            if (this.Sources != null)
            {
                other.Sources = new List<SlicerCacheSource>();
                foreach (SlicerCacheSource source in this.Sources)
                {
                    other.Sources.Add(source.Clone());
                }
            }
            // Reading ItemList2 builds this cache's items first if needed, so cloning can trigger
            // a load on the source cache.
            if (this.ItemList2 != null)
            {
                other.items = new SlicerItemList();
                foreach (SlicerItem2 item in this.items)
                {
                    other.items.Add(item.Clone());
                }
            }
            if (this.Filter != null)
            {
                other.Filter = this.Filter.Clone();
            }
            if (this.SortState != null)
            {
                other.SortState = this.SortState.Clone();
                // The target workbook is searched for a pivot table whose customListName equals
                // the first source's TableName. If none is found, the copied SourceColumnIndex is
                // kept.
                if (this.Workbook != workbook && other.Sources.Count > 0)
                {
                    bool found = false;
                    string tableName = other.Sources[0].TableName;
                    foreach (Worksheet3 sheet in workbook.Worksheets)
                    {
                        foreach (PivotTableModel pivotTable in ((PivotSheet)sheet.kz).Tables)
                        {
                            if (pivotTable.customListName == tableName)
                            {
                                other.SortState.SourceColumnIndex = pivotTable.SheetIndex;
                                found = true;
                                break;
                            }
                        }
                        if (found)
                        {
                            break;
                        }
                    }
                }
            }
            if (this.ExtensionData != null)
            {
                other.ExtensionData = this.ExtensionData.Clone();
            }
            return other;
        }

        ISlicerCache2 ISlicerCache2.CloneForWorkbook(IWorkbook2 workbook)
        {
            return this.CloneForWorkbook(workbook);
        }
    }
    /// <summary>
    /// Points at one pivot table. SheetId -1 means unset, and it is compared with
    /// Worksheet3.SheetId.
    /// </summary>
    internal class SlicerCacheSource
    {
        public string TableName;

        public int SheetId = -1;

        //建立复本
        public SlicerCacheSource Clone()
        {
            // Every field is an int or a string, so the member-wise copy is fully independent.
            return (SlicerCacheSource)this.MemberwiseClone();
        }
    }
    /// <summary>
    /// Table binding for a slicer cache. TableIndex -1 and ColumnId -1 mean unset, and SortOrder
    /// drives LoadTableItems' sort.
    /// </summary>
    internal class SlicerCacheFilter 
    {public int TableIndex = -1;
        public string CacheName = "";
        public int ColumnId = -1;
        public string FieldFormulaName = "";

        public SlicerSortOrder SortOrder ;
        /// <summary>
        /// Also holds the ShowItemsWithNoData and IsNoneSortOrder markers. Only one marker can be
        /// stored at a time.
        /// </summary>
        public string FilterName ;
        public string ExtensionText ;
        //建立复本
        public SlicerCacheFilter Clone()
        {
            return (SlicerCacheFilter)this.MemberwiseClone();
        }
    }
    /// <summary>
    /// Pivot slicer order and visibility. SortItems order is the display order, and
    /// ShowMissingItems together with IsFiltered decides whether hidden items appear.
    /// </summary>
    internal class SlicerSortState 
    {
        public int SourceColumnIndex;
        public SlicerSortOrder Order;
        public bool ShowAllItems = true;
        public bool ShowMissingItems = true;
        /// <summary>
        /// Shared between the ShowItemsWithNoData and IsNoneSortOrder properties when the cache has
        /// no Filter.
        /// </summary>
        public SlicerSortOrderKind SortKind;
        public List<SlicerSortItem> SortItems = new List<SlicerSortItem>();

        public string CustomListName ;

        //建立复本
        public SlicerSortState Clone()
        {
            // SortItems is rebuilt from item clones so the copy can be reordered or edited without
            // touching the original. A null list stays null.
            SlicerSortState other = (SlicerSortState)this.MemberwiseClone();
            if (this.SortItems != null)
            {
                other.SortItems = new List<SlicerSortItem>();
                foreach (SlicerSortItem item in this.SortItems)
                {
                    other.SortItems.Add(item.Clone());
                }
            }
            return other; 
        }
    }
    /// <summary>
    /// ItemIndex refers to both the pivot field item's Index and a position in the cache field's
    /// EffectiveItems. RefreshSortState leaves IsHidden false.
    /// </summary>
    internal class SlicerSortItem 
    {
        public int ItemIndex = -1;
        /// <summary>
        /// Filled from field-item visibility by RefreshSortState and read back as the slicer item's
        /// IsSelected.
        /// </summary>
        public bool Descending;
        public bool IsHidden;
        //建立复本
        public SlicerSortItem Clone()
        {
            return (SlicerSortItem)this.MemberwiseClone();
        }
    }
    /// <summary>
    /// CacheId -1 means unset. Clone replaces both collections, so the copy shares no lists with
    /// the source.
    /// </summary>
    internal class SlicerCacheExtension 
    {
        public int CacheId = -1;
        public SlicerCacheExtensionItems DisabledItems = new SlicerCacheExtensionItems();
        public List<SlicerCacheExtensionColumn> SelectedItems = new List<SlicerCacheExtensionColumn>();
        public string Name ;
        //建立复本
        public SlicerCacheExtension Clone()
        {
            SlicerCacheExtension other = (SlicerCacheExtension)this.MemberwiseClone();
            //复制disableItemNameses
            other.DisabledItems = this.DisabledItems.Clone();
            //复制selectedItemses
            other.SelectedItems = new List<SlicerCacheExtensionColumn>();
            foreach (SlicerCacheExtensionColumn column in this.SelectedItems)
            {
                other.SelectedItems.Add(column.Clone());
            }
            return other;
        }
    }
    #region PT Slicer Cache结构的Disable和Selected项目的表示形式,与openxml的形式保持一致,便于存储
    /// <summary>
    /// Holds the disabled-item levels of a pivot slicer cache extension.
    /// </summary>
    internal class SlicerCacheExtensionItems 
    {
        public List<SlicerCacheExtensionLevel> Levels = new List<SlicerCacheExtensionLevel>();
        //建立复本
        public SlicerCacheExtensionItems Clone()
        {
            // Because the fresh instance already has an empty Levels list, a source whose Levels
            // is null clones to an empty list, not to null.
            SlicerCacheExtensionItems other = new SlicerCacheExtensionItems();
            if (this.Levels != null)
            {
                other.Levels = new List<SlicerCacheExtensionLevel>();
                foreach (SlicerCacheExtensionLevel item in this.Levels)
                {
                    other.Levels.Add(item.Clone());
                }
            }
            return other;
        }
    }
    /// <summary>
    /// Named column of selected item strings. The copied string list is independent because strings
    /// are immutable.
    /// </summary>
    internal class SlicerCacheExtensionColumn 
    {
        public string Name;

        public List<string> Items = new List<string>();
        //建立复本
        public SlicerCacheExtensionColumn Clone()
        {
            SlicerCacheExtensionColumn other = (SlicerCacheExtensionColumn)this.MemberwiseClone();
            other.Items = new List<string>(this.Items);
            return other;
        }
    }
    /// <summary>
    /// One level of disabled-item data. Clone deep-copies its groups so member lists are not
    /// shared.
    /// </summary>
    internal class SlicerCacheExtensionLevel 
    {
        public string Name ;

        public string SourceName ;
        public int Count ;
        public SlicerCacheExtensionSortKind SortKind ;
        public SlicerSortOrderKind OrderKind ;
        public List<SlicerCacheExtensionGroup> Groups = new List<SlicerCacheExtensionGroup>();
        //建立复本
        public SlicerCacheExtensionLevel Clone()
        {
            SlicerCacheExtensionLevel other = (SlicerCacheExtensionLevel)this.MemberwiseClone();
            other.Groups = new List<SlicerCacheExtensionGroup>();
            foreach (SlicerCacheExtensionGroup item in this.Groups)
            {
                other.Groups.Add(item.Clone());
            }
            return other;
        }
    }
    /// <summary>
    /// Index -1 means unset. Clone copies each member through its own Clone.
    /// </summary>
    internal class SlicerCacheExtensionGroup 
    {
        public int Index = -1;

        public List<SlicerCacheExtensionMember> Members = new List<SlicerCacheExtensionMember>();
        //建立复本
        public SlicerCacheExtensionGroup Clone()
        {
            SlicerCacheExtensionGroup other = (SlicerCacheExtensionGroup)this.MemberwiseClone();
            other.Members = new List<SlicerCacheExtensionMember>();
            foreach (SlicerCacheExtensionMember item in this.Members)
            {
                other.Members.Add(item.Clone());
            }
            return other;
        }
    }
    /// <summary>
    /// Member with its own item string list. Clone copies the list so the two members do not share
    /// it.
    /// </summary>
    internal class SlicerCacheExtensionMember 
    {
        public string Name;
        public string Caption;
        public List<string> Items = new List<string>();
        public bool IsSelected;
        //建立复本
        public SlicerCacheExtensionMember Clone()
        {
            SlicerCacheExtensionMember other = (SlicerCacheExtensionMember)this.MemberwiseClone();
            //复制itemses
            other.Items = new List<string>(this.Items);
            return other;
        }
    }
    #endregion 
    /// <summary>设置交互选择状态的时候使用这个类
    /// </summary>
    internal class SlicerItem2 
    {
        /// <summary>
        /// Raw cell or cache value used by SlicerItemComparer. Key is the display text used for
        /// lookups and filters.
        /// </summary>
        public object Value;
        public bool IsSelected;
        /// <summary>
        /// Items with data sort ahead of items without data in ascending order.
        /// </summary>
        public bool HasData;
        public string Key ;
        //建立复本
        public SlicerItem2 Clone()
        {
            // A shallow copy, so Value still refers to the same object as the original.
            return (SlicerItem2)this.MemberwiseClone();
        }
    }
    /// <summary>
    /// Orders table slicer items: items with data first, then numbers, then text, then null values.
    /// Descending reverses all of this except the placement of null values.
    /// </summary>
    internal class SlicerItemComparer : IComparer<SlicerItem2>
    {
        private readonly SlicerSortOrder sortOrder;

        public SlicerItemComparer(SlicerSortOrder sortOrder)
        {
            this.sortOrder = sortOrder;
        }
        public int Compare(SlicerItem2 x, SlicerItem2 y)
        {
            // Stays 0 for pairs of value types none of the checks below handle, such as a double
            // against some other non-text type.
            int result = 0;
            //只判断非空项 在读取的时候应该保证了有非空项
            if (x.HasData.CompareTo(y.HasData) == 0)
            {
                //x是空 y也是空
                if (x.Value == null && y.Value == null)
                {
                    // The null cases return before the descending flip at the end, so null values
                    // stay last in both orders.
                    return 0;
                }
                //x不是空 y是空
                else if (x.Value != null && y.Value == null)
                {
                    return -1;
                }
                //x是空 y不是空
                else if (x.Value == null && y.Value != null)
                {
                    return 1;
                }
                //x是文字,y是数字
                else if (x.Value is string || FontMetrics.IsReferenceValue(x.Value))
                {
                    // Text against a number gives 1, so numbers come before text. Example:
                    // ascending 3.0, "b" stays 3.0, "b", and descending gives "b", 3.0.
                    if (y.Value is double)
                    {
                        result = 1;
                    }
                }
                //x是数字,y是文字
                if (x.Value is double)
                {
                    //很奇怪,boolean认为是数字
                    if (y.Value is string || FontMetrics.IsReferenceValue(y.Value))
                    {
                        result = -1;
                    }
                }
                //x是文字或者boolean,y是文字或者boolean,原来是都是文字
                if (x.Value is string || FontMetrics.IsReferenceValue(x.Value))
                {
                    if (y.Value is string || FontMetrics.IsReferenceValue(y.Value))
                    {
                        string valx;
                        if (x.Value is string)
                        {
                            valx = x.Value.ToString();
                        }
                        else
                        {
                            // Values that FontMetrics.IsReferenceValue accepts are compared by
                            // their Key text, not by their raw value.
                            valx = x.Key;
                        }
                        string valy;
                        if (y.Value is string)
                        {
                            valy = y.Value.ToString();
                        }
                        else
                        {
                            valy = y.Key;
                        }
                        // StringCompareHelper.Compare decides the order whenever both sides are
                        // text-like.
                        result = StringCompareHelper.Compare(valx, valy);
                    }
                }
                if (x.Value is double && y.Value is double)
                {
                    double valDoubleX = Convert.ToDouble(x.Value);
                    double valDoubleY = Convert.ToDouble(y.Value);
                    // Both values are doubles here, so a plain numeric comparison decides.
                    result = valDoubleX.CompareTo(valDoubleY);
                }
            }
            else
            {
                // Reversed arguments put HasData true first. Example: x with data and y without
                // gives false.CompareTo(true), which is -1.
                result = y.HasData.CompareTo(x.HasData);
            }
            // List.Sort is not stable, so items that compare as 0 may change their relative order
            // in either direction.
            if (this.sortOrder == SlicerSortOrder.Descending)
            {
                return result * -1;
            }
            return result;
        }
    }
    /// <summary>
    /// Wraps a private List of SlicerItem2 and adds key lookup, sorting and reversal on top of the
    /// standard list members.
    /// </summary>
    internal class SlicerItemList : IList<SlicerItem2>
    {
        private readonly List<SlicerItem2> items = new List<SlicerItem2>();

        /// <summary>val为null时会被认为是空项</summary>
        public SlicerItem2 GetByKey(string val)
        {
            // Returns the first item whose Key equals val (case-sensitive), or null when there is
            // none. A null val finds the first item whose Key is null.
            SlicerItem2 result = null;
            foreach (SlicerItem2 item in this.items)
            {
                if (item.Key != null)
                {
                    if (item.Key == val)
                    {
                        result = item;
                        break;
                    }
                }
                else
                {
                    if (val == null)
                    {
                        result = item;
                        break;
                    }
                }
            }
            return result;
        }
        /// <summary>val为null时会被认为是空项</summary>
        public void SetByKey(string val, SlicerItem2 value)
        {
            // Replaces the first item matched under the same rules as GetByKey. When nothing
            // matches, the list is left unchanged.
            for (int i = 0; i < this.items.Count; i++)
            {
                if (this.items[i].Key != null)
                {

                    if (this.items[i].Key == val)
                    {
                        this.items[i] = value;
                        break;
                    }
                }
                else
                {
                    if (val == null)
                    {
                        this.items[i] = value;
                        break;
                    }
                }
            }
        }



        #region IList<SlicerItem2> 成员
        public SlicerItem2 this[int index]
        {
            get
            {
                return this.items[index];
            }
            set
            {
                this.items[index] = value;
            }
        }

        #endregion

        #region ICollection<SlicerItem2> 成员


        public int Count
        {
            get
            {
                return this.items.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public void Add(SlicerItem2 item)
        {
            this.items.Add(item);
        }

        public void Clear()
        {
            this.items.Clear();
        }

        public bool Contains(SlicerItem2 item)
        {
            return this.items.Contains(item);
        }

        public void CopyTo(SlicerItem2[] array, int arrayIndex)
        {
            this.items.CopyTo(array, arrayIndex);
        }

        #endregion



        #region IEnumerable<SlicerItem2> 成员

        public IEnumerator<SlicerItem2> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        #endregion

        #region IList<SlicerItem2> 成员

        public int IndexOf(SlicerItem2 item)
        {
            return this.items.IndexOf(item);
        }

        public void Insert(int index, SlicerItem2 item)
        {
            this.items.Insert(index, item);
        }

        public bool Remove(SlicerItem2 item)
        {
            return this.items.Remove(item);
        }

        public void RemoveAt(int index)
        {
            this.items.RemoveAt(index);
        }

        #endregion


        /// <summary>
        /// Sorts in place with SlicerItemComparer. LoadTableItems calls this only after taking the
        /// blank item out.
        /// </summary>
        public void SortItems(SlicerSortOrder sortOrder)
        {
            this.items.Sort(new SlicerItemComparer(sortOrder));
        }

        #region IEnumerable 成员

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        #endregion



        public void ReverseItems()
        {
            this.items.Reverse();
        }
    }
    /// <summary>
    /// Holds the workbook's slicer caches. The Add overloads validate the source, sanitize and
    /// de-duplicate the name, then register the new cache with its source and as a defined name.
    /// </summary>
    internal class SlicerCacheCollection2 : SlicerCacheListBase, IList<ISlicerCache2>
    {
        private readonly List<ISlicerCache2> caches = new List<ISlicerCache2>();
        #region IList<ISlicerCache2> 成员
        public ISlicerCache2 this[int index]
        {
            get
            {
                return caches[index];
            }
            set
            {
                caches[index] = value;
            }
        }
        #endregion

        /// <summary>方便用户进行索引
        /// </summary>
        public ISlicerCache2 this[string name]
        {
            // Returns the first SlicerCache3 whose Name equals name, or null when none does.
            get
            {
                SlicerCache3 result = null;
                foreach (var item in caches)
                {
                    var cacheData = item as SlicerCache3;
                    if (cacheData != null
                        && cacheData.Name == name)
                    {
                        result = cacheData;
                        break;
                    }
                }
                return result;
            }
            set
            {
                // Replaces the first cache with that name. When no cache has that name, nothing is
                // added.
                for (int i = 0; i < this.caches.Count; i++)
                {
                    var cacheData = this.caches[i] as SlicerCache3;
                    if (cacheData.Name == name)
                    {
                        this.caches[i] = value;
                        break;
                    }
                }
            }
        }

        #region ICollection<ISlicerCache2> 成员
        public int Count
        {
            get
            {
                return this.caches.Count;
            }
        }
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }
        public void Add(ISlicerCache2 cacheData)
        {
            this.caches.Add(cacheData);
        }
        /// <summary>
        /// Creates a cache for one table column. The checks run in order: null arguments, column
        /// existence, name and column uniqueness, then the cache is built and registered.
        /// </summary>
        public ISlicerCache2  Add(TableDefinition source, string sourceName
            , string name)
        {
            //source：数据源
            if (source == null)
            {
                throw new ArgumentNullException(LocalizedMessages.ExceptionSlicerNullSource);
            }
            //sourceName：字段名，就是列名
            if (sourceName == null)
            {
                throw new ArgumentNullException(LocalizedMessages.ExceptionSlicerNullSourceName);
            }
            // A column the table's indexer cannot find fails here, before any name handling.
            if (source.Columns[sourceName] == null)
            {
                throw new ArgumentException(LocalizedMessages.ExceptionSlicerSourceNameMissing
                    + sourceName);
            }
            //将name中的特定字符替换为"_"

            if (name != null)
            {
                // Each listed character becomes "_". Example: "Sales by-Region" becomes
                // "Sales_by_Region". A null name skips this step and is generated later.
                string[] charsToReplace = new string[] { "`", "~", "!", "@", "#", "$", "%", "^", "&", "*", "(", ")", "-", "+", " ", "{", "}", ";", "'", ",", ".", "/", "[", "]", ":", "\"", "<", ">", "?" };
                foreach (string c in charsToReplace)
                {
                    name = name.Replace(c, "_");
                }
            }


            // Throws when the name is already used, or when an existing cache already slices this
            // table (same Id) on the same column name. Both messages end with sourceName.
            foreach (var item in this)
            {
                SlicerCache3 cacheData = item as SlicerCache3;
                if (cacheData != null)
                {
                    if (cacheData.Name == name)
                    {
                        throw new ArgumentException(LocalizedMessages.ExceptionSlicerDuplicateNameCache
                            + sourceName);
                    }
                    if (cacheData.Table != null)
                    {
                        if (cacheData.Table.Id == source.Id)
                        {
                            if (cacheData.SourceName == sourceName)
                            {
                                throw new ArgumentException(LocalizedMessages.ExceptionSlicerDuplicateNameCache
                                    + sourceName);
                            }
                        }
                    }
                }
            }

            Core.Table.TableColumn viewField = null;
            // This second lookup compares names with case-sensitive equality and supplies the
            // column whose Options becomes the filter's ColumnId.
            foreach (var f in source.Columns)
            {
                if (f.Name == sourceName)
                {
                    viewField = f;
                    break;
                }
            }
            if (viewField == null)
            {
                throw new ArgumentException(LocalizedMessages.ExceptionSlicerTableColumnMissing
                    + sourceName);
            }

            // The cache belongs to the workbook of the table's sheet.
            var timelineCache = new SlicerCache3(source.Sheet.Book);
            timelineCache.SourceName = sourceName;

            timelineCache.Name = SlicerNameGenerator.CreateSlicerName(this, sourceName, name);
            timelineCache.Filter = new SlicerCacheFilter();
            timelineCache.Filter.TableIndex = source.Id;
            // Storing Options here is what ApplyTableFilter and FindByIndex later match against.
            timelineCache.Filter.ColumnId = viewField.Options;

            // The cache is added to this collection first, then to the table, and then a defined
            // name with the cache's name and "#N/A" is registered.
            this.Add(timelineCache);
            source.AddSlicerCache(timelineCache);
            source.Sheet.Book.CellMap.DefinedNames.Add(timelineCache.Name, "#N/A", false);
            return timelineCache;
        }

        /// <summary>
        /// Creates a cache for one pivot field. The checks mirror the table overload, but
        /// uniqueness is tested per pivot cache and the sort state is built before registration.
        /// </summary>
        public ISlicerCache2 Add(PivotTableModel source, string sourceName
            , string name)
        {
            //source：数据源
            if (source == null)
            {
                throw new ArgumentNullException(LocalizedMessages.ExceptionSlicerNullSource);
            }
            //sourceName：字段名，就是字段公式名
            if (sourceName == null)
            {
                throw new ArgumentNullException(LocalizedMessages.ExceptionSlicerNullSourceName);
            }
            PivotField field = null;
            foreach (var f in source.fields)
            {
                // The field is found by DisplayName with case-sensitive equality.
                if (f.DisplayName == sourceName)
                {
                    field = f;
                    break;
                }
            }
            if (field == null)
            {
                throw new ArgumentException(LocalizedMessages.ExceptionSlicerSourceNameMissing
                    + sourceName);
            }

            if (name != null)
            {
                string[] charsToReplace = new string[] { "`", "~", "!", "@", "#", "$", "%", "^", "&", "*", "(", ")", "-", "+", " ", "{", "}", ";", "'", ",", ".", "/", "[", "]", ":", "\"", "<", ">", "?" };
                foreach (string c in charsToReplace)
                {
                    name = name.Replace(c, "_");
                }
            }
            //检查name是否重复
            foreach (var item in this)
            {
                SlicerCache3 cacheData = item as SlicerCache3;
                if (cacheData != null)
                {
                    if (cacheData.Name == name)
                    {
                        throw new ArgumentException(LocalizedMessages.ExceptionSlicerDuplicateNameCache
                            + sourceName);
                    }
                    if (cacheData.Tables != null && cacheData.Tables.Count > 0)
                    {
                        // Two pivot tables count as the same source when their cache objects are
                        // the same reference. The object casts force a reference comparison.
                        if ((object)cacheData.Tables[0].cache == (object)source.cache)
                        {
                            if (cacheData.SourceName == sourceName)
                            {
                                throw new ArgumentException(LocalizedMessages.ExceptionSlicerDuplicateNameCache
                                    + sourceName);
                            }
                        }
                    }
                }
            }

            // The second lookup rebuilds the field's items when they are empty, so
            // RefreshSortState below has items to read.
            PivotField fieldS = null;
            foreach (var f in source.fields)
            {
                if (f.DisplayName == sourceName)
                {
                    if (f.Items.Count == 0)
                    {
                        f.RebuildItems();
                    }
                    fieldS = f;
                    break;
                }
            }
            if (fieldS == null)
            {
                throw new ArgumentException(LocalizedMessages.ExceptionSlicerPivotFieldMissing
                    + sourceName);
            }


            // The cache belongs to the workbook hosting the pivot table.
            var timelineCache = new SlicerCache3(source.Host.Workbook);
            timelineCache.SourceName = sourceName;
            timelineCache.Name = SlicerNameGenerator.CreateSlicerName(this, sourceName, name);
            timelineCache.Sources = new List<SlicerCacheSource>();
            var twf = new SlicerCacheSource();
            twf.SheetId = source.Host.SheetId;
            twf.TableName = source.customListName;
            timelineCache.Sources.Add(twf);
            // Must run after the source entry is added, because RefreshSortState resolves
            // Tables[0] from Sources.
            timelineCache.RefreshSortState();

            this.caches.Add(timelineCache);
            source.Host.Workbook.CellMap.DefinedNames.Add(timelineCache.Name, "#N/A", false);
            // Subscribing comes last, after the cache is stored and its defined name added.
            source.Subscribe(timelineCache);
            return timelineCache;
        }



        public void Clear()
        {
            this.caches.Clear();
        }
        public bool Contains(ISlicerCache2 item)
        {
            return this.caches.Contains(item);
        }
        /// <summary>
        /// Name lookup over SlicerCache3 entries with case-sensitive equality. Entries of other
        /// types never match.
        /// </summary>
        public bool Contains(string key)
        {
            foreach (var item in this.caches)
            {
                SlicerCache3 cacheData = item as SlicerCache3;
                if (cacheData != null
                    && cacheData.Name == key)
                {
                    return true;
                }
            }
            return false;
        }
        public void CopyTo(ISlicerCache2[] array, int arrayIndex)
        {
            this.caches.CopyTo(array, arrayIndex);
        }
        #endregion

        #region IEnumerable<ISlicerCache2> 成员
        public IEnumerator<ISlicerCache2> GetEnumerator()
        {
            return this.caches.GetEnumerator();
        }
        #endregion

        #region IList<ISlicerCache2> 成员
        public int IndexOf(ISlicerCache2 item)
        {
            return this.caches.IndexOf(item);
        }
        public void Insert(int index, ISlicerCache2 item)
        {
            this.caches.Insert(index, item);
        }
        public bool Remove(ISlicerCache2 item)
        {
            return this.caches.Remove(item);
        }
        public void RemoveAt(int index)
        {
            this.caches.RemoveAt(index);
        }
        #endregion

        #region IEnumerable 成员
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.caches.GetEnumerator();
        }
        #endregion
    }
    
    /// <summary>
    /// Produces default names for new slicer caches and timeline caches by appending a counter
    /// until the name is unused.
    /// </summary>
    internal class SlicerNameGenerator
    {
        /// <summary>
        /// A given name is returned unchanged. Callers have already sanitized it and checked it for
        /// duplicates.
        /// </summary>
        public static string CreateSlicerName(SlicerCacheCollection2 collection, string sourceName, string name)
        {
            string key = null;
            if (name == null)
            {
                // The same character set as the Add overloads is replaced with "_" in sourceName
                // before building candidates.
                string[] charsToReplace = new string[] { "`", "~", "!", "@", "#", "$", "%", "^", "&", "*", "(", ")", "-", "+", " ", "{", "}", ";", "'", ",", ".", "/", "[", "]", ":", "\"", "<", ">", "?" };
                foreach (string c in charsToReplace)
                {
                    sourceName = sourceName.Replace(c, "_");
                }

                // The first candidate is tried without a number, then 1, 2 and so on. Example:
                // "Unit Price" with "Slicer_Unit_Price" already taken gives "Slicer_Unit_Price1".
                for (int i = 0; i < Int32.MaxValue; i++)
                {
                    string candidate = null;
                    if (i == 0)
                    {
                        candidate = "Slicer_" + sourceName;
                    }
                    else
                    {
                        candidate = "Slicer_" + sourceName + i.ToString();
                    }

                    bool unique = true;
                    // Only SlicerCache3 entries are checked, comparing their Name with
                    // case-sensitive equality.
                    foreach (ISlicerCache2 item in collection)
                    {
                        SlicerCache3 cache = item as SlicerCache3;
                        if (cache != null)
                        {
                            if (cache.Name == candidate)
                            {
                                unique = false;
                                break;
                            }
                        }
                    }

                    if (unique)
                    {
                        key = candidate;
                        break;
                    }
                }
            }
            else
            {
                key = name;
            }
            return key;
        }
        /// <summary>
        /// Works like CreateSlicerName with the prefix "NativeTimeline_", but checks candidates
        /// against SlicerCache4.FieldName in the given list.
        /// </summary>
        public static string CreateTimelineName(SlicerCacheList caches, string sourceName, string name)
        {
            string key = null;
            if (name == null)
            {
                string[] charsToReplace = new string[] { "`", "~", "!", "@", "#", "$", "%", "^", "&", "*", "(", ")", "-", "+", " ", "{", "}", ";", "'", ",", ".", "/", "[", "]", ":", "\"", "<", ">", "?" };
                foreach (string c in charsToReplace)
                {
                    sourceName = sourceName.Replace(c, "_");
                }

                for (int i = 0; i < Int32.MaxValue; i++)
                {
                    string candidate = null;
                    if (i == 0)
                    {
                        candidate = "NativeTimeline_" + sourceName;
                    }
                    else
                    {
                        candidate = "NativeTimeline_" + sourceName + i.ToString();
                    }

                    bool unique = true;
                    // Items that are not SlicerCache4 are ignored during the uniqueness check.
                    foreach (DrawingObject item in caches)
                    {
                        SlicerCache4 cache = item as SlicerCache4;
                        if (cache != null)
                        {
                            if (cache.FieldName == candidate)
                            {
                                unique = false;
                                break;
                            }
                        }
                    }

                    if (unique)
                    {
                        key = candidate;
                        break;
                    }
                }
            }
            else
            {
                key = name;
            }
            return key;
        }
    }
}
