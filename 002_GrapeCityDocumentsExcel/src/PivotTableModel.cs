/*
 * Holds the layout and settings of one pivot table on a worksheet, and turns grid positions into
 * the scopes that pivot formats use. Field membership lives in the RowAxisItems, ColumnAxisItems,
 * PageFields and DataFields lists, where the entry -2 stands for the values (data fields) on an
 * axis. The row and column header lists built by PivotLayoutEngine, together with FirstRow,
 * FirstColumn, LabelRowCount and DataColumnOffset, drive every area property, and lazily cached
 * copies of these areas feed hit testing. Changing a setting usually calls RequestRefresh, which
 * rebuilds the table through the layout engine unless refresh is suppressed, suspended or already
 * running, and then tells weakly held observers. When the shared PivotCache changes its fields
 * through grouping, ungrouping or a reload, each table linked to that cache records where the
 * affected fields sat, rebuilds its Fields list, and puts them back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Pivot table state kept on a worksheet. Host is only available when the owner inherited from
    /// SheetBase is a PivotTableManager. The layout engine, format provider and painter are created
    /// in the constructor and each receives this instance.
    /// </summary>
    internal class PivotTableModel : SheetBase
    {
        /// <summary>
        /// Does the heavy work: RebuildPivotTable in Recalculate, the metrics in NotifyRefreshed,
        /// and the GetPivotData formulas, range lookups and field-name lookups.
        /// </summary>
        private readonly PivotLayoutEngine layoutEngine;
        /// <summary>
        /// Answers the style, text and border queries from GetDataCells, GetLabelCells,
        /// GetItemCells and GetTotalCells.
        /// </summary>
        private readonly PivotFormatProvider formatProvider;
        private IWorksheet2 sheet;
        private int firstRow;
        private int firstColumn;
        /// <summary>
        /// Starts at -1 and is set to 1 by ClearAllFields. HitTest treats label rows whose offset
        /// is at or past this count as column-label rows.
        /// </summary>
        private int labelColumnCount = -1;
        /// <summary>
        /// Rows of labels above the first data row, so DataStartRow is FirstRow plus this count,
        /// and RowSpan adds the row header count to it.
        /// </summary>
        private int labelRowCount;
        /// <summary>
        /// Columns of row labels to the left of the data, so DataStartColumn is FirstColumn plus
        /// this offset.
        /// </summary>
        private int dataColumnOffset;
        /// <summary>
        /// Rows used by page fields above the table. When it is above zero, PageFieldArea and
        /// HeaderStartRow both begin at FirstRow - OutlineIndent - 1.
        /// </summary>
        private int outlineIndent;
        /// <summary>
        /// Sets the page-field width as OutlineLevels * 3 - 1 columns, and when above zero widens
        /// EndColumn to at least StartColumn + 2 * OutlineLevels.
        /// </summary>
        private int outlineLevels;

        /// <summary>
        /// One entry per data row, each linked to a PivotCellNode chain whose Parent links lead
        /// outward to the outermost item. The entry is null until a layout fills it, and the
        /// RowHeaders getter asks for a refresh while it is null.
        /// </summary>
        internal List<SubtotalSettings> rowHeaders;
        /// <summary>
        /// One entry per data column, built and used the same way as rowHeaders.
        /// </summary>
        internal List<SubtotalSettings> columnHeaders;

        /// <summary>
        /// Clone of the settings taken when IsSuspended turns on, replaced by each Recalculate run
        /// while suspended, and copied back onto this model when suspension ends.
        /// </summary>
        private PivotTableModel pendingSnapshot;
        private bool isSuspended;
        private bool isRefreshing;
        /// <summary>
        /// Guards Recalculate against being entered again while the layout engine is rebuilding.
        /// </summary>
        private bool isRecalculating;
        /// <summary>
        /// Set after the first Recalculate finishes, even one that threw.
        /// </summary>
        private bool hasCalculated;
        private bool autoRefresh = true;

        /// <summary>
        /// Weak references, so registering an observer does not keep it alive. Dead entries are
        /// pruned by AddObserver and NotifyObservers.
        /// </summary>
        private readonly List<WeakReference> observers = new List<WeakReference>();
        /// <summary>
        /// Strong list of reset listeners, called before a reset by ClearAllFields and after it
        /// through OnAfterReset.
        /// </summary>
        private readonly List<PivotNotifier> subscribers = new List<PivotNotifier>();

        /// <summary>
        /// Null until ResetSelection first runs.
        /// </summary>
        private CellRange3 selectedRegions;

        /// <summary>
        /// Lazy copies of the matching area properties, filled on first read by the Cached...Value
        /// getters and emptied by ClearRegionCache. After the layout changes they keep returning
        /// the old geometry until that method runs.
        /// </summary>
        private CellRange? cachedColumnHeaderArea;
        private CellRange? cachedGrandColumnArea;
        private CellRange? cachedRowHeaderArea;
        private CellRange? cachedColumnFieldArea;
        private CellRange? cachedRowLabelsArea;
        private CellRange? cachedColumnLabelsArea;
        private CellRange? cachedDataArea;
        private CellRange? cachedRowTotalsArea;
        private CellRange? cachedColumnTotalsArea;
        private CellRange? cachedRowAxisArea;
        private CellRange? cachedColumnAxisArea;

        /// <summary>
        /// When true, RequestRefresh returns at once, whatever the suspension and refresh flags
        /// are.
        /// </summary>
        public bool SuppressRefresh;
        private object tag;
        public bool ShowRowGrandTotals = true;
        public bool ShowColumnGrandTotals = true;
        public bool ShowRowSubtotals = true;
        public bool ShowColumnSubtotals = true;
        public bool ShowRowHeaders = true;
        public bool ShowColumnHeaders = true;
        public bool ShowEmptyRows;
        public int FieldSortIndex = -1;
        /// <summary>
        /// Returned by WorkbookIndex while the table has no host manager, and carried over by
        /// CopySettings.
        /// </summary>
        public int storedIndex;
        private BoolOptions style = new BoolOptions();
        public string DataCaption;
        public int PageFieldIndex = -1;
        public bool ShowsPageLayout = true;
        public string RowCaption;
        /// <summary>
        /// Selects the compact geometry: row labels share a single column in RowLabelsArea and
        /// RowHeaderArea, and column field buttons take one cell. It also decides whether
        /// IsCompactLayout, IsOutlineLayout or IsTabularLayout is true.
        /// </summary>
        public bool CompactLayout = true;
        /// <summary>
        /// Besides its own use, RowLevelPositions reads it to decide whether the row after a -2
        /// entry stays on the same level, and HasCheckedColumns returns it when no column field is
        /// compact.
        /// </summary>
        public bool ShowSubtotalsFirst = true;
        public int MaxPageItems = 5;
        public bool AllowDrillDown = true;
        /// <summary>
        /// Replaced in the constructor by the localized text for the workbook culture.
        /// </summary>
        public string ValuesLabel = "Values";
        public bool ShowFieldButtons;
        public bool ShowFilterButtons;
        public bool RepeatLabels = true;
        public bool FillEmptyCells = true;
        public bool ShowExpandButtons = true;
        public string CaptionText;
        public bool ShowErrorsAsEmpty;
        public bool PreserveFormatting;
        /// <summary>
        /// Replaced in the constructor by the localized grand-total text for the workbook culture.
        /// </summary>
        public string RowTotalLabel;
        public bool AutoSizeColumns;
        public bool ShowDataHeaders;
        /// <summary>
        /// Zero-based store behind the one-based DisplayIndex property.
        /// </summary>
        public int displayOffset;
        public bool ShowItemCounts;
        public bool HideEmptyFields;
        public bool ShowsRowTotals;
        /// <summary>
        /// Copied by CopySettings and not read elsewhere in this class.
        /// </summary>
        public int IndentLevels = 3;
        private string displayLabel;
        public bool AllowFieldRemoval;
        public string CellStyleName;
        /// <summary>
        /// Set to true by the constructor. With CompactLayout off, it picks outline (true) or
        /// tabular (false) layout, and SyncFlags copies it onto every field as UseTabularLayout.
        /// </summary>
        public bool ExpandedByDefault;
        /// <summary>
        /// Set to true by the constructor. While false, ColumnSpan counts at least one column per
        /// column axis entry even when fewer column headers exist.
        /// </summary>
        public bool SkipSubtotalPadding;
        private bool outlineMode;
        public string RowFieldTitle;
        private int gridColumns;
        public bool ShowHeaderRow = true;
        public bool ShowBorders;
        public bool ShowTotalsRow;
        public bool ShowColumnLabels = true;
        public string SortLabel;
        public bool ShowRowLabelsHeader = true;
        public bool AllowMultiSelect = true;
        public bool HasHiddenItems = true;
        public bool ApplyColumnWidths = true;
        public bool PrintTitles = true;
        public bool ShowPageBreaks = true;
        public bool ColumnsAutoFit = true;
        public bool ShowGrandTotals;
        public bool AllowLayoutChange = true;
        public bool ShowBlankRows = true;
        public bool ShowDrillButtons = true;
        public bool ShowEmptyCaptions = true;
        public bool ApplyStyles;
        public string ReportFilterLabel;
        public int MaxDepth = 5;
        /// <summary>
        /// Backing value for AutoFitColumns. Writing the field directly skips the auto-fit that the
        /// property setter applies.
        /// </summary>
        public bool autoFit = true;
        public string DefaultTitle;
        public bool AllowFieldDrag = true;
        public bool KeepRowPosition = true;
        public bool ShowGridlines;
        private bool allowFiltering = true;
        private bool allowSorting = true;
        private bool allowGrouping;

        public string Name;
        public string Description;
        public string ProviderName;
        /// <summary>
        /// Cache shared with any other table built on it. Field names, group ranges and item groups
        /// are read from it, and GetLinkedTables asks it which tables depend on it.
        /// </summary>
        public PivotTable2 PivotCache;
        /// <summary>
        /// Moved together with the anchor by Offset and copied by CopySettings.
        /// </summary>
        public CellRange DataBounds;
        /// <summary>
        /// Moved by Offset but not copied by CopySettings.
        /// </summary>
        public CellRange SourceBounds;
        /// <summary>
        /// After SyncFieldsWithCache this holds one field per cache field, in cache order. Much of
        /// the code indexes it by FieldIndex, so a field's position must equal its FieldIndex.
        /// </summary>
        public List<PivotField> Fields;
        /// <summary>
        /// Per-row-axis-entry level cache built lazily by RowLevelPositions.
        /// </summary>
        private List<int> rowLevelPositions;
        /// <summary>
        /// Field indexes in the order they nest on rows, outermost first. The entry -2 places the
        /// values on this axis.
        /// </summary>
        public List<int> RowAxisItems;
        /// <summary>
        /// Field indexes nesting on columns, outermost first. The entry -2 places the values here,
        /// and this is where MoveFieldCore adds it once a second data field arrives.
        /// </summary>
        public List<int> ColumnAxisItems;
        /// <summary>
        /// First holds the field index and Third the selected item index, a negative Third meaning
        /// no single item, as read by CapturePageSelections and GetPageScope.
        /// </summary>
        public List<SortKeyInfo> PageFields;
        public List<DataFieldModel> DataFields;
        /// <summary>
        /// Pivot formats, each a scope built by the Get...Scope methods plus a StyleIndex into the
        /// workbook's DxfTable. SetCellFormat merges into an entry whose scope is equal.
        /// </summary>
        public List<CellFormatRule> Formats;
        /// <summary>
        /// Rebuilt from scratch by RebuildGroups, one entry for each conditional format rule that
        /// lies inside the data area.
        /// </summary>
        public List<ConditionalFormatGroup> RowGroups;
        public List<PivotFilterRule> Filters;
        public List<PivotSortRule> Sorts;
        public List<int> HiddenRowItems;
        public List<int> HiddenColumnItems;
        public string ExtraText;
        public bool AllowZoom;
        public bool AllowResize;
        public bool AllowCopy;
        public bool AllowPaste;
        public bool AllowExport;
        private PivotPainter painter;

        /// <summary>
        /// Opaque value for callers. The model does not read it, and CopySettings does not copy it.
        /// </summary>
        public object Tag
        {
            get
            {
                return tag;
            }
            set
            {
                tag = value;
            }
        }

        public BoolOptions Style
        {
            get
            {
                return style;
            }
            set
            {
                style = value;
            }
        }

        /// <summary>
        /// Index of this table's PivotCache in the workbook's filtered-table list, or storedIndex
        /// while there is no host. It is -1 when the host's list does not contain the cache.
        /// </summary>
        public int WorkbookIndex
        {
            get
            {
                if (Host == null)
                {
                    return storedIndex;
                }
                return ((TableManager)Host.Worksheet.Workbook.TableManager).FilteredTables.IndexOf(PivotCache);
            }
        }

        /// <summary>
        /// True when the values entry (-2) is on the row axis.
        /// </summary>
        public bool HasDataFieldsInRows
        {
            get
            {
                return RowAxisItems.Contains(-2);
            }
        }

        public IWorksheet2 Sheet
        {
            get
            {
                return sheet;
            }
            set
            {
                sheet = value;
            }
        }

        public bool HasCalculated
        {
            get
            {
                return hasCalculated;
            }
        }

        public PivotTableModel PendingSnapshot
        {
            get
            {
                return pendingSnapshot;
            }
        }

        /// <summary>
        /// Position of the -2 entry, looked up in the row list when it is there and in the column
        /// list otherwise. It is -1 when neither axis holds it.
        /// </summary>
        public int DataFieldIndex
        {
            get
            {
                int index = -1;
                if (HasDataFieldsInRows)
                {
                    index = RowAxisItems.IndexOf(-2);
                }
                else
                {
                    index = ColumnAxisItems.IndexOf(-2);
                }
                return index;
            }
        }

        /// <summary>
        /// Turning suspension on clones the current settings into pendingSnapshot. Turning it off
        /// copies that snapshot back onto this model, so the model ends with the state of the last
        /// snapshot, taken either at suspension or by a Recalculate during it. Setting the current
        /// value again does nothing.
        /// </summary>
        public bool IsSuspended
        {
            get
            {
                return isSuspended;
            }
            set
            {
                if (isSuspended != value)
                {
                    isSuspended = value;
                    if (isSuspended)
                    {
                        pendingSnapshot = Clone();
                        return;
                    }
                    if (pendingSnapshot != null)
                    {
                        // The settings are copied before the snapshot is cleared, because
                        // CopySettings reads from it.
                        CopySettings(this, pendingSnapshot);
                        pendingSnapshot = null;
                    }
                }
            }
        }

        internal bool IsRefreshing
        {
            get
            {
                return isRefreshing;
            }
            set
            {
                isRefreshing = value;
            }
        }

        /// <summary>
        /// Null when the owner is missing or is not a PivotTableManager. WorkbookIndex,
        /// RefreshRange and HostData depend on it.
        /// </summary>
        public PivotTableManager Host
        {
            get
            {
                return base.Owner as PivotTableManager;
            }
        }

        /// <summary>
        /// Reads Host without a null check, so it needs an owning PivotTableManager.
        /// </summary>
        public TableStyleSheet HostData
        {
            get
            {
                return Host.Cache;
            }
        }

        /// <summary>
        /// Besides refreshing on change, GetHitArea checks this flag: while it is false, the row
        /// and column field button areas hit-test as Outside.
        /// </summary>
        public bool AutoRefresh
        {
            get
            {
                return autoRefresh;
            }
            set
            {
                if (autoRefresh != value)
                {
                    autoRefresh = value;
                    // Changing this flag to true starts a refresh at once unless refresh is
                    // suppressed, suspended or running.
                    RequestRefresh();
                }
            }
        }

        public bool ShowsRowTotalsFlag
        {
            get
            {
                return ShowsRowTotals;
            }
            set
            {
                if (ShowsRowTotals != value)
                {
                    ShowsRowTotals = value;
                    RequestRefresh();
                }
            }
        }

        /// <summary>
        /// One-based view of displayOffset. Setting 3 stores 2 and refreshes, while setting the
        /// value already shown does nothing.
        /// </summary>
        public int DisplayIndex
        {
            get
            {
                return displayOffset + 1;
            }
            set
            {
                if (displayOffset != value - 1)
                {
                    displayOffset = value - 1;
                    RequestRefresh();
                }
            }
        }

        public bool OutlineMode
        {
            get
            {
                return outlineMode;
            }
            set
            {
                if (outlineMode != value)
                {
                    outlineMode = value;
                    RequestRefresh();
                }
            }
        }

        /// <summary>
        /// Refreshes only when the value actually changes, like the other change-checked setters
        /// here.
        /// </summary>
        public int GridColumns
        {
            get
            {
                return gridColumns;
            }
            set
            {
                if (gridColumns != value)
                {
                    gridColumns = value;
                    RequestRefresh();
                }
            }
        }

        public string Caption
        {
            get
            {
                return CaptionText;
            }
            set
            {
                if (CaptionText != value)
                {
                    CaptionText = value;
                    RequestRefresh();
                }
            }
        }

        public bool ShowGrandTotalsFlag
        {
            get
            {
                return ShowGrandTotals;
            }
            set
            {
                if (ShowGrandTotals != value)
                {
                    ShowGrandTotals = value;
                    RequestRefresh();
                }
            }
        }

        public string DisplayLabel
        {
            get
            {
                return displayLabel;
            }
            set
            {
                if (displayLabel != value)
                {
                    displayLabel = value;
                    RequestRefresh();
                }
            }
        }

        public bool ShowDrillButtonsFlag
        {
            get
            {
                return ShowDrillButtons;
            }
            set
            {
                if (ShowDrillButtons != value)
                {
                    ShowDrillButtons = value;
                    RequestRefresh();
                }
            }
        }

        /// <summary>
        /// Plain flag with no refresh, unlike the change-checked setters above.
        /// </summary>
        public bool AllowFiltering
        {
            get
            {
                return allowFiltering;
            }
            set
            {
                allowFiltering = value;
            }
        }

        public bool AllowSorting
        {
            get
            {
                return allowSorting;
            }
            set
            {
                allowSorting = value;
            }
        }

        public bool AllowGrouping
        {
            get
            {
                return allowGrouping;
            }
            set
            {
                allowGrouping = value;
            }
        }

        public bool IsCompactLayout()
        {
            return CompactLayout;
        }

        /// <summary>
        /// Exactly one of the three layout tests is true: compact wins outright, and otherwise
        /// ExpandedByDefault picks outline over tabular.
        /// </summary>
        public bool IsOutlineLayout()
        {
            return !CompactLayout && ExpandedByDefault;
        }

        public bool IsTabularLayout()
        {
            return !CompactLayout && !ExpandedByDefault;
        }

        /// <summary>
        /// Top row of the block including page fields. With FirstRow 10 and OutlineIndent 2 it is
        /// 10 - 3 = 7, the same row where PageFieldArea starts.
        /// </summary>
        public int HeaderStartRow
        {
            get
            {
                int row = FirstRow;
                if (OutlineIndent > 0)
                    row -= OutlineIndent + 1;
                return row;
            }
        }

        /// <summary>
        /// FirstRow plus RowSpan, so the row just past the table's last row.
        /// </summary>
        public int EndRow
        {
            get
            {
                return FirstRow + RowSpan;
            }
        }

        public int StartColumn
        {
            get
            {
                return FirstColumn;
            }
        }

        /// <summary>
        /// With outline levels, the end column is at least StartColumn + 2 * OutlineLevels. For
        /// FirstColumn 2, ColumnSpan 3 and OutlineLevels 2 it is Math.Max(5, 6) = 6.
        /// </summary>
        public int EndColumn
        {
            get
            {
                if (OutlineLevels > 0)
                {
                    return Math.Max(FirstColumn + ColumnSpan, StartColumn + 2 * OutlineLevels);
                }
                return FirstColumn + ColumnSpan;
            }
        }

        public int FirstRow
        {
            get
            {
                return firstRow;
            }
            set
            {
                firstRow = value;
            }
        }

        /// <summary>
        /// Label rows plus one row per row header. Reading RowHeaders while it is null asks for a
        /// refresh first.
        /// </summary>
        public int RowSpan
        {
            get
            {
                return LabelRowCount + (RowHeaders != null ? RowHeaders.Count : 0);
            }
        }

        public int FirstColumn
        {
            get
            {
                return firstColumn;
            }
            set
            {
                firstColumn = value;
            }
        }

        /// <summary>
        /// Width is the column header count, or at least the column axis entry count when padding
        /// is not skipped. With no column fields it becomes the data field count instead, and the
        /// row-label offset is added at the end. For example, offset 1 with 4 headers gives 5, and
        /// offset 1 with no column fields and 2 data fields gives 3.
        /// </summary>
        public int ColumnSpan
        {
            get
            {
                int width = ColumnHeaders != null ? ColumnHeaders.Count : 0;
                if (!SkipSubtotalPadding)
                {
                    // Runs only while SkipSubtotalPadding is false.
                    width = Math.Max(width, ColumnAxisItems.Count);
                }

                // Checked after the padding step, so a table with no column fields is sized by its
                // data fields alone.
                if (ColumnAxisItems.Count == 0)
                {
                    width = DataFields.Count;
                }

                return DataColumnOffset + width;
            }
        }

        /// <summary>
        /// Full table rectangle when it has both rows and columns. Otherwise it is a single cell at
        /// the anchor when page fields exist, or a fixed 18-row by 3-column block.
        /// </summary>
        public CellRange Area
        {
            get
            {
                if (RowSpan > 0 && ColumnSpan > 0)
                    return new CellRange(FirstRow, FirstColumn, RowSpan, ColumnSpan);

                if (PageFields.Count > 0)
                    return new CellRange(FirstRow, FirstColumn, 1, 1);

                return new CellRange(FirstRow, FirstColumn, 18, 3);
            }
        }

        /// <summary>
        /// Page field block first, when page fields exist, then the table itself.
        /// </summary>
        public CellRange2 AreaList
        {
            get
            {
                CellRange2 collection = new CellRange2();
                if (PageFields.Count > 0)
                {
                    collection.Add(PageFieldArea);
                }
                collection.Add(Area);
                return collection;
            }
        }

        /// <summary>
        /// Returns the default, all-zero range when there are no page fields. For FirstRow 10,
        /// OutlineIndent 2 and OutlineLevels 1 it starts at row 7, column FirstColumn, and spans 2
        /// rows and 2 columns.
        /// </summary>
        public CellRange PageFieldArea
        {
            get
            {
                CellRange range = default(CellRange);
                if (PageFields.Count > 0)
                {
                    range.Row = FirstRow - OutlineIndent - 1;
                    range.Column = FirstColumn;
                    range.RowCount = OutlineIndent;
                    range.ColumnCount = OutlineLevels * 3 - 1;
                }
                return range;
            }
        }

        /// <summary>
        /// Cells beside the row headers and below the column headers, one row per row header and
        /// one column per column header.
        /// </summary>
        public CellRange DataArea
        {
            get
            {
                return new CellRange()
                {
                    Row = FirstRow + LabelRowCount,
                    Column = FirstColumn + DataColumnOffset,
                    RowCount = RowHeaders != null ? RowHeaders.Count : 0,
                    ColumnCount = ColumnHeaders != null ? ColumnHeaders.Count : 0
                };
            }
        }

        /// <summary>
        /// Rightmost column(s) of the data area: one column, or one per data field when -2 is on
        /// columns. For DataStartColumn 3, 6 column headers and 2 data fields on columns it starts
        /// at column 7 and spans 2. It is left empty while ShowsPageLayout is false.
        /// </summary>
        public CellRange ColumnTotalsArea
        {
            get
            {
                CellRange range = default(CellRange);
                if (ShowsPageLayout)
                {
                    int dataFieldCount = ColumnAxisItems.Contains(-2) ? DataFields.Count : 1;
                    range.Row = DataStartRow;
                    range.Column = DataStartColumn + (ColumnHeaders != null ? ColumnHeaders.Count : 0) - dataFieldCount;
                    range.RowCount = RowHeaders != null ? RowHeaders.Count : 0;
                    range.ColumnCount = dataFieldCount;
                }
                return range;
            }
        }

        /// <summary>
        /// Same columns as ColumnTotalsArea but in the column label rows, starting just below
        /// FirstRow and spanning one row per column axis entry.
        /// </summary>
        public CellRange ColumnAxisArea
        {
            get
            {
                CellRange range = default(CellRange);
                if (ShowsPageLayout)
                {
                    int dataFieldCount = ColumnAxisItems.Contains(-2) ? DataFields.Count : 1;
                    range.Row = FirstRow + 1;
                    range.Column = DataStartColumn + (ColumnHeaders != null ? ColumnHeaders.Count : 0) - dataFieldCount;
                    range.RowCount = ColumnAxisItems.Count;
                    range.ColumnCount = dataFieldCount;
                }
                return range;
            }
        }

        /// <summary>
        /// Bottom row(s) of the data area: one row, or one per data field when -2 is on rows,
        /// across every data column. It is empty while ShowsPageLayout is false.
        /// </summary>
        public CellRange RowTotalsArea
        {
            get
            {
                CellRange range = default(CellRange);
                if (ShowsPageLayout)
                {
                    int dataFieldCount = RowAxisItems.Contains(-2) ? DataFields.Count : 1;
                    range.Row = DataStartRow + (RowHeaders != null ? RowHeaders.Count : 0) - dataFieldCount;
                    range.Column = DataStartColumn;
                    range.RowCount = dataFieldCount;
                    range.ColumnCount = ColumnHeaders != null ? ColumnHeaders.Count : 0;
                }
                return range;
            }
        }

        /// <summary>
        /// Row-label cells beside RowTotalsArea, one column in compact layout and one per row axis
        /// entry otherwise.
        /// </summary>
        public CellRange RowAxisArea
        {
            get
            {
                CellRange range = default(CellRange);
                if (ShowsPageLayout)
                {
                    int dataFieldCount = RowAxisItems.Contains(-2) ? DataFields.Count : 1;
                    range.Row = DataStartRow + (RowHeaders != null ? RowHeaders.Count : 0) - dataFieldCount;
                    range.Column = FirstColumn;
                    range.RowCount = dataFieldCount;
                    if (CompactLayout)
                        range.ColumnCount = 1;
                    else
                        range.ColumnCount = RowAxisItems.Count;
                }
                return range;
            }
        }

        public int DataStartRow
        {
            get
            {
                return FirstRow + LabelRowCount;
            }
        }

        public int DataStartColumn
        {
            get
            {
                return FirstColumn + DataColumnOffset;
            }
        }

        /// <summary>
        /// Row-label cells above the grand-total rows. The row count drops the cached RowAxisArea
        /// rows, and drops one more row per data field when -2 is on rows. This depends on the
        /// cached RowAxisArea being current.
        /// </summary>
        public CellRange RowLabelsArea
        {
            get
            {
                CellRange range = new CellRange()
                {
                    Row = DataStartRow,
                    Column = FirstColumn,
                    RowCount = RowHeaders != null ? RowHeaders.Count - CachedRowAxisAreaValue.RowCount : 0,
                    ColumnCount = CompactLayout ? 1 : DataColumnOffset
                };
                if (range.RowCount > 0 && RowAxisItems.Contains(-2))
                {
                    range.RowCount -= DataFields.Count;
                }
                return range;
            }
        }

        /// <summary>
        /// Column label block over the data columns. When column fields exist, the first label row
        /// holds their buttons, so the block starts one row lower and is one row shorter.
        /// </summary>
        public CellRange ColumnLabelsArea
        {
            get
            {
                bool hasColumnFields = ColumnAxisItems.Count > 0;

                CellRange range = new CellRange()
                {
                    Row = hasColumnFields ? FirstRow + 1 : FirstRow,
                    Column = DataStartColumn,
                    ColumnCount = ColumnHeaders != null ? ColumnHeaders.Count : 0,
                    RowCount = hasColumnFields ? LabelRowCount - 1 : LabelRowCount
                };

                // When values are on columns, the trailing data-field total columns are left out
                // of the label block.
                if (range.ColumnCount > 0 && ColumnAxisItems.Contains(-2))
                {
                    range.ColumnCount -= DataFields.Count;
                }

                return range;
            }
        }

        /// <summary>
        /// Top-left corner above the row labels, spanning the column field rows plus one more when
        /// there are no row fields. It is empty when there are no column fields.
        /// </summary>
        public CellRange ColumnHeaderArea
        {
            get
            {
                if (ColumnAxisItems.Count == 0)
                {
                    return CellRange.Empty;
                }
                return new CellRange()
                {
                    Row = FirstRow,
                    Column = FirstColumn,
                    RowCount = RowAxisItems.Count == 0 ? ColumnAxisItems.Count + 1 : ColumnAxisItems.Count,
                    ColumnCount = CompactLayout ? 1 : DataColumnOffset
                };
            }
        }

        /// <summary>
        /// Last label row over the row-label columns, where the row field buttons sit. It is empty
        /// when there are no row fields.
        /// </summary>
        public CellRange RowHeaderArea
        {
            get
            {
                if (RowAxisItems.Count == 0)
                {
                    return CellRange.Empty;
                }
                return new CellRange()
                {
                    Row = FirstRow + LabelRowCount - 1,
                    RowCount = 1,
                    Column = FirstColumn,
                    ColumnCount = CompactLayout ? 1 : RowAxisItems.Count
                };
            }
        }

        /// <summary>
        /// First row over the data columns, holding one button cell, or one per column field
        /// outside compact layout. It is empty when there are no column fields.
        /// </summary>
        public CellRange ColumnFieldArea
        {
            get
            {
                if (ColumnAxisItems.Count == 0)
                {
                    return CellRange.Empty;
                }
                return new CellRange()
                {
                    Row = FirstRow,
                    RowCount = 1,
                    Column = FirstColumn + DataColumnOffset,
                    ColumnCount = CompactLayout ? 1 : ColumnAxisItems.Count
                };
            }
        }

        /// <summary>
        /// Rest of the first row to the right of the column field buttons. In compact layout with 5
        /// column headers it starts at DataStartColumn + 1 and spans 4 columns.
        /// </summary>
        public CellRange GrandColumnArea
        {
            get
            {
                if (ColumnAxisItems.Count == 0)
                {
                    return CellRange.Empty;
                }
                return new CellRange()
                {
                    Row = FirstRow,
                    RowCount = 1,
                    Column = DataStartColumn + (CompactLayout ? 1 : ColumnAxisItems.Count),
                    ColumnCount = (ColumnHeaders != null ? ColumnHeaders.Count : 0) - (CompactLayout ? 1 : ColumnAxisItems.Count)
                };
            }
        }

        public int LabelColumnCount
        {
            get
            {
                return labelColumnCount;
            }
            set
            {
                labelColumnCount = value;
            }
        }

        public int LabelRowCount
        {
            get
            {
                return labelRowCount;
            }
            set
            {
                labelRowCount = value;
            }
        }

        public int DataColumnOffset
        {
            get
            {
                return dataColumnOffset;
            }
            set
            {
                dataColumnOffset = value;
            }
        }

        public int OutlineIndent
        {
            get
            {
                return outlineIndent;
            }
            set
            {
                outlineIndent = value;
            }
        }

        public int OutlineLevels
        {
            get
            {
                return outlineLevels;
            }
            set
            {
                outlineLevels = value;
            }
        }

        /// <summary>
        /// Gives the display level of each row axis entry and is built once, then reused until the
        /// setter replaces it. An entry stays on the previous entry's level when that entry's field
        /// is compact, or, after a -2 entry, when ShowSubtotalsFirst is set. For RowAxisItems [0,
        /// 1, 2], where field 0 is compact and field 1 is not, the result is [0, 0, 1].
        /// </summary>
        public List<int> RowLevelPositions
        {
            get
            {
                if (rowLevelPositions == null)
                {
                    List<int> positions = new List<int>();
                    bool sharesLevel = false;
                    int level = -1;
                    for (int i = 0; i < RowAxisItems.Count; i++)
                    {
                        if (!sharesLevel)
                        {
                            level++;
                        }
                        positions.Add(level);

                        // Non-negative entries index Fields directly, so a stale index here would
                        // throw.
                        int fieldIndex = RowAxisItems[i];
                        if (fieldIndex == -2)
                        {
                            sharesLevel = ShowSubtotalsFirst;
                        }
                        else
                        {
                            sharesLevel = Fields[fieldIndex].IsCompact;
                        }
                    }
                    rowLevelPositions = positions;
                }

                return rowLevelPositions;
            }
            set
            {
                rowLevelPositions = value;
            }
        }

        /// <summary>
        /// When no layout exists yet, asks for a refresh in the expectation that the layout engine
        /// fills rowHeaders. If refresh is suppressed, suspended or running, the result can still
        /// be null.
        /// </summary>
        public List<SubtotalSettings> RowHeaders
        {
            get
            {
                if (rowHeaders == null)
                {
                    RequestRefresh();
                }
                return rowHeaders;
            }
            set
            {
                rowHeaders = value;
            }
        }

        /// <summary>
        /// Same lazy refresh as RowHeaders, for the column header list.
        /// </summary>
        public List<SubtotalSettings> ColumnHeaders
        {
            get
            {
                if (columnHeaders == null)
                {
                    RequestRefresh();
                }
                return columnHeaders;
            }
            set
            {
                columnHeaders = value;
            }
        }

        public List<PivotNotifier> Subscribers
        {
            get
            {
                return subscribers;
            }
        }

        public PivotPainter Painter
        {
            get
            {
                return painter;
            }
            private set
            {
                painter = value;
            }
        }

        /// <summary>
        /// The sheet must be stored before the culture is read through Sheet. The layout engine,
        /// format provider and painter are created after the lists and labels, since each receives
        /// this instance.
        /// </summary>
        public PivotTableModel(IWorksheet2 sheet)
        {
            Fields = new List<PivotField>();
            RowAxisItems = new List<int>();
            ColumnAxisItems = new List<int>();
            PageFields = new List<SortKeyInfo>();
            DataFields = new List<DataFieldModel>();
            Formats = new List<CellFormatRule>();
            RowGroups = new List<ConditionalFormatGroup>();
            Filters = new List<PivotFilterRule>();
            Sorts = new List<PivotSortRule>();
            HiddenRowItems = new List<int>();
            HiddenColumnItems = new List<int>();
            this.sheet = sheet;
            // The grand-total and values labels use the workbook culture, so they are localized
            // once here and copied by CopySettings afterwards.
            CultureInfo culture = Sheet.Workbook.Culture.Info;
            RowTotalLabel = ResourceStrings.PivotGrandTotal(culture);
            ValuesLabel = ResourceStrings.PivotValues(culture);
            layoutEngine = new PivotLayoutEngine(this);
            formatProvider = new PivotFormatProvider(this);
            Painter = new PivotPainter(this);
            ExpandedByDefault = true;
            SkipSubtotalPadding = true;
        }

        /// <summary>
        /// Copies the cell styles of source from this table's sheet to target so that the block's
        /// top-left corner lands at (row, column). The style ranges are shifted by the row and
        /// column deltas, for example a source at (5, 2) copied to (10, 4) shifts by (5, 2).
        /// </summary>
        public void ShiftRange(CellRange source, int row, int column, IWorksheet2 target)
        {
            CellRange3 ranges = new CellRange3();
            ranges.Add(source);
            // The cast result is used without a null check, so GetFormattedValue must return a
            // RangeMap of CellStyle for these flags.
            RangeMap<CellStyle> styles = Sheet.GetFormattedValue(ranges, false, true, true, false) as RangeMap<CellStyle>;
            styles.Ranges.Offset(row - source.Row, column - source.Column);
            foreach (KeyValuePair<CellStyle, CellRange3> entry in styles.GetEntries())
            {
                ((CalcEngine)target.Tables).SetCellStyle(entry.Value, entry.Key, true, false);
            }
        }

        /// <summary>
        /// Takes the column delta first and the row delta second, unlike ShiftRange's (row, column)
        /// order. It moves the anchor and both bound ranges.
        /// </summary>
        public void Offset(int columnOffset, int rowOffset)
        {
            FirstColumn += columnOffset;
            FirstRow += rowOffset;
            DataBounds.Offset(columnOffset, rowOffset);
            SourceBounds.Offset(columnOffset, rowOffset);
        }

        /// <summary>
        /// Single entry point for rebuilding after a change. SuppressRefresh wins over everything,
        /// and otherwise the rebuild runs only while the table is neither suspended nor already
        /// refreshing.
        /// </summary>
        public void RequestRefresh()
        {
            if (SuppressRefresh)
            {
                return;
            }
            if (!isSuspended && !isRefreshing)
            {
                Recalculate();
            }
        }

        /// <summary>
        /// Applies a cache-level change to one field and updates every table built on the same
        /// cache. The SourceName of every field is read on each linked table before the cache is
        /// altered, then the returned name is placed as group fields when state.AllowsCopy is set.
        /// </summary>
        internal void ApplyFieldUpdate(int fieldIndex, FormulaState state)
        {
            QualifiedName name;
            foreach (PivotTableModel table in GetLinkedTables())
            {
                table.EnsureFieldNames();
            }
            name = PivotCache.ApplyFilterToField(fieldIndex, state);
            UpdateLinkedTables(name, state.AllowsCopy, false);
        }

        /// <summary>
        /// Removes a group field from the cache, then puts the restored base field back where the
        /// group's segments sat in every linked table.
        /// </summary>
        internal void ApplyFieldRemoval(int fieldIndex)
        {
            QualifiedName name = PivotCache.RemoveGroupField(fieldIndex);
            UpdateLinkedTables(name, false, true);
        }

        /// <summary>
        /// For each linked table, the position of the affected field is recorded before
        /// RefreshFields, because that call renumbers and drops fields. Afterwards the fields are
        /// placed again, their items are rebuilt, and the table refreshes. With both flags false,
        /// only the rebuild and refresh run.
        /// </summary>
        private void UpdateLinkedTables(QualifiedName name, bool grouped, bool ungrouped)
        {
            foreach (PivotTableModel table in GetLinkedTables())
            {
                AxisType2 axis = AxisType2.Hidden;
                int index = -1;
                if (grouped)
                {
                    table.FindGroupFieldPosition(name, out axis, out index);
                }
                else if (ungrouped)
                {
                    table.FindSegmentPosition(name, out axis, out index);
                }
                table.RefreshFields();
                if (grouped)
                {
                    table.PlaceGroupFields(name, axis, index);
                }
                else if (ungrouped)
                {
                    table.RestoreFieldPosition(name, axis, index);
                }
                table.RebuildAffectedFields(name);
                table.RequestRefresh();
            }
        }

        /// <summary>
        /// Asks the cache for the tables that use it and falls back to this table alone, so callers
        /// always visit at least this model.
        /// </summary>
        private List<PivotTableModel> GetLinkedTables()
        {
            List<PivotTableModel> tables = PivotCache.FindTableReferences();
            if (tables.Count == 0)
            {
                tables.Add(this);
            }
            return tables;
        }

        /// <summary>
        /// Reads SourceName on every field for its side effect. The value is discarded.
        /// </summary>
        private void EnsureFieldNames()
        {
            foreach (PivotField field in Fields)
            {
                _ = field.SourceName;
            }
        }

        /// <summary>
        /// After grouping, moves the group's segment fields onto the axis of the base field, named
        /// by the alias. It uses the base field's current row or column axis, or else the recorded
        /// axis. The segments go where the base field sits, or at the recorded index, or at the
        /// end. With RowAxisItems [3, 5], base field 5, segments 7 and 8 and a hidden base, the
        /// list becomes [3, 7, 8].
        /// </summary>
        private void PlaceGroupFields(QualifiedName name, AxisType2 axis, int index)
        {
            PivotField field = FindField(name.Alias);
            if (field == null)
            {
                return;
            }
            List<int> axisItems = null;
            AxisType2 targetAxis = field.Axis;
            if (targetAxis != AxisType2.AxisRow && targetAxis != AxisType2.AxisCol)
            {
                targetAxis = axis;
            }
            if (targetAxis == AxisType2.AxisRow)
            {
                axisItems = RowAxisItems;
            }
            else if (targetAxis == AxisType2.AxisCol)
            {
                axisItems = ColumnAxisItems;
            }
            if (axisItems == null)
            {
                return;
            }
            List<PivotField> segmentFields = new List<PivotField>();
            foreach (string segment in name.Segments)
            {
                PivotField segmentField = FindField(segment);
                if (segmentField != null)
                {
                    segmentFields.Add(segmentField);
                }
            }
            // When no segment field exists yet, only the base field itself is moved, to the target
            // axis at the clamped index.
            if (segmentFields.Count == 0)
            {
                if (field.Axis != targetAxis)
                {
                    RowAxisItems.Remove(field.FieldIndex);
                    ColumnAxisItems.Remove(field.FieldIndex);
                    // Moved through SetAxisSilently, since the axis lists were already updated by
                    // hand above.
                    SetAxisSilently(field, targetAxis);
                    if (index < 0 || index > axisItems.Count)
                    {
                        index = axisItems.Count;
                    }
                    axisItems.Insert(index, field.FieldIndex);
                }
                return;
            }
            // Decided before the loop changes any axis values.
            bool hideBaseField = ShouldHideBaseField(field.FieldIndex, segmentFields);
            foreach (PivotField segmentField in segmentFields)
            {
                if (segmentField.Axis != targetAxis)
                {
                    segmentField.Axis = targetAxis;
                }
                // Segments are taken off both axes first, so they are not listed twice when they
                // are inserted again below.
                RowAxisItems.Remove(segmentField.FieldIndex);
                ColumnAxisItems.Remove(segmentField.FieldIndex);
            }
            // The base field's current slot is looked up after the segments are removed, so the
            // index reflects the shortened list.
            int insertAt = axisItems.IndexOf(field.FieldIndex);
            if (insertAt < 0)
            {
                insertAt = index >= 0 && index <= axisItems.Count ? index : axisItems.Count;
            }
            else if (hideBaseField)
            {
                // A hidden base field gives up its slot to the segments, which are inserted at
                // that same index.
                axisItems.RemoveAt(insertAt);
            }
            if (hideBaseField)
            {
                field.Axis = AxisType2.Hidden;
            }
            for (int i = 0; i < segmentFields.Count; i++)
            {
                axisItems.Insert(insertAt + i, segmentFields[i].FieldIndex);
            }
        }

        /// <summary>
        /// Finds where a group's base field sits before RefreshFields runs. It tries the field
        /// named by the alias on rows, then on columns. Failing that, it looks for any field
        /// related to the cache field named by the expression. Outputs stay Hidden and -1 when
        /// nothing matches.
        /// </summary>
        private void FindGroupFieldPosition(QualifiedName name, out AxisType2 axis, out int index)
        {
            axis = AxisType2.Hidden;
            index = -1;
            PivotField field = FindField(name.Alias);
            if (field == null)
            {
                return;
            }
            index = RowAxisItems.IndexOf(field.FieldIndex);
            if (index >= 0)
            {
                axis = AxisType2.AxisRow;
                return;
            }
            index = ColumnAxisItems.IndexOf(field.FieldIndex);
            if (index >= 0)
            {
                axis = AxisType2.AxisCol;
                return;
            }
            int cacheIndex = FindCacheFieldIndex(name.Expression);
            if (cacheIndex < 0)
            {
                return;
            }
            if (FindFieldInAxis(RowAxisItems, cacheIndex, out index))
            {
                axis = AxisType2.AxisRow;
                return;
            }
            if (FindFieldInAxis(ColumnAxisItems, cacheIndex, out index))
            {
                axis = AxisType2.AxisCol;
            }
        }

        /// <summary>
        /// First position in the axis list whose field is related to cacheIndex. Negative entries,
        /// such as -2, and out-of-range indexes are skipped.
        /// </summary>
        private bool FindFieldInAxis(List<int> axisItems, int cacheIndex, out int index)
        {
            for (int i = 0; i < axisItems.Count; i++)
            {
                int fieldIndex = axisItems[i];
                if (fieldIndex >= 0 && fieldIndex < Fields.Count && IsRelatedField(Fields[fieldIndex], cacheIndex))
                {
                    index = i;
                    return true;
                }
            }
            index = -1;
            return false;
        }

        /// <summary>
        /// A field counts as related when its own cache field is inactive and its range's
        /// ColumnOffset points at cacheIndex. A field with the same cache index is not counted. A
        /// field whose source name is missing from the cache is reported as related.
        /// </summary>
        private bool IsRelatedField(PivotField field, int cacheIndex)
        {
            int index = FindCacheFieldIndex(field.SourceName);
            if (index < 0)
            {
                return true;
            }
            if (index == cacheIndex)
            {
                return false;
            }
            CalcOperandSet cacheField = PivotCache.Fields[index];
            CalcRangeInfo range = cacheField.Range;
            return !cacheField.IsActive && range != null && range.ColumnOffset == cacheIndex;
        }

        /// <summary>
        /// Assigns the axis with isLoaded set to true, and restores the earlier flag in finally
        /// even if the setter throws.
        /// </summary>
        private static void SetAxisSilently(PivotField field, AxisType2 axis)
        {
            bool wasLoaded = field.isLoaded;
            field.isLoaded = true;
            try
            {
                field.Axis = axis;
            }
            finally
            {
                field.isLoaded = wasLoaded;
            }
        }

        /// <summary>
        /// Case-insensitive match on the cache field text. It returns the first hit, or -1.
        /// </summary>
        private int FindCacheFieldIndex(string name)
        {
            for (int i = 0; i < PivotCache.Fields.Count; i++)
            {
                if (string.Equals(PivotCache.Fields[i].Text, name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Expands a date group on one cache field and refreshes every linked table's fields. When
        /// the host workbook is a WorkbookModel, this only happens while that workbook is
        /// deserializing. An out-of-range index or a failed expansion leaves everything unchanged.
        /// </summary>
        internal void RefreshRange(int cacheIndex)
        {
            if (Host != null && Host.Worksheet != null)
            {
                WorkbookModel workbook = Host.Worksheet.Workbook as WorkbookModel;
                if (workbook != null && !workbook.IsDeserializing)
                {
                    return;
                }
            }
            if (cacheIndex < 0 || cacheIndex >= PivotCache.Fields.Count)
            {
                return;
            }
            if (!PivotCalculations.TryExpandDateGroup(PivotCache, cacheIndex))
            {
                return;
            }
            foreach (PivotTableModel table in GetLinkedTables())
            {
                table.RefreshFields();
            }
        }

        /// <summary>
        /// Hides the base field only when its cache range has a negative ColumnOffset and a
        /// non-negative RowOffset, RowOffset names one of the segment fields, and that segment is
        /// not a group of the base field.
        /// </summary>
        private bool ShouldHideBaseField(int fieldIndex, List<PivotField> segmentFields)
        {
            CalcRangeInfo range = PivotCache.Fields[fieldIndex].Range;
            if (range == null || range.ColumnOffset >= 0 || range.RowOffset < 0)
            {
                return false;
            }
            foreach (PivotField segmentField in segmentFields)
            {
                if (segmentField.FieldIndex == range.RowOffset)
                {
                    return !IsGroupOf(fieldIndex, segmentField.FieldIndex);
                }
            }
            return false;
        }

        /// <summary>
        /// True when the cache field at groupIndex is inactive, has a range whose ColumnOffset is
        /// baseIndex, and lists at least one position. An out-of-range groupIndex gives false.
        /// </summary>
        private bool IsGroupOf(int baseIndex, int groupIndex)
        {
            if (groupIndex < 0 || groupIndex >= PivotCache.Fields.Count)
            {
                return false;
            }
            CalcOperandSet cacheField = PivotCache.Fields[groupIndex];
            CalcRangeInfo range = cacheField.Range;
            return !cacheField.IsActive && range != null && range.ColumnOffset == baseIndex && range.Positions.Count > 0;
        }

        /// <summary>
        /// Position of the first segment found on an axis, checking rows before columns for each
        /// segment in turn. It stays Hidden and -1 when no segment is placed.
        /// </summary>
        private void FindSegmentPosition(QualifiedName name, out AxisType2 axis, out int index)
        {
            axis = AxisType2.Hidden;
            index = -1;
            foreach (string segment in name.Segments)
            {
                PivotField field = FindField(segment);
                if (field != null)
                {
                    index = RowAxisItems.IndexOf(field.FieldIndex);
                    if (index >= 0)
                    {
                        axis = AxisType2.AxisRow;
                        return;
                    }
                    index = ColumnAxisItems.IndexOf(field.FieldIndex);
                    if (index >= 0)
                    {
                        axis = AxisType2.AxisCol;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Puts the field named by the expression at the recorded axis slot, clamped to the list
        /// end, after taking it off both axes. Nothing changes when the recorded axis is not rows
        /// or columns, or when the field is missing.
        /// </summary>
        private void RestoreFieldPosition(QualifiedName name, AxisType2 axis, int index)
        {
            if (axis != AxisType2.AxisRow && axis != AxisType2.AxisCol)
            {
                return;
            }
            PivotField field = FindField(name.Expression);
            if (field == null)
            {
                return;
            }
            List<int> axisItems = axis == AxisType2.AxisRow ? RowAxisItems : ColumnAxisItems;
            RowAxisItems.Remove(field.FieldIndex);
            ColumnAxisItems.Remove(field.FieldIndex);
            field.Axis = axis;
            if (index < 0 || index > axisItems.Count)
            {
                index = axisItems.Count;
            }
            axisItems.Insert(index, field.FieldIndex);
        }

        /// <summary>
        /// Rebuilds the items of the named field, and of each segment whose cache field has a group
        /// range, provided the field index is still inside the cache.
        /// </summary>
        private void RebuildAffectedFields(QualifiedName name)
        {
            PivotField field = FindField(name.Expression);
            if (field != null && field.FieldIndex < PivotCache.Fields.Count)
            {
                field.RebuildItems();
            }
            foreach (string segment in name.Segments)
            {
                PivotField segmentField = FindField(segment);
                if (segmentField != null && segmentField.FieldIndex < PivotCache.Fields.Count && PivotCache.Fields[segmentField.FieldIndex].Range != null)
                {
                    segmentField.RebuildItems();
                }
            }
        }

        /// <summary>
        /// Case-insensitive first match on SourceName, while SyncFieldsWithCache and
        /// RemoveMissingFields compare names with ==.
        /// </summary>
        private PivotField FindField(string name)
        {
            foreach (PivotField field in Fields)
            {
                if (string.Equals(field.SourceName, name, StringComparison.OrdinalIgnoreCase))
                {
                    return field;
                }
            }
            return null;
        }

        /// <summary>
        /// Moves the -2 entry between axes and refreshes only if it actually moved. Hidden removes
        /// -2 from both axes, empties DataFields, clears every field's data flag and always
        /// refreshes. Any other axis throws NotSupportedException.
        /// </summary>
        internal void SwitchAxis(AxisType2 axis)
        {
            switch (axis)
            {
                case AxisType2.AxisRow:
                    if (ColumnAxisItems.Contains(-2))
                    {
                        ColumnAxisItems.Remove(-2);
                        // Appended, so on the new axis the values become the innermost level.
                        RowAxisItems.Add(-2);
                        RequestRefresh();
                    }
                    break;
                case AxisType2.AxisCol:
                    if (RowAxisItems.Contains(-2))
                    {
                        RowAxisItems.Remove(-2);
                        ColumnAxisItems.Add(-2);
                        RequestRefresh();
                    }
                    break;
                case AxisType2.Hidden:
                    if (ColumnAxisItems.Contains(-2))
                    {
                        ColumnAxisItems.Remove(-2);
                    }
                    if (RowAxisItems.Contains(-2))
                    {
                        RowAxisItems.Remove(-2);
                    }
                    DataFields.Clear();
                    foreach (PivotField field in Fields)
                    {
                        if (field.IsDataField)
                        {
                            field.IsDataField = false;
                        }
                    }
                    RequestRefresh();
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Rebuilds RowGroups from the sheet's conditional format rules. Each rule whose bounds lie
        /// inside DataArea becomes a group whose scopes describe the header items its cells cover.
        /// With no data fields, the list is left empty.
        /// </summary>
        public void RebuildGroups()
        {
            RowGroups.Clear();
            if (DataFields.Count == 0)
            {
                return;
            }
            foreach (ConditionalFormatRule rule in ((ConditionalFormatCollection)Sheet.Comments2).Rules)
            {
                // Works on a clone, so walking the ranges does not touch the rule's own ranges.
                CellRange3 ranges = rule.Ranges.Clone();
                if (DataArea.ContainsRange(ranges.Bounds))
                {
                    ConditionalFormatGroup group = new ConditionalFormatGroup();
                    group.Rule = rule;
                    List<Dictionary<int, List<int>>> outerGroups = new List<Dictionary<int, List<int>>>();
                    List<Dictionary<int, List<int>>> innerGroups = new List<Dictionary<int, List<int>>>();
                    foreach (FormattedRange range in ranges)
                    {
                        // Outer groups come from each range's column span and inner groups from
                        // its row spans, which CollectItemGroups maps onto column and row headers.
                        CollectItemGroups(outerGroups, range.Start, range.Length, true);
                        foreach (IndexRange span in range.Formatting)
                        {
                            CollectItemGroups(innerGroups, span.Start, span.Length, false);
                        }
                    }
                    group.Scopes = BuildRuleOptions(outerGroups, innerGroups);
                    RowGroups.Add(group);
                }
            }
        }

        /// <summary>
        /// Makes one scope for every pair of outer and inner groups, for example 2 outer by 3 inner
        /// gives 6. Inner items come before outer items, and -2 items are moved to the front. A
        /// scope with no -2 item gets the shared dataItem, which points at data field 0, first.
        /// </summary>
        private List<RuleOptions> BuildRuleOptions(List<Dictionary<int, List<int>>> outerGroups, List<Dictionary<int, List<int>>> innerGroups)
        {
            List<RuleOptions> result = new List<RuleOptions>();
            RuleItem dataItem = new RuleItem();
            dataItem.Index = -2;
            dataItem.IsActive = false;
            dataItem.Targets.Add(0);
            foreach (Dictionary<int, List<int>> outer in outerGroups)
            {
                foreach (Dictionary<int, List<int>> inner in innerGroups)
                {
                    RuleOptions options = new RuleOptions();
                    options.IsAbsolute = true;
                    options.Rank = 0;
                    bool hasData = false;
                    foreach (KeyValuePair<int, List<int>> pair in inner)
                    {
                        // hasData becomes true once any pair with key -2 is added, and stays true.
                        hasData = AddRuleItem(options, hasData, pair);
                    }
                    foreach (KeyValuePair<int, List<int>> pair in outer)
                    {
                        hasData = AddRuleItem(options, hasData, pair);
                    }
                    if (!hasData)
                    {
                        options.Items.Insert(0, dataItem);
                    }
                    else
                    {
                        // A pair whose only item on one side is the values entry marks that side:
                        // inner gives IsNegated, outer gives IsTop.
                        if (inner.Count == 1 && inner.ContainsKey(-2))
                        {
                            options.IsNegated = true;
                        }
                        if (outer.Count == 1 && outer.ContainsKey(-2))
                        {
                            options.IsTop = true;
                        }
                    }
                    result.Add(options);
                }
            }
            // When only one side has groups, the cross product above is empty, so each group on
            // that side becomes its own scope.
            if (outerGroups.Count == 0 && innerGroups.Count != 0)
            {
                AddSingleAxisRules(innerGroups, result, dataItem, true);
            }
            else if (outerGroups.Count != 0 && innerGroups.Count == 0)
            {
                AddSingleAxisRules(outerGroups, result, dataItem, false);
            }
            // A rule that covers whole axes yields no groups, so it gets one scope holding only
            // the data item.
            if (result.Count == 0)
            {
                RuleOptions options = new RuleOptions();
                options.IsAbsolute = true;
                options.Rank = 0;
                options.Items.Add(dataItem);
                result.Add(options);
            }
            return result;
        }

        /// <summary>
        /// One scope per group, for rules that vary along a single axis. A group made only of the
        /// values entry is marked IsNegated for the inner, row side and IsTop for the outer, column
        /// side.
        /// </summary>
        private static void AddSingleAxisRules(List<Dictionary<int, List<int>>> groups, List<RuleOptions> result, RuleItem dataItem, bool isInner)
        {
            foreach (Dictionary<int, List<int>> group in groups)
            {
                RuleOptions options = new RuleOptions();
                options.IsAbsolute = true;
                options.Rank = 0;
                bool hasData = false;
                foreach (KeyValuePair<int, List<int>> pair in group)
                {
                    hasData = AddRuleItem(options, hasData, pair);
                }
                if (!hasData)
                {
                    options.Items.Insert(0, dataItem);
                }
                else if (group.Count == 1 && group.ContainsKey(-2))
                {
                    if (isInner)
                    {
                        options.IsNegated = true;
                    }
                    else
                    {
                        options.IsTop = true;
                    }
                }
                result.Add(options);
            }
        }

        /// <summary>
        /// Adds the pair as an item and returns hasData ORed with whether the key is -2. Values
        /// items go to the front and field items to the back.
        /// </summary>
        private static bool AddRuleItem(RuleOptions options, bool hasData, KeyValuePair<int, List<int>> pair)
        {
            RuleItem item = new RuleItem();
            item.Index = pair.Key;
            item.IsActive = false;
            item.Targets.AddRange(pair.Value);
            bool result = hasData;
            if (pair.Key == -2)
            {
                result = true;
                options.Items.Insert(0, item);
            }
            else
            {
                options.Items.Add(item);
            }
            return result;
        }

        /// <summary>
        /// Turns an absolute row or column span into groups keyed by field index, or -2 for values,
        /// each mapping to the item indexes covered. A span as long as the whole header list adds
        /// nothing. With FirstColumn 2, DataColumnOffset 1, start 5 and length 2, it reads column
        /// headers 2 and 3.
        /// </summary>
        private void CollectItemGroups(List<Dictionary<int, List<int>>> groups, int start, int length, bool useColumns)
        {
            Dictionary<int, List<int>> current = new Dictionary<int, List<int>>();
            if (useColumns && length == ColumnHeaders.Count || !useColumns && length == RowHeaders.Count)
            {
                return;
            }
            int origin = useColumns ? FirstColumn + DataColumnOffset : FirstRow + LabelRowCount;
            List<SubtotalSettings> headers = useColumns ? ColumnHeaders : RowHeaders;
            int lastFieldIndex = -1;
            bool hasDataGroup = false;
            // The loop bounds subtract the data origin, turning sheet coordinates into header
            // indexes.
            for (int i = start - origin; i < start + length - origin; i++)
            {
                PivotCellNode node = headers[i].pivotField;
                List<int> items = null;
                // The first header with a field registers the current dictionary. A header with a
                // different field than the previous one starts a new group.
                if (lastFieldIndex == -1 && node.Field != null)
                {
                    groups.Add(current);
                    lastFieldIndex = node.Field.FieldIndex;
                }
                else if (node.Field != null)
                {
                    if (lastFieldIndex != node.Field.FieldIndex)
                    {
                        current = new Dictionary<int, List<int>>();
                        groups.Add(current);
                        lastFieldIndex = node.Field.FieldIndex;
                    }
                }
                else if (node.Parent == null)
                {
                    if (!hasDataGroup)
                    {
                        hasDataGroup = true;
                        current = new Dictionary<int, List<int>>();
                        groups.Add(current);
                        items = new List<int>();
                        int position = headers[i].Position >= 0 ? headers[i].Position : 0;
                        items.Add(position);
                        current.Add(-2, items);
                        continue;
                    }
                    if (!current.TryGetValue(-2, out items))
                    {
                        continue;
                    }
                    items.Add(headers[i].Position);
                    continue;
                }
                // Walks from the header's node to the root and records the item index under each
                // field index, or under -2 for data-field nodes.
                while (node.Field != null || node.DataField != null)
                {
                    int key = node.Field != null ? node.Field.FieldIndex : -2;
                    int itemIndex = node.ItemIndex;
                    if (!current.TryGetValue(key, out items))
                    {
                        items = new List<int>();
                        items.Add(itemIndex);
                        current.Add(key, items);
                    }
                    else if (!items.Contains(itemIndex))
                    {
                        items.Add(itemIndex);
                    }
                    else if (node.DataField != null)
                    {
                        current = new Dictionary<int, List<int>>();
                        groups.Add(current);
                        items = new List<int>();
                        items.Add(itemIndex);
                        current.Add(key, items);
                    }
                    node = node.Parent;
                }
            }
        }

        /// <summary>
        /// Describes the cell under (row, column) as a scope, or returns null outside Area. Data
        /// cells combine the row and column header items. Label rows below LabelColumnCount and
        /// within LabelRowCount go to the column header scope or a row field button. Row 0 yields a
        /// column field button, the top-right text or the origin.
        /// </summary>
        public RuleOptions HitTest(int row, int column)
        {
            // Area.Contains takes the column first.
            if (!Area.Contains(column, row))
            {
                return null;
            }
            RuleOptions result = new RuleOptions();
            int rowOffset = row - FirstRow;
            int columnOffset = column - FirstColumn;
            if (rowOffset >= LabelRowCount)
            {
                if (columnOffset >= DataColumnOffset)
                {
                    rowOffset -= LabelRowCount;
                    columnOffset -= DataColumnOffset;
                    // Items for a data cell come from both headers at their own level and are
                    // sorted by field index, so -2 comes first.
                    List<RuleItem> items = GetItemsFromLevel(RowHeaders[rowOffset], 0);
                    items.AddRange(GetItemsFromLevel(ColumnHeaders[columnOffset], 0));
                    items.Sort((x, y) => x.Index.CompareTo(y.Index));
                    result.Items = items;
                    result.IsAbsolute = true;
                    result.Rank = 0;
                }
                else
                {
                    rowOffset -= LabelRowCount;
                    return GetRowHeaderScope(rowOffset, columnOffset);
                }
            }
            else if (rowOffset >= LabelColumnCount)
            {
                if (columnOffset >= DataColumnOffset)
                {
                    rowOffset -= LabelColumnCount;
                    columnOffset -= DataColumnOffset;
                    return GetColumnHeaderScope(rowOffset, columnOffset);
                }
                // Only the last label row inside the row-label columns is a row field button. Its
                // Position is the first row axis entry whose level equals the column offset.
                if (rowOffset == LabelRowCount - 1)
                {
                    result.Kind = HeaderAnchor.Button;
                    result.IsEnabled = false;
                    result.IsStrict = true;
                    result.IsStopOnTrue = false;
                    result.Operator = AxisType2.AxisRow;
                    result.Rank = columnOffset;
                    for (int i = 0; i < RowLevelPositions.Count; i++)
                    {
                        if (RowLevelPositions[i] == columnOffset)
                        {
                            result.Position = RowAxisItems[i];
                            break;
                        }
                    }
                }
            }
            else if (rowOffset == 0)
            {
                if (columnOffset >= DataColumnOffset)
                {
                    columnOffset -= DataColumnOffset;
                    if (columnOffset < ColumnAxisItems.Count)
                    {
                        result.Kind = HeaderAnchor.Button;
                        result.IsEnabled = false;
                        result.IsStrict = true;
                        result.IsStopOnTrue = false;
                        result.Operator = AxisType2.AxisCol;
                        result.Rank = columnOffset;
                        if (columnOffset < ColumnAxisItems.Count)
                        {
                            result.Position = ColumnAxisItems[columnOffset];
                        }
                    }
                    else
                    {
                        columnOffset -= ColumnAxisItems.Count;
                        result.Kind = HeaderAnchor.TopRight;
                        result.IsEnabled = false;
                        result.IsStrict = true;
                        result.IsStopOnTrue = false;
                        result.Rank = 0;
                        result.Text = GetLevelText(0, columnOffset);
                    }
                }
                else if (columnOffset == 0)
                {
                    result.Kind = HeaderAnchor.Origin;
                    result.IsEnabled = false;
                    result.IsStrict = true;
                    result.IsStopOnTrue = false;
                    result.Rank = 0;
                }
            }
            return result;
        }

        /// <summary>
        /// True if any real column field is compact. Otherwise it returns ShowSubtotalsFirst.
        /// </summary>
        public bool HasCheckedColumns()
        {
            foreach (int fieldIndex in ColumnAxisItems)
            {
                if (fieldIndex >= 0 && Fields[fieldIndex].IsCompact)
                {
                    return true;
                }
            }
            return ShowSubtotalsFirst;
        }

        /// <summary>
        /// Joins the column name for the column index with the one-based row, so row 0 becomes 1.
        /// The sentinel 255 is passed through the same way.
        /// </summary>
        private static string GetLevelText(int row, int column)
        {
            return CellReferenceHelper.GetColumnName(column) + (row + 1).ToString();
        }

        /// <summary>
        /// Scope for a row-label cell at data row row and label column level. It walks up to the
        /// header that starts the group at this level, then gives the row as 255 for the group's
        /// last row or as its offset inside the group. The level is clamped to the deepest level
        /// that header has. Offsets left at 0 become 255 in the text.
        /// </summary>
        private RuleOptions GetRowHeaderScope(int row, int level)
        {
            int start = row;
            SubtotalSettings header = RowHeaders[start];
            RuleOptions result = new RuleOptions();
            result.IsEnabled = false;
            result.IsStrict = true;
            result.IsStopOnTrue = false;
            result.Rank = 0;
            if (RowLevelPositions.Count == 0)
            {
                return result;
            }
            // RowLevelPositions is indexed by header.index, so rows whose level is deeper than the
            // clicked column belong to a group that started on an earlier row.
            while (level < RowLevelPositions[header.index])
            {
                start--;
                header = RowHeaders[start];
            }
            if (row > start)
            {
                // Checks the next row's level to tell whether this row ends the group.
                if (row == RowHeaders.Count - 1 || row < RowHeaders.Count && RowLevelPositions[RowHeaders[row + 1].index] <= level)
                {
                    row = 255;
                }
                else
                {
                    row -= start;
                }
            }
            int lastLevel = level;
            int maxLevel = RowLevelPositions[RowHeaders[start].index] + RowHeaders[start].itemIndexes.Count - 1;
            if (lastLevel > maxLevel)
            {
                lastLevel = maxLevel;
                // A clamped level becomes 255 on the last label column, and otherwise the distance
                // past the header's deepest level.
                if (level == DataColumnOffset - 1)
                {
                    level = 255;
                }
                else
                {
                    level -= lastLevel;
                }
            }
            int levelOffset = lastLevel - header.index;
            List<RuleItem> items = GetItemsFromLevel(header, levelOffset);
            items.Sort((x, y) => x.Index.CompareTo(y.Index));
            result.Items = items;
            if (row > 0 || level > 0)
            {
                if (row == 0)
                {
                    row = 255;
                }
                if (level == 0)
                {
                    level = 255;
                }
                result.Text = GetLevelText(row, level);
            }
            return result;
        }

        /// <summary>
        /// Column counterpart of GetRowHeaderScope. Here the header's index is itself the level,
        /// and the last label row, rather than the last label column, gives 255.
        /// </summary>
        private RuleOptions GetColumnHeaderScope(int level, int column)
        {
            int start = column;
            SubtotalSettings header = ColumnHeaders[start];
            while (level < header.index)
            {
                start--;
                header = ColumnHeaders[start];
            }
            if (column > start)
            {
                if (column == ColumnHeaders.Count - 1 || column < ColumnHeaders.Count && ColumnHeaders[column + 1].index <= level)
                {
                    column = 255;
                }
                else
                {
                    column -= start;
                }
            }
            int lastLevel = level;
            int maxLevel = ColumnHeaders[start].index + ColumnHeaders[start].itemIndexes.Count - 1;
            if (lastLevel > maxLevel)
            {
                lastLevel = maxLevel;
                if (level == LabelRowCount - 1)
                {
                    level = 255;
                }
                else
                {
                    level -= lastLevel;
                }
            }
            int levelOffset = lastLevel - header.index;
            List<RuleItem> items = GetItemsFromLevel(header, levelOffset);
            items.Sort((x, y) => x.Index.CompareTo(y.Index));
            RuleOptions result = new RuleOptions();
            result.Items = items;
            result.IsEnabled = false;
            result.IsStrict = true;
            result.IsStopOnTrue = false;
            result.Rank = 0;
            if (level > 0 || column > 0)
            {
                if (level == 0)
                {
                    level = 255;
                }
                if (column == 0)
                {
                    column = 255;
                }
                result.Text = GetLevelText(level, column);
            }
            return result;
        }

        /// <summary>
        /// Items from the node at level header.index + levelOffset out to the root, innermost
        /// first, so callers sort them. When no node has that level, the list is empty. The
        /// header's own node is marked IsEqual when its function is Default.
        /// </summary>
        private List<RuleItem> GetItemsFromLevel(SubtotalSettings header, int levelOffset = 0)
        {
            int level = header.index + levelOffset;
            List<RuleItem> items = new List<RuleItem>();
            PivotCellNode node = header.pivotField;
            while (node != null && node.Level != level)
            {
                node = node.Parent;
            }
            for (; node != null; node = node.Parent)
            {
                if (node.Field != null)
                {
                    RuleItem item = new RuleItem();
                    if (node == header.pivotField && header.Function == AggregateType.Default)
                    {
                        item.IsEqual = true;
                    }
                    item.Index = node.Field.FieldIndex;
                    item.Targets.Add(node.ItemIndex);
                    items.Add(item);
                }
                else if (node.DataField != null)
                {
                    RuleItem item = new RuleItem();
                    item.Index = -2;
                    item.Targets.Add(DataFields.IndexOf(node.DataField));
                    items.Add(item);
                }
            }
            return items;
        }

        /// <summary>
        /// Rebuilds the cache result and then each linked table's fields. Item texts are read
        /// first. For every returned name, each table records the position of that name's segments
        /// before RefreshFields and then restores the name there. It always returns true.
        /// </summary>
        public bool ReloadFields()
        {
            EnsureItemNames();
            List<QualifiedName> names = PivotCache.BuildResult();
            // A rich-data store sets ProviderName. Other stores leave it unchanged.
            if (PivotCache.RichDataStore.Kind != null && string.Equals(PivotCache.RichDataStore.Kind, "RichData", StringComparison.Ordinal))
            {
                ProviderName = "RichData";
            }
            foreach (PivotTableModel table in GetLinkedTables())
            {
                List<AxisType2> axes = new List<AxisType2>();
                List<int> indexes = new List<int>();
                foreach (QualifiedName name in names)
                {
                    AxisType2 axis;
                    int index;
                    table.FindSegmentPosition(name, out axis, out index);
                    axes.Add(axis);
                    indexes.Add(index);
                }
                table.RefreshFields();
                for (int i = 0; i < names.Count; i++)
                {
                    table.RestoreFieldPosition(names[i], axes[i], indexes[i]);
                }
                table.RequestRefresh();
            }
            return true;
        }

        /// <summary>
        /// Reads every item's Text for its side effect, before the cache is rebuilt.
        /// </summary>
        private void EnsureItemNames()
        {
            foreach (PivotField field in Fields)
            {
                foreach (PivotFieldItem item in field.Items)
                {
                    _ = item.Text;
                }
            }
        }

        /// <summary>
        /// Order matters. The old list is kept because old FieldIndex values index into it, and
        /// page selections are captured as item objects before their indexes change. Missing fields
        /// go before the sync, and index remapping runs after it.
        /// </summary>
        private void RefreshFields()
        {
            List<PivotField> previousFields = new List<PivotField>();
            previousFields.AddRange(Fields);
            Dictionary<SortKeyInfo, PivotFieldItem> selections = CapturePageSelections();
            RemoveMissingFields();
            SyncFieldsWithCache();
            RemapFieldIndexes(previousFields);
            RestorePageSelections(selections);
        }

        /// <summary>
        /// Remembers the selected item object of each page field whose field and item indexes are
        /// still in range.
        /// </summary>
        private Dictionary<SortKeyInfo, PivotFieldItem> CapturePageSelections()
        {
            Dictionary<SortKeyInfo, PivotFieldItem> selections = new Dictionary<SortKeyInfo, PivotFieldItem>();
            foreach (SortKeyInfo pageField in PageFields)
            {
                if (pageField.First >= 0 && pageField.First < Fields.Count && pageField.Third >= 0)
                {
                    List<PivotFieldItem> items = Fields[pageField.First].Items;
                    if (pageField.Third < items.Count)
                    {
                        selections[pageField] = items[pageField.Third];
                    }
                }
            }
            return selections;
        }

        /// <summary>
        /// Sets each remembered item back, by its new position, on page fields that survived
        /// RefreshFields.
        /// </summary>
        private void RestorePageSelections(Dictionary<SortKeyInfo, PivotFieldItem> selections)
        {
            foreach (KeyValuePair<SortKeyInfo, PivotFieldItem> pair in selections)
            {
                SortKeyInfo pageField = pair.Key;
                if (PageFields.Contains(pageField) && pageField.First >= 0 && pageField.First < Fields.Count)
                {
                    Fields[pageField.First].UpdatePageIndex(pageField, pair.Value);
                }
            }
        }

        /// <summary>
        /// Translates old field indexes in page fields, axes and data fields through the old field
        /// objects' updated FieldIndex. Axis lists are walked backwards because -2 entries are
        /// removed while fewer than two data fields remain.
        /// </summary>
        private void RemapFieldIndexes(List<PivotField> previousFields)
        {
            foreach (SortKeyInfo pageField in PageFields)
            {
                int oldIndex = pageField.First;
                if (oldIndex >= 0)
                {
                    pageField.First = previousFields[oldIndex].FieldIndex;
                }
            }
            for (int i = RowAxisItems.Count - 1; i >= 0; i--)
            {
                int oldIndex = RowAxisItems[i];
                if (oldIndex >= 0)
                {
                    RowAxisItems[i] = previousFields[oldIndex].FieldIndex;
                }
                else if (DataFields.Count < 2)
                {
                    RowAxisItems.RemoveAt(i);
                }
            }
            for (int i = ColumnAxisItems.Count - 1; i >= 0; i--)
            {
                if (ColumnAxisItems[i] >= 0)
                {
                    ColumnAxisItems[i] = previousFields[ColumnAxisItems[i]].FieldIndex;
                }
                else if (DataFields.Count < 2)
                {
                    ColumnAxisItems.RemoveAt(i);
                }
            }
            foreach (DataFieldModel dataField in DataFields)
            {
                if (dataField.FieldIndex >= 0)
                {
                    dataField.FieldIndex = previousFields[dataField.FieldIndex].FieldIndex;
                }
            }
        }

        /// <summary>
        /// Rebuilds Fields in cache order. A field with a matching source name is reused with its
        /// settings, gets the new index, and has its items rebuilt if they were built. A cache
        /// field with no match gets a new PivotField.
        /// </summary>
        private void SyncFieldsWithCache()
        {
            List<PivotField> fields = new List<PivotField>();
            for (int i = 0; i < PivotCache.Fields.Count; i++)
            {
                CalcOperandSet cacheField = PivotCache.Fields[i];
                bool found = false;
                for (int j = 0; j < Fields.Count; j++)
                {
                    PivotField field = Fields[j];
                    if (cacheField.Text == field.SourceName)
                    {
                        found = true;
                        field.FieldIndex = i;
                        if (field.IsBuilt)
                        {
                            field.RebuildItems();
                        }
                        fields.Add(field);
                        break;
                    }
                }
                if (!found)
                {
                    fields.Add(new PivotField(this, i));
                }
            }
            Fields = fields;
        }

        /// <summary>
        /// Drops fields whose source name no longer exists in the cache, walking backwards so
        /// RemoveAt does not skip entries. Each dropped field's page, row, column or data entry is
        /// removed using its old index.
        /// </summary>
        private void RemoveMissingFields()
        {
            for (int i = Fields.Count - 1; i >= 0; i--)
            {
                PivotField field = Fields[i];
                bool found = false;
                for (int j = 0; j < PivotCache.Fields.Count; j++)
                {
                    if (PivotCache.Fields[j].Text == field.SourceName)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    Fields.RemoveAt(i);
                    switch (field.Axis)
                    {
                        case AxisType2.AxisPage:
                            for (int k = PageFields.Count - 1; k >= 0; k--)
                            {
                                if (PageFields[k].First == field.FieldIndex)
                                {
                                    PageFields.RemoveAt(k);
                                    break;
                                }
                            }
                            break;
                        case AxisType2.AxisRow:
                            RowAxisItems.Remove(field.FieldIndex);
                            break;
                        case AxisType2.AxisCol:
                            ColumnAxisItems.Remove(field.FieldIndex);
                            break;
                        case AxisType2.AxisValues:
                            if (field.IsDataField)
                            {
                                for (int k = DataFields.Count - 1; k >= 0; k--)
                                {
                                    if (DataFields[k].FieldIndex == field.FieldIndex)
                                    {
                                        DataFields.RemoveAt(k);
                                        break;
                                    }
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the layout choice onto every field. IsRefreshing is raised meanwhile, so refresh
        /// requests triggered by the field setters are skipped.
        /// </summary>
        public void SyncFlags()
        {
            if (Fields != null)
            {
                IsRefreshing = true;
                foreach (PivotField field in Fields)
                {
                    field.IsCompact = CompactLayout;
                    field.UseTabularLayout = ExpandedByDefault;
                }
                IsRefreshing = false;
            }
        }

        public void TakeSnapshot()
        {
            pendingSnapshot = Clone();
        }

        public void NotifyLayoutChanged()
        {
            layoutEngine.RefreshLayout();
        }

        /// <summary>
        /// Rebuilds the table unless a rebuild is already running. While suspended, the result is
        /// snapshotted, so resuming keeps it. Observers are notified, and the running flag is
        /// cleared in finally.
        /// </summary>
        public void Recalculate()
        {
            if (isRecalculating)
            {
                return;
            }
            isRecalculating = true;
            try
            {
                layoutEngine.RebuildPivotTable();
                if (isSuspended)
                {
                    TakeSnapshot();
                }
                NotifyObservers();
            }
            finally
            {
                isRecalculating = false;
                hasCalculated = true;
            }
        }

        /// <summary>
        /// The caller sets the field's Axis to the destination first. This method takes the field
        /// off fromAxis, adds it to the list for its current Axis, fixes pivot formats on a
        /// row-column swap, and refreshes only when MoveFieldCore reports a change.
        /// </summary>
        public void MoveField(int fieldIndex, int dataFieldIndex, AxisType2 fromAxis, bool addDataField, bool keepInList)
        {
            bool changed = MoveFieldCore(fieldIndex, dataFieldIndex, fromAxis, addDataField, keepInList);
            UpdateFormatsForAxisChange(fieldIndex, fromAxis);
            if (changed)
            {
                RequestRefresh();
            }
        }

        /// <summary>
        /// Runs after the move, so the field's Axis is already the destination.
        /// </summary>
        private void UpdateFormatsForAxisChange(int fieldIndex, AxisType2 fromAxis)
        {
            AxisType2 currentAxis = Fields[fieldIndex].Axis;
            if (IsAxisSwap(fromAxis, currentAxis))
            {
                SwapFormatAxes(fieldIndex);
                UpdateButtonFormats();
            }
        }

        private static bool IsAxisSwap(AxisType2 fromAxis, AxisType2 toAxis)
        {
            return fromAxis == AxisType2.AxisRow && toAxis == AxisType2.AxisCol || fromAxis == AxisType2.AxisCol && toAxis == AxisType2.AxisRow;
        }

        /// <summary>
        /// Only scopes whose first item is this field and that have exactly one of IsNegated and
        /// IsTop set are flipped. The two flags are swapped, and a row or column operator is
        /// swapped to match.
        /// </summary>
        private void SwapFormatAxes(int fieldIndex)
        {
            if (Formats == null || Formats.Count == 0)
            {
                return;
            }
            foreach (CellFormatRule format in Formats)
            {
                if (format != null && format.Scope != null)
                {
                    RuleOptions scope = format.Scope;
                    if (scope.IsNegated != scope.IsTop && IsScopeOfField(scope, fieldIndex))
                    {
                        bool negated = scope.IsNegated;
                        scope.IsNegated = scope.IsTop;
                        scope.IsTop = negated;
                        if (scope.Operator == AxisType2.AxisRow)
                        {
                            scope.Operator = AxisType2.AxisCol;
                        }
                        else if (scope.Operator == AxisType2.AxisCol)
                        {
                            scope.Operator = AxisType2.AxisRow;
                        }
                    }
                }
            }
        }

        private static bool IsScopeOfField(RuleOptions scope, int fieldIndex)
        {
            int index = GetFirstItemIndex(scope);
            return index >= 0 && index == fieldIndex;
        }

        private static int GetFirstItemIndex(RuleOptions scope)
        {
            if (scope.Items == null || scope.Items.Count == 0)
            {
                return -1;
            }
            return scope.Items[0].Index;
        }

        /// <summary>
        /// Points every button scope at the axis and rank where its field now sits. A field on
        /// neither axis leaves the scope unchanged.
        /// </summary>
        private void UpdateButtonFormats()
        {
            if (Formats == null)
            {
                return;
            }
            foreach (CellFormatRule format in Formats)
            {
                if (format != null && format.Scope != null)
                {
                    RuleOptions scope = format.Scope;
                    if (scope.Kind == HeaderAnchor.Button)
                    {
                        int index = RowAxisItems.IndexOf(scope.Position);
                        if (index >= 0)
                        {
                            scope.Operator = AxisType2.AxisRow;
                            scope.Rank = index;
                        }
                        else
                        {
                            index = ColumnAxisItems.IndexOf(scope.Position);
                            if (index >= 0)
                            {
                                scope.Operator = AxisType2.AxisCol;
                                scope.Rank = index;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when the field is already the last entry of fromAxis, leaving the lists
        /// alone. Otherwise it removes the first match from fromAxis, or the indexed data field,
        /// and appends the field to the list for its current Axis unless keepInList is set.
        /// IsDataField is recomputed in every case.
        /// </summary>
        private bool MoveFieldCore(int fieldIndex, int dataFieldIndex, AxisType2 fromAxis, bool addDataField, bool keepInList)
        {
            bool changed = true;
            PivotField field = Fields[fieldIndex];
            if (field.Axis == fromAxis)
            {
                switch (fromAxis)
                {
                    case AxisType2.AxisPage:
                        if (PageFields.Count > 0 && PageFields[PageFields.Count - 1].First == fieldIndex)
                        {
                            changed = false;
                        }
                        break;
                    case AxisType2.AxisRow:
                        if (RowAxisItems.Count > 0 && RowAxisItems[RowAxisItems.Count - 1] == fieldIndex)
                        {
                            changed = false;
                        }
                        break;
                    case AxisType2.AxisCol:
                        if (ColumnAxisItems.Count > 0 && ColumnAxisItems[ColumnAxisItems.Count - 1] == fieldIndex)
                        {
                            changed = false;
                        }
                        break;
                }
            }

            if (changed)
            {
                switch (fromAxis)
                {
                    case AxisType2.AxisPage:
                        for (int i = 0; i < PageFields.Count; i++)
                        {
                            if (PageFields[i].First == fieldIndex)
                            {
                                PageFields.RemoveAt(i);
                                break;
                            }
                        }
                        break;
                    case AxisType2.AxisRow:
                        for (int i = 0; i < RowAxisItems.Count; i++)
                        {
                            if (RowAxisItems[i] == fieldIndex)
                            {
                                RowAxisItems.RemoveAt(i);
                                break;
                            }
                        }
                        break;
                    case AxisType2.AxisCol:
                        for (int i = 0; i < ColumnAxisItems.Count; i++)
                        {
                            if (ColumnAxisItems[i] == fieldIndex)
                            {
                                ColumnAxisItems.RemoveAt(i);
                                break;
                            }
                        }
                        break;
                    case AxisType2.AxisValues:
                        if (dataFieldIndex >= 0)
                        {
                            DataFields.RemoveAt(dataFieldIndex);
                            // With one data field left, the values entry is removed from both
                            // axes.
                            if (DataFields.Count == 1)
                            {
                                RowAxisItems.Remove(-2);
                                ColumnAxisItems.Remove(-2);
                            }
                        }
                        break;
                }

                if (!keepInList)
                {
                    switch (field.Axis)
                    {
                        case AxisType2.AxisPage:
                            PageFields.Add(new SortKeyInfo() { First = fieldIndex });
                            break;
                        case AxisType2.AxisRow:
                            RowAxisItems.Add(fieldIndex);
                            break;
                        case AxisType2.AxisCol:
                            ColumnAxisItems.Add(fieldIndex);
                            break;
                        case AxisType2.AxisValues:
                            if (addDataField)
                            {
                                DataFieldModel dataField = new DataFieldModel(this) { FieldIndex = fieldIndex };
                                dataField.Name = MakeUniqueName(dataField.Name);
                                DataFields.Add(dataField);
                                // A second data field needs a values entry, and when none exists
                                // it is appended to the column axis.
                                if (DataFields.Count > 1 && !RowAxisItems.Contains(-2) && !ColumnAxisItems.Contains(-2))
                                {
                                    ColumnAxisItems.Add(-2);
                                }
                            }
                            break;
                    }
                }
            }

            // Recomputed from DataFields even when nothing moved, so the flag matches the list.
            field.IsDataField = false;
            foreach (DataFieldModel dataField in DataFields)
            {
                if (dataField.FieldIndex == fieldIndex)
                {
                    field.IsDataField = true;
                    break;
                }
            }
            return changed;
        }

        /// <summary>
        /// Appends 2, 3 and so on until no data field has the name, case-sensitively. With "Sum"
        /// and "Sum2" taken, the result is "Sum3".
        /// </summary>
        internal string MakeUniqueName(string name)
        {
            string result = name;
            int suffix = 2;
            bool exists;
            do
            {
                exists = false;
                foreach (DataFieldModel dataField in DataFields)
                {
                    if (dataField.Name.Equals(result))
                    {
                        result = name + suffix.ToString();
                        exists = true;
                        suffix++;
                        break;
                    }
                }
            } while (exists);
            return result;
        }

        public void NotifyRefreshed()
        {
            layoutEngine.UpdateLayoutMetrics();
        }

        /// <summary>
        /// Clears each field's selection without per-field refresh, then refreshes once if asked.
        /// </summary>
        public void ResetFieldFlags(bool refresh = true)
        {
            foreach (PivotField field in Fields)
            {
                field.ClearSelection(false);
            }
            if (refresh)
            {
                RequestRefresh();
            }
        }

        /// <summary>
        /// Empties the table. Subscribers hear about it before anything changes. Field selections
        /// and per-field state are reset, all axis, header, sort and hidden lists are emptied, and
        /// label metrics go back to one row, one column and no offset. Observers are notified, but
        /// no refresh is requested.
        /// </summary>
        public void ClearAllFields()
        {
            Filters.Clear();
            NotifyBeforeReset();
            ClearCaches();
            ResetFieldFlags(false);
            foreach (PivotField field in Fields)
            {
                field.Reset();
            }
            RowAxisItems.Clear();
            ColumnAxisItems.Clear();
            PageFields.Clear();
            DataFields.Clear();
            // RowHeaders and ColumnHeaders are read through their getters, which ask for a refresh
            // while the lists are null.
            RowHeaders.Clear();
            ColumnHeaders.Clear();
            Sorts.Clear();
            HiddenRowItems.Clear();
            HiddenColumnItems.Clear();
            LabelColumnCount = 1;
            LabelRowCount = 1;
            DataColumnOffset = 0;
            NotifyObservers();
        }

        private void NotifyBeforeReset()
        {
            foreach (PivotNotifier subscriber in Subscribers)
            {
                subscriber.OnBeforeReset();
            }
        }

        /// <summary>
        /// Called after a reset completes, mirroring NotifyBeforeReset.
        /// </summary>
        internal void OnAfterReset()
        {
            foreach (PivotNotifier subscriber in Subscribers)
            {
                subscriber.OnAfterReset();
            }
        }

        public void ClearCaches()
        {
            layoutEngine.RefreshDisplayRange();
        }

        /// <summary>
        /// New model on the same sheet, with its own engines, settings copied in. PivotCache is
        /// shared, not cloned.
        /// </summary>
        public PivotTableModel Clone()
        {
            PivotTableModel model = new PivotTableModel(sheet);
            CopySettings(model, this);
            return model;
        }

        /// <summary>
        /// Copies settings member by member. Lists are rebuilt, and headers, data fields, fields,
        /// page fields, sorts and formats are cloned item by item, so the target shares no list
        /// with the source. Members not assigned here, such as Name, SourceBounds, Filters and
        /// RowGroups, keep the target's values.
        /// </summary>
        private static void CopySettings(PivotTableModel target, PivotTableModel source)
        {
            target.ShowRowGrandTotals = source.ShowRowGrandTotals;
            target.ShowColumnGrandTotals = source.ShowColumnGrandTotals;
            target.ShowRowSubtotals = source.ShowRowSubtotals;
            target.ShowColumnSubtotals = source.ShowColumnSubtotals;
            target.ShowRowHeaders = source.ShowRowHeaders;
            target.ShowColumnHeaders = source.ShowColumnHeaders;
            target.ShowEmptyRows = source.ShowEmptyRows;
            target.FieldSortIndex = source.FieldSortIndex;
            target.PivotCache = source.PivotCache;
            target.storedIndex = source.storedIndex;
            target.PageFieldIndex = source.PageFieldIndex;
            target.ShowsPageLayout = source.ShowsPageLayout;
            target.RowCaption = source.RowCaption;
            target.OutlineLevels = source.OutlineLevels;
            target.ColumnAxisItems = new List<int>();
            target.ColumnAxisItems.AddRange(source.ColumnAxisItems);
            target.HiddenColumnItems = new List<int>();
            target.HiddenColumnItems.AddRange(source.HiddenColumnItems);
            // Reading source.ColumnHeaders goes through the getter, which can trigger a refresh of
            // the source when its list is null.
            if (source.ColumnHeaders != null)
            {
                target.ColumnHeaders = new List<SubtotalSettings>();
                foreach (SubtotalSettings header in source.ColumnHeaders)
                {
                    target.ColumnHeaders.Add(header.Clone());
                }
            }
            target.CompactLayout = source.CompactLayout;
            target.ShowSubtotalsFirst = source.ShowSubtotalsFirst;
            target.MaxPageItems = source.MaxPageItems;
            target.AllowDrillDown = source.AllowDrillDown;
            target.ValuesLabel = source.ValuesLabel;
            target.DataFields = new List<DataFieldModel>();
            // Data fields are cloned before Fields and bound to the target through CloneFor.
            foreach (DataFieldModel dataField in source.DataFields)
            {
                target.DataFields.Add(dataField.CloneFor(target));
            }
            target.ShowFieldButtons = source.ShowFieldButtons;
            target.ShowFilterButtons = source.ShowFilterButtons;
            target.RepeatLabels = source.RepeatLabels;
            target.FillEmptyCells = source.FillEmptyCells;
            target.ShowExpandButtons = source.ShowExpandButtons;
            target.CaptionText = source.Caption;
            target.ShowErrorsAsEmpty = source.ShowErrorsAsEmpty;
            target.PreserveFormatting = source.PreserveFormatting;
            target.Fields = new List<PivotField>();
            foreach (PivotField field in source.Fields)
            {
                target.Fields.Add(field.CloneFor(target));
            }
            target.DataBounds = source.DataBounds;
            target.FirstRow = source.FirstRow;
            target.FirstColumn = source.FirstColumn;
            target.DataColumnOffset = source.DataColumnOffset;
            target.LabelRowCount = source.LabelRowCount;
            target.LabelColumnCount = source.LabelColumnCount;
            target.RowTotalLabel = source.RowTotalLabel;
            target.AutoSizeColumns = source.AutoSizeColumns;
            target.KeepRowPosition = source.KeepRowPosition;
            target.AllowFiltering = source.AllowFiltering;
            target.AllowSorting = source.AllowSorting;
            target.AllowGrouping = source.AllowGrouping;
            target.ShowDataHeaders = source.ShowDataHeaders;
            target.displayOffset = source.displayOffset;
            target.ShowItemCounts = source.ShowItemCounts;
            target.HideEmptyFields = source.HideEmptyFields;
            target.ShowsRowTotals = source.ShowsRowTotalsFlag;
            target.IndentLevels = source.IndentLevels;
            target.displayLabel = source.DisplayLabel;
            target.AllowFieldRemoval = source.AllowFieldRemoval;
            target.CellStyleName = source.CellStyleName;
            target.ExpandedByDefault = source.ExpandedByDefault;
            target.SkipSubtotalPadding = source.SkipSubtotalPadding;
            target.PageFields = new List<SortKeyInfo>();
            foreach (SortKeyInfo pageField in source.PageFields)
            {
                target.PageFields.Add(pageField.Clone());
            }
            target.outlineMode = source.OutlineMode;
            target.RowFieldTitle = source.RowFieldTitle;
            target.gridColumns = source.GridColumns;
            target.Sorts = new List<PivotSortRule>();
            foreach (PivotSortRule sort in source.Sorts)
            {
                target.Sorts.Add(sort.Clone());
            }
            target.ShowHeaderRow = source.ShowHeaderRow;
            target.ShowBorders = source.ShowBorders;
            target.ShowTotalsRow = source.ShowTotalsRow;
            target.RowAxisItems = new List<int>();
            target.RowAxisItems.AddRange(source.RowAxisItems);
            target.ShowColumnLabels = source.ShowColumnLabels;
            target.SortLabel = source.SortLabel;
            target.HiddenRowItems = new List<int>();
            target.HiddenRowItems.AddRange(source.HiddenRowItems);
            if (source.RowHeaders != null)
            {
                target.RowHeaders = new List<SubtotalSettings>();
                foreach (SubtotalSettings header in source.RowHeaders)
                {
                    target.RowHeaders.Add(header.Clone());
                }
            }
            target.OutlineIndent = source.OutlineIndent;
            target.ShowRowLabelsHeader = source.ShowRowLabelsHeader;
            target.AllowZoom = source.AllowZoom;
            target.AllowResize = source.AllowResize;
            target.AllowMultiSelect = source.AllowMultiSelect;
            target.HasHiddenItems = source.HasHiddenItems;
            target.ApplyColumnWidths = source.ApplyColumnWidths;
            target.PrintTitles = source.PrintTitles;
            target.ShowPageBreaks = source.ShowPageBreaks;
            target.ColumnsAutoFit = source.ColumnsAutoFit;
            target.ShowGrandTotals = source.ShowGrandTotalsFlag;
            target.autoRefresh = source.autoRefresh;
            target.AllowLayoutChange = source.AllowLayoutChange;
            target.AllowCopy = source.AllowCopy;
            target.ShowBlankRows = source.ShowBlankRows;
            target.ShowDrillButtons = source.ShowDrillButtonsFlag;
            target.ShowEmptyCaptions = source.ShowEmptyCaptions;
            target.AllowPaste = source.AllowPaste;
            target.AllowExport = source.AllowExport;
            target.ExtraText = source.ExtraText;
            target.ApplyStyles = source.ApplyStyles;
            target.ReportFilterLabel = source.ReportFilterLabel;
            target.MaxDepth = source.MaxDepth;
            target.autoFit = source.autoFit;
            target.DefaultTitle = source.DefaultTitle;
            target.AllowFieldDrag = source.AllowFieldDrag;
            // Formats are replaced only when the source has some. An empty source leaves the
            // target's own formats in place, which also holds when resuming from a snapshot.
            if (source.Formats != null && source.Formats.Count > 0)
            {
                target.Formats = new List<CellFormatRule>();
                foreach (CellFormatRule format in source.Formats)
                {
                    target.Formats.Add(format.Clone());
                }
            }
        }

        /// <summary>
        /// For the first field whose DisplayName matches, shows the items whose Name is listed and
        /// hides every other item of Kind Index, then refreshes. IsUpdating is set around each
        /// change. It returns the item indexes left visible, which is empty when no field matched
        /// or visibleNames is null.
        /// </summary>
        public List<int> SetItemVisibility(string fieldName, List<string> visibleNames)
        {
            List<int> visibleIndexes = new List<int>();

            if (visibleNames != null)
            {
                bool changed = false;
                foreach (PivotField field in Fields)
                {
                    if (field.DisplayName == fieldName)
                    {
                        foreach (PivotFieldItem item in field.Items)
                        {
                            if (item.Kind == AggregateType.Index)
                            {
                                item.IsUpdating = true;
                                if (visibleNames.Contains(item.Name))
                                {
                                    item.IsHidden = false;
                                    visibleIndexes.Add(item.ItemIndex);
                                }
                                else
                                {
                                    item.IsHidden = true;
                                }
                                item.IsUpdating = false;
                            }
                        }
                        changed = true;
                        break;
                    }
                }
                if (changed)
                {
                    RequestRefresh();
                }
            }

            return visibleIndexes;
        }

        /// <summary>
        /// Skips null and already-registered observers, compared by reference, and drops dead
        /// entries while scanning.
        /// </summary>
        public void AddObserver(IPivotObserver observer)
        {
            if (observer == null)
            {
                return;
            }
            for (int i = observers.Count - 1; i >= 0; i--)
            {
                WeakReference weakReference = observers[i];
                if (weakReference.IsAlive)
                {
                    if (weakReference.Target == observer)
                    {
                        return;
                    }
                }
                else
                {
                    observers.Remove(weakReference);
                }
            }
            observers.Add(new WeakReference(observer));
        }

        /// <summary>
        /// Walks backwards so removing dead references does not skip entries.
        /// </summary>
        public void NotifyObservers()
        {
            for (int i = observers.Count - 1; i >= 0; i--)
            {
                WeakReference weakReference = observers[i];
                if (weakReference.IsAlive)
                {
                    ((IPivotObserver)weakReference.Target).OnPivotChanged();
                }
                else
                {
                    observers.Remove(weakReference);
                }
            }
        }

        /// <summary>
        /// Turns subtotal flags into aggregate functions in a fixed order. Count maps to CountA,
        /// and CountNums maps to Count. Sum | Average gives [Sum, Avg].
        /// </summary>
        internal List<AggregateType> ToSubtotalFunctions(SubtotalType subtotals)
        {
            List<AggregateType> functions = new List<AggregateType>();
            if (subtotals.HasFlag(SubtotalType.Automatic))
            {
                functions.Add(AggregateType.Default);
            }
            if (subtotals.HasFlag(SubtotalType.Sum))
            {
                functions.Add(AggregateType.Sum);
            }
            if (subtotals.HasFlag(SubtotalType.Count))
            {
                functions.Add(AggregateType.CountA);
            }
            if (subtotals.HasFlag(SubtotalType.Average))
            {
                functions.Add(AggregateType.Avg);
            }
            if (subtotals.HasFlag(SubtotalType.Max))
            {
                functions.Add(AggregateType.Max);
            }
            if (subtotals.HasFlag(SubtotalType.Min))
            {
                functions.Add(AggregateType.Min);
            }
            if (subtotals.HasFlag(SubtotalType.Product))
            {
                functions.Add(AggregateType.Product);
            }
            if (subtotals.HasFlag(SubtotalType.CountNums))
            {
                functions.Add(AggregateType.Count);
            }
            if (subtotals.HasFlag(SubtotalType.StdDev))
            {
                functions.Add(AggregateType.StdDev);
            }
            if (subtotals.HasFlag(SubtotalType.StdDevP))
            {
                functions.Add(AggregateType.StdDevP);
            }
            if (subtotals.HasFlag(SubtotalType.Var))
            {
                functions.Add(AggregateType.Var);
            }
            if (subtotals.HasFlag(SubtotalType.VarP))
            {
                functions.Add(AggregateType.VarP);
            }
            return functions;
        }

        internal RangeMap<CellStyle> GetDataCells(CellRange range)
        {
            return formatProvider.GetCellStyles(range);
        }

        internal RangeMap<string> GetLabelCells(CellRange range)
        {
            return formatProvider.GetCellTexts(range);
        }

        internal RangeMap<BorderLine> GetItemCells(CellRange range)
        {
            return formatProvider.GetBorders(range);
        }

        internal RangeMap<BorderLine> GetTotalCells(CellRange range)
        {
            return formatProvider.GetTotalBorders(range);
        }

        /// <summary>
        /// Finds the data field by name, falling back to its source field's display name, and
        /// resolves each field-name and item-name pair into a selection. An unknown data field,
        /// field or item name returns null. Duplicate field display names make the dictionary Add
        /// throw.
        /// </summary>
        internal double? ComputeNumericValue(string dataFieldName, Dictionary<string, string> itemNames)
        {
            DataFieldModel dataField = null;
            foreach (DataFieldModel candidate in DataFields)
            {
                if (candidate.Name == dataFieldName)
                {
                    dataField = candidate;
                    break;
                }
            }
            if (dataField == null)
            {
                foreach (DataFieldModel candidate in DataFields)
                {
                    if (Fields[candidate.SourceFieldIndex].DisplayName == dataFieldName)
                    {
                        dataField = candidate;
                        break;
                    }
                }
            }
            if (dataField == null)
            {
                return null;
            }
            Dictionary<PivotField, PivotFieldItem> selection = new Dictionary<PivotField, PivotFieldItem>();
            Dictionary<string, int> fieldIndexes = new Dictionary<string, int>();
            foreach (PivotField field in Fields)
            {
                fieldIndexes.Add(field.DisplayName, field.FieldIndex);
            }
            foreach (KeyValuePair<string, string> pair in itemNames)
            {
                if (fieldIndexes.ContainsKey(pair.Key))
                {
                    PivotField field = Fields[fieldIndexes[pair.Key]];
                    PivotFieldItem item = FindItem(field, pair.Value);
                    if (item != null)
                    {
                        selection.Add(field, item);
                        continue;
                    }
                    return null;
                }
                return null;
            }
            return ComputeValue(dataField, selection);
        }

        /// <summary>
        /// First item whose Name matches exactly, or null.
        /// </summary>
        private PivotFieldItem FindItem(PivotField field, string name)
        {
            foreach (PivotFieldItem item in field.Items)
            {
                if (item.Name == name)
                {
                    return item;
                }
            }
            return null;
        }

        private double? ComputeValue(DataFieldModel dataField, Dictionary<PivotField, PivotFieldItem> selection)
        {
            bool useColumns = true;
            if (RowAxisItems.Contains(-2))
            {
                useColumns = false;
            }
            if (useColumns)
            {
                foreach (SubtotalSettings header in ColumnHeaders)
                {
                    if (header.Position >= 0)
                    {
                        _ = DataFields[header.Position];
                    }
                }
            }
            return null;
        }

        internal List<CellRange> GetCellRegions(Dictionary<int, int> items, string dataFieldName)
        {
            return layoutEngine.GetRangesForItems(items, dataFieldName);
        }

        internal string GetCellAddress(int row, int column, bool absolute)
        {
            return layoutEngine.BuildGetPivotDataFormula(row, column, absolute);
        }

        internal int GetFieldIndex(string fieldName)
        {
            return layoutEngine.FindFieldIndexByName(fieldName);
        }

        internal void ClearLayoutCache()
        {
            layoutEngine.RefreshItemOrder();
        }

        /// <summary>
        /// Wraps the last cache field, so the cache must already contain the new field.
        /// </summary>
        public void AddField()
        {
            PivotField field = new PivotField(this, PivotCache.Fields.Count - 1);
            Fields.Add(field);
        }

        /// <summary>
        /// Detaches each data field built on this field through MoveField with keepInList set, so
        /// nothing is re-added, then removes the field. Other fields' indexes are not renumbered
        /// here.
        /// </summary>
        public void RemoveField(int fieldIndex)
        {
            PivotField field = Fields.Find(f => f.FieldIndex == fieldIndex);
            if (field == null)
            {
                return;
            }
            foreach (DataFieldModel dataField in DataFields.FindAll(d => d.FieldIndex == fieldIndex))
            {
                field.Axis = AxisType2.Hidden;
                AxisType2 axis = dataField == null ? field.Axis : AxisType2.AxisValues;
                field.Table.MoveField(field.FieldIndex, field.Table.DataFields.IndexOf(dataField), axis, false, true);
            }
            Fields.Remove(field);
        }

        /// <summary>
        /// Throws NotSupportedException when two data fields share a source field. It adds an empty
        /// item-group entry to the cache when the field has none, then maps each entry to the field
        /// item with that ItemIndex. A missing item yields a null element.
        /// </summary>
        public List<PivotFieldItem> GetFieldItems(PivotField field)
        {
            List<int> usedFields = new List<int>();
            foreach (DataFieldModel dataField in DataFields)
            {
                if (usedFields.Contains(dataField.FieldIndex))
                {
                    throw new NotSupportedException(ResourceStrings.ExceptionNotSupportCalculatedItem2);
                }
                usedFields.Add(dataField.FieldIndex);
            }
            Dictionary<int, List<KeyValuePair<int, CalcValue>>> itemGroups = PivotCache.ItemGroups;
            if (!itemGroups.ContainsKey(field.FieldIndex))
            {
                itemGroups.Add(field.FieldIndex, new List<KeyValuePair<int, CalcValue>>());
            }
            List<KeyValuePair<int, CalcValue>> entries = PivotCache.ItemGroups[field.FieldIndex];
            List<PivotFieldItem> items = new List<PivotFieldItem>();
            if (entries != null)
            {
                foreach (KeyValuePair<int, CalcValue> entry in entries)
                {
                    items.Add(field.Items.Find(item => item.ItemIndex == entry.Key));
                }
            }
            return items;
        }

        /// <summary>
        /// Turning it on applies auto-fit at once unless suspended or refreshing. Turning it off
        /// changes nothing on the sheet.
        /// </summary>
        public bool AutoFitColumns
        {
            get
            {
                return autoFit;
            }
            set
            {
                if (autoFit != value)
                {
                    autoFit = value;
                    if (value && !isSuspended && !isRefreshing)
                    {
                        ApplyAutoFit();
                    }
                }
            }
        }

        /// <summary>
        /// Passes the table area, joined with the page field block when page fields exist, to the
        /// sheet as a column-scope operation.
        /// </summary>
        public void ApplyAutoFit()
        {
            if (AutoFitColumns)
            {
                CellRange area = Area;
                if (PageFields.Count > 0)
                {
                    area.UnionWith(PageFieldArea);
                }
                Sheet.ApplyScope(new List<CellRange>() { area }, SelectionScope.Column, false);
            }
        }

        /// <summary>
        /// Reads the first item's single target as a DataFields index without a range check. It
        /// returns null when the scope is null, has no items, or the first item has not exactly one
        /// target.
        /// </summary>
        public DataFieldModel GetDataField(RuleOptions scope)
        {
            if (scope != null)
            {
                if (scope.Items != null && scope.Items.Count > 0 && scope.Items[0]?.Targets?.Count == 1)
                {
                    return DataFields[scope.Items[0].Targets[0]];
                }
            }
            return null;
        }

        /// <summary>
        /// Formats the pivot region under the cell. A format with an equal scope gets a copy of its
        /// style merged with the new one, and if that style cannot be found nothing changes.
        /// Otherwise a new format is added. Cells outside any region are ignored.
        /// </summary>
        public void SetCellFormat(int row, int column, CellStyle style)
        {
            RuleOptions scope = GetScopeAt(row, column);
            if (scope == null)
            {
                return;
            }
            DxfTable styles = ((WorkbookFormats)Sheet.Workbook.Formats).Styles;
            for (int i = 0; i < Formats.Count; i++)
            {
                CellFormatRule format = Formats[i];
                if (format.Scope != null && format.Scope.Equals(scope))
                {
                    CellStyle existing = styles.GetStyle(format.StyleIndex);
                    if (existing != null)
                    {
                        CellStyle merged = existing.Clone();
                        merged.MergeFrom(style, true);
                        format.StyleIndex = styles.AddStyle(merged);
                    }
                    return;
                }
            }
            CellFormatRule newFormat = new CellFormatRule();
            newFormat.StyleIndex = styles.AddStyle(style);
            newFormat.Scope = scope;
            Formats.Add(newFormat);
        }

        public CellRange3 SelectedRegions
        {
            get
            {
                return selectedRegions;
            }
        }

        /// <summary>
        /// Selects the page field block, which may be the empty default, and the table area, then
        /// empties the region cache so the next hit test recomputes it.
        /// </summary>
        public void ResetSelection()
        {
            selectedRegions = new CellRange3();
            selectedRegions.Add(PageFieldArea);
            selectedRegions.Add(Area);
            ClearRegionCache();
        }

        public void ClearRegionCache()
        {
            cachedColumnHeaderArea = default(CellRange?);
            cachedGrandColumnArea = default(CellRange?);
            cachedRowHeaderArea = default(CellRange?);
            cachedColumnFieldArea = default(CellRange?);
            cachedRowLabelsArea = default(CellRange?);
            cachedColumnLabelsArea = default(CellRange?);
            cachedDataArea = default(CellRange?);
            cachedRowTotalsArea = default(CellRange?);
            cachedColumnTotalsArea = default(CellRange?);
            cachedRowAxisArea = default(CellRange?);
            cachedColumnAxisArea = default(CellRange?);
        }

        /// <summary>
        /// Computed on first use from ColumnHeaderArea and reused until ClearRegionCache runs. The
        /// other cached getters below follow the same rule.
        /// </summary>
        public CellRange CachedColumnHeaderAreaValue
        {
            get
            {
                if (!cachedColumnHeaderArea.HasValue)
                {
                    cachedColumnHeaderArea = new CellRange?(ColumnHeaderArea);
                }
                return cachedColumnHeaderArea.Value;
            }
        }

        public CellRange CachedGrandColumnAreaValue
        {
            get
            {
                if (!cachedGrandColumnArea.HasValue)
                {
                    cachedGrandColumnArea = new CellRange?(GrandColumnArea);
                }
                return cachedGrandColumnArea.Value;
            }
        }

        public CellRange CachedRowHeaderAreaValue
        {
            get
            {
                if (!cachedRowHeaderArea.HasValue)
                {
                    cachedRowHeaderArea = new CellRange?(RowHeaderArea);
                }
                return cachedRowHeaderArea.Value;
            }
        }

        public CellRange CachedColumnFieldAreaValue
        {
            get
            {
                if (!cachedColumnFieldArea.HasValue)
                {
                    cachedColumnFieldArea = new CellRange?(ColumnFieldArea);
                }
                return cachedColumnFieldArea.Value;
            }
        }

        /// <summary>
        /// RowLabelsArea itself reads CachedRowAxisAreaValue, so this value also depends on that
        /// cache.
        /// </summary>
        public CellRange CachedRowLabelsAreaValue
        {
            get
            {
                if (!cachedRowLabelsArea.HasValue)
                {
                    cachedRowLabelsArea = new CellRange?(RowLabelsArea);
                }
                return cachedRowLabelsArea.Value;
            }
        }

        public CellRange CachedColumnLabelsAreaValue
        {
            get
            {
                if (!cachedColumnLabelsArea.HasValue)
                {
                    cachedColumnLabelsArea = new CellRange?(ColumnLabelsArea);
                }
                return cachedColumnLabelsArea.Value;
            }
        }

        public CellRange CachedDataAreaValue
        {
            get
            {
                if (!cachedDataArea.HasValue)
                {
                    cachedDataArea = new CellRange?(DataArea);
                }
                return cachedDataArea.Value;
            }
        }

        public CellRange CachedRowTotalsAreaValue
        {
            get
            {
                if (!cachedRowTotalsArea.HasValue)
                {
                    cachedRowTotalsArea = new CellRange?(RowTotalsArea);
                }
                return cachedRowTotalsArea.Value;
            }
        }

        public CellRange CachedColumnTotalsAreaValue
        {
            get
            {
                if (!cachedColumnTotalsArea.HasValue)
                {
                    cachedColumnTotalsArea = new CellRange?(ColumnTotalsArea);
                }
                return cachedColumnTotalsArea.Value;
            }
        }

        public CellRange CachedRowAxisAreaValue
        {
            get
            {
                if (!cachedRowAxisArea.HasValue)
                {
                    cachedRowAxisArea = new CellRange?(RowAxisArea);
                }
                return cachedRowAxisArea.Value;
            }
        }

        public CellRange CachedColumnAxisAreaValue
        {
            get
            {
                if (!cachedColumnAxisArea.HasValue)
                {
                    cachedColumnAxisArea = new CellRange?(ColumnAxisArea);
                }
                return cachedColumnAxisArea.Value;
            }
        }

        /// <summary>
        /// Maps a cell to a format scope. The page block is tested first by a direct range check.
        /// Otherwise the hit area picks a builder, and offsets are made relative to the label rows,
        /// the row-label columns or the data block as that builder expects.
        /// </summary>
        private RuleOptions GetScopeAt(int row, int column)
        {
            int startRow = FirstRow;
            int startColumn = FirstColumn;
            int labelRows = LabelRowCount;
            int dataOffset = DataColumnOffset;

            CellRange pageArea = PageFieldArea;
            if (!pageArea.IsEmpty && IsInRange(row, column, pageArea))
            {
                return GetPageScope(row, column, pageArea);
            }

            PivotHitArea area = GetHitArea(row, column);

            int rowOffset = row - startRow;
            int columnOffset = column - startColumn;

            switch (area)
            {
                case PivotHitArea.Origin:
                    return GetOriginScope(row, column);

                case PivotHitArea.TopRight:
                    return GetTopRightScope(row, column);

                case PivotHitArea.ButtonRow:
                    return GetButtonScope(columnOffset, AxisType2.AxisRow);

                case PivotHitArea.ButtonCol:
                    return GetButtonScope(columnOffset - dataOffset, AxisType2.AxisCol);

                case PivotHitArea.ColLabel:
                    return GetColumnLabelScope(rowOffset, columnOffset - dataOffset);

                case PivotHitArea.RowLabel:
                    return GetRowLabelScope(rowOffset - labelRows, columnOffset);

                case PivotHitArea.Data:
                    return GetDataScope(rowOffset - labelRows, columnOffset - dataOffset);

                case PivotHitArea.GrandRow:
                    return GetGrandRowScope(rowOffset - labelRows, columnOffset - dataOffset);

                case PivotHitArea.GrandCol:
                    return GetGrandColumnScope(rowOffset - labelRows, columnOffset - dataOffset);

                case PivotHitArea.GrandColLabel:
                    return GetGrandColumnLabelScope(row, column);

                case PivotHitArea.GrandRowLabel:
                    return GetGrandRowLabelScope(rowOffset - labelRows, columnOffset);

                case PivotHitArea.GrandIntersection:
                    return GetGrandIntersectionScope(rowOffset - labelRows, columnOffset - dataOffset);

                case PivotHitArea.Outside:
                default:
                    return null;
            }
        }

        /// <summary>
        /// Half-open test: the end row and end column lie outside.
        /// </summary>
        private static bool IsInRange(int row, int column, CellRange range)
        {
            return row >= range.Row && row < range.Row + range.RowCount && column >= range.Column && column < range.Column + range.ColumnCount;
        }

        /// <summary>
        /// Order matters because the areas overlap. The totals areas lie inside DataArea, and
        /// RowAxisArea lies inside the row-label columns, so the specific areas are tested before
        /// the general ones. A cell in both totals areas is GrandIntersection.
        /// </summary>
        private PivotHitArea GetHitArea(int row, int column)
        {
            CellRange cell = new CellRange(row, column, 1, 1);
            if (CachedRowHeaderAreaValue.ContainsRange(cell))
            {
                if (!AutoRefresh)
                {
                    return PivotHitArea.Outside;
                }
                return PivotHitArea.ButtonRow;
            }
            if (CachedColumnFieldAreaValue.ContainsRange(cell))
            {
                if (!AutoRefresh)
                {
                    return PivotHitArea.Outside;
                }
                return PivotHitArea.ButtonCol;
            }
            if (CachedGrandColumnAreaValue.ContainsRange(cell))
            {
                return PivotHitArea.TopRight;
            }
            if (CachedColumnHeaderAreaValue.ContainsRange(cell))
            {
                return PivotHitArea.Origin;
            }
            if (CachedRowTotalsAreaValue.ContainsRange(cell))
            {
                if (CachedColumnTotalsAreaValue.ContainsRange(cell))
                {
                    return PivotHitArea.GrandIntersection;
                }
                return PivotHitArea.GrandRow;
            }
            if (CachedColumnTotalsAreaValue.ContainsRange(cell))
            {
                return PivotHitArea.GrandCol;
            }
            if (CachedColumnAxisAreaValue.ContainsRange(cell))
            {
                return PivotHitArea.GrandColLabel;
            }
            if (CachedRowAxisAreaValue.ContainsRange(cell))
            {
                return PivotHitArea.GrandRowLabel;
            }
            if (CachedColumnLabelsAreaValue.ContainsRange(cell))
            {
                return PivotHitArea.ColLabel;
            }
            if (CachedRowLabelsAreaValue.ContainsRange(cell))
            {
                return PivotHitArea.RowLabel;
            }
            if (CachedDataAreaValue.ContainsRange(cell))
            {
                return PivotHitArea.Data;
            }
            return PivotHitArea.Outside;
        }

        /// <summary>
        /// Column 0 of the page block is the field's button, carrying its rank and field index.
        /// Other columns carry the field with its selected item, if any. Rows past the page field
        /// count get a scope with no field.
        /// </summary>
        private RuleOptions GetPageScope(int row, int column, CellRange pageArea)
        {
            int rowOffset = row - pageArea.Row;
            int columnOffset = column - pageArea.Column;
            RuleOptions scope = new RuleOptions();
            if (columnOffset == 0)
            {
                scope.Kind = HeaderAnchor.Button;
                scope.Operator = AxisType2.AxisPage;
                scope.Rank = rowOffset;
                if (rowOffset < PageFields.Count)
                {
                    scope.Position = PageFields[rowOffset].First;
                }
                scope.IsEnabled = false;
                scope.IsStrict = true;
            }
            else
            {
                scope.Kind = HeaderAnchor.Normal;
                scope.Operator = AxisType2.AxisPage;
                scope.IsEnabled = false;
                scope.IsStrict = true;
                if (rowOffset < PageFields.Count)
                {
                    SortKeyInfo pageField = PageFields[rowOffset];
                    RuleItem item = new RuleItem();
                    item.Index = pageField.First;
                    item.IsActive = true;
                    if (pageField.Third >= 0)
                    {
                        item.Targets.Add(pageField.Third);
                    }
                    scope.Items.Add(item);
                }
            }
            return scope;
        }

        private RuleOptions GetOriginScope(int row, int column)
        {
            RuleOptions scope = new RuleOptions();
            scope.Kind = HeaderAnchor.Origin;
            scope.IsEnabled = false;
            scope.IsStrict = true;
            CellRange area = ColumnHeaderArea;
            return SetScopeText(row, column, scope, area);
        }

        private RuleOptions GetTopRightScope(int row, int column)
        {
            RuleOptions scope = new RuleOptions();
            scope.Kind = HeaderAnchor.TopRight;
            scope.IsEnabled = false;
            scope.IsStrict = true;
            CellRange area = GrandColumnArea;
            return SetScopeText(row, column, scope, area);
        }

        /// <summary>
        /// Gives the cell's offset inside area, using 255 for the last row or column when it is not
        /// also the first. With StartRow 4 and EndRow 7: row 4 gives 0, row 5 gives 1 and row 6
        /// gives 255.
        /// </summary>
        private static RuleOptions SetScopeText(int row, int column, RuleOptions scope, CellRange area)
        {
            int rowLevel = row == area.EndRow - 1 && row != area.StartRow ? 255 : row - area.StartRow;
            int columnLevel = column == area.EndColumn - 1 && column != area.StartColumn ? 255 : column - area.StartColumn;
            scope.Text = GetLevelText(rowLevel, columnLevel);
            return scope;
        }

        /// <summary>
        /// Button scope for the field at index on the axis. Position stays unset when the index is
        /// out of range.
        /// </summary>
        private RuleOptions GetButtonScope(int index, AxisType2 axis)
        {
            RuleOptions scope = new RuleOptions();
            scope.Kind = HeaderAnchor.Button;
            scope.Operator = axis;
            scope.Rank = index;
            if (axis == AxisType2.AxisRow)
            {
                if (index >= 0 && index < RowAxisItems.Count)
                {
                    scope.Position = RowAxisItems[index];
                }
            }
            else if (axis == AxisType2.AxisCol && index >= 0 && index < ColumnAxisItems.Count)
            {
                scope.Position = ColumnAxisItems[index];
            }
            scope.IsEnabled = false;
            scope.IsStrict = true;
            return scope;
        }

        /// <summary>
        /// level is the row offset from FirstRow, so itemLevel = level - 1 skips the button row.
        /// Items are trimmed to the outer itemLevel + 1 entries, the active one is marked, and the
        /// position text uses 255 for a group's last column or the last label row. With no column
        /// fields, the scope targets the values axis without text.
        /// </summary>
        private RuleOptions GetColumnLabelScope(int level, int column)
        {
            List<SubtotalSettings> headers = ColumnHeaders;
            if (headers == null || column < 0 || column >= headers.Count)
            {
                return null;
            }
            int itemLevel = level - 1;

            int start;
            // Index headers are item rows, so the scope starts at the first column sharing the
            // same outer items.
            if (headers[column].Function == AggregateType.Index)
            {
                start = FindGroupStart(headers, column, itemLevel, false);
            }
            else
            {
                start = column;
            }
            SubtotalSettings header = headers[start];
            bool isLastLevel = level == CachedColumnLabelsAreaValue.RowCount;

            int columnLevel = column;

            if (column > start)
            {
                if (column == headers.Count - 1 || column < headers.Count - 1 && headers[column + 1].index <= itemLevel)
                {
                    columnLevel = 255;
                }
                else
                {
                    columnLevel = column - start;
                }
            }
            else if (column == start && !isLastLevel)
            {
                columnLevel = 0;
            }
            List<RuleItem> items = GetItemPath(header);
            int keepCount = itemLevel + 1;

            if (items.Count > keepCount)
            {
                items = items.GetRange(0, keepCount);
            }
            MarkActiveItem(items, itemLevel, false);
            RuleOptions scope = new RuleOptions();
            scope.Kind = HeaderAnchor.Normal;
            scope.IsEnabled = false;
            scope.IsStrict = true;
            scope.IsStopOnTrue = ExpandedByDefault;
            scope.Rank = 0;
            scope.Items = items;

            int rowLevel = 0;

            if (headers[column].Function != AggregateType.Index)
            {
                if (isLastLevel)
                {
                    rowLevel = 255;
                }
                else
                {
                    rowLevel = itemLevel;
                }
            }

            if (column > start || !isLastLevel)
            {
                scope.Text = GetLevelText(rowLevel, columnLevel);
            }
            if (ColumnAxisItems.Count == 0)
            {
                scope.Text = null;
                scope.Operator = AxisType2.AxisValues;
            }
            return scope;
        }

        /// <summary>
        /// Row counterpart of GetColumnLabelScope, where level is the label column. Compact layout
        /// keeps the full item path, and the last label column gives 255 in the text.
        /// </summary>
        private RuleOptions GetRowLabelScope(int row, int level)
        {
            List<SubtotalSettings> headers = RowHeaders;
            if (headers == null || row < 0 || row >= headers.Count)
            {
                return null;
            }

            int start;
            if (headers[row].Function == AggregateType.Index)
            {
                start = FindGroupStart(headers, row, level, true);
            }
            else
            {
                start = row;
            }
            SubtotalSettings header = headers[start];
            bool isLastLevel = level + 1 == CachedRowLabelsAreaValue.ColumnCount;
            int rowLevel = 0;
            if (row > start)
            {
                if (row == headers.Count - 1 || row < headers.Count - 1 && headers[row + 1].index <= level)
                {
                    rowLevel = 255;
                }
                else
                {
                    rowLevel = row - start;
                }
            }
            List<RuleItem> items = GetItemPath(header);
            int keepCount = level + 1;
            if (!IsCompactLayout() && items.Count > keepCount)
            {
                items = items.GetRange(0, keepCount);
            }
            MarkActiveItem(items, level, true);
            RuleOptions scope = new RuleOptions();
            scope.Kind = HeaderAnchor.Normal;
            scope.IsEnabled = false;
            scope.IsStrict = true;
            scope.Rank = 0;
            scope.Items = items;
            scope.IsStopOnTrue = IsCompactLayout();
            int columnLevel = 0;
            if (headers[row].Function != AggregateType.Index)
            {
                if (isLastLevel)
                {
                    columnLevel = 255;
                }
                else
                {
                    columnLevel = level;
                }
            }

            if (row > start || !isLastLevel)
            {
                scope.Text = GetLevelText(rowLevel, columnLevel);
            }
            return scope;
        }

        /// <summary>
        /// Data cell scope: every row path item, plus the column path items whose field is not
        /// already present. Both headers' subtotal functions are applied as flags. Out-of-range
        /// offsets give null.
        /// </summary>
        private RuleOptions GetDataScope(int row, int column)
        {
            List<SubtotalSettings> rowList = RowHeaders;
            List<SubtotalSettings> columnList = ColumnHeaders;

            if (rowList == null || columnList == null || row < 0 || row >= rowList.Count || column < 0 || column >= columnList.Count)
            {
                return null;
            }
            SubtotalSettings rowHeader = rowList[row];
            SubtotalSettings columnHeader = columnList[column];

            RuleOptions scope = new RuleOptions();
            scope.Kind = HeaderAnchor.Normal;
            scope.IsEnabled = true;
            scope.IsStrict = false;
            scope.IsStopOnTrue = ExpandedByDefault;
            scope.Rank = 0;

            List<RuleItem> rowItems = GetItemPath(rowHeader);
            List<RuleItem> columnItems = GetItemPath(columnHeader);

            scope.Items.AddRange(rowItems);

            foreach (RuleItem columnItem in columnItems)
            {
                bool same = false;

                foreach (RuleItem rowItem in rowItems)
                {
                    if (rowItem.Index == columnItem.Index)
                    {
                        same = true;
                        break;
                    }
                }
                if (!same)
                {
                    scope.Items.Add(columnItem);
                }
            }

            ApplySubtotalFlags(scope.Items, rowHeader);
            ApplySubtotalFlags(scope.Items, columnHeader);

            if (IsCompactLayout())
            {
                scope.IsAbsolute = true;
            }

            return scope;
        }

        /// <summary>
        /// Scope for the grand-total rows at the bottom: the column header's path and subtotal
        /// flag, plus the row's data field when several data fields are on rows.
        /// </summary>
        private RuleOptions GetGrandRowScope(int row, int column)
        {
            List<SubtotalSettings> columnList = ColumnHeaders;
            RuleOptions scope = new RuleOptions();
            scope.Kind = HeaderAnchor.Normal;
            scope.IsEnabled = true;
            scope.IsNegated = true;
            scope.Operator = AxisType2.AxisCol;
            if (columnList != null && column >= 0 && column < columnList.Count)
            {
                SubtotalSettings header = columnList[column];
                List<RuleItem> items = GetItemPath(header);
                scope.Items.AddRange(items);
                ApplySubtotalFlags(scope.Items, header);
            }
            if (DataFields.Count > 1 && RowAxisItems.Contains(-2))
            {
                List<SubtotalSettings> rowList = RowHeaders;
                if (rowList != null && row >= 0 && row < rowList.Count)
                {
                    SubtotalSettings header = rowList[row];
                    if (header.pivotField != null && header.pivotField.DataField != null)
                    {
                        RuleItem item = new RuleItem();
                        item.Index = -2;
                        item.Targets.Add(DataFields.IndexOf(header.pivotField.DataField));
                        scope.Items.Add(item);
                    }
                }
            }
            return scope;
        }

        /// <summary>
        /// Scope for the grand-total columns at the right: the row header's path and subtotal flag,
        /// plus the column's data field when several are on columns. IsTop is skipped when the
        /// column axis holds only the values entry.
        /// </summary>
        private RuleOptions GetGrandColumnScope(int row, int column)
        {
            List<SubtotalSettings> rowList = RowHeaders;
            RuleOptions scope = new RuleOptions();
            scope.Kind = HeaderAnchor.Normal;
            scope.IsEnabled = true;
            if (ColumnAxisItems.Count != 1 || ColumnAxisItems[0] != -2)
            {
                scope.IsTop = true;
                scope.Operator = AxisType2.AxisRow;
            }
            if (rowList != null && row >= 0 && row < rowList.Count)
            {
                SubtotalSettings header = rowList[row];
                List<RuleItem> items = GetItemPath(header);
                scope.Items.AddRange(items);
                ApplySubtotalFlags(scope.Items, header);
            }
            if (DataFields.Count > 1 && ColumnAxisItems.Contains(-2))
            {
                List<SubtotalSettings> columnList = ColumnHeaders;
                if (columnList != null && column >= 0 && column < columnList.Count)
                {
                    SubtotalSettings header = columnList[column];
                    RuleItem item = new RuleItem();
                    item.Index = -2;
                    item.Targets.Add(header.Position);
                    scope.Items.Add(item);
                }
            }
            return scope;
        }

        /// <summary>
        /// row and column are sheet coordinates here, so the level is measured from the row below
        /// FirstRow and the data index from the axis area's first column.
        /// </summary>
        private RuleOptions GetGrandColumnLabelScope(int row, int column)
        {
            int rowLevel = row - firstRow - 1;
            int dataIndex = column - CachedColumnAxisAreaValue.StartColumn;
            RuleOptions scope = new RuleOptions();
            scope.IsEnabled = false;
            scope.IsStrict = true;
            scope.IsTop = true;
            scope.Rank = 0;
            if (ColumnAxisItems.Contains(-2) && DataFields.Count > 1)
            {
                RuleItem item = new RuleItem();
                item.Index = -2;
                item.Targets.Add(dataIndex);
                scope.Items.Add(item);
                int level = rowLevel;
                if (level == CachedColumnAxisAreaValue.RowCount - 1)
                {
                    level = 255;
                }
                scope.Text = GetLevelText(level, 255);
            }
            else
            {
                scope.Text = GetLevelText(0, 255);
            }
            return scope;
        }

        /// <summary>
        /// Row-side counterpart of GetGrandColumnLabelScope. It adds the data item and its text
        /// only when several data fields are on rows.
        /// </summary>
        private RuleOptions GetGrandRowLabelScope(int row, int column)
        {
            int dataIndex = row;
            int columnLevel = column;
            RuleOptions scope = new RuleOptions();
            scope.Kind = HeaderAnchor.Normal;
            scope.IsEnabled = false;
            scope.IsStrict = true;
            scope.IsNegated = true;
            scope.IsStopOnTrue = false;
            scope.Rank = 0;
            if (RowAxisItems.Contains(-2) && DataFields.Count > 1)
            {
                RuleItem item = new RuleItem();
                item.Index = -2;
                item.Targets.Add(dataIndex);
                scope.Items.Add(item);
                int level = columnLevel;
                if (level == CachedRowAxisAreaValue.ColumnCount - 1)
                {
                    level = 255;
                }
                scope.Text = GetLevelText(255, level);
            }
            return scope;
        }

        /// <summary>
        /// Corner where both grand totals meet. It carries the data field of the values axis, and
        /// the flags are narrowed when the values entry is the only entry on its axis.
        /// </summary>
        private RuleOptions GetGrandIntersectionScope(int row, int column)
        {
            RuleOptions scope = new RuleOptions();
            scope.Kind = HeaderAnchor.Normal;
            scope.IsEnabled = true;
            scope.IsNegated = true;
            scope.IsTop = true;
            bool dataOnRows = RowAxisItems.Contains(-2);
            bool dataOnColumns = ColumnAxisItems.Contains(-2);
            if (dataOnRows || dataOnColumns)
            {
                List<SubtotalSettings> headers = dataOnRows ? RowHeaders : ColumnHeaders;
                int index = dataOnRows ? row : column;
                if (headers != null && index >= 0 && index < headers.Count)
                {
                    SubtotalSettings header = headers[index];
                    RuleItem item = new RuleItem();
                    item.Index = -2;
                    item.Targets.Add(header.Position);
                    scope.Items.Add(item);
                }
                if (dataOnColumns && ColumnAxisItems.Count == 1)
                {
                    scope.IsTop = false;
                    scope.Operator = AxisType2.AxisRow;
                }
                if (dataOnRows && RowAxisItems.Count == 1)
                {
                    scope.IsNegated = false;
                    scope.Operator = AxisType2.AxisCol;
                }
            }
            return scope;
        }

        /// <summary>
        /// Walks back from index while the earlier headers share the first level + 1 path items,
        /// and returns the first of them. Row headers in compact layout, index 0 and negative
        /// levels return index.
        /// </summary>
        private int FindGroupStart(List<SubtotalSettings> headers, int index, int level, bool isRow)
        {
            if (index <= 0 || level < 0)
            {
                return index;
            }
            SubtotalSettings header = headers[index];
            List<RuleItem> path = GetItemPath(header);
            int prefixLength = Math.Min(level + 1, path.Count);
            if (prefixLength == 0)
            {
                return index;
            }
            int start = index;
            if (isRow && IsCompactLayout())
            {
                return start;
            }
            for (int i = index - 1; i >= 0; i--)
            {
                SubtotalSettings previous = headers[i];
                List<RuleItem> previousPath = GetItemPath(previous);
                if (!HaveSamePrefix(path, previousPath, prefixLength))
                {
                    break;
                }
                start = i;
            }
            return start;
        }

        /// <summary>
        /// True when both paths have at least length items and agree, item by item, on field index
        /// and targets in order.
        /// </summary>
        private static bool HaveSamePrefix(List<RuleItem> first, List<RuleItem> second, int length)
        {
            if (first.Count < length || second.Count < length)
            {
                return false;
            }
            for (int i = 0; i < length; i++)
            {
                RuleItem left = first[i];
                RuleItem right = second[i];
                if (left.Index != right.Index)
                {
                    return false;
                }
                if (left.Targets.Count != right.Targets.Count)
                {
                    return false;
                }
                for (int j = 0; j < left.Targets.Count; j++)
                {
                    if (left.Targets[j] != right.Targets[j])
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Item path from the outermost node to the header's node, made by walking parents and then
        /// reversing. A null header or node gives an empty list.
        /// </summary>
        private List<RuleItem> GetItemPath(SubtotalSettings header)
        {
            List<RuleItem> items = new List<RuleItem>();
            if (header == null || header.pivotField == null)
            {
                return items;
            }
            for (PivotCellNode node = header.pivotField; node != null; node = node.Parent)
            {
                if (node.Field != null)
                {
                    RuleItem item = new RuleItem();
                    item.Index = node.Field.FieldIndex;
                    item.Targets.Add(node.ItemIndex);
                    if (node == header.pivotField && header.Function == AggregateType.Default)
                    {
                        item.IsEqual = true;
                    }
                    items.Add(item);
                }
                else if (node.DataField != null)
                {
                    RuleItem item = new RuleItem();
                    item.Index = -2;
                    item.Targets.Add(DataFields.IndexOf(node.DataField));
                    items.Add(item);
                }
            }
            items.Reverse();
            return items;
        }

        /// <summary>
        /// Marks one item active: the row axis entry at the deepest level not past level, or the
        /// column axis entry at level. It falls back to the first item when none matches. With
        /// levels [0, 0, 1] and level 0, the entry at position 1 is chosen.
        /// </summary>
        private void MarkActiveItem(List<RuleItem> items, int level, bool isRow)
        {
            if (items.Count == 0)
            {
                return;
            }
            long activeField;
            foreach (RuleItem item in items)
            {
                item.IsActive = false;
            }
            activeField = -1L;
            if (isRow)
            {
                List<int> positions = RowLevelPositions;
                for (int i = positions.Count - 1; i >= 0; i--)
                {
                    if (level >= positions[i])
                    {
                        activeField = RowAxisItems[i];
                        break;
                    }
                }
            }
            else if (level >= 0 && level < ColumnAxisItems.Count)
            {
                activeField = ColumnAxisItems[level];
            }
            foreach (RuleItem item in items)
            {
                if (item.Index == activeField || item.Index == -2 && activeField == -2L)
                {
                    item.IsActive = true;
                    break;
                }
            }
            if (!items.Any(item => item.IsActive))
            {
                items[0].IsActive = true;
            }
        }

        /// <summary>
        /// Puts the header's subtotal function on the item for the header's own field, or on the
        /// last item when that field is absent. Each function sets one flag, and other functions
        /// set none.
        /// </summary>
        private static void ApplySubtotalFlags(List<RuleItem> items, SubtotalSettings header)
        {
            if (header == null || items.Count == 0)
            {
                return;
            }
            RuleItem target = null;
            if (header.pivotField != null && header.pivotField.Field != null)
            {
                int fieldIndex = header.pivotField.Field.FieldIndex;
                foreach (RuleItem item in items)
                {
                    if (item.Index == fieldIndex)
                    {
                        target = item;
                        break;
                    }
                }
            }
            if (target == null)
            {
                target = items[items.Count - 1];
            }
            if (target == null)
            {
                return;
            }
            switch (header.Function)
            {
                case AggregateType.Default:
                    target.IsEqual = true;
                    break;
                case AggregateType.Sum:
                    target.IsNumber = true;
                    break;
                case AggregateType.CountA:
                    target.IsLast = true;
                    break;
                case AggregateType.Avg:
                    target.IsInverted = true;
                    break;
                case AggregateType.Max:
                    target.IsBetween = true;
                    break;
                case AggregateType.Min:
                    target.IsGreater = true;
                    break;
                case AggregateType.Product:
                    target.IsLess = true;
                    break;
                case AggregateType.Count:
                    target.IsFirst = true;
                    break;
                case AggregateType.StdDev:
                    target.IsText = true;
                    break;
                case AggregateType.StdDevP:
                    target.IsError = true;
                    break;
                case AggregateType.Var:
                    target.IsEmpty = true;
                    break;
                case AggregateType.VarP:
                    target.IsDate = true;
                    break;
            }
        }

        /// <summary>
        /// Regions that GetHitArea reports and GetScopeAt uses to pick a scope builder.
        /// </summary>
        private enum PivotHitArea
        {
            Outside,
            Origin,
            TopRight,
            ButtonRow,
            ButtonCol,
            ButtonPage,
            PageValue,
            ColLabel,
            RowLabel,
            Data,
            GrandRow,
            GrandCol,
            GrandColLabel,
            GrandRowLabel,
            GrandIntersection,
        }
    }
}
