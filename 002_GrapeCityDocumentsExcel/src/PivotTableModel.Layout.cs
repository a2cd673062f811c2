/*
 * Lays out a pivot table on a worksheet and maps its cells back to conditions that describe each
 * cell's place in the table. The axis lists (rowAxis, colAxis, pageFields, dataFields) and the row
 * and column label lists built by layout feed a set of range properties. Those properties place
 * the page area, header bands, field buttons, data body and grand-total bands as offsets from
 * TopRow and LeftCol. GetHitArea reads cached copies of these ranges, which are recomputed only
 * after ClearCachedBounds. HitTest, GetConditionAt and ReloadFields turn a cell or a
 * conditional-format range into Condition objects built from the label source chains, and
 * SetCellFormat and SwapCellFormatAxes keep formats keyed to those conditions. Setting changes go
 * through Refresh, which runs Layout through the renderer unless the table is locked, deferred or
 * suspended, while Build and SyncFields realign fields and axis indexes with the cache's field
 * list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using GrapeCity.Documents.Excel.Resources;

#nullable disable

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Layout model of a pivot table on a worksheet.
    /// </summary>
    internal partial class PivotTableModel : DocumentBase
    {
        #region ** fields

        /// <summary>
        /// The renderer and data source are created in the constructor with this model and are
        /// never reassigned. Layout, RefreshRenderer, RefreshCells, ClearRenderer and the item,
        /// formula and name lookups delegate to the renderer, while the format, text and border
        /// queries go to the data source.
        /// </summary>
        private readonly PivotRenderer pivotRenderer;
        private readonly PivotDataSource pivotDataSource;
        private Worksheet3 host;
        /// <summary>
        /// Sheet position of the table's top-left cell. Every range property below is an offset
        /// from topRow and leftCol, and ShiftOrigin moves both of them together with rowRange and
        /// colRange.
        /// </summary>
        private int topRow;
        private int leftCol;
        /// <summary>
        /// Offset within the header band from which HitTest treats rows as column headers. It
        /// starts at -1, so until layout or Reset (which sets 1) assigns it, every header row
        /// passes that test and HitTest's row-0 button branch is not reached.
        /// </summary>
        private int pageSpan = -1;
        /// <summary>
        /// Used as the number of header rows above the data body: DataStartRow is TopRow plus this
        /// value, and RowButtonBounds sits on the last of these rows.
        /// </summary>
        private int rowLabelWidth;
        /// <summary>
        /// Used as the number of header columns to the left of the data body: DataStartCol is
        /// LeftCol plus this value, and the column buttons start at that column.
        /// </summary>
        private int colLabelHeight;
        /// <summary>
        /// Rows taken by the page area above TopRow. PageRange and VisibleRowCount both step up by
        /// this value plus one spacer row.
        /// </summary>
        private int rowNestingDepth;
        /// <summary>
        /// Sets the page area's width (GridDepth * 3 - 1 columns) and the minimum width that ColEnd
        /// allows, two columns per level.
        /// </summary>
        private int gridDepth;
        /// <summary>
        /// One entry per data row and one per data column, filled by layout. Both stay null until
        /// the first layout, and the RowLabels and ColLabels properties run Refresh when they find
        /// null.
        /// </summary>
        internal List<PivotFieldSettings> rowLabels;
        internal List<PivotFieldSettings> colLabels;
        /// <summary>
        /// Copy of the model taken when deferral starts and again after any Layout run while
        /// deferred. The IsDeferred setter drops it when deferral ends.
        /// </summary>
        private PivotTableModel snapshot;
        /// <summary>
        /// isDeferred and isSuspended both make Refresh skip Layout, isLayingOut blocks re-entry
        /// into Layout, and isUpdated turns true once a Layout pass ends.
        /// </summary>
        private bool isDeferred;
        private bool isSuspended;
        private bool isLayingOut;
        private bool isUpdated;
        private bool showButtons = true;
        /// <summary>
        /// Weak references to IRefreshable observers, so a subscribed view can be collected while
        /// the model lives on. Subscribe and NotifyObservers prune dead entries as they scan.
        /// </summary>
        private readonly List<WeakReference> observers = new List<WeakReference>();
        /// <summary>
        /// PivotNotifier blocks that hear OnBeforeReset at the start of Reset and OnAfterReset
        /// through NotifyLayout.
        /// </summary>
        private readonly List<PivotNotifier> layoutBlocks = new List<PivotNotifier>();
        /// <summary>
        /// Page range and data range, in that order, rebuilt by ResetRanges; SelectionRanges
        /// returns null until ResetRanges first runs.
        /// </summary>
        private CalcOperand selectionRanges;
        /// <summary>
        /// Lazily computed copies of the range properties below, filled by the matching Cached*
        /// getter on first read. Null means not yet computed, and ClearCachedBounds sets all eleven
        /// back to null.
        /// </summary>
        private CellRange5? cachedOrigin;
        private CellRange5? cachedTopRight;
        private CellRange5? cachedRowButtons;
        private CellRange5? cachedColButtons;
        private CellRange5? cachedGrandRowSection;
        private CellRange5? cachedGrandColSection;
        private CellRange5? cachedDataBounds;
        private CellRange5? cachedRowLabelBounds;
        private CellRange5? cachedButtonRowBounds;
        private CellRange5? cachedGrandRowBounds;
        private CellRange5? cachedColLabelBounds;
        /// <summary>
        /// When set, Refresh returns at once, ahead of the deferral and suspension checks, so no
        /// setting change reaches layout.
        /// </summary>
        public bool isLocked;
        private object tag;
        public bool showRowHeaders = true;
        public bool showColHeaders = true;
        public bool showRowGrand = true;
        public bool showColGrand = true;
        public bool showFilters = true;
        public bool showSubtotals = true;
        public bool compactLayout;
        public int dataFieldIndex = -1;
        public int sheetIndex;
        private CalcSettings style = new CalcSettings();
        public string caption;
        public int pageFieldIndex = -1;
        public bool showValuesAxis = true;
        public string valuesCaption;
        /// <summary>
        /// Selects compact form (see IsCompactForm). It also makes the origin block and the field
        /// button blocks one column wide instead of one column per axis entry, and ResetFlags
        /// copies it into every field's IsCompact.
        /// </summary>
        public bool isSingleData = true;
        /// <summary>
        /// Decides whether the values placeholder merges the next row field into its group in
        /// RowGroupIndex, and is HasRowGrand's answer when no column field is compact.
        /// </summary>
        public bool hasGrandTotals = true;
        public int maxRowCount = 5;
        public bool autoFit = true;
        /// <summary>
        /// valuesFieldName and errorCaption are overwritten in the constructor with text localized
        /// for the workbook culture, so the initial literals here are replaced for every instance
        /// built through that constructor.
        /// </summary>
        public string valuesFieldName = "Values";
        public bool mergeLabels;
        public bool repeatLabels;
        public bool fillLabels = true;
        public bool showErrorValues = true;
        public bool showEmptyCells = true;
        public string dataCaption;
        public bool enableDrill;
        public bool saveData;
        public string errorCaption;
        public bool pageOverThenDown;
        public bool printTitles;
        /// <summary>
        /// Zero-based; the PageIndex property adds one on read and subtracts one on write.
        /// </summary>
        public int pageIndex;
        public bool rowGrandVisible;
        public bool colGrandVisible;
        public bool showPageField;
        public int pageColumns = 3;
        private string valuesLabel;
        public bool useCustomList;
        public string customListName;
        /// <summary>
        /// Splits the non-compact layouts into outline (true) and tabular (false), sets IsCompound
        /// on data and column-label conditions, and is copied into each field's UseTabularLayout by
        /// ResetFlags.
        /// </summary>
        public bool showDataHeaders = true;
        /// <summary>
        /// When false, ColLabelCount counts at least one column per column-axis entry even if
        /// layout produced fewer labels.
        /// </summary>
        public bool showEmptyRows = true;
        private bool showGridLines;
        public string rowHeaderText;
        public int pageSize;
        public bool showCompact = true;
        public bool showOutline;
        public bool showTotals;
        public bool showDrillIndicators = true;
        public string drillCaption;
        public bool showFieldHeaders = true;
        public bool showDataCaption = true;
        public bool allowRefresh = true;
        public bool allowSort = true;
        public bool allowFilter = true;
        public bool allowGroup = true;
        public bool allowLayout = true;
        public bool isRowOrientation;
        public bool autoSize = true;
        public bool autoFormat = true;
        public bool isColOrientation = true;
        public bool preserveFormatting = true;
        public bool showDrillDown;
        public string name;
        public int refreshOnOpenCount = 5;
        public bool autoRefresh = true;
        public string dataSourceName;
        public bool showHeaders = true;
        public bool showRowTotals = true;
        public bool showColTotals;
        private bool rowsHidden = true;
        private bool colsHidden = true;
        private bool dataHidden;
        public string title;
        public string altText;
        public string dataRoot;
        /// <summary>
        /// Copied by reference in CopySettings, so a clone or snapshot works against the same cache
        /// object as this model.
        /// </summary>
        public PivotCache2 cache;
        public CellRange5 rowRange;
        public CellRange5 colRange;
        /// <summary>
        /// RebuildFields orders this list by cache position, setting FieldIndex to that position
        /// for matched fields and passing it to the constructor for new ones. Lookups such as
        /// fields[fieldIndex] in this file go by list position.
        /// </summary>
        public List<PivotField> fields = new List<PivotField>();
        private List<int> rowGroupIndex;
        /// <summary>
        /// Field indexes in axis order. -2 marks the values placeholder, which ApplyFieldMove adds
        /// to colAxis when a second data field appears and removes from both axes when only one
        /// data field remains.
        /// </summary>
        public List<int> rowAxis = new List<int>();
        public List<int> colAxis = new List<int>();
        /// <summary>
        /// Each entry's RowIndex holds a field index; RemapIndexes rewrites it to the new cache
        /// index after the fields are rebuilt.
        /// </summary>
        public List<PivotItemSettings> pageFields = new List<PivotItemSettings>();
        /// <summary>
        /// Data fields in display order. A position in this list is the target stored in -2
        /// condition items, and each entry's h is remapped by RemapIndexes like an axis index.
        /// </summary>
        public List<CellKey> dataFields = new List<CellKey>();
        /// <summary>
        /// Formats keyed by a Condition rather than a fixed address, so they follow the table when
        /// its layout changes. SetCellFormat adds or merges entries and SwapCellFormatAxes rewrites
        /// their conditions when a field changes axis.
        /// </summary>
        public List<CellFormat3> cellFormats = new List<CellFormat3>();
        /// <summary>
        /// Conditional-format rules that lie wholly inside the data body, each with conditions that
        /// follow the layout; ReloadFields rebuilds the list from scratch.
        /// </summary>
        public List<PivotConditionalFormat> subtotalBlocks = new List<PivotConditionalFormat>();
        public List<PivotChartFormat> filters = new List<PivotChartFormat>();
        public List<PivotHierarchy> sortKeys = new List<PivotHierarchy>();
        public List<int> hiddenRows = new List<int>();
        public List<int> hiddenCols = new List<int>();
        public string sourceRef;
        public bool showNumbers;
        public bool showDates;
        public bool showNulls;
        public bool showMixed;
        public bool showBlanks;
        private PivotFilterList filterList;

        #endregion

        #region ** properties

        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        public CalcSettings Style
        {
            get { return style; }
            set { style = value; }
        }

        /// <summary>
        /// Without a sheet binding the stored sheetIndex is returned. Otherwise the result is the
        /// position of this table's cache in the workbook's CachesToSave list, which is -1 when the
        /// cache is not in that list.
        /// </summary>
        public int SheetIndex
        {
            get
            {
                if (this.SheetBinding == null)
                {
                    return sheetIndex;
                }
                return ((PivotCacheSet)this.SheetBinding.Sheet.Workbook.ke).CachesToSave.IndexOf(this.cache);
            }
        }

        /// <summary>
        /// True when the values placeholder (-2) sits on the row axis; PageRowIndex uses it to pick
        /// which axis to search.
        /// </summary>
        public bool HasHiddenRow
        {
            get { return this.rowAxis.Contains(-2); }
        }

        public Worksheet3 Host
        {
            get { return host; }
            set { host = value; }
        }

        public bool IsUpdated
        {
            get { return isUpdated; }
        }

        public PivotTableModel Snapshot
        {
            get { return snapshot; }
        }

        /// <summary>
        /// Position of the values placeholder within whichever axis holds it. When it is on neither
        /// axis the colAxis search returns -1. For example, rowAxis [3, -2] gives 1.
        /// </summary>
        public int PageRowIndex
        {
            get
            {
                int index = -1;
                if (this.HasHiddenRow)
                {
                    index = this.rowAxis.IndexOf(-2);
                }
                else
                {
                    index = this.colAxis.IndexOf(-2);
                }
                return index;
            }
        }

        public bool IsDeferred
        {
            get { return isDeferred; }
            // Turning deferral on keeps a copy of the settings. Turning it off drops that
            // snapshot and refreshes, so changes made during deferral reach the layout.
            set
            {
                if (isDeferred != value)
                {
                    isDeferred = value;
                    if (isDeferred)
                    {
                        // Clone builds a separate model on the same host, so later changes to this
                        // model's lists do not reach the snapshot.
                        snapshot = this.Clone();
                        return;
                    }
                    if (snapshot != null)
                    {
                        // Refresh runs after isDeferred has been cleared, so Layout goes ahead and
                        // does not take a new snapshot; the old one is dropped only after that
                        // pass.
                        Refresh();
                        snapshot = null;
                    }
                }
            }
        }

        internal bool IsSuspended
        {
            get { return isSuspended; }
            set { isSuspended = value; }
        }

        public PivotSheet SheetBinding
        {
            // Null when base.e is not a PivotSheet. SheetIndex then falls back to the stored
            // value, while Definition needs a binding because it reads Cache from it.
            get { return base.e as PivotSheet; }
        }

        public INamedStyles Definition
        {
            get { return this.SheetBinding.Cache; }
        }

        /// <summary>
        /// Assigning the current value does nothing. Any change calls Refresh, and the same holds
        /// for every layout setting below it through IsColOrientation.
        /// </summary>
        public bool ShowButtons
        {
            get { return showButtons; }
            set
            {
                if (showButtons != value)
                {
                    showButtons = value;
                    Refresh();
                }
            }
        }

        public bool ShowPageField
        {
            get { return showPageField; }
            set
            {
                if (showPageField != value)
                {
                    showPageField = value;
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Exposed one-based and stored zero-based.
        /// </summary>
        public int PageIndex
        {
            get { return pageIndex + 1; }
            set
            {
                // Compared against the stored zero-based value, so setting PageIndex to 1 stores 0
                // and refreshes only if 0 was not already stored.
                if (pageIndex != value - 1)
                {
                    pageIndex = value - 1;
                    Refresh();
                }
            }
        }

        public bool ShowGridLines
        {
            get { return showGridLines; }
            set
            {
                if (showGridLines != value)
                {
                    showGridLines = value;
                    Refresh();
                }
            }
        }

        public int PageSize
        {
            get { return pageSize; }
            set
            {
                if (pageSize != value)
                {
                    pageSize = value;
                    Refresh();
                }
            }
        }

        public string DataCaption
        {
            get { return dataCaption; }
            set
            {
                if (dataCaption != value)
                {
                    dataCaption = value;
                    Refresh();
                }
            }
        }

        public bool IsRowOrientation
        {
            get { return this.isRowOrientation; }
            set
            {
                if (this.isRowOrientation != value)
                {
                    this.isRowOrientation = value;
                    Refresh();
                }
            }
        }

        public string ValuesLabel
        {
            get { return valuesLabel; }
            set
            {
                if (valuesLabel != value)
                {
                    valuesLabel = value;
                    Refresh();
                }
            }
        }

        public bool IsColOrientation
        {
            get { return this.isColOrientation; }
            set
            {
                if (this.isColOrientation != value)
                {
                    this.isColOrientation = value;
                    Refresh();
                }
            }
        }

        /// <summary>
        /// RowsHidden, ColsHidden and DataHidden only store their flag and, unlike the settings
        /// above, do not call Refresh.
        /// </summary>
        public bool RowsHidden
        {
            get { return this.rowsHidden; }
            set { this.rowsHidden = value; }
        }

        public bool ColsHidden
        {
            get { return this.colsHidden; }
            set { this.colsHidden = value; }
        }

        public bool DataHidden
        {
            get { return this.dataHidden; }
            set { this.dataHidden = value; }
        }

        /// <summary>
        /// isSingleData and showDataHeaders pick exactly one of the three forms: compact whenever
        /// isSingleData is set, otherwise outline with data headers and tabular without them.
        /// </summary>
        public bool IsCompactForm()
        {
            return isSingleData;
        }

        public bool IsOutlineForm()
        {
            return !isSingleData && showDataHeaders;
        }

        public bool IsTabularForm()
        {
            return !isSingleData && !showDataHeaders;
        }

        /// <summary>
        /// With nested rows above, this moves up past the nesting depth plus one separating row.
        /// </summary>
        public int VisibleRowCount
        {
            get
            {
                // For example, TopRow 10 with RowNestingDepth 2 gives 7, the same row as
                // PageRange.Row. The result is a row index, not a count, and without nesting it is
                // TopRow itself.
                int row = this.TopRow;
                if (this.RowNestingDepth > 0)
                {
                    row -= this.RowNestingDepth + 1;
                }
                return row;
            }
        }

        public int RowEnd
        {
            // One past the last table row. For example, TopRow 4, RowLabelWidth 2 and 5 row labels
            // give 4 + 7 = 11. Reading RowLabelCount can trigger a Refresh before any layout.
            get { return this.TopRow + this.RowLabelCount; }
        }

        public int ColStart
        {
            get { return this.LeftCol; }
        }

        /// <summary>
        /// With grid depth, the width is at least two columns per level.
        /// </summary>
        public int ColEnd
        {
            get
            {
                if (this.GridDepth > 0)
                {
                    // ColStart equals LeftCol, so for example LeftCol 0, ColLabelCount 3 and
                    // GridDepth 2 give Max(3, 4) = 4.
                    return Math.Max(this.LeftCol + this.ColLabelCount, this.ColStart + 2 * this.GridDepth);
                }
                return this.LeftCol + this.ColLabelCount;
            }
        }

        public int TopRow
        {
            get { return topRow; }
            set { topRow = value; }
        }

        public int RowLabelCount
        {
            // Header rows plus data rows. Reading RowLabels here can trigger a Refresh when no
            // layout has run yet, and a null list still counts as zero.
            get { return this.RowLabelWidth + (this.RowLabels != null ? this.RowLabels.Count : 0); }
        }

        public int LeftCol
        {
            get { return leftCol; }
            set { leftCol = value; }
        }

        /// <summary>
        /// When the column axis is empty, the width is one column per data field, which replaces
        /// the label count.
        /// </summary>
        public int ColLabelCount
        {
            get
            {
                int count = this.ColLabels != null ? this.ColLabels.Count : 0;
                if (!showEmptyRows)
                {
                    count = Math.Max(count, this.colAxis.Count);
                }
                // For example, ColLabelHeight 1 with no column fields and 2 data fields gives 1 +
                // 2 = 3, whatever ColLabels holds.
                if (this.colAxis.Count == 0)
                {
                    count = this.dataFields.Count;
                }
                return this.ColLabelHeight + count;
            }
        }

        /// <summary>
        /// A table with no layout uses a placeholder area: 1 by 1 when page fields exist, otherwise
        /// 18 rows by 3 columns.
        /// </summary>
        public CellRange5 DataRange
        {
            get
            {
                // Covers the header and the body together, starting at the table origin. For
                // example, TopRow 5, LeftCol 2, RowLabelCount 7 and ColLabelCount 4 give rows 5 to
                // 11 and columns 2 to 5.
                if (this.RowLabelCount > 0 && this.ColLabelCount > 0)
                {
                    return new CellRange5(this.TopRow, this.LeftCol, this.RowLabelCount, this.ColLabelCount);
                }
                if (this.pageFields.Count > 0)
                {
                    return new CellRange5(this.TopRow, this.LeftCol, 1, 1);
                }
                return new CellRange5(this.TopRow, this.LeftCol, 18, 3);
            }
        }

        public CellRangeList AllRanges
        {
            get
            {
                // The page range, when there is one, comes first and the data range second;
                // ResetRanges adds them in the same order.
                CellRangeList ranges = new CellRangeList();
                if (this.pageFields.Count > 0)
                {
                    ranges.Add(this.PageRange);
                }
                ranges.Add(this.DataRange);
                return ranges;
            }
        }

        /// <summary>
        /// The page area sits above the table with one spacer row. It is empty when there are no
        /// page fields.
        /// </summary>
        public CellRange5 PageRange
        {
            get
            {
                CellRange5 range;
                range = default(CellRange5);
                if (this.pageFields.Count > 0)
                {
                    // For example, TopRow 10, RowNestingDepth 2 and GridDepth 2 give rows 7 and 8
                    // and 5 columns from LeftCol, leaving row 9 free. Without page fields the
                    // default range is returned.
                    range.Row = this.TopRow - this.RowNestingDepth - 1;
                    range.Column = this.LeftCol;
                    range.RowCount = this.RowNestingDepth;
                    range.ColumnCount = this.GridDepth * 3 - 1;
                }
                return range;
            }
        }

        public CellRange5 DataBounds
        {
            get
            {
                // The body alone, without header rows or columns. ReloadFields keeps only
                // conditional formats inside it, and GetHitArea tests it last.
                return new CellRange5
                {
                    Row = this.TopRow + this.RowLabelWidth,
                    Column = this.LeftCol + this.ColLabelHeight,
                    RowCount = this.RowLabels != null ? this.RowLabels.Count : 0,
                    ColumnCount = this.ColLabels != null ? this.ColLabels.Count : 0
                };
            }
        }

        /// <summary>
        /// Covers the last dataCount columns of the body over every body row, which GetHitArea
        /// treats as the grand-total column. dataCount is the number of data fields when the
        /// placeholder is on the columns, otherwise 1. For example, DataStartCol 3, 6 column labels
        /// and 2 data fields on the columns give columns 7 and 8. With showValuesAxis off the range
        /// stays default.
        /// </summary>
        public CellRange5 ButtonRowBounds
        {
            get
            {
                CellRange5 range;
                range = default(CellRange5);
                if (showValuesAxis)
                {
                    int dataCount = this.colAxis.Contains(-2) ? this.dataFields.Count : 1;
                    range.Row = this.DataStartRow;
                    range.Column = this.DataStartCol + (this.ColLabels != null ? this.ColLabels.Count : 0) - dataCount;
                    range.RowCount = this.RowLabels != null ? this.RowLabels.Count : 0;
                    range.ColumnCount = dataCount;
                }
                return range;
            }
        }

        /// <summary>
        /// The header cells above the grand-total column: the same columns as ButtonRowBounds,
        /// starting one row under TopRow and running one row per column-axis entry. GetHitArea
        /// classes them as GrandColLabel.
        /// </summary>
        public CellRange5 ColLabelBounds
        {
            get
            {
                CellRange5 range;
                range = default(CellRange5);
                if (showValuesAxis)
                {
                    int dataCount = this.colAxis.Contains(-2) ? this.dataFields.Count : 1;
                    range.Row = this.TopRow + 1;
                    range.Column = this.DataStartCol + (this.ColLabels != null ? this.ColLabels.Count : 0) - dataCount;
                    range.RowCount = this.colAxis.Count;
                    range.ColumnCount = dataCount;
                }
                return range;
            }
        }

        /// <summary>
        /// The last dataCount rows of the body across every body column, which GetHitArea treats as
        /// the grand-total row. Here dataCount follows the row axis: the data field count when the
        /// placeholder is on the rows, otherwise 1.
        /// </summary>
        public CellRange5 RowLabelBounds
        {
            get
            {
                CellRange5 range;
                range = default(CellRange5);
                if (showValuesAxis)
                {
                    int dataCount = this.rowAxis.Contains(-2) ? this.dataFields.Count : 1;
                    range.Row = this.DataStartRow + (this.RowLabels != null ? this.RowLabels.Count : 0) - dataCount;
                    range.Column = this.DataStartCol;
                    range.RowCount = dataCount;
                    range.ColumnCount = this.ColLabels != null ? this.ColLabels.Count : 0;
                }
                return range;
            }
        }

        /// <summary>
        /// The row-header cells beside the grand-total rows: the same rows as RowLabelBounds,
        /// starting at LeftCol, one column wide in compact form or one column per row-axis entry
        /// otherwise.
        /// </summary>
        public CellRange5 GrandRowBounds
        {
            get
            {
                CellRange5 range;
                range = default(CellRange5);
                if (showValuesAxis)
                {
                    int dataCount = this.rowAxis.Contains(-2) ? this.dataFields.Count : 1;
                    range.Row = this.DataStartRow + (this.RowLabels != null ? this.RowLabels.Count : 0) - dataCount;
                    range.Column = this.LeftCol;
                    range.RowCount = dataCount;
                    if (isSingleData)
                    {
                        range.ColumnCount = 1;
                    }
                    else
                    {
                        range.ColumnCount = this.rowAxis.Count;
                    }
                }
                return range;
            }
        }

        public int DataStartRow
        {
            get { return this.TopRow + this.RowLabelWidth; }
        }

        public int DataStartCol
        {
            get { return this.LeftCol + this.ColLabelHeight; }
        }

        /// <summary>
        /// Reads CachedGrandRowBounds, so the cached bounds must be cleared through
        /// ClearCachedBounds after a layout change before this is read.
        /// </summary>
        public CellRange5 GrandRowSection
        {
            get
            {
                // The row-header columns beside the body rows above the grand-total rows, which
                // GetHitArea maps to RowLabel. It is one column wide in compact form and spans the
                // full header width otherwise, and the row count shrinks again by the data field
                // count when the placeholder is on the rows.
                CellRange5 range = new CellRange5
                {
                    Row = this.DataStartRow,
                    Column = this.LeftCol,
                    RowCount = this.RowLabels != null ? this.RowLabels.Count - this.CachedGrandRowBounds.RowCount : 0,
                    ColumnCount = isSingleData ? 1 : this.ColLabelHeight
                };
                if (range.RowCount > 0 && this.rowAxis.Contains(-2))
                {
                    range.RowCount -= this.dataFields.Count;
                }
                return range;
            }
        }

        public CellRange5 GrandColSection
        {
            get
            {
                // With column fields the section starts one row below the button row and is one
                // row shorter. For example, TopRow 5, RowLabelWidth 3 and some column fields give
                // rows 6 and 7. The values columns at the right are then taken off when the
                // placeholder is on the columns.
                bool hasColumns = this.colAxis.Count > 0;
                CellRange5 range = new CellRange5
                {
                    Row = hasColumns ? this.TopRow + 1 : this.TopRow,
                    Column = this.DataStartCol,
                    ColumnCount = this.ColLabels != null ? this.ColLabels.Count : 0,
                    RowCount = hasColumns ? this.RowLabelWidth - 1 : this.RowLabelWidth
                };
                if (range.ColumnCount > 0 && this.colAxis.Contains(-2))
                {
                    range.ColumnCount -= this.dataFields.Count;
                }
                return range;
            }
        }

        public CellRange5 OriginBounds
        {
            get
            {
                // The top-left corner above the row headers. It is empty without column fields and
                // gains one extra row when there are no row fields.
                if (this.colAxis.Count == 0)
                {
                    return CellRange5.Empty;
                }
                return new CellRange5
                {
                    Row = this.TopRow,
                    Column = this.LeftCol,
                    RowCount = this.rowAxis.Count == 0 ? this.colAxis.Count + 1 : this.colAxis.Count,
                    ColumnCount = isSingleData ? 1 : this.ColLabelHeight
                };
            }
        }

        public CellRange5 RowButtonBounds
        {
            get
            {
                // Row-field buttons sit on the last header row, one cell in compact form or one
                // cell per row-axis entry; the range is empty when the row axis is empty.
                if (this.rowAxis.Count == 0)
                {
                    return CellRange5.Empty;
                }
                return new CellRange5
                {
                    Row = this.TopRow + this.RowLabelWidth - 1,
                    RowCount = 1,
                    Column = this.LeftCol,
                    ColumnCount = isSingleData ? 1 : this.rowAxis.Count
                };
            }
        }

        public CellRange5 ColButtonBounds
        {
            get
            {
                // Column-field buttons sit on TopRow starting at the first body column; the range
                // is empty without column fields.
                if (this.colAxis.Count == 0)
                {
                    return CellRange5.Empty;
                }
                return new CellRange5
                {
                    Row = this.TopRow,
                    RowCount = 1,
                    Column = this.LeftCol + this.ColLabelHeight,
                    ColumnCount = isSingleData ? 1 : this.colAxis.Count
                };
            }
        }

        public CellRange5 TopRightBounds
        {
            get
            {
                // The rest of TopRow to the right of the column buttons. For example, DataStartCol
                // 3, compact form and 5 column labels give column 4 and 4 columns.
                if (this.colAxis.Count == 0)
                {
                    return CellRange5.Empty;
                }
                return new CellRange5
                {
                    Row = this.TopRow,
                    RowCount = 1,
                    Column = this.DataStartCol + (isSingleData ? 1 : this.colAxis.Count),
                    ColumnCount = (this.ColLabels != null ? this.ColLabels.Count : 0) - (isSingleData ? 1 : this.colAxis.Count)
                };
            }
        }

        /// <summary>
        /// PageSpan, RowLabelWidth, ColLabelHeight, RowNestingDepth and GridDepth are plain fields
        /// set by layout and Reset; assigning them neither refreshes nor clears the cached bounds.
        /// </summary>
        public int PageSpan
        {
            get { return pageSpan; }
            set { pageSpan = value; }
        }

        public int RowLabelWidth
        {
            get { return rowLabelWidth; }
            set { rowLabelWidth = value; }
        }

        public int ColLabelHeight
        {
            get { return colLabelHeight; }
            set { colLabelHeight = value; }
        }

        public int RowNestingDepth
        {
            get { return rowNestingDepth; }
            set { rowNestingDepth = value; }
        }

        public int GridDepth
        {
            get { return gridDepth; }
            set { gridDepth = value; }
        }

        /// <summary>
        /// Assigns a group number to each row-axis field. A field merges into the previous group
        /// when that field's flag, or hasGrandTotals for the values field, is set. For example,
        /// flags true, false, false give groups 0, 0, 1.
        /// </summary>
        public List<int> RowGroupIndex
        {
            get
            {
                // Computed once and kept. Assigning null through the setter makes the next read
                // recompute it from the current rowAxis and field flags.
                if (this.rowGroupIndex == null)
                {
                    List<int> groups = new List<int>();
                    bool merged = false;
                    int group = -1;
                    for (int i = 0; i < this.rowAxis.Count; i++)
                    {
                        if (!merged)
                        {
                            group++;
                        }
                        groups.Add(group);
                        // The group number is recorded before the flag is read, because a field's
                        // flag (or hasGrandTotals for the placeholder) decides whether the next
                        // entry joins its group, not its own.
                        int fieldIndex = this.rowAxis[i];
                        if (fieldIndex == -2)
                        {
                            merged = hasGrandTotals;
                        }
                        else
                        {
                            // Indexes fields by list position, so position and FieldIndex must
                            // match here.
                            merged = this.fields[fieldIndex].IsCompact;
                        }
                    }
                    this.rowGroupIndex = groups;
                }
                return this.rowGroupIndex;
            }
            set { this.rowGroupIndex = value; }
        }

        /// <summary>
        /// Reading before any layout triggers Refresh, which can still leave null when refresh is
        /// locked, deferred or suspended.
        /// </summary>
        public List<PivotFieldSettings> RowLabels
        {
            get
            {
                if (rowLabels == null)
                {
                    Refresh();
                }
                return rowLabels;
            }
            set { rowLabels = value; }
        }

        public List<PivotFieldSettings> ColLabels
        {
            get
            {
                if (colLabels == null)
                {
                    Refresh();
                }
                return colLabels;
            }
            set { colLabels = value; }
        }

        public List<PivotNotifier> LayoutBlocks
        {
            get { return layoutBlocks; }
        }

        public PivotFilterList Renderer
        {
            get { return this.filterList; }
            private set { this.filterList = value; }
        }

        #endregion

        #region ** initializer

        public PivotTableModel(Worksheet3 host)
        {
            this.host = host;
            // The host must be assigned first, because the localized captions are read from its
            // workbook culture.
            CultureInfo culture = this.Host.Workbook.Culture.ch;
            errorCaption = LocalizedMessages.GetPivotGrandTotal(culture);
            valuesFieldName = LocalizedMessages.GetPivotValues(culture);
            pivotRenderer = new PivotRenderer(this);
            pivotDataSource = new PivotDataSource(this);
            this.Renderer = new PivotFilterList(this);
        }

        #endregion

        #region ** methods

        /// <summary>
        /// Copies the cell formats of range on the host sheet to target so that the range's
        /// top-left lands at (row, column). The offset given for the format positions is the
        /// distance from the range's top-left to the destination, and each distinct format is then
        /// applied once to all the regions that use it. For example, a range at row 2, column 1
        /// copied to (10, 4) is offset by 8 rows and 3 columns.
        /// </summary>
        public void CopyFormatsTo(CellRange5 range, int row, int column, Worksheet3 target)
        {
            CalcOperand ranges = new CalcOperand();
            ranges.o(range);
            CellFormatList<CellFormat4> formats = this.Host.tp(ranges, false, true, true, false) as CellFormatList<CellFormat4>;
            formats.Positions.ar(row - range.Row, column - range.Column);
            foreach (KeyValuePair<CellFormat4, CalcOperand> entry in formats.GetValueRegions())
            {
                ((IWorksheetOperations)target.kh).ApplyStyle(entry.Value, entry.Key, true, false);
            }
        }

        /// <summary>
        /// Arguments come column first, then row, and the same order is passed to Offset. Neither a
        /// refresh nor ClearCachedBounds follows, so cached bounds keep the old position until they
        /// are cleared.
        /// </summary>
        public void ShiftOrigin(int columnOffset, int rowOffset)
        {
            this.LeftCol += columnOffset;
            this.TopRow += rowOffset;
            this.rowRange.Offset(columnOffset, rowOffset);
            this.colRange.Offset(columnOffset, rowOffset);
        }

        /// <summary>
        /// Layout is skipped while locked, deferred or suspended. Deferred changes reach layout
        /// when IsDeferred is turned off or Refresh is called later.
        /// </summary>
        public void Refresh()
        {
            if (isLocked)
            {
                return;
            }
            if (!isDeferred && !isSuspended)
            {
                Layout();
            }
        }

        /// <summary>
        /// Moves the values placeholder (-2) to the row or column axis, or hides it. A move to the
        /// axis that already holds it, or a move when the other axis lacks it, changes nothing and
        /// skips Refresh. Hidden also drops every data field and clears each field's IsDataField.
        /// Page and values placements throw NotSupportedException.
        /// </summary>
        internal void MoveAxis(PivotFieldPlacement placement)
        {
            switch (placement)
            {
                case PivotFieldPlacement.AxisRow:
                    if (this.colAxis.Contains(-2))
                    {
                        this.colAxis.Remove(-2);
                        this.rowAxis.Add(-2);
                        Refresh();
                    }
                    return;
                case PivotFieldPlacement.AxisCol:
                    if (this.rowAxis.Contains(-2))
                    {
                        this.rowAxis.Remove(-2);
                        this.colAxis.Add(-2);
                        Refresh();
                    }
                    return;
                case PivotFieldPlacement.Hidden:
                    if (this.colAxis.Contains(-2))
                    {
                        this.colAxis.Remove(-2);
                    }
                    if (this.rowAxis.Contains(-2))
                    {
                        this.rowAxis.Remove(-2);
                    }
                    this.dataFields.Clear();
                    foreach (PivotField field in this.fields)
                    {
                        if (field.IsDataField)
                        {
                            field.IsDataField = false;
                        }
                    }
                    Refresh();
                    return;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Rebuilds subtotalBlocks from the sheet's conditional formats. Only rules lying wholly
        /// inside the data body are kept, each turned into conditions that follow the layout. With
        /// no data fields the list is left empty.
        /// </summary>
        public void ReloadFields()
        {
            this.subtotalBlocks.Clear();
            if (this.dataFields.Count == 0)
            {
                return;
            }
            foreach (ConditionalFormat2 rule in ((IConditionalFormats)this.Host.kw).bv)
            {
                CalcOperand ranges = rule.by.aa();
                PivotConditionalFormat block;
                List<Dictionary<int, List<int>>> columnGroups, rowGroups;
                if (this.DataBounds.ContainsRange(ranges.k))
                {
                    block = new PivotConditionalFormat();
                    block.d = rule;
                    columnGroups = new List<Dictionary<int, List<int>>>();
                    rowGroups = new List<Dictionary<int, List<int>>>();
                    // Each run goes to CollectAxisGroups as a column extent and each of its spans
                    // as a row extent; groups from all runs pile up in the same two lists, so a
                    // rule over several runs yields several groups per axis.
                    foreach (CellRun run in ranges)
                    {
                        CollectAxisGroups(columnGroups, run.ivk, run.d, true);
                        foreach (IndexSpan span in (IEnumerable<IndexSpan>)run.e)
                        {
                            CollectAxisGroups(rowGroups, span.iux, span.c, false);
                        }
                    }
                    block.e = BuildConditions(columnGroups, rowGroups);
                    this.subtotalBlocks.Add(block);
                }
            }
        }

        /// <summary>
        /// Builds one condition for each pairing of a column group and a row group. When only one
        /// axis has groups, each group gets its own condition. When neither has any, a single
        /// condition with only the values item is returned, so a rule never ends up with an empty
        /// list.
        /// </summary>
        private List<Condition> BuildConditions(List<Dictionary<int, List<int>>> columnGroups, List<Dictionary<int, List<int>>> rowGroups)
        {
            List<Condition> conditions = new List<Condition>();
            // The same instance is reused across every condition built here, so each condition
            // that lacks its own values item points at this one object.
            ConditionItem valuesItem = new ConditionItem();
            valuesItem.Index = -2;
            valuesItem.IsCanonical = false;
            valuesItem.Targets.Add(0);
            // Every column group is paired with every row group. For example, 2 column groups and
            // 3 row groups give 6 conditions, with row items added before column items and any
            // values item moved to the front.
            foreach (Dictionary<int, List<int>> columnGroup in columnGroups)
            {
                foreach (Dictionary<int, List<int>> rowGroup in rowGroups)
                {
                    Condition condition = new Condition();
                    condition.IsOptional = true;
                    condition.Weight = 0;
                    bool hasValues = false;
                    foreach (KeyValuePair<int, List<int>> entry in rowGroup)
                    {
                        hasValues = AddConditionItem(condition, hasValues, entry);
                    }
                    foreach (KeyValuePair<int, List<int>> entry in columnGroup)
                    {
                        hasValues = AddConditionItem(condition, hasValues, entry);
                    }
                    // When no group named the values field, all values are matched through the
                    // shared index -2, target 0 item at the front.
                    if (!hasValues)
                    {
                        condition.Items.Insert(0, valuesItem);
                    }
                    else
                    {
                        // A group that holds only the values field lies on a grand-total line, so
                        // it is flagged the same way GetGrandRowCondition and GetGrandColCondition
                        // flag them.
                        if (rowGroup.Count == 1 && rowGroup.ContainsKey(-2))
                        {
                            condition.IsNegated = true;
                        }
                        if (columnGroup.Count == 1 && columnGroup.ContainsKey(-2))
                        {
                            condition.IsWildcard = true;
                        }
                    }
                    conditions.Add(condition);
                }
            }
            // When one list is empty the nested loops produce nothing, so the non-empty axis is
            // handled alone here. For example, no column groups and 2 row groups give 2
            // conditions.
            if (columnGroups.Count == 0 && rowGroups.Count != 0)
            {
                AddSingleAxisConditions(rowGroups, conditions, valuesItem, true);
            }
            else if (columnGroups.Count != 0 && rowGroups.Count == 0)
            {
                AddSingleAxisConditions(columnGroups, conditions, valuesItem, false);
            }
            if (conditions.Count == 0)
            {
                Condition condition = new Condition();
                condition.IsOptional = true;
                condition.Weight = 0;
                condition.Items.Add(valuesItem);
                conditions.Add(condition);
            }
            return conditions;
        }

        /// <summary>
        /// Single-axis counterpart of the paired loop in BuildConditions: a group holding only the
        /// values field is negated when it comes from the rows and wildcarded when it comes from
        /// the columns.
        /// </summary>
        private static void AddSingleAxisConditions(List<Dictionary<int, List<int>>> groups, List<Condition> conditions, ConditionItem valuesItem, bool isRow)
        {
            foreach (Dictionary<int, List<int>> group in groups)
            {
                Condition condition = new Condition();
                condition.IsOptional = true;
                condition.Weight = 0;
                bool hasValues = false;
                foreach (KeyValuePair<int, List<int>> entry in group)
                {
                    hasValues = AddConditionItem(condition, hasValues, entry);
                }
                if (!hasValues)
                {
                    condition.Items.Insert(0, valuesItem);
                }
                else if (group.Count == 1 && group.ContainsKey(-2))
                {
                    if (isRow)
                    {
                        condition.IsNegated = true;
                    }
                    else
                    {
                        condition.IsWildcard = true;
                    }
                }
                conditions.Add(condition);
            }
        }

        /// <summary>
        /// The values item (-2) is always put first, so GetFirstFieldIndex and the -2 checks see it
        /// at index 0. The return value tells whether one has been added so far.
        /// </summary>
        private static bool AddConditionItem(Condition condition, bool hasValues, KeyValuePair<int, List<int>> entry)
        {
            ConditionItem item = new ConditionItem();
            item.Index = entry.Key;
            item.IsCanonical = false;
            item.Targets.AddRange(entry.Value);
            // For example, adding entry {3: [1]} and then {-2: [0]} leaves the items as [-2, 3],
            // and the second call returns true.
            bool result = hasValues;
            if (entry.Key == -2)
            {
                result = true;
                condition.Items.Insert(0, item);
            }
            else
            {
                condition.Items.Add(item);
            }
            return result;
        }

        /// <summary>
        /// Turns a run of header cells into item groups, one group per outer field. It stops early
        /// when the run spans the whole axis, since a full span needs no item filter. Start is a
        /// sheet index, so it is shifted by the data origin to index the label list.
        /// </summary>
        private void CollectAxisGroups(List<Dictionary<int, List<int>>> groups, int start, int count, bool isColumn)
        {
            // The first group joins groups only when a field label is met, so a run made only of
            // value captions never adds it.
            Dictionary<int, List<int>> group = new Dictionary<int, List<int>>();
            if (isColumn && count == this.ColLabels.Count || !isColumn && count == this.RowLabels.Count)
            {
                return;
            }
            // For example, with the body starting at sheet column 4, a run at column 6 with count
            // 2 visits labels 2 and 3.
            int origin = isColumn ? this.LeftCol + this.ColLabelHeight : this.TopRow + this.RowLabelWidth;
            List<PivotFieldSettings> labels = isColumn ? this.ColLabels : this.RowLabels;
            int lastField = -1;
            bool hasValueGroup = false;
            for (int i = start - origin; i < start + count - origin; i++)
            {
                CellAddress source = labels[i].Source;
                List<int> items = null;
                // A label whose source has lrw set opens a new group whenever its field differs
                // from the previous field label in this run.
                if (source.lrw != null)
                {
                    if (lastField == -1)
                    {
                        groups.Add(group);
                        lastField = source.lrw.FieldIndex;
                    }
                    else if (lastField != source.lrw.FieldIndex)
                    {
                        group = new Dictionary<int, List<int>>();
                        groups.Add(group);
                        lastField = source.lrw.FieldIndex;
                    }
                }
                else if (source.cf == null)
                {
                    // Labels with no field and no parent are value captions. The first one opens a
                    // values group, and later ones add their data index to it.
                    if (!hasValueGroup)
                    {
                        hasValueGroup = true;
                        group = new Dictionary<int, List<int>>();
                        groups.Add(group);
                        items = new List<int>();
                        int dataIndex = labels[i].AutoSortIndex >= 0 ? labels[i].AutoSortIndex : 0;
                        items.Add(dataIndex);
                        group.Add(-2, items);
                        continue;
                    }
                    if (group.TryGetValue(-2, out items))
                    {
                        items.Add(labels[i].AutoSortIndex);
                    }
                    continue;
                }
                // Walks from the label's own node outward, adding each node's item under its field
                // index, or under -2 for a node with lrx set. A repeated item on such a node opens
                // a fresh group instead of being merged.
                while (source.lrw != null || source.lrx != null)
                {
                    int fieldIndex = source.lrw != null ? source.lrw.FieldIndex : -2;
                    int itemIndex = source.lrv;
                    if (!group.TryGetValue(fieldIndex, out items))
                    {
                        items = new List<int>();
                        items.Add(itemIndex);
                        group.Add(fieldIndex, items);
                    }
                    else if (!items.Contains(itemIndex))
                    {
                        items.Add(itemIndex);
                    }
                    else if (source.lrx != null)
                    {
                        group = new Dictionary<int, List<int>>();
                        groups.Add(group);
                        items = new List<int>();
                        items.Add(itemIndex);
                        group.Add(fieldIndex, items);
                    }
                    source = source.cf;
                }
            }
        }

        /// <summary>
        /// Returns null outside DataRange. Cells are split into the data body, the row-header band,
        /// the column-header band, the row button row and the top row of column buttons, checked in
        /// that order.
        /// </summary>
        public Condition HitTest(int row, int column)
        {
            // ContainsCell takes the column before the row here, unlike the row-first order of the
            // offsets below.
            if (!this.DataRange.ContainsCell(column, row))
            {
                return null;
            }
            Condition condition = new Condition();
            int rowOffset = row - this.TopRow;
            int colOffset = column - this.LeftCol;
            // Rows at or below RowLabelWidth hold data or row headers. The data-body condition
            // merges the row and column header items, sorted by field index.
            if (rowOffset >= this.RowLabelWidth)
            {
                if (colOffset >= this.ColLabelHeight)
                {
                    rowOffset -= this.RowLabelWidth;
                    colOffset -= this.ColLabelHeight;
                    // Items come from the row label and the column label, both at depth 0, and are
                    // sorted by field index, so a values item (-2) ends up first.
                    List<ConditionItem> items = GetItemsForHeader(this.RowLabels[rowOffset], 0);
                    items.AddRange(GetItemsForHeader(this.ColLabels[colOffset], 0));
                    items.Sort((x, y) => x.Index.CompareTo(y.Index));
                    condition.Items = items;
                    condition.IsOptional = true;
                    condition.Weight = 0;
                }
                else
                {
                    rowOffset -= this.RowLabelWidth;
                    return GetRowHeaderCondition(rowOffset, colOffset);
                }
            }
            else if (rowOffset >= this.PageSpan)
            {
                if (colOffset >= this.ColLabelHeight)
                {
                    // The column-header band starts PageSpan rows into the header, so the row
                    // offset passed on counts from that row.
                    rowOffset -= this.PageSpan;
                    colOffset -= this.ColLabelHeight;
                    return GetColumnHeaderCondition(rowOffset, colOffset);
                }
                // Only the last header row carries the row-field buttons. Weight is the button
                // column, and Priority is the first row-axis field whose group is that column.
                if (rowOffset == this.RowLabelWidth - 1)
                {
                    condition.Mode = FieldButtonMode.Button;
                    condition.IsEnabled = false;
                    condition.IsCaseSensitive = true;
                    condition.IsCompound = false;
                    condition.Operator = PivotFieldPlacement.AxisRow;
                    condition.Weight = colOffset;
                    // For example, RowGroupIndex [0, 0, 1] with rowAxis [4, 7, 2] and colOffset 1
                    // gives Priority 2, while colOffset 0 gives 4, the first entry in group 0.
                    for (int i = 0; i < this.RowGroupIndex.Count; i++)
                    {
                        if (this.RowGroupIndex[i] == colOffset)
                        {
                            condition.Priority = this.rowAxis[i];
                            break;
                        }
                    }
                }
            }
            else if (rowOffset == 0)
            {
                if (colOffset >= this.ColLabelHeight)
                {
                    colOffset -= this.ColLabelHeight;
                    if (colOffset < this.colAxis.Count)
                    {
                        condition.Mode = FieldButtonMode.Button;
                        condition.IsEnabled = false;
                        condition.IsCaseSensitive = true;
                        condition.IsCompound = false;
                        condition.Operator = PivotFieldPlacement.AxisCol;
                        condition.Weight = colOffset;
                        // This check repeats the outer condition, so it always holds here.
                        if (colOffset < this.colAxis.Count)
                        {
                            condition.Priority = this.colAxis[colOffset];
                        }
                    }
                    else
                    {
                        // Cells to the right of the column buttons are addressed relative to the
                        // top-right block.
                        colOffset -= this.colAxis.Count;
                        condition.Mode = FieldButtonMode.TopRight;
                        condition.IsEnabled = false;
                        condition.IsCaseSensitive = true;
                        condition.IsCompound = false;
                        condition.Weight = 0;
                        condition.Expression = GetCellAddress(0, colOffset);
                    }
                }
                else if (colOffset == 0)
                {
                    // Only the very top-left cell becomes the origin; other cells in that corner
                    // keep the empty condition.
                    condition.Mode = FieldButtonMode.Origin;
                    condition.IsEnabled = false;
                    condition.IsCaseSensitive = true;
                    condition.IsCompound = false;
                    condition.Weight = 0;
                }
            }
            // Cells that match none of the branches return the empty condition built at the start,
            // not null.
            return condition;
        }

        /// <summary>
        /// True as soon as any real column field (not the placeholder) is compact; otherwise
        /// hasGrandTotals decides.
        /// </summary>
        public bool HasRowGrand()
        {
            foreach (int fieldIndex in this.colAxis)
            {
                if (fieldIndex >= 0 && this.fields[fieldIndex].IsCompact)
                {
                    return true;
                }
            }
            return hasGrandTotals;
        }

        /// <summary>
        /// Builds an A1-style address from zero-based offsets. For example, (0, 2) gives column 2's
        /// letters followed by "1".
        /// </summary>
        private static string GetCellAddress(int row, int column)
        {
            // Row 255, the edge marker used by the header conditions, produces the row number 256
            // in the address.
            return CellReferenceHelper.e(column) + (row + 1).ToString();
        }

        /// <summary>
        /// Walks back to the label that starts the group at this column depth, then encodes the row
        /// and column offsets inside that group. 255 marks the group's last row or the last header
        /// column. Offsets that are both zero leave Expression null, meaning the group's first
        /// cell.
        /// </summary>
        private Condition GetRowHeaderCondition(int row, int column)
        {
            // row is an index into RowLabels and column a header-column offset from LeftCol, both
            // as passed by HitTest.
            int index = row;
            PivotFieldSettings label = this.RowLabels[index];
            Condition condition = new Condition();
            condition.IsEnabled = false;
            condition.IsCaseSensitive = true;
            condition.IsCompound = false;
            condition.Weight = 0;
            if (this.RowGroupIndex.Count == 0)
            {
                return condition;
            }
            // Rows whose label sits at a deeper group than the column belong to an earlier label,
            // so step back until the group covers this column.
            while (column < this.RowGroupIndex[label.Position])
            {
                index--;
                label = this.RowLabels[index];
            }
            // For example, a group starting at index 3 with row 5 gives row 2, unless row 5 is the
            // last label or the next label's group lies at or before this column, in which case
            // row becomes 255.
            if (row > index)
            {
                if (row == this.RowLabels.Count - 1 || row < this.RowLabels.Count && this.RowGroupIndex[this.RowLabels[row + 1].Position] <= column)
                {
                    row = 255;
                }
                else
                {
                    row -= index;
                }
            }
            int level = column;
            // This is the deepest level the label has, one per subtotal index. Columns past it
            // clamp to that level.
            int lastLevel = this.RowGroupIndex[this.RowLabels[index].Position] + this.RowLabels[index].SubtotalIndexes.Count - 1;
            // For example, a label at group 1 with two subtotal indexes has lastLevel 2, so column
            // 4 clamps to level 2 and becomes 4 - 2 = 2, unless it is the last header column,
            // which becomes 255.
            if (level > lastLevel)
            {
                level = lastLevel;
                if (column == this.ColLabelHeight - 1)
                {
                    column = 255;
                }
                else
                {
                    column -= level;
                }
            }
            // Since depth is level minus Position, GetItemsForHeader looks for the node whose lru
            // equals level.
            int depth = level - label.Position;
            List<ConditionItem> items = GetItemsForHeader(label, depth);
            items.Sort((x, y) => x.Index.CompareTo(y.Index));
            condition.Items = items;
            if (row > 0 || column > 0)
            {
                // Once either offset is nonzero, a zero offset on the other axis is written as
                // 255; the column version below does the same.
                if (row == 0)
                {
                    row = 255;
                }
                if (column == 0)
                {
                    column = 255;
                }
                condition.Expression = GetCellAddress(row, column);
            }
            return condition;
        }

        /// <summary>
        /// This is the column-axis mirror of GetRowHeaderCondition. Here the label Position is
        /// compared with the row directly, because column fields are not merged into groups.
        /// </summary>
        private Condition GetColumnHeaderCondition(int row, int column)
        {
            int index = column;
            PivotFieldSettings label = this.ColLabels[index];
            // Steps back through earlier labels until one sits at or above this header row, which
            // is the label that starts the merged cell.
            while (row < label.Position)
            {
                index--;
                label = this.ColLabels[index];
            }
            if (column > index)
            {
                if (column == this.ColLabels.Count - 1 || column < this.ColLabels.Count && this.ColLabels[column + 1].Position <= row)
                {
                    column = 255;
                }
                else
                {
                    column -= index;
                }
            }
            int level = row;
            int lastLevel = this.ColLabels[index].Position + this.ColLabels[index].SubtotalIndexes.Count - 1;
            if (level > lastLevel)
            {
                level = lastLevel;
                // RowLabelWidth - PageSpan - 1 is the last row of the column-header band counted
                // from its first row, so that row becomes 255 just as the last header column does
                // on the row side.
                if (row == this.RowLabelWidth - this.PageSpan - 1)
                {
                    row = 255;
                }
                else
                {
                    row -= level;
                }
            }
            int depth = level - label.Position;
            List<ConditionItem> items = GetItemsForHeader(label, depth);
            items.Sort((x, y) => x.Index.CompareTo(y.Index));
            Condition condition = new Condition();
            condition.Items = items;
            condition.IsEnabled = false;
            condition.IsCaseSensitive = true;
            condition.IsCompound = false;
            condition.Weight = 0;
            if (row > 0 || column > 0)
            {
                if (row == 0)
                {
                    row = 255;
                }
                if (column == 0)
                {
                    column = 255;
                }
                condition.Expression = GetCellAddress(row, column);
            }
            return condition;
        }

        /// <summary>
        /// Skips the source chain until it reaches the node at Position + depth, then collects that
        /// node and every outer node. Field nodes give their item index. Values nodes give index -2
        /// with the data field's position.
        /// </summary>
        private List<ConditionItem> GetItemsForHeader(PivotFieldSettings header, int depth = 0)
        {
            int target = header.Position + depth;
            List<ConditionItem> items = new List<ConditionItem>();
            CellAddress node = header.Source;
            // If no node has lru equal to the target, the loop runs past the end of the chain and
            // an empty list is returned.
            while (node != null && node.lru != target)
            {
                node = node.cf;
            }
            // Items are gathered from the found node onward in chain order; callers that need a
            // stable order sort them by Index.
            for (; node != null; node = node.cf)
            {
                if (node.lrw != null)
                {
                    ConditionItem item = new ConditionItem();
                    if (node == header.Source && header.SortMode == PivotSummaryFunction.Default)
                    {
                        item.IsStrict = true;
                    }
                    item.Index = node.lrw.FieldIndex;
                    item.Targets.Add(node.lrv);
                    items.Add(item);
                }
                else if (node.lrx != null)
                {
                    ConditionItem item = new ConditionItem();
                    item.Index = -2;
                    // The target is the data field's position in dataFields, or -1 when it is not
                    // in the list.
                    item.Targets.Add(this.dataFields.IndexOf(node.lrx));
                    items.Add(item);
                }
            }
            return items;
        }

        public bool Build()
        {
            // SyncFields reads the cache's field list after the cache step, and Refresh runs last
            // so layout sees the remapped axes. The method returns true whenever it completes.
            TouchItems();
            this.cache.m();
            // Only a cache header of exactly "RichData", compared ordinally, sets dataRoot; any
            // other header leaves dataRoot as it was.
            if (this.cache.bi.Header != null && string.Equals(this.cache.bi.Header, "RichData", StringComparison.Ordinal))
            {
                this.dataRoot = "RichData";
            }
            SyncFields();
            Refresh();
            return true;
        }

        private void TouchItems()
        {
            foreach (PivotField field in this.fields)
            {
                foreach (FilterItem item in field.Items)
                {
                    _ = item.v;
                }
            }
        }

        /// <summary>
        /// The old field list is kept so that axis, page and data references, which hold old
        /// positions, can be mapped to the new cache indexes in RemapIndexes.
        /// </summary>
        private void SyncFields()
        {
            List<PivotField> oldFields = new List<PivotField>();
            oldFields.AddRange(this.fields);
            // RemoveMissingFields runs first because it removes axis, page and data entries by
            // each field's old FieldIndex, which RebuildFields then overwrites with the new cache
            // position.
            RemoveMissingFields();
            RebuildFields();
            RemapIndexes(oldFields);
        }

        /// <summary>
        /// Reverse loops so RemoveAt does not skip entries. With fewer than two data fields, the
        /// values placeholder is removed from the axes.
        /// </summary>
        private void RemapIndexes(List<PivotField> oldFields)
        {
            foreach (PivotItemSettings page in this.pageFields)
            {
                int index = page.RowIndex;
                if (index >= 0)
                {
                    // oldFields holds the same objects RebuildFields renumbered, so indexing it by
                    // the old position and reading FieldIndex yields the new index. For example,
                    // the field at old position 3 that now matches cache field 1 turns an entry of
                    // 3 into 1.
                    page.RowIndex = oldFields[index].FieldIndex;
                }
            }
            for (int i = this.rowAxis.Count - 1; i >= 0; i--)
            {
                int index = this.rowAxis[i];
                if (index >= 0)
                {
                    this.rowAxis[i] = oldFields[index].FieldIndex;
                }
                else if (this.dataFields.Count < 2)
                {
                    this.rowAxis.RemoveAt(i);
                }
            }
            for (int i = this.colAxis.Count - 1; i >= 0; i--)
            {
                if (this.colAxis[i] >= 0)
                {
                    this.colAxis[i] = oldFields[this.colAxis[i]].FieldIndex;
                }
                else if (this.dataFields.Count < 2)
                {
                    this.colAxis.RemoveAt(i);
                }
            }
            foreach (CellKey dataField in this.dataFields)
            {
                if (dataField.h >= 0)
                {
                    dataField.h = oldFields[dataField.h].FieldIndex;
                }
            }
        }

        /// <summary>
        /// Fields are matched to cache fields by name, which keeps their settings. New cache fields
        /// get fresh fields. The order follows the cache.
        /// </summary>
        private void RebuildFields()
        {
            List<PivotField> rebuilt = new List<PivotField>();
            for (int i = 0; i < this.cache.be.Count; i++)
            {
                CellFormula cacheField = this.cache.be[i];
                bool found = false;
                for (int j = 0; j < this.fields.Count; j++)
                {
                    PivotField field = this.fields[j];
                    // Names are compared with ordinal, case-sensitive equality, and the first
                    // matching field wins.
                    if (cacheField.Text == field.SourceName)
                    {
                        found = true;
                        field.FieldIndex = i;
                        // Fields that have already built their items rebuild them against the
                        // cache; the others only keep their settings.
                        if (field.IsBuilt)
                        {
                            field.RebuildItems();
                        }
                        rebuilt.Add(field);
                        break;
                    }
                }
                if (!found)
                {
                    // A fresh field is created for each cache field whose name matched no existing
                    // field.
                    rebuilt.Add(new PivotField(this, i));
                }
            }
            this.fields = rebuilt;
        }

        private void RemoveMissingFields()
        {
            // Runs backwards so RemoveAt on the current entry does not skip the next one.
            for (int i = this.fields.Count - 1; i >= 0; i--)
            {
                PivotField field = this.fields[i];
                bool found = false;
                for (int j = 0; j < this.cache.be.Count; j++)
                {
                    if (this.cache.be[j].Text == field.SourceName)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    this.fields.RemoveAt(i);
                    // Entries are removed only from the list for the field's axis, using its old
                    // FieldIndex; for page and values fields only the first matching entry goes.
                    switch (field.Axis)
                    {
                        case PivotFieldPlacement.AxisPage:
                            for (int k = this.pageFields.Count - 1; k >= 0; k--)
                            {
                                if (this.pageFields[k].RowIndex == field.FieldIndex)
                                {
                                    this.pageFields.RemoveAt(k);
                                    break;
                                }
                            }
                            break;
                        case PivotFieldPlacement.AxisRow:
                            this.rowAxis.Remove(field.FieldIndex);
                            break;
                        case PivotFieldPlacement.AxisCol:
                            this.colAxis.Remove(field.FieldIndex);
                            break;
                        case PivotFieldPlacement.AxisValues:
                            if (field.IsDataField)
                            {
                                for (int k = this.dataFields.Count - 1; k >= 0; k--)
                                {
                                    if (this.dataFields[k].h == field.FieldIndex)
                                    {
                                        this.dataFields.RemoveAt(k);
                                        break;
                                    }
                                }
                            }
                            break;
                    }
                }
            }
        }

        public void ResetFlags()
        {
            if (this.fields != null)
            {
                // IsSuspended stays true for the whole loop, so any Refresh reached from the field
                // updates skips Layout, and no Refresh follows here.
                this.IsSuspended = true;
                foreach (PivotField field in this.fields)
                {
                    field.IsCompact = isSingleData;
                    field.UseTabularLayout = showDataHeaders;
                }
                this.IsSuspended = false;
            }
        }

        public void TakeSnapshot()
        {
            // Replaces any earlier snapshot with a fresh Clone of the current settings.
            snapshot = this.Clone();
        }

        public void RefreshRenderer()
        {
            pivotRenderer.RefreshLayout();
        }

        /// <summary>
        /// The flag guards against re-entry while a renderer pass or an observer triggers Refresh
        /// again. isUpdated is set even when the pass throws.
        /// </summary>
        public void Layout()
        {
            if (isLayingOut)
            {
                return;
            }
            isLayingOut = true;
            try
            {
                pivotRenderer.RebuildPivotTable();
                // Refresh never calls Layout while deferred, so this branch runs only when Layout
                // is called directly, and it replaces the snapshot with the state after the pass.
                if (isDeferred)
                {
                    TakeSnapshot();
                }
                // Observers are told after the renderer pass, so their own refresh sees the new
                // labels; a Refresh they trigger on this model returns early while isLayingOut is
                // set.
                this.NotifyObservers();
            }
            finally
            {
                isLayingOut = false;
                isUpdated = true;
            }
        }

        /// <summary>
        /// Formats are swapped before the move while the field's old placement can still be read.
        /// ApplyFieldMove may change the axis lists.
        /// </summary>
        public void MoveField(int fieldIndex, int dataIndex, PivotFieldPlacement placement, bool addDataField, bool removeOnly)
        {
            SwapFormatsIfAxisChanged(fieldIndex, placement);
            if (this.ApplyFieldMove(fieldIndex, dataIndex, placement, addDataField, removeOnly))
            {
                Refresh();
            }
        }

        private void SwapFormatsIfAxisChanged(int fieldIndex, PivotFieldPlacement placement)
        {
            PivotFieldPlacement current = this.fields[fieldIndex].Axis;
            // IsAxisSwap is symmetric, so passing the new placement first and the current axis
            // second gives the same answer as the reverse.
            if (IsAxisSwap(placement, current))
            {
                this.SwapCellFormatAxes(fieldIndex);
            }
        }

        private static bool IsAxisSwap(PivotFieldPlacement from, PivotFieldPlacement to)
        {
            return from == PivotFieldPlacement.AxisRow && to == PivotFieldPlacement.AxisCol || from == PivotFieldPlacement.AxisCol && to == PivotFieldPlacement.AxisRow;
        }

        /// <summary>
        /// For formats whose first item is this field and which mark exactly one grand-total axis,
        /// the negated and wildcard flags and the row/column operator are swapped, so the format
        /// follows the field to the other axis.
        /// </summary>
        private void SwapCellFormatAxes(int fieldIndex)
        {
            if (this.cellFormats == null || this.cellFormats.Count == 0)
            {
                return;
            }
            foreach (CellFormat3 format in this.cellFormats)
            {
                if (format != null && format.lxw != null)
                {
                    Condition condition = format.lxw;
                    // Exactly one of IsNegated and IsWildcard must be set, which places the format
                    // on one grand-total line only; formats with both flags or neither are left
                    // alone.
                    if (condition.IsNegated != condition.IsWildcard && ConditionTargetsField(condition, fieldIndex))
                    {
                        bool negated = condition.IsNegated;
                        condition.IsNegated = condition.IsWildcard;
                        condition.IsWildcard = negated;
                        if (condition.Operator == PivotFieldPlacement.AxisRow)
                        {
                            condition.Operator = PivotFieldPlacement.AxisCol;
                        }
                        else if (condition.Operator == PivotFieldPlacement.AxisCol)
                        {
                            condition.Operator = PivotFieldPlacement.AxisRow;
                        }
                    }
                }
            }
        }

        private static bool ConditionTargetsField(Condition condition, int fieldIndex)
        {
            int first = GetFirstFieldIndex(condition);
            // The values item has a negative index, so a condition that starts with it never
            // matches a field here.
            return first >= 0 && first == fieldIndex;
        }

        private static int GetFirstFieldIndex(Condition condition)
        {
            if (condition.Items == null || condition.Items.Count == 0)
            {
                return -1;
            }
            return condition.Items[0].Index;
        }

        /// <summary>
        /// Moving a field to the end of the axis it already sits last on changes nothing, and no
        /// refresh is done. Otherwise the field is taken out of its target list and, unless
        /// removeOnly, added back at the end of the list for its current placement.
        /// </summary>
        private bool ApplyFieldMove(int fieldIndex, int dataIndex, PivotFieldPlacement placement, bool addDataField, bool removeOnly)
        {
            bool changed = true;
            PivotField field = this.fields[fieldIndex];
            // No change is reported only when the field is already on the requested axis and is
            // its last entry; for the values axis this check never applies.
            if (field.Axis == placement)
            {
                switch (placement)
                {
                    case PivotFieldPlacement.AxisPage:
                        if (this.pageFields.Count > 0 && this.pageFields[this.pageFields.Count - 1].RowIndex == fieldIndex)
                        {
                            changed = false;
                        }
                        break;
                    case PivotFieldPlacement.AxisRow:
                        if (this.rowAxis.Count > 0 && this.rowAxis[this.rowAxis.Count - 1] == fieldIndex)
                        {
                            changed = false;
                        }
                        break;
                    case PivotFieldPlacement.AxisCol:
                        if (this.colAxis.Count > 0 && this.colAxis[this.colAxis.Count - 1] == fieldIndex)
                        {
                            changed = false;
                        }
                        break;
                }
            }
            if (changed)
            {
                switch (placement)
                {
                    case PivotFieldPlacement.AxisPage:
                        // Only the first entry for the field is removed from the list named by
                        // placement.
                        for (int i = 0; i < this.pageFields.Count; i++)
                        {
                            if (this.pageFields[i].RowIndex == fieldIndex)
                            {
                                this.pageFields.RemoveAt(i);
                                break;
                            }
                        }
                        break;
                    case PivotFieldPlacement.AxisRow:
                        for (int i = 0; i < this.rowAxis.Count; i++)
                        {
                            if (this.rowAxis[i] == fieldIndex)
                            {
                                this.rowAxis.RemoveAt(i);
                                break;
                            }
                        }
                        break;
                    case PivotFieldPlacement.AxisCol:
                        for (int i = 0; i < this.colAxis.Count; i++)
                        {
                            if (this.colAxis[i] == fieldIndex)
                            {
                                this.colAxis.RemoveAt(i);
                                break;
                            }
                        }
                        break;
                    case PivotFieldPlacement.AxisValues:
                        if (dataIndex >= 0)
                        {
                            // A negative dataIndex removes no data field, and the placeholder
                            // check is then skipped too.
                            this.dataFields.RemoveAt(dataIndex);
                            // With one data field left, the values placeholder (-2) is dropped
                            // from both axes.
                            if (this.dataFields.Count == 1)
                            {
                                this.rowAxis.Remove(-2);
                                this.colAxis.Remove(-2);
                            }
                        }
                        break;
                }
                if (!removeOnly)
                {
                    switch (field.Axis)
                    {
                        case PivotFieldPlacement.AxisPage:
                            this.pageFields.Add(new PivotItemSettings { RowIndex = fieldIndex });
                            break;
                        case PivotFieldPlacement.AxisRow:
                            this.rowAxis.Add(fieldIndex);
                            break;
                        case PivotFieldPlacement.AxisCol:
                            this.colAxis.Add(fieldIndex);
                            break;
                        case PivotFieldPlacement.AxisValues:
                            if (addDataField)
                            {
                                // The new data field's name is made unique before it is added, so
                                // two data fields over the same source get different names.
                                CellKey dataField = new CellKey(this) { h = fieldIndex };
                                dataField.m = this.UniqueDataName(dataField.m);
                                this.dataFields.Add(dataField);
                                // A second data field needs the values placeholder on an axis. It
                                // goes on the column axis unless one is already present.
                                if (this.dataFields.Count > 1 && !this.rowAxis.Contains(-2) && !this.colAxis.Contains(-2))
                                {
                                    this.colAxis.Add(-2);
                                }
                            }
                            break;
                    }
                }
            }
            // Recomputes field.o as "some data field uses this field", whatever path was taken.
            field.IsDataField = false;
            foreach (CellKey dataField in this.dataFields)
            {
                if (dataField.h == fieldIndex)
                {
                    field.IsDataField = true;
                    break;
                }
            }
            return changed;
        }

        /// <summary>
        /// Appends an increasing number until the name is unused. For example, "Sum" taken gives
        /// "Sum2", then "Sum3". The scan restarts after each clash.
        /// </summary>
        internal string UniqueDataName(string baseName)
        {
            string result = baseName;
            int suffix = 2;
            bool exists;
            do
            {
                exists = false;
                foreach (CellKey dataField in this.dataFields)
                {
                    // String.Equals is ordinal and case-sensitive, so "sum" does not clash with
                    // "Sum".
                    if (dataField.m.Equals(result))
                    {
                        result = baseName + suffix.ToString();
                        exists = true;
                        suffix++;
                        break;
                    }
                }
            } while (exists);
            return result;
        }

        public void RefreshCells()
        {
            pivotRenderer.UpdateLayoutMetrics();
        }

        public void ClearSelection(bool refresh = true)
        {
            // Each field is cleared with its own refresh turned off, so at most one Refresh runs
            // for the whole model.
            foreach (PivotField field in this.fields)
            {
                field.ClearSelection(false);
            }
            if (refresh)
            {
                Refresh();
            }
        }

        /// <summary>
        /// RowLabels and ColLabels are read through their properties and can trigger a layout.
        /// Cleared lists are then kept, and header sizes are reset to 1/1/0.
        /// </summary>
        public void Reset()
        {
            this.filters.Clear();
            // Layout blocks are told first, then the renderer's display range is refreshed, while
            // the axis and label lists still hold the old layout.
            this.DetachDataFields();
            this.ClearRenderer();
            this.ClearSelection(false);
            foreach (PivotField field in this.fields)
            {
                field.Reset();
            }
            this.rowAxis.Clear();
            this.colAxis.Clear();
            this.pageFields.Clear();
            this.dataFields.Clear();
            this.RowLabels?.Clear();
            this.ColLabels?.Clear();
            this.sortKeys.Clear();
            this.hiddenRows.Clear();
            this.hiddenCols.Clear();
            // These header sizes describe an empty table. No Layout runs here; only the observers
            // are notified.
            this.PageSpan = 1;
            this.RowLabelWidth = 1;
            this.ColLabelHeight = 0;
            this.NotifyObservers();
        }

        private void DetachDataFields()
        {
            foreach (PivotNotifier block in this.LayoutBlocks)
            {
                block.OnBeforeReset();
            }
        }

        /// <summary>
        /// Counterpart of DetachDataFields: each layout block hears OnAfterReset.
        /// </summary>
        internal void NotifyLayout()
        {
            foreach (PivotNotifier block in this.LayoutBlocks)
            {
                block.OnAfterReset();
            }
        }

        public void ClearRenderer()
        {
            pivotRenderer.RefreshDisplayRange();
        }

        public PivotTableModel Clone()
        {
            // The constructor runs for the copy, creating its own renderer, data source and filter
            // list, before CopySettings overwrites its captions and settings.
            PivotTableModel copy = new PivotTableModel(host);
            CopySettings(copy, this);
            return copy;
        }

        /// <summary>
        /// Lists and labels are copied per item, so the copy can change independently. The cache is
        /// shared.
        /// </summary>
        private static void CopySettings(PivotTableModel target, PivotTableModel source)
        {
            target.showRowHeaders = source.showRowHeaders;
            target.showColHeaders = source.showColHeaders;
            target.showRowGrand = source.showRowGrand;
            target.showColGrand = source.showColGrand;
            target.showFilters = source.showFilters;
            target.showSubtotals = source.showSubtotals;
            target.compactLayout = source.compactLayout;
            target.dataFieldIndex = source.dataFieldIndex;
            target.cache = source.cache;
            target.sheetIndex = source.sheetIndex;
            target.pageFieldIndex = source.pageFieldIndex;
            target.showValuesAxis = source.showValuesAxis;
            target.valuesCaption = source.valuesCaption;
            target.GridDepth = source.GridDepth;
            target.colAxis = new List<int>();
            target.colAxis.AddRange(source.colAxis);
            target.hiddenCols = new List<int>();
            target.hiddenCols.AddRange(source.hiddenCols);
            // Reading source.ColLabels (and RowLabels below) goes through the lazy property, so
            // cloning a model that was never laid out can run its Refresh.
            if (source.ColLabels != null)
            {
                target.ColLabels = new List<PivotFieldSettings>();
                foreach (PivotFieldSettings label in source.ColLabels)
                {
                    target.ColLabels.Add(label.Clone());
                }
            }
            target.isSingleData = source.isSingleData;
            target.hasGrandTotals = source.hasGrandTotals;
            target.maxRowCount = source.maxRowCount;
            target.autoFit = source.autoFit;
            target.valuesFieldName = source.valuesFieldName;
            target.dataFields = new List<CellKey>();
            foreach (CellKey dataField in source.dataFields)
            {
                // Data fields and fields are cloned for the target, so the copies belong to the
                // new model rather than to the source.
                target.dataFields.Add(dataField.CloneFor(target));
            }
            target.mergeLabels = source.mergeLabels;
            target.repeatLabels = source.repeatLabels;
            target.fillLabels = source.fillLabels;
            target.showErrorValues = source.showErrorValues;
            target.showEmptyCells = source.showEmptyCells;
            target.dataCaption = source.DataCaption;
            target.enableDrill = source.enableDrill;
            target.saveData = source.saveData;
            target.fields = new List<PivotField>();
            foreach (PivotField field in source.fields)
            {
                target.fields.Add(field.CloneFor(target));
            }
            target.rowRange = source.rowRange;
            target.TopRow = source.TopRow;
            target.LeftCol = source.LeftCol;
            target.ColLabelHeight = source.ColLabelHeight;
            target.RowLabelWidth = source.RowLabelWidth;
            target.PageSpan = source.PageSpan;
            target.errorCaption = source.errorCaption;
            target.pageOverThenDown = source.pageOverThenDown;
            target.showRowTotals = source.showRowTotals;
            target.RowsHidden = source.RowsHidden;
            target.ColsHidden = source.ColsHidden;
            target.DataHidden = source.DataHidden;
            target.printTitles = source.printTitles;
            target.pageIndex = source.pageIndex;
            target.rowGrandVisible = source.rowGrandVisible;
            target.colGrandVisible = source.colGrandVisible;
            target.showPageField = source.ShowPageField;
            target.pageColumns = source.pageColumns;
            target.valuesLabel = source.ValuesLabel;
            target.useCustomList = source.useCustomList;
            target.customListName = source.customListName;
            target.showDataHeaders = source.showDataHeaders;
            target.showEmptyRows = source.showEmptyRows;
            target.pageFields = new List<PivotItemSettings>();
            foreach (PivotItemSettings page in source.pageFields)
            {
                target.pageFields.Add(page.Clone());
            }
            target.showGridLines = source.ShowGridLines;
            target.rowHeaderText = source.rowHeaderText;
            target.pageSize = source.PageSize;
            target.sortKeys = new List<PivotHierarchy>();
            foreach (PivotHierarchy sortKey in source.sortKeys)
            {
                target.sortKeys.Add(sortKey.a());
            }
            target.showCompact = source.showCompact;
            target.showOutline = source.showOutline;
            target.showTotals = source.showTotals;
            target.rowAxis = new List<int>();
            target.rowAxis.AddRange(source.rowAxis);
            target.showDrillIndicators = source.showDrillIndicators;
            target.drillCaption = source.drillCaption;
            target.hiddenRows = new List<int>();
            target.hiddenRows.AddRange(source.hiddenRows);
            if (source.RowLabels != null)
            {
                target.RowLabels = new List<PivotFieldSettings>();
                foreach (PivotFieldSettings label in source.RowLabels)
                {
                    target.RowLabels.Add(label.Clone());
                }
            }
            target.RowNestingDepth = source.RowNestingDepth;
            target.showFieldHeaders = source.showFieldHeaders;
            target.showNumbers = source.showNumbers;
            target.showDates = source.showDates;
            target.showDataCaption = source.showDataCaption;
            target.allowRefresh = source.allowRefresh;
            target.allowSort = source.allowSort;
            target.allowFilter = source.allowFilter;
            target.allowGroup = source.allowGroup;
            target.allowLayout = source.allowLayout;
            target.isRowOrientation = source.IsRowOrientation;
            target.showButtons = source.showButtons;
            target.autoSize = source.autoSize;
            target.showNulls = source.showNulls;
            target.autoFormat = source.autoFormat;
            target.isColOrientation = source.IsColOrientation;
            target.preserveFormatting = source.preserveFormatting;
            target.showMixed = source.showMixed;
            target.showBlanks = source.showBlanks;
            target.sourceRef = source.sourceRef;
            target.showDrillDown = source.showDrillDown;
            target.name = source.name;
            target.refreshOnOpenCount = source.refreshOnOpenCount;
            target.autoRefresh = source.autoRefresh;
            target.dataSourceName = source.dataSourceName;
            target.showHeaders = source.showHeaders;
            // When the source has no formats, the target keeps the empty list its field
            // initializer created.
            if (source.cellFormats != null && source.cellFormats.Count > 0)
            {
                target.cellFormats = new List<CellFormat3>();
                foreach (CellFormat3 format in source.cellFormats)
                {
                    target.cellFormats.Add(format.Clone());
                }
            }
        }

        public List<int> FilterItems(string fieldName, List<string> visibleItems)
        {
            List<int> indexes = new List<int>();
            // A null visibleItems returns an empty list and changes nothing.
            if (visibleItems != null)
            {
                bool found = false;
                foreach (PivotField field in this.fields)
                {
                    // Only the first field whose DisplayName matches is updated, and only its
                    // items with n equal to PivotSummaryFunction.Index. The returned list holds x
                    // of each such item found in visibleItems, in item order.
                    if (field.DisplayName == fieldName)
                    {
                        foreach (FilterItem item in field.Items)
                        {
                            if (item.n == PivotSummaryFunction.Index)
                            {
                                item.f = true;
                                if (visibleItems.Contains(item.t))
                                {
                                    item.r = false;
                                    indexes.Add(item.x);
                                }
                                else
                                {
                                    item.r = true;
                                }
                                item.f = false;
                            }
                        }
                        found = true;
                        break;
                    }
                }
                if (found)
                {
                    // Refresh runs only when a field matched, so an unknown field name returns an
                    // empty list without a new layout.
                    Refresh();
                }
            }
            return indexes;
        }

        /// <summary>
        /// Observers are held weakly, so this model does not keep them alive. Dead references are
        /// pruned while scanning, and adding the same observer twice is ignored.
        /// </summary>
        public void Subscribe(IRefreshable observer)
        {
            if (observer == null)
            {
                return;
            }
            for (int i = observers.Count - 1; i >= 0; i--)
            {
                WeakReference reference = observers[i];
                if (reference.IsAlive)
                {
                    // The comparison is by reference, so an equal but distinct observer object is
                    // still added.
                    if (reference.Target == (object)observer)
                    {
                        return;
                    }
                }
                else
                {
                    observers.Remove(reference);
                }
            }
            observers.Add(new WeakReference(observer));
        }

        /// <summary>
        /// Iterates backwards so pruned entries do not shift indexes still to be visited.
        /// </summary>
        public void NotifyObservers()
        {
            // Observers are called in reverse order of subscription.
            for (int i = observers.Count - 1; i >= 0; i--)
            {
                WeakReference reference = observers[i];
                if (reference.IsAlive)
                {
                    ((IRefreshable)reference.Target).Refresh();
                }
                else
                {
                    observers.Remove(reference);
                }
            }
        }

        /// <summary>
        /// Maps each set flag to one function in a fixed order. Automatic maps to Default, Count
        /// maps to CountA, and CountNums maps to Count.
        /// </summary>
        internal List<PivotSummaryFunction> ToSubtotalFunctions(SubtotalType subtotals)
        {
            // For example, Sum | Count gives [Sum, CountA], always in the order of the checks
            // below, not the order the flags were combined.
            List<PivotSummaryFunction> functions = new List<PivotSummaryFunction>();
            if (subtotals.HasFlag(SubtotalType.Automatic))
            {
                functions.Add(PivotSummaryFunction.Default);
            }
            if (subtotals.HasFlag(SubtotalType.Sum))
            {
                functions.Add(PivotSummaryFunction.Sum);
            }
            if (subtotals.HasFlag(SubtotalType.Count))
            {
                functions.Add(PivotSummaryFunction.CountA);
            }
            if (subtotals.HasFlag(SubtotalType.Average))
            {
                functions.Add(PivotSummaryFunction.Avg);
            }
            if (subtotals.HasFlag(SubtotalType.Max))
            {
                functions.Add(PivotSummaryFunction.Max);
            }
            if (subtotals.HasFlag(SubtotalType.Min))
            {
                functions.Add(PivotSummaryFunction.Min);
            }
            if (subtotals.HasFlag(SubtotalType.Product))
            {
                functions.Add(PivotSummaryFunction.Product);
            }
            if (subtotals.HasFlag(SubtotalType.CountNums))
            {
                functions.Add(PivotSummaryFunction.Count);
            }
            if (subtotals.HasFlag(SubtotalType.StdDev))
            {
                functions.Add(PivotSummaryFunction.StdDev);
            }
            if (subtotals.HasFlag(SubtotalType.StdDevP))
            {
                functions.Add(PivotSummaryFunction.StdDevP);
            }
            if (subtotals.HasFlag(SubtotalType.Var))
            {
                functions.Add(PivotSummaryFunction.Var);
            }
            if (subtotals.HasFlag(SubtotalType.VarP))
            {
                functions.Add(PivotSummaryFunction.VarP);
            }
            return functions;
        }

        internal CellFormatList<CellFormat4> GetCellFormats(CellRange5 range)
        {
            // The format, text and border queries here are answered by the data source created in
            // the constructor; GetCellTexts returns its number formats.
            return pivotDataSource.GetStyleFormats(range);
        }

        internal RangeMap<string> GetCellTexts(CellRange5 range)
        {
            return pivotDataSource.GetNumberFormats(range);
        }

        internal CellFormatList<BorderLine> GetRowBorders(CellRange5 range)
        {
            return pivotDataSource.GetRowBorders(range);
        }

        internal CellFormatList<BorderLine> GetColumnBorders(CellRange5 range)
        {
            return pivotDataSource.GetColumnBorders(range);
        }

        /// <summary>
        /// Looks up the data field first by its own name, then by source field name. An item name
        /// for an unknown field or item returns null.
        /// </summary>
        internal double? GetDataValue(string dataName, Dictionary<string, string> itemNames)
        {
            CellKey dataField = null;
            Dictionary<PivotField, FilterItem> itemsByField;
            Dictionary<string, int> fieldIndexes;
            foreach (CellKey candidate in this.dataFields)
            {
                if (candidate.m == dataName)
                {
                    dataField = candidate;
                    break;
                }
            }
            if (dataField == null)
            {
                // Fallback: the first data field whose source field's DisplayName equals dataName,
                // with fields indexed by p directly.
                foreach (CellKey candidate in this.dataFields)
                {
                    if (this.fields[candidate.p].DisplayName == dataName)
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
            itemsByField = new Dictionary<PivotField, FilterItem>();
            fieldIndexes = new Dictionary<string, int>();
            // Dictionary.Add throws ArgumentException when two fields share a DisplayName.
            foreach (PivotField field in this.fields)
            {
                fieldIndexes.Add(field.DisplayName, field.FieldIndex);
            }
            foreach (KeyValuePair<string, string> entry in itemNames)
            {
                if (fieldIndexes.ContainsKey(entry.Key))
                {
                    PivotField field = this.fields[fieldIndexes[entry.Key]];
                    FilterItem item = this.FindItem(field, entry.Value);
                    if (item != null)
                    {
                        itemsByField.Add(field, item);
                        continue;
                    }
                    return null;
                }
                return null;
            }
            // The data field and the matched items are handed on to ComputeDataValue for the
            // result.
            return this.ComputeDataValue(dataField, itemsByField);
        }

        private FilterItem FindItem(PivotField field, string itemName)
        {
            foreach (FilterItem item in field.Items)
            {
                // Items are matched on t with ordinal equality, and the first match is returned.
                if (item.t == itemName)
                {
                    return item;
                }
            }
            return null;
        }

        private double? ComputeDataValue(CellKey dataField, Dictionary<PivotField, FilterItem> itemsByField)
        {
            bool useColumns = true;
            if (this.rowAxis.Contains(-2))
            {
                useColumns = false;
            }
            if (useColumns)
            {
                foreach (PivotFieldSettings label in this.ColLabels)
                {
                    if (label.AutoSortIndex >= 0)
                    {
                        _ = this.dataFields[label.AutoSortIndex];
                    }
                }
            }
            return null;
        }

        internal List<CellRange5> GetItemRanges(Dictionary<int, int> itemIndexes, string dataName)
        {
            return pivotRenderer.GetRangesForItems(itemIndexes, dataName);
        }

        internal string GetCellText(int row, int column, bool raw)
        {
            return pivotRenderer.BuildGetPivotDataFormula(row, column, raw);
        }

        internal int IndexOfName(string name)
        {
            return pivotRenderer.FindFieldIndexByName(name);
        }

        internal void ResetRendererState()
        {
            pivotRenderer.RefreshItemOrder();
        }

        public void AddField()
        {
            // The new field gets the index of the cache's last field and is appended at the end of
            // the list.
            PivotField field = new PivotField(this, this.cache.be.Count - 1);
            this.fields.Add(field);
        }

        public void RemoveField(int index)
        {
            // The field is found by FieldIndex, not by list position; an unknown index does
            // nothing.
            PivotField field = this.fields.Find(f => f.FieldIndex == index);
            if (field == null)
            {
                return;
            }
            // Each data field whose h equals index goes through MoveField with removeOnly set,
            // which takes it out of dataFields and refreshes. FindAll returns a separate list, so
            // removals during the loop do not disturb it, and IndexOf is taken per pass because
            // each removal shifts later positions.
            foreach (CellKey dataField in this.dataFields.FindAll(d => d.h == index))
            {
                // Setting the axis to Hidden makes ApplyFieldMove see a change, and its re-add
                // step then has nothing to add for a hidden field.
                field.Axis = PivotFieldPlacement.Hidden;
                PivotFieldPlacement placement = dataField == null ? field.Axis : PivotFieldPlacement.AxisValues;
                field.Table.MoveField(field.FieldIndex, field.Table.dataFields.IndexOf(dataField), placement, false, true);
            }
            this.fields.Remove(field);
        }

        /// <summary>
        /// Throws when two data fields share a source field. An empty item list is created in the
        /// cache for fields that have none.
        /// </summary>
        public List<FilterItem> GetFieldItems(PivotField field)
        {
            List<int> seen = new List<int>();
            Dictionary<int, List<KeyValuePair<int, CellValue2>>> itemMap;
            List<KeyValuePair<int, CellValue2>> entries;
            List<FilterItem> items;
            foreach (CellKey dataField in this.dataFields)
            {
                if (seen.Contains(dataField.h))
                {
                    throw new NotSupportedException(LocalizedMessages.ExceptionNotSupportCalculatedItem);
                }
                seen.Add(dataField.h);
            }
            itemMap = this.cache.bg;
            if (!itemMap.ContainsKey(field.FieldIndex))
            {
                itemMap.Add(field.FieldIndex, new List<KeyValuePair<int, CellValue2>>());
            }
            entries = this.cache.bg[field.FieldIndex];
            items = new List<FilterItem>();
            if (entries != null)
            {
                foreach (KeyValuePair<int, CellValue2> entry in entries)
                {
                    // Each cache entry's key is matched against the items' x. List.Find returns
                    // null when no item matches, so the result can contain nulls.
                    items.Add(field.Items.Find(item => item.x == entry.Key));
                }
            }
            return items;
        }

        public bool AutoRefresh
        {
            get { return this.autoRefresh; }
            set
            {
                if (this.autoRefresh != value)
                {
                    this.autoRefresh = value;
                    // Turning auto refresh on fits the columns at once unless deferred or
                    // suspended; turning it off does nothing more.
                    if (value && !isDeferred && !isSuspended)
                    {
                        this.ApplyGridFormat();
                    }
                }
            }
        }

        public void ApplyGridFormat()
        {
            if (this.AutoRefresh)
            {
                // The fitted area is the table range widened by the page area, and only column
                // widths are fitted.
                CellRange5 range = this.DataRange;
                if (this.pageFields.Count > 0)
                {
                    range.ExpandTo(this.PageRange);
                }
                ((Worksheet2)this.Host).AutoFit(new List<CellRange5> { range }, SelectionKinds.Column, false);
            }
        }

        public CellKey GetDataFieldOf(Condition condition)
        {
            if (condition != null)
            {
                // Only a condition whose first item has exactly one target yields a data field; a
                // target outside dataFields makes the list indexer throw.
                if (condition.Items != null && condition.Items.Count > 0 && condition.Items[0]?.Targets?.Count == 1)
                {
                    return this.dataFields[condition.Items[0].Targets[0]];
                }
            }
            return null;
        }

        /// <summary>
        /// A format for a table region already seen is merged into the existing style. Otherwise a
        /// new entry is added. Cells outside the table are ignored.
        /// </summary>
        public void SetCellFormat(int row, int column, CellFormat4 format)
        {
            // The condition comes from GetConditionAt, so the format is stored against the cell's
            // place in the table, not its address.
            Condition condition = this.GetConditionAt(row, column);
            if (condition == null)
            {
                return;
            }
            IWorkbookModel styles = ((WorkbookContext)this.Host.Workbook.kh).sr;
            CellFormat3 entry;
            for (int i = 0; i < this.cellFormats.Count; i++)
            {
                CellFormat3 existing = this.cellFormats[i];
                // Condition.Equals decides whether this region was seen before, and the first
                // equal entry wins.
                if (existing.lxw != null && existing.lxw.Equals(condition))
                {
                    CellFormat4 current = styles.GetStyleAt(existing.c);
                    // When the stored style index no longer resolves, the entry is left unchanged
                    // and no new entry is added.
                    if (current != null)
                    {
                        // The existing style is cloned, the new format is added on top, and the
                        // index of the result replaces the stored one.
                        CellFormat4 merged = current.Clone();
                        merged.Add(format, true);
                        existing.c = styles.IndexOfFormat(merged);
                    }
                    return;
                }
            }
            entry = new CellFormat3();
            entry.c = styles.IndexOfFormat(format);
            entry.lxw = condition;
            this.cellFormats.Add(entry);
        }

        public CalcOperand SelectionRanges
        {
            get { return selectionRanges; }
        }

        /// <summary>
        /// The cached bounds are cleared here, so range reads after a new layout recompute them.
        /// </summary>
        public void ResetRanges()
        {
            selectionRanges = new CalcOperand();
            // The page range is added even when there are no page fields and it is empty.
            selectionRanges.o(this.PageRange);
            selectionRanges.o(this.DataRange);
            this.ClearCachedBounds();
        }

        public void ClearCachedBounds()
        {
            // All caches are cleared together because GrandRowSection reads CachedGrandRowBounds,
            // so clearing only some of them would mix old and new sizes.
            cachedOrigin = null;
            cachedTopRight = null;
            cachedRowButtons = null;
            cachedColButtons = null;
            cachedGrandRowSection = null;
            cachedGrandColSection = null;
            cachedDataBounds = null;
            cachedRowLabelBounds = null;
            cachedButtonRowBounds = null;
            cachedGrandRowBounds = null;
            cachedColLabelBounds = null;
        }

        public CellRange5 CachedOrigin
        {
            get
            {
                // Each Cached* getter computes its range on the first read after ClearCachedBounds
                // and then returns that value, even if TopRow, the axes or the labels change in
                // between.
                if (!cachedOrigin.HasValue)
                {
                    cachedOrigin = this.OriginBounds;
                }
                return cachedOrigin.Value;
            }
        }

        public CellRange5 CachedTopRight
        {
            get
            {
                if (!cachedTopRight.HasValue)
                {
                    cachedTopRight = this.TopRightBounds;
                }
                return cachedTopRight.Value;
            }
        }

        public CellRange5 CachedRowButtons
        {
            get
            {
                if (!cachedRowButtons.HasValue)
                {
                    cachedRowButtons = this.RowButtonBounds;
                }
                return cachedRowButtons.Value;
            }
        }

        public CellRange5 CachedColButtons
        {
            get
            {
                if (!cachedColButtons.HasValue)
                {
                    cachedColButtons = this.ColButtonBounds;
                }
                return cachedColButtons.Value;
            }
        }

        public CellRange5 CachedGrandRowSection
        {
            get
            {
                if (!cachedGrandRowSection.HasValue)
                {
                    cachedGrandRowSection = this.GrandRowSection;
                }
                return cachedGrandRowSection.Value;
            }
        }

        public CellRange5 CachedGrandColSection
        {
            get
            {
                if (!cachedGrandColSection.HasValue)
                {
                    cachedGrandColSection = this.GrandColSection;
                }
                return cachedGrandColSection.Value;
            }
        }

        public CellRange5 CachedDataBounds
        {
            get
            {
                if (!cachedDataBounds.HasValue)
                {
                    cachedDataBounds = this.DataBounds;
                }
                return cachedDataBounds.Value;
            }
        }

        public CellRange5 CachedRowLabelBounds
        {
            get
            {
                if (!cachedRowLabelBounds.HasValue)
                {
                    cachedRowLabelBounds = this.RowLabelBounds;
                }
                return cachedRowLabelBounds.Value;
            }
        }

        public CellRange5 CachedButtonRowBounds
        {
            get
            {
                if (!cachedButtonRowBounds.HasValue)
                {
                    cachedButtonRowBounds = this.ButtonRowBounds;
                }
                return cachedButtonRowBounds.Value;
            }
        }

        public CellRange5 CachedGrandRowBounds
        {
            get
            {
                if (!cachedGrandRowBounds.HasValue)
                {
                    cachedGrandRowBounds = this.GrandRowBounds;
                }
                return cachedGrandRowBounds.Value;
            }
        }

        public CellRange5 CachedColLabelBounds
        {
            get
            {
                if (!cachedColLabelBounds.HasValue)
                {
                    cachedColLabelBounds = this.ColLabelBounds;
                }
                return cachedColLabelBounds.Value;
            }
        }

        /// <summary>
        /// Maps a sheet cell to the condition that identifies its place in the table, so a format
        /// can be stored against the table's structure rather than a fixed address. The page area
        /// is tested first because it lies above TopRow and outside every other cached region.
        /// Returns null when the cell falls outside all areas.
        /// </summary>
        private Condition GetConditionAt(int row, int column)
        {
            int top = this.TopRow;
            int left = this.LeftCol;
            int rowHeader = this.RowLabelWidth;
            int colHeader = this.ColLabelHeight;
            CellRange5 pageRange = this.PageRange;
            if (!pageRange.IsEmpty && IsInside(row, column, pageRange))
            {
                return this.GetPageCondition(row, column, pageRange);
            }
            HitArea area = this.GetHitArea(row, column);
            int rowOffset = row - top;
            int colOffset = column - left;
            switch (area)
            {
                case HitArea.Origin:
                    return this.GetOriginCondition(row, column);
                case HitArea.TopRight:
                    return this.GetTopRightCondition(row, column);
                case HitArea.ButtonRow:
                    return this.GetButtonCondition(colOffset, PivotFieldPlacement.AxisRow);
                case HitArea.ButtonCol:
                    return this.GetButtonCondition(colOffset - colHeader, PivotFieldPlacement.AxisCol);
                case HitArea.ColLabel:
                    // rowOffset stays relative to TopRow for column labels, so the first header
                    // row under the buttons arrives as 1 and becomes level 0 in
                    // GetColLabelAreaCondition.
                    return this.GetColLabelAreaCondition(rowOffset, colOffset - colHeader);
                case HitArea.RowLabel:
                    // Row-label, data and grand offsets are taken from the first body row and,
                    // where given, the first body column.
                    return this.GetRowLabelAreaCondition(rowOffset - rowHeader, colOffset);
                case HitArea.Data:
                    return this.GetDataAreaCondition(rowOffset - rowHeader, colOffset - colHeader);
                case HitArea.GrandRow:
                    return this.GetGrandRowCondition(rowOffset - rowHeader, colOffset - colHeader);
                case HitArea.GrandCol:
                    return this.GetGrandColCondition(rowOffset - rowHeader, colOffset - colHeader);
                case HitArea.GrandColLabel:
                    // The grand column-label builder works from sheet coordinates rather than
                    // offsets.
                    return this.GetGrandColLabelCondition(row, column);
                case HitArea.GrandRowLabel:
                    return this.GetGrandRowLabelCondition(rowOffset - rowHeader, colOffset);
                case HitArea.GrandIntersection:
                    return this.GetGrandIntersectionCondition(rowOffset - rowHeader, colOffset - colHeader);
                case HitArea.Outside:
                default:
                    return null;
            }
        }

        private static bool IsInside(int row, int column, CellRange5 range)
        {
            // Bounds are half-open, so a range with zero rows or columns contains no cell.
            return row >= range.Row && row < range.Row + range.RowCount && column >= range.Column && column < range.Column + range.ColumnCount;
        }

        /// <summary>
        /// Order matters. Field buttons are tested before the origin and top-right blocks they sit
        /// inside, and the values-axis bounds are tested before the general label sections that
        /// overlap them. Moving a test changes which area a cell belongs to.
        /// </summary>
        private HitArea GetHitArea(int row, int column)
        {
            CellRange5 cell = new CellRange5(row, column, 1, 1);
            // Button cells are reported as Outside when buttons are hidden, so they do not fall
            // through and get classed as origin or label cells.
            if (this.CachedRowButtons.ContainsRange(cell))
            {
                if (!this.ShowButtons)
                {
                    return HitArea.Outside;
                }
                return HitArea.ButtonRow;
            }
            if (this.CachedColButtons.ContainsRange(cell))
            {
                if (!this.ShowButtons)
                {
                    return HitArea.Outside;
                }
                return HitArea.ButtonCol;
            }
            if (this.CachedTopRight.ContainsRange(cell))
            {
                return HitArea.TopRight;
            }
            if (this.CachedOrigin.ContainsRange(cell))
            {
                return HitArea.Origin;
            }
            // A cell inside both the values row band and the values column band is the crossing of
            // the two grand areas.
            if (this.CachedRowLabelBounds.ContainsRange(cell))
            {
                if (this.CachedButtonRowBounds.ContainsRange(cell))
                {
                    return HitArea.GrandIntersection;
                }
                return HitArea.GrandRow;
            }
            if (this.CachedButtonRowBounds.ContainsRange(cell))
            {
                return HitArea.GrandCol;
            }
            if (this.CachedColLabelBounds.ContainsRange(cell))
            {
                return HitArea.GrandColLabel;
            }
            if (this.CachedGrandRowBounds.ContainsRange(cell))
            {
                return HitArea.GrandRowLabel;
            }
            if (this.CachedGrandColSection.ContainsRange(cell))
            {
                return HitArea.ColLabel;
            }
            if (this.CachedGrandRowSection.ContainsRange(cell))
            {
                return HitArea.RowLabel;
            }
            if (this.CachedDataBounds.ContainsRange(cell))
            {
                return HitArea.Data;
            }
            return HitArea.Outside;
        }

        private Condition GetPageCondition(int row, int column, CellRange5 pageRange)
        {
            int rowOffset = row - pageRange.Row;
            int colOffset = column - pageRange.Column;
            Condition condition = new Condition();
            // Column 0 of the page area holds one field button per page field, by row; cells to
            // its right describe the page field of that row through a canonical item.
            if (colOffset == 0)
            {
                condition.Mode = FieldButtonMode.Button;
                condition.Operator = PivotFieldPlacement.AxisPage;
                condition.Weight = rowOffset;
                if (rowOffset < this.pageFields.Count)
                {
                    condition.Priority = this.pageFields[rowOffset].RowIndex;
                }
                condition.IsEnabled = false;
                condition.IsCaseSensitive = true;
            }
            else
            {
                condition.Mode = FieldButtonMode.Normal;
                condition.Operator = PivotFieldPlacement.AxisPage;
                condition.IsEnabled = false;
                condition.IsCaseSensitive = true;
                if (rowOffset < this.pageFields.Count)
                {
                    PivotItemSettings page = this.pageFields[rowOffset];
                    ConditionItem item = new ConditionItem();
                    item.Index = page.RowIndex;
                    item.IsCanonical = true;
                    // The page field's Order becomes the target only when it is non-negative;
                    // otherwise the item carries no target.
                    if (page.Order >= 0)
                    {
                        item.Targets.Add(page.Order);
                    }
                    condition.Items.Add(item);
                }
            }
            return condition;
        }

        private Condition GetOriginCondition(int row, int column)
        {
            Condition condition = new Condition();
            condition.Mode = FieldButtonMode.Origin;
            condition.IsEnabled = false;
            condition.IsCaseSensitive = true;
            // Uses the uncached OriginBounds, which matches the cached range as long as the layout
            // has not changed since the cache was filled.
            CellRange5 bounds = this.OriginBounds;
            return SetRelativeAddress(row, column, condition, bounds);
        }

        private Condition GetTopRightCondition(int row, int column)
        {
            Condition condition = new Condition();
            condition.Mode = FieldButtonMode.TopRight;
            condition.IsEnabled = false;
            condition.IsCaseSensitive = true;
            CellRange5 bounds = this.TopRightBounds;
            return SetRelativeAddress(row, column, condition, bounds);
        }

        /// <summary>
        /// The last row or column of a block is encoded as 255 so that the address keeps pointing
        /// at the edge when the block grows or shrinks. A one-cell block keeps offset 0. For
        /// example, in a block starting at row 10 with EndRow 13, row 12 becomes 255 and row 11
        /// becomes 1.
        /// </summary>
        private static Condition SetRelativeAddress(int row, int column, Condition condition, CellRange5 bounds)
        {
            int rowOffset = row == bounds.EndRow - 1 && row != bounds.StartRow ? 255 : row - bounds.StartRow;
            int colOffset = column == bounds.EndColumn - 1 && column != bounds.StartColumn ? 255 : column - bounds.StartColumn;
            condition.Expression = GetCellAddress(rowOffset, colOffset);
            return condition;
        }

        /// <summary>
        /// Weight keeps the raw index even when it falls outside the axis; Priority is set only for
        /// an index within the axis.
        /// </summary>
        private Condition GetButtonCondition(int index, PivotFieldPlacement placement)
        {
            Condition condition = new Condition();
            condition.Mode = FieldButtonMode.Button;
            condition.Operator = placement;
            condition.Weight = index;
            if (placement == PivotFieldPlacement.AxisRow)
            {
                if (index >= 0 && index < this.rowAxis.Count)
                {
                    condition.Priority = this.rowAxis[index];
                }
            }
            else if (placement == PivotFieldPlacement.AxisCol && index >= 0 && index < this.colAxis.Count)
            {
                condition.Priority = this.colAxis[index];
            }
            condition.IsEnabled = false;
            condition.IsCaseSensitive = true;
            return condition;
        }

        /// <summary>
        /// Row and column here are offsets within the column-label section. The header row just
        /// under the buttons is level 0. A column beyond the label list returns null.
        /// </summary>
        private Condition GetColLabelAreaCondition(int row, int column)
        {
            List<PivotFieldSettings> labels = this.ColLabels;
            if (labels == null || column < 0 || column >= labels.Count)
            {
                return null;
            }
            // For example, row 1 is level 0 and row 3 is level 2.
            int level = row - 1;
            int start;
            if (labels[column].SortMode == PivotSummaryFunction.Index)
            {
                // Only labels whose SortMode is Index look back for the start of a merged group;
                // other labels are their own start.
                start = this.FindGroupStart(labels, column, level, false);
            }
            else
            {
                start = column;
            }
            PivotFieldSettings label = labels[start];
            // The section has one header row per level counted from row 1, so row equal to its
            // RowCount is the last header row. For example, with RowCount 2 row 2 is the last.
            bool isLastRow = row == this.CachedGrandColSection.RowCount;
            int colOffset = column;
            if (column > start)
            {
                // For a cell after the group start, 255 marks the group's last column, which is
                // the final label or one followed by a label at this level or shallower. Any other
                // column is an offset from the start.
                if (column == labels.Count - 1 || column < labels.Count - 1 && labels[column + 1].Position <= level)
                {
                    colOffset = 255;
                }
                else
                {
                    colOffset = column - start;
                }
            }
            else if (column == start && !isLastRow)
            {
                colOffset = 0;
            }
            List<ConditionItem> items = this.GetHeaderItems(label);
            // For example, items [A, B, C] at level 0 keep only [A].
            int count = level + 1;
            // Keeps only the items down to this level, so the cell matches every label in the
            // merged group above.
            if (items.Count > count)
            {
                items = items.GetRange(0, count);
            }
            this.MarkActiveItem(items, level, false);
            Condition condition = new Condition();
            condition.Mode = FieldButtonMode.Normal;
            condition.IsEnabled = false;
            condition.IsCaseSensitive = true;
            condition.IsCompound = showDataHeaders;
            condition.Weight = 0;
            condition.Items = items;
            int rowOffset = 0;
            // Labels other than Index ones address the row inside the header by level, with the
            // last header row as 255; Index labels keep row 0.
            if (labels[column].SortMode != PivotSummaryFunction.Index)
            {
                if (isLastRow)
                {
                    rowOffset = 255;
                }
                else
                {
                    rowOffset = level;
                }
            }
            // The group-start cell on the last header row gets no address, so it matches by its
            // items alone.
            if (column > start || !isLastRow)
            {
                condition.Expression = GetCellAddress(rowOffset, colOffset);
            }
            // With no column fields, the section shows only value captions, so the condition is
            // tied to the values axis instead of to an address.
            if (this.colAxis.Count == 0)
            {
                condition.Expression = null;
                condition.Operator = PivotFieldPlacement.AxisValues;
            }
            return condition;
        }

        /// <summary>
        /// This is the row-label counterpart of GetColLabelAreaCondition. In compact form all row
        /// fields share one column, so the items are not truncated by column.
        /// </summary>
        private Condition GetRowLabelAreaCondition(int row, int column)
        {
            List<PivotFieldSettings> labels = this.RowLabels;
            if (labels == null || row < 0 || row >= labels.Count)
            {
                return null;
            }
            int start;
            if (labels[row].SortMode == PivotSummaryFunction.Index)
            {
                // column plays the role of the level here, since row headers nest across columns.
                start = this.FindGroupStart(labels, row, column, true);
            }
            else
            {
                start = row;
            }
            PivotFieldSettings label = labels[start];
            // For example, with a section two columns wide, column 1 is the last.
            bool isLastColumn = column + 1 == this.CachedGrandRowSection.ColumnCount;
            int rowOffset = 0;
            if (row > start)
            {
                // 255 marks the group's last row, as in the column version.
                if (row == labels.Count - 1 || row < labels.Count - 1 && labels[row + 1].Position <= column)
                {
                    rowOffset = 255;
                }
                else
                {
                    rowOffset = row - start;
                }
            }
            List<ConditionItem> items = this.GetHeaderItems(label);
            int count = column + 1;
            if (!this.IsCompactForm() && items.Count > count)
            {
                items = items.GetRange(0, count);
            }
            // The column is read as a group number, which MarkActiveItem turns into a row-axis
            // field.
            this.MarkActiveItem(items, column, true);
            Condition condition = new Condition();
            condition.Mode = FieldButtonMode.Normal;
            condition.IsEnabled = false;
            condition.IsCaseSensitive = true;
            condition.Weight = 0;
            condition.Items = items;
            condition.IsCompound = this.IsCompactForm();
            int colOffset = 0;
            if (labels[row].SortMode != PivotSummaryFunction.Index)
            {
                if (isLastColumn)
                {
                    colOffset = 255;
                }
                else
                {
                    colOffset = column;
                }
            }
            if (row > start || !isLastColumn)
            {
                condition.Expression = GetCellAddress(rowOffset, colOffset);
            }
            return condition;
        }

        /// <summary>
        /// A data cell matches the union of its row and column header items. Column items for a
        /// field already present from the row are dropped, which keeps the row's entry for the
        /// values field (-2).
        /// </summary>
        private Condition GetDataAreaCondition(int row, int column)
        {
            List<PivotFieldSettings> rowHeaders = this.RowLabels;
            List<PivotFieldSettings> colHeaders = this.ColLabels;
            if (rowHeaders == null || colHeaders == null || row < 0 || row >= rowHeaders.Count || column < 0 || column >= colHeaders.Count)
            {
                return null;
            }
            PivotFieldSettings rowLabel = rowHeaders[row];
            PivotFieldSettings colLabel = colHeaders[column];
            Condition condition = new Condition();
            condition.Mode = FieldButtonMode.Normal;
            condition.IsEnabled = true;
            condition.IsCaseSensitive = false;
            condition.IsCompound = showDataHeaders;
            condition.Weight = 0;
            // Row items come first, and ApplySubtotalFlag then marks the subtotal functions of
            // both the row and the column label on their own field items.
            List<ConditionItem> rowItems = this.GetHeaderItems(rowLabel);
            List<ConditionItem> colItems = this.GetHeaderItems(colLabel);
            condition.Items.AddRange(rowItems);
            foreach (ConditionItem colItem in colItems)
            {
                bool duplicate = false;
                foreach (ConditionItem rowItem in rowItems)
                {
                    if (rowItem.Index == colItem.Index)
                    {
                        duplicate = true;
                        break;
                    }
                }
                if (!duplicate)
                {
                    condition.Items.Add(colItem);
                }
            }
            ApplySubtotalFlag(condition.Items, rowLabel);
            ApplySubtotalFlag(condition.Items, colLabel);
            if (this.IsCompactForm())
            {
                // In compact form data conditions are also optional.
                condition.IsOptional = true;
            }
            return condition;
        }

        /// <summary>
        /// The grand-total row is matched by negating the row axis: it takes only column-header
        /// items, plus the values item when values sit on the rows.
        /// </summary>
        private Condition GetGrandRowCondition(int row, int column)
        {
            List<PivotFieldSettings> colHeaders = this.ColLabels;
            Condition condition = new Condition();
            condition.Mode = FieldButtonMode.Normal;
            condition.IsEnabled = true;
            condition.IsNegated = true;
            condition.Operator = PivotFieldPlacement.AxisCol;
            // A column outside the labels leaves the condition without column items.
            if (colHeaders != null && column >= 0 && column < colHeaders.Count)
            {
                PivotFieldSettings label = colHeaders[column];
                List<ConditionItem> items = this.GetHeaderItems(label);
                condition.Items.AddRange(items);
                ApplySubtotalFlag(condition.Items, label);
            }
            // The values item is added only with more than one data field and the placeholder on
            // the rows, taken from the row label's node with lrx set.
            if (this.dataFields.Count > 1 && this.rowAxis.Contains(-2))
            {
                List<PivotFieldSettings> rowHeaders = this.RowLabels;
                if (rowHeaders != null && row >= 0 && row < rowHeaders.Count)
                {
                    PivotFieldSettings label = rowHeaders[row];
                    if (label.Source != null && label.Source.lrx != null)
                    {
                        ConditionItem item = new ConditionItem();
                        item.Index = -2;
                        item.Targets.Add(this.dataFields.IndexOf(label.Source.lrx));
                        condition.Items.Add(item);
                    }
                }
            }
            return condition;
        }

        /// <summary>
        /// The grand-total column is a wildcard over the row axis. This is skipped when the only
        /// column field is the values field, since then no column total exists.
        /// </summary>
        private Condition GetGrandColCondition(int row, int column)
        {
            List<PivotFieldSettings> rowHeaders = this.RowLabels;
            Condition condition = new Condition();
            condition.Mode = FieldButtonMode.Normal;
            condition.IsEnabled = true;
            if (this.colAxis.Count != 1 || this.colAxis[0] != -2)
            {
                condition.IsWildcard = true;
                condition.Operator = PivotFieldPlacement.AxisRow;
            }
            if (rowHeaders != null && row >= 0 && row < rowHeaders.Count)
            {
                PivotFieldSettings label = rowHeaders[row];
                List<ConditionItem> items = this.GetHeaderItems(label);
                condition.Items.AddRange(items);
                ApplySubtotalFlag(condition.Items, label);
            }
            // A values item is added only with several data fields on the columns; its target is
            // the column label's AutoSortIndex.
            if (this.dataFields.Count > 1 && this.colAxis.Contains(-2))
            {
                List<PivotFieldSettings> colHeaders = this.ColLabels;
                if (colHeaders != null && column >= 0 && column < colHeaders.Count)
                {
                    PivotFieldSettings label = colHeaders[column];
                    ConditionItem item = new ConditionItem();
                    item.Index = -2;
                    item.Targets.Add(label.AutoSortIndex);
                    condition.Items.Add(item);
                }
            }
            return condition;
        }

        /// <summary>
        /// With several values on the columns, the target is the values position and the row
        /// offset, with the last row encoded as 255. Otherwise the whole block is matched at row 0.
        /// </summary>
        private Condition GetGrandColLabelCondition(int row, int column)
        {
            // Offsets count from the row under TopRow and from the first column of ColLabelBounds.
            int rowOffset = row - topRow - 1;
            int colOffset = column - this.CachedColLabelBounds.StartColumn;
            Condition condition = new Condition();
            condition.IsEnabled = false;
            condition.IsCaseSensitive = true;
            condition.IsWildcard = true;
            condition.Weight = 0;
            if (this.colAxis.Contains(-2) && this.dataFields.Count > 1)
            {
                ConditionItem item = new ConditionItem();
                item.Index = -2;
                item.Targets.Add(colOffset);
                condition.Items.Add(item);
                int addressRow = rowOffset;
                // For example, with bounds two rows high, offset 1 becomes 255; the column part of
                // the address is always 255.
                if (addressRow == this.CachedColLabelBounds.RowCount - 1)
                {
                    addressRow = 255;
                }
                condition.Expression = GetCellAddress(addressRow, 255);
            }
            else
            {
                condition.Expression = GetCellAddress(0, 255);
            }
            return condition;
        }

        private Condition GetGrandRowLabelCondition(int row, int column)
        {
            // row arrives relative to DataStartRow, so adding it back and subtracting the bounds
            // start gives the offset within the grand-total rows. For example, DataStartRow 8,
            // bounds starting at 12 and row 5 give 1.
            int rowOffset = row + this.DataStartRow - this.CachedGrandRowBounds.StartRow;
            int colOffset = column;
            Condition condition = new Condition();
            condition.Mode = FieldButtonMode.Normal;
            condition.IsEnabled = false;
            condition.IsCaseSensitive = true;
            condition.IsNegated = true;
            condition.IsCompound = false;
            condition.Weight = 0;
            // Without several values on the rows, the condition carries only its flags, with no
            // items and no address.
            if (this.rowAxis.Contains(-2) && this.dataFields.Count > 1)
            {
                ConditionItem item = new ConditionItem();
                item.Index = -2;
                item.Targets.Add(rowOffset);
                condition.Items.Add(item);
                int addressColumn = colOffset;
                if (addressColumn == this.CachedGrandRowBounds.ColumnCount - 1)
                {
                    addressColumn = 255;
                }
                condition.Expression = GetCellAddress(255, addressColumn);
            }
            return condition;
        }

        /// <summary>
        /// The corner cell where both grand totals meet. When the values field is the only field on
        /// its axis, the flag for that axis is cleared and the operator points to the other axis.
        /// </summary>
        private Condition GetGrandIntersectionCondition(int row, int column)
        {
            Condition condition = new Condition();
            condition.Mode = FieldButtonMode.Normal;
            condition.IsEnabled = true;
            condition.IsNegated = true;
            condition.IsWildcard = true;
            bool valuesOnRows = this.rowAxis.Contains(-2);
            bool valuesOnColumns = this.colAxis.Contains(-2);
            if (valuesOnRows | valuesOnColumns)
            {
                // The axis holding the placeholder picks both the label list and the index; when
                // both axes hold it, the rows win.
                List<PivotFieldSettings> labels = valuesOnRows ? this.RowLabels : this.ColLabels;
                int index = valuesOnRows ? row : column;
                if (labels != null && index >= 0 && index < labels.Count)
                {
                    PivotFieldSettings label = labels[index];
                    ConditionItem item = new ConditionItem();
                    item.Index = -2;
                    item.Targets.Add(label.AutoSortIndex);
                    condition.Items.Add(item);
                }
                if (valuesOnColumns && this.colAxis.Count == 1)
                {
                    condition.IsWildcard = false;
                    condition.Operator = PivotFieldPlacement.AxisRow;
                }
                if (valuesOnRows && this.rowAxis.Count == 1)
                {
                    condition.IsNegated = false;
                    condition.Operator = PivotFieldPlacement.AxisCol;
                }
            }
            return condition;
        }

        /// <summary>
        /// Walks backwards while earlier labels share the same first level+1 items, which finds the
        /// first label of the group shown merged at this level. Compact row layout has no merged
        /// groups, so the index is returned unchanged.
        /// </summary>
        private int FindGroupStart(List<PivotFieldSettings> labels, int index, int level, bool isRow)
        {
            // A first label or a negative level is its own group start.
            if (index <= 0 || level < 0)
            {
                return index;
            }
            PivotFieldSettings label = labels[index];
            List<ConditionItem> items = this.GetHeaderItems(label);
            // For example, items [A1, B2, C3] at level 1 compare only the first two, and earlier
            // labels that also begin A1, B2 extend the group back.
            int count = Math.Min(level + 1, items.Count);
            if (count == 0)
            {
                return index;
            }
            int start = index;
            if (isRow && this.IsCompactForm())
            {
                return start;
            }
            for (int i = index - 1; i >= 0; i--)
            {
                PivotFieldSettings previous = labels[i];
                List<ConditionItem> previousItems = this.GetHeaderItems(previous);
                if (!SamePrefix(items, previousItems, count))
                {
                    break;
                }
                start = i;
            }
            return start;
        }

        /// <summary>
        /// Two item lists match only when both have at least count items and the first count items
        /// agree on index and on every target in order.
        /// </summary>
        private static bool SamePrefix(List<ConditionItem> first, List<ConditionItem> second, int count)
        {
            // A list shorter than count never matches, even if all of its items agree.
            if (first.Count < count || second.Count < count)
            {
                return false;
            }
            for (int i = 0; i < count; i++)
            {
                ConditionItem left = first[i];
                ConditionItem right = second[i];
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
        /// Unlike GetItemsForHeader, this takes the whole chain and reverses it, so the outermost
        /// field comes first. The prefix comparisons in FindGroupStart and the truncations by level
        /// depend on that order.
        /// </summary>
        private List<ConditionItem> GetHeaderItems(PivotFieldSettings label)
        {
            List<ConditionItem> items = new List<ConditionItem>();
            if (label == null || label.Source == null)
            {
                return items;
            }
            // For example, a chain holding field B item 3 and then field A item 1 is reversed to
            // A:1, B:3.
            for (CellAddress node = label.Source; node != null; node = node.cf)
            {
                if (node.lrw != null)
                {
                    ConditionItem item = new ConditionItem();
                    item.Index = node.lrw.FieldIndex;
                    item.Targets.Add(node.lrv);
                    // The label's own node is strict when its SortMode is Default, as in
                    // GetItemsForHeader.
                    if (node == label.Source && label.SortMode == PivotSummaryFunction.Default)
                    {
                        item.IsStrict = true;
                    }
                    items.Add(item);
                }
                else if (node.lrx != null)
                {
                    ConditionItem item = new ConditionItem();
                    item.Index = -2;
                    item.Targets.Add(this.dataFields.IndexOf(node.lrx));
                    items.Add(item);
                }
            }
            items.Reverse();
            return items;
        }

        /// <summary>
        /// Marks exactly one item as canonical: the item for the field at the given level. When no
        /// item matches, the first item is marked. For rows, the level is a group number, so the
        /// last axis field whose group starts at or before the level is used.
        /// </summary>
        private void MarkActiveItem(List<ConditionItem> items, int level, bool isRow)
        {
            if (items.Count == 0)
            {
                return;
            }
            long activeField;
            foreach (ConditionItem item in items)
            {
                item.IsCanonical = false;
            }
            activeField = -1L;
            if (isRow)
            {
                List<int> groups = this.RowGroupIndex;
                // For example, RowGroupIndex [0, 0, 1], rowAxis [4, 7, 2] and level 0 pick field
                // 7, the last entry of group 0.
                for (int i = groups.Count - 1; i >= 0; i--)
                {
                    if (level >= groups[i])
                    {
                        activeField = this.rowAxis[i];
                        break;
                    }
                }
            }
            else if (level >= 0 && level < this.colAxis.Count)
            {
                // For columns the level indexes colAxis directly; outside it no field is active
                // and the first item is marked.
                activeField = this.colAxis[level];
            }
            foreach (ConditionItem item in items)
            {
                if (item.Index == activeField || item.Index == -2 && activeField == -2L)
                {
                    item.IsCanonical = true;
                    break;
                }
            }
            if (!items.Any(item => item.IsCanonical))
            {
                items[0].IsCanonical = true;
            }
        }

        /// <summary>
        /// Applies the label's subtotal function as one flag on the item for the label's own field,
        /// or on the last item when the label's source is not a field. Each function has its own
        /// flag, so a condition can be told apart per subtotal kind.
        /// </summary>
        private static void ApplySubtotalFlag(List<ConditionItem> items, PivotFieldSettings label)
        {
            if (label == null || items.Count == 0)
            {
                return;
            }
            ConditionItem target = null;
            // The label's own field is looked up among the items, and failing that the last item
            // receives the flag. For example, a Sum label on field 3 sets IsSorted on the item
            // with Index 3.
            if (label.Source != null && label.Source.lrw != null)
            {
                int fieldIndex = label.Source.lrw.FieldIndex;
                foreach (ConditionItem item in items)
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
            switch (label.SortMode)
            {
                case PivotSummaryFunction.Default:
                    target.IsStrict = true;
                    break;
                case PivotSummaryFunction.Sum:
                    target.IsSorted = true;
                    break;
                case PivotSummaryFunction.CountA:
                    target.IsLocal = true;
                    break;
                case PivotSummaryFunction.Avg:
                    target.IsInverse = true;
                    break;
                case PivotSummaryFunction.Max:
                    target.IsHidden = true;
                    break;
                case PivotSummaryFunction.Min:
                    target.IsLocked2 = true;
                    break;
                case PivotSummaryFunction.Product:
                    target.IsBlank = true;
                    break;
                case PivotSummaryFunction.Count:
                    target.IsRelative = true;
                    break;
                case PivotSummaryFunction.StdDev:
                    target.IsGrouped = true;
                    break;
                case PivotSummaryFunction.StdDevP:
                    target.IsTerminal = true;
                    break;
                case PivotSummaryFunction.Var:
                    target.IsFallback = true;
                    break;
                case PivotSummaryFunction.VarP:
                    target.IsPrimary = true;
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Regions that GetHitArea can assign a cell to; GetConditionAt passes each to one
        /// condition builder and returns null for Outside.
        /// </summary>
        private enum HitArea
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
