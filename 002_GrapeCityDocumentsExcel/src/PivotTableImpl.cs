/*
 * Wraps one PivotTableModel behind IPivotTable for a worksheet context. Most properties read or
 * write a model member directly, range properties work out blocks from the model's top-left cell
 * and label sizes, and the field accessors build PivotFieldSlot collections over the model's
 * fields. This object holds lazily built wrappers for pivot fields, calculated fields, the two
 * axes and formulas. Refresh drops the field cache, which is also rebuilt when counts differ or an
 * axis holds -2. Changes that alter the layout go through the model's Refresh, Build or Layout,
 * and TableStyle and Style share the model's sourceRef.
 */
namespace GrapeCity.Documents.Excel
{
    using System;
    using System.Collections.Generic;

    internal class PivotTableImpl : IPivotTable
    {
        /// <summary>
        /// The model holds all pivot state; most members here only forward to it, so this class
        /// keeps just its lazily built wrappers.
        /// </summary>
        private readonly PivotTableModel model;
        private readonly WorksheetImpl context;
        private readonly IPivotCache pivotCache;
        /// <summary>
        /// Cached field collection: Refresh sets it to null, and PivotFields rebuilds it when it is
        /// null or stale.
        /// </summary>
        private PivotFieldCollection pivotFields;
        /// <summary>
        /// Rebuilt by the CalculatedFields getter whenever its count no longer matches the cache's
        /// hidden field count.
        /// </summary>
        private CalculatedFields calculatedFields;
        /// <summary>
        /// The axis wrappers and the formulas wrapper are created on first read and never replaced
        /// afterwards.
        /// </summary>
        private IPivotAxis rowAxis;
        private IPivotAxis columnAxis;
        private PivotFormulas pivotFormulas;

        /// <summary>
        /// Returns the worksheet context passed to the constructor, not a separate workbook object.
        /// </summary>
        public WorksheetImpl Workbook =>
            this.context;

        /// <summary>
        /// Only stores its arguments; every cached wrapper starts null and is created on demand by
        /// its property.
        /// </summary>
        public PivotTableImpl(WorksheetImpl context, IPivotCache pivotCache, PivotTableModel model)
        {
            this.context = context;
            this.pivotCache = pivotCache;
            this.model = model;
        }

        public PivotTableModel TableModel =>
            this.model;

        public bool ColumnGrand
        {
            get
            {
                return this.model.showDrillIndicators;
            }
            set
            {
                // The change test is taken before the write, so Refresh (which drops the field
                // cache and rebuilds the model) runs only when the value really changes.
                bool flag = this.model.showDrillIndicators != value;
                this.model.showDrillIndicators = value;
                if (flag)
                {
                    this.Refresh();
                }
            }
        }

        public IRange ColumnRange
        {
            get
            {
                // With no column axis entries there is no column area, so null is returned rather
                // than an empty block.
                if (this.model.colAxis.Count == 0)
                {
                    return null;
                }
                // The origin is row TopRow and column LeftCol + ColLabelHeight, with RowLabelWidth
                // rows and ColLabels.Count columns; for example TopRow 0, LeftCol 0,
                // ColLabelHeight 1, RowLabelWidth 2 and three column labels give a block at column
                // 1 that is two rows by three columns.
                return RangeFactory.CreateBlock(this.context, this.model.TopRow, this.model.LeftCol + this.model.ColLabelHeight, this.model.RowLabelWidth, this.model.ColLabels.Count, false);
            }
        }

        public int CompactRowIndent
        {
            get
            {
                return this.model.PageIndex;
            }
            set
            {
                // Stored straight into the model's PageIndex with no range check and no refresh
                // from this setter.
                this.model.PageIndex = value;
            }
        }

        public IRange DataBodyRange
        {
            get
            {
                // The body leaves out the label area: RowLabelCount 10, RowLabelWidth 2,
                // ColLabelCount 5 and ColLabelHeight 1 give an 8 by 4 block starting at TopRow +
                // 2, LeftCol + 1.
                int count = this.model.RowLabelCount - this.model.RowLabelWidth;
                int num2 = this.model.ColLabelCount - this.model.ColLabelHeight;
                // A zero extent in either direction returns null instead of a zero-sized block.
                if ((count == 0) || (num2 == 0))
                {
                    return null;
                }
                return RangeFactory.CreateBlock(this.context, this.model.TopRow + this.model.RowLabelWidth, this.model.LeftCol + this.model.ColLabelHeight, count, num2, false);
            }
        }

        /// <summary>
        /// Each property from here through NullString reads and writes one model member and does
        /// nothing else; their setters neither validate nor refresh.
        /// </summary>
        public bool DisplayContextTooltips
        {
            get
            {
                return this.model.allowRefresh;
            }
            set
            {
                this.model.allowRefresh = value;
            }
        }

        public bool DisplayErrorString
        {
            get
            {
                return this.model.IsRowOrientation;
            }
            set
            {
                this.model.IsRowOrientation = value;
            }
        }

        public bool DisplayMemberPropertyTooltips
        {
            get
            {
                return this.model.autoFormat;
            }
            set
            {
                this.model.autoFormat = value;
            }
        }

        public bool DisplayNullString
        {
            get
            {
                return this.model.IsColOrientation;
            }
            set
            {
                this.model.IsColOrientation = value;
            }
        }

        public string ErrorString
        {
            get
            {
                return this.model.DataCaption;
            }
            set
            {
                this.model.DataCaption = value;
            }
        }

        public string GrandTotalName
        {
            get
            {
                return this.model.errorCaption;
            }
            set
            {
                this.model.errorCaption = value;
            }
        }

        public bool MergeLabels
        {
            get
            {
                return this.model.ShowPageField;
            }
            set
            {
                this.model.ShowPageField = value;
            }
        }

        public string Name
        {
            get
            {
                return this.model.customListName;
            }
            set
            {
                this.model.customListName = value;
            }
        }

        public string NullString
        {
            get
            {
                return this.model.ValuesLabel;
            }
            set
            {
                this.model.ValuesLabel = value;
            }
        }

        public Order PageFieldOrder
        {
            get
            {
                // Only the model's ShowGridLines flag is kept: true reads back as OverThenDown and
                // false as DownThenOver. The setter stores true only for OverThenDown, so any
                // other Order value reads back as DownThenOver.
                if (!this.model.ShowGridLines)
                {
                    return Order.DownThenOver;
                }
                return Order.OverThenDown;
            }
            set
            {
                this.model.ShowGridLines = value == Order.OverThenDown;
            }
        }

        public int PageFieldWrapCount
        {
            get
            {
                return this.model.PageSize;
            }
            set
            {
                // No bounds are checked; the value goes to the model's PageSize as given.
                this.model.PageSize = value;
            }
        }

        public IRange PageRange
        {
            get
            {
                // When the model's PageRange has s set, null is returned instead of a range.
                if (this.model.PageRange.s)
                {
                    return null;
                }
                // Otherwise the stored range item becomes a cell-scoped range on this worksheet
                // context.
                return RangeFactory.CreateFromItem(this.context, this.model.PageRange, SelectionScope.Cell);
            }
        }

        public IPivotAxis PivotColumnAxis
        {
            get
            {
                if (this.columnAxis == null)
                {
                    // Created once and reused, so every read returns the same axis object; false
                    // is passed as its row flag.
                    this.columnAxis = new PivotAxisImpl(this, false);
                }
                return this.columnAxis;
            }
        }

        public IPivotAxis PivotRowAxis
        {
            get
            {
                if (this.rowAxis == null)
                {
                    // Same lazy pattern as the column axis, with the row flag set to true.
                    this.rowAxis = new PivotAxisImpl(this, true);
                }
                return this.rowAxis;
            }
        }

        public bool RowGrand
        {
            get
            {
                return this.model.showValuesAxis;
            }
            set
            {
                // Same pattern as ColumnGrand: Refresh runs only when the stored flag actually
                // changes.
                bool flag = this.model.showValuesAxis != value;
                this.model.showValuesAxis = value;
                if (flag)
                {
                    this.Refresh();
                }
            }
        }

        public IRange RowRange
        {
            get
            {
                // No row axis entries means no row label area, so null is returned.
                if (this.model.rowAxis.Count == 0)
                {
                    return null;
                }
                // The block starts one row above TopRow + RowLabelWidth, spans RowLabels.Count + 1
                // rows so that it takes in that extra row, and is ColLabelHeight columns wide;
                // with TopRow 3, RowLabelWidth 2 and four row labels it starts at row 4 and covers
                // five rows.
                return RangeFactory.CreateBlock(this.context, (this.model.TopRow + this.model.RowLabelWidth) - 1, this.model.LeftCol, this.model.RowLabels.Count + 1, this.model.ColLabelHeight, false);
            }
        }

        /// <summary>
        /// These five table-style flags are plain reads and writes through TableModel, which
        /// returns the same model as this.model; none of them refreshes.
        /// </summary>
        public bool ShowTableStyleColumnHeaders
        {
            get
            {
                return this.TableModel.showNumbers;
            }
            set
            {
                this.TableModel.showNumbers = value;
            }
        }

        public bool ShowTableStyleColumnStripes
        {
            get
            {
                return this.TableModel.showDates;
            }
            set
            {
                this.TableModel.showDates = value;
            }
        }

        public bool ShowTableStyleLastColumn
        {
            get
            {
                return this.TableModel.showNulls;
            }
            set
            {
                this.TableModel.showNulls = value;
            }
        }

        public bool ShowTableStyleRowHeaders
        {
            get
            {
                return this.TableModel.showMixed;
            }
            set
            {
                this.TableModel.showMixed = value;
            }
        }

        public bool ShowTableStyleRowStripes
        {
            get
            {
                return this.TableModel.showBlanks;
            }
            set
            {
                this.TableModel.showBlanks = value;
            }
        }

        public IRange TableRange1
        {
            get
            {
                // Built fresh on each read from the model's DataRange item; TableRange2 builds one
                // range from all items in AllRanges instead.
                return RangeFactory.CreateFromItem(this.context, this.model.DataRange, SelectionScope.Cell);
            }
        }

        public IRange TableRange2
        {
            get
            {
                return RangeFactory.CreateFromItems(this.context, this.model.AllRanges, SelectionScope.Cell);
            }
        }

        public string TableStyle
        {
            get
            {
                return this.model.sourceRef;
            }
            set
            {
                // Null or empty text clears the style. Any other name must pass the style lookup
                // checks: a style of the workbook or a built-in one, and a built-in name must also
                // start with "pivot", compared ignoring case.
                if (string.IsNullOrEmpty(value))
                {
                    this.model.sourceRef = null;
                }
                else
                {
                    INamedStyles cellStyle = this.context.ParentWorkbook.Model.Events.NamedStyles;
                    // A name that is defined in the workbook but is not built in passes whatever
                    // its prefix is.
                    if (!(cellStyle.IsDefined(value) || cellStyle.IsBuiltIn(value)) || (cellStyle.IsBuiltIn(value) && !value.StartsWith("pivot", StringComparison.OrdinalIgnoreCase)))
                    {
                        throw new ArgumentException(Resources.ResourceStrings.ExceptionPivotInvalidStyleName);
                    }
                    // The name is stored exactly as given, and the Style getter later looks up
                    // that text in the workbook's TableStyles.
                    this.model.sourceRef = value;
                }
            }
        }

        public string Tag
        {
            get
            {
                return this.model.name;
            }
            set
            {
                // Plain read and write of the model's name member.
                this.model.name = value;
            }
        }

        /// <summary>
        /// Turns an existing non-data field into a data field with the given function and caption,
        /// and returns the field object from this table's own PivotFields, which may be a different
        /// object from the argument.
        /// </summary>
        public IPivotField AddDataField(IPivotField field, string caption, ConsolidationFunction function)
        {
            // The matcher carries the resolved field so that List.Find can test each
            // DataFieldModel against it through Matches.
            DataFieldMatcher matcher = new DataFieldMatcher();
            // Fields already oriented as data fields are rejected before any lookup or model
            // change.
            if (field.Orientation == PivotFieldOrientation.DataField)
            {
                throw new ArgumentException("The field is already a data field!");
            }
            // The lookup is by Name, so the argument only has to share a name with one of this
            // table's fields; the cast below needs the result to be a PivotField2.
            matcher.dataField = this.PivotFields[field.Name];
            // A field that is already among the data fields cannot be added again while the
            // cache's calculated item list is non-empty.
            if ((this.TableModel.dataFields.Find(new Predicate<DataFieldModel>(matcher.Matches)) != null) && (this.TableModel.cache.calculatedItems != null) && (this.TableModel.cache.calculatedItems.Count != 0))
            {
                throw new NotSupportedException(Resources.ResourceStrings.ExceptionNotSupportCalculatedItem2);
            }
            // Suspending the model lets AddDataField, Function and Name be applied as one change.
            // The finally block lifts the suspension and refreshes even when one of those steps
            // throws.
            this.TableModel.IsSuspended = true;
            try
            {
                ((PivotField2)matcher.dataField).AddDataField();
                matcher.dataField.Function = function;
                matcher.dataField.Name = caption;
            }
            finally
            {
                this.TableModel.IsSuspended = false;
                // This is the model's Refresh, not this class's, so the cached pivotFields
                // collection is not cleared here and is rebuilt only by its own checks.
                this.model.Refresh();
            }
            return matcher.dataField;
        }

        public void ClearAllFilters()
        {
            // Forwards to the model's ClearSelection with true; no refresh is called here.
            this.model.ClearSelection(true);
        }

        public void ClearTable()
        {
            // Forwards to the model's Reset; the wrappers cached in this object are not cleared.
            this.model.Reset();
        }

        public IPivotCache PivotCache =>
            this.pivotCache;

        public IPivotFields PivotFields
        {
            get
            {
                // The collection is rebuilt when nothing is cached, when the model's field count
                // differs from it, or whenever either axis contains -2, so in that last case every
                // read builds a new collection.
                if ((((this.pivotFields == null) || (this.model.fields.Count != this.pivotFields.Count)) || this.model.colAxis.Contains(-2)) || this.model.rowAxis.Contains(-2))
                {
                    List<PivotFieldSlot> nonSortedPivotFields = new List<PivotFieldSlot>();
                    foreach (PivotField @field in this.model.fields)
                    {
                        nonSortedPivotFields.Add(new PivotFieldSlot(@field, null));
                    }
                    if (this.model.colAxis.Contains(-2) || this.model.rowAxis.Contains(-2))
                    {
                        // At most one extra slot is added, built from the model itself:
                        // ColumnField when the column axis holds -2, RowField only when just the
                        // row axis does.
                        nonSortedPivotFields.Add(new PivotFieldSlot(this.model, this.model.colAxis.Contains(-2) ? PivotFieldOrientation.ColumnField : PivotFieldOrientation.RowField));
                    }
                    // Slots stay in model field order; unlike GetAxisFields, nothing is sorted
                    // here.
                    this.pivotFields = new PivotFieldCollection(nonSortedPivotFields, false);
                }
                return this.pivotFields;
            }
        }

        public ITableStyle Style
        {
            get
            {
                // The style is stored only as its name in sourceRef, shared with TableStyle; a
                // null or empty name reads as no style.
                if (string.IsNullOrEmpty(this.model.sourceRef))
                {
                    return null;
                }
                // The stored name is looked up in the workbook's TableStyles on every read.
                return this.context.ParentWorkbook.TableStyles[this.model.sourceRef];
            }
            set
            {
                // Null, or an unnamed style marked as available for pivots, clears the style; an
                // unnamed style without that mark falls through and throws below.
                if ((value == null) || (string.IsNullOrEmpty(value.Name) && value.ShowAsAvailablePivotStyle))
                {
                    this.model.sourceRef = null;
                }
                else
                {
                    // Unlike the TableStyle setter, this path checks only
                    // ShowAsAvailablePivotStyle, not whether the name is built in or starts with
                    // pivot.
                    if (!value.ShowAsAvailablePivotStyle)
                    {
                        throw new InvalidOperationException(Resources.ResourceStrings.ExceptionPivotStyleNotAvailable);
                    }
                    this.model.sourceRef = value.Name;
                }
            }
        }

        public IPivotFields DataFields
        {
            get
            {
                // A new collection is built on every read, with one slot per model data field in
                // the model's order. Each slot pairs the data field model with the PivotField
                // whose FieldIndex equals its h value, or with null when none matches.
                List<PivotFieldSlot> nonSortedPivotFields = new List<PivotFieldSlot>();
                foreach (DataFieldModel @field in this.model.dataFields)
                {
                    PivotField pivotField = this.FindField(@field);
                    nonSortedPivotFields.Add(new PivotFieldSlot(pivotField, @field));
                }
                return new PivotFieldCollection(nonSortedPivotFields, true);
            }
        }

        public bool DeferLayoutUpdate
        {
            get
            {
                // This is the same IsSuspended flag that AddDataField sets and then clears, so any
                // AddDataField call ends a deferred update.
                return this.model.IsSuspended;
            }
            set
            {
                this.model.IsSuspended = value;
            }
        }

        public IPivotFields ColumnFields
        {
            get
            {
                // Column, page and row field lists all come from GetAxisFields and are rebuilt on
                // each read.
                return this.GetAxisFields(AxisType2.AxisCol);
            }
        }

        public IPivotFields PageFields
        {
            get
            {
                return this.GetAxisFields(AxisType2.AxisPage);
            }
        }

        public IPivotFields RowFields
        {
            get
            {
                return this.GetAxisFields(AxisType2.AxisRow);
            }
        }

        public LayoutRowType LayoutRowDefault
        {
            get
            {
                // Checked in order: isSingleData wins, then showDataHeaders, and with both false
                // the layout reads as tabular.
                if (this.model.isSingleData)
                {
                    return LayoutRowType.CompactRow;
                }
                if (this.model.showDataHeaders)
                {
                    return LayoutRowType.OutlineRow;
                }
                return LayoutRowType.TabularRow;
            }
            set
            {
                // Each case writes the four flags together so the getter reads back the same
                // value. Compact sets all four true, tabular sets all four false, and outline sets
                // only showDataHeaders and showEmptyRows true.
                switch (value)
                {
                    case LayoutRowType.CompactRow:
                        this.model.isSingleData = true;
                        this.model.hasGrandTotals = true;
                        this.model.showDataHeaders = true;
                        this.model.showEmptyRows = true;
                        break;

                    case LayoutRowType.TabularRow:
                        this.model.isSingleData = false;
                        this.model.hasGrandTotals = false;
                        this.model.showDataHeaders = false;
                        this.model.showEmptyRows = false;
                        break;

                    case LayoutRowType.OutlineRow:
                        this.model.isSingleData = false;
                        this.model.hasGrandTotals = false;
                        this.model.showDataHeaders = true;
                        this.model.showEmptyRows = true;
                        break;

                    default:
                        // Any value outside the three handled ones throws before ResetFlags runs,
                        // so the model flags stay as they were.
                        throw new ArgumentOutOfRangeException("value", value, "Invalid LayoutRowType value.");
                }
                // Runs after every accepted value; SetRowAxisLayout follows this with
                // ApplySubtotalLocation and Update.
                this.model.ResetFlags();
            }
        }

        /// <summary>
        /// Collects the model fields whose Axis equals the requested axis, adds the model slot for
        /// -2 where it applies, and orders the result with SlotComparer rather than by model field
        /// order.
        /// </summary>
        private IPivotFields GetAxisFields(AxisType2 axis)
        {
            List<PivotFieldSlot> nonSortedPivotFields = new List<PivotFieldSlot>();
            foreach (PivotField field in this.model.fields)
            {
                if (field.Axis == axis)
                {
                    nonSortedPivotFields.Add(new PivotFieldSlot(field, null));
                }
            }
            // Page fields never get the extra model slot; the column and row axes each check only
            // their own axis list for -2.
            if ((axis == AxisType2.AxisCol) && this.model.colAxis.Contains(-2))
            {
                nonSortedPivotFields.Add(new PivotFieldSlot(this.model, PivotFieldOrientation.ColumnField));
            }
            else if ((axis == AxisType2.AxisRow) && this.model.rowAxis.Contains(-2))
            {
                nonSortedPivotFields.Add(new PivotFieldSlot(this.model, PivotFieldOrientation.RowField));
            }
            nonSortedPivotFields.Sort(PivotFieldSlot.SlotComparer);
            return new PivotFieldCollection(nonSortedPivotFields, false);
        }

        private PivotField FindField(DataFieldModel dataField)
        {
            // Linear scan that returns the first field whose FieldIndex equals the data field's h,
            // or null when none does.
            foreach (PivotField field in this.TableModel.fields)
            {
                if (field.FieldIndex == dataField.h)
                {
                    return field;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a new value-cell wrapper on every call, passing the row and column on unchecked.
        /// </summary>
        public IPivotValueCell PivotValueCell(int row, int col) =>
            new PivotValueCellImpl(this, row, col);

        public bool Refresh()
        {
            // Dropping the field cache first makes the next PivotFields read rebuild from the
            // model after Build; the return value is whatever Build reports.
            this.pivotFields = null;
            return this.model.Build();
        }

        public void RepeatAllLabels(PivotFieldRepeatLabels repeatLabels)
        {
            // Only RepeatLabels counts as true; every other value sets the table flag and each
            // field's IsOutlineCollapsed to false, and nothing is refreshed afterwards.
            this.TableModel.showColTotals = repeatLabels == PivotFieldRepeatLabels.RepeatLabels;
            foreach (PivotField field in this.TableModel.fields)
            {
                field.IsOutlineCollapsed = repeatLabels == PivotFieldRepeatLabels.RepeatLabels;
            }
        }

        public void SubtotalLocation(SubtotalLocationType location)
        {
            // In tabular layout only Bottom is accepted; Top or any other value throws before
            // anything is changed.
            if ((this.LayoutRowDefault == LayoutRowType.TabularRow) && (location != SubtotalLocationType.Bottom))
            {
                throw new ArgumentException(Resources.ResourceStrings.ExceptionPivotSubtotalLocationInvalidArg, "location");
            }
            // Refresh runs only when at least one field's flag changed.
            if (this.ApplySubtotalLocation(location))
            {
                this.model.Refresh();
            }
        }

        private bool ApplySubtotalLocation(SubtotalLocationType location)
        {
            bool flag = false;
            // Top maps to true and every other location to false. RowsHidden is written
            // unconditionally, and the result is true only if some field's IsIncluded changed; for
            // example, two fields already true with location Top return false even if RowsHidden
            // changed.
            bool newValue = location == SubtotalLocationType.Top;
            this.TableModel.RowsHidden = newValue;
            foreach (PivotField field in this.model.fields)
            {
                if (field.IsIncluded != newValue)
                {
                    field.IsIncluded = newValue;
                    flag = true;
                }
            }
            return flag;
        }

        public void Update()
        {
            // Forwards to the model's Layout; unlike Refresh, it leaves the cached field
            // collection alone.
            this.model.Layout();
        }

        public void SetRowAxisLayout(LayoutRowType location)
        {
            // Order matters: the layout flags are set first, then subtotals move to Bottom for
            // tabular (the only location SubtotalLocation allows there) and to Top otherwise, then
            // Update lays out. The change result of ApplySubtotalLocation is ignored, so Update
            // always runs.
            this.LayoutRowDefault = location;
            this.ApplySubtotalLocation((location == LayoutRowType.TabularRow) ? SubtotalLocationType.Bottom : SubtotalLocationType.Top);
            this.Update();
        }

        public ICalculatedFields CalculatedFields
        {
            get
            {
                // The cache is rebuilt when it is missing or its count differs from the cache's formula fields'
                // count. Only fields with a non-empty formula are included.
                if ((this.calculatedFields == null) || (this.TableModel.cache.HiddenFields.Count != this.calculatedFields.Count))
                {
                    List<PivotFieldSlot> nonSortedPivotFields = new List<PivotFieldSlot>();
                    foreach (PivotField @field in this.model.fields)
                    {
                        if (!string.IsNullOrEmpty(@field.Formula))
                        {
                            nonSortedPivotFields.Add(new PivotFieldSlot(@field, null));
                        }
                    }
                    // The old collection is replaced outright, and the new one also receives the
                    // model; earlier references keep the old instance.
                    this.calculatedFields = new CalculatedFields(nonSortedPivotFields, this.model);
                }
                return this.calculatedFields;
            }
        }

        public IPivotFormulas PivotFormulas
        {
            get
            {
                if (this.pivotFormulas == null)
                {
                    // Created on first read over the model and reused afterwards.
                    this.pivotFormulas = new PivotFormulas(this.TableModel);
                }
                return this.pivotFormulas;
            }
        }

        public bool AllowMultipleFilters
        {
            get
            {
                return this.TableModel.useCustomList;
            }
            set
            {
                // Turning the option off first asks the renderer to keep the last filters and
                // refreshes the model, and only then stores false; this happens even when the flag
                // is already false. Turning it on only stores the flag.
                if (!value)
                {
                    this.TableModel.Renderer.KeepLastFilters();
                    this.TableModel.Refresh();
                }
                this.TableModel.useCustomList = value;
            }
        }

        /// <summary>
        /// HasAutoFormat and DisplayFieldCaptions are plain pass-throughs to the model's
        /// AutoRefresh and ShowButtons; neither setter refreshes here.
        /// </summary>
        public bool HasAutoFormat
        {
            get
            {
                return this.TableModel.AutoRefresh;
            }
            set
            {
                this.TableModel.AutoRefresh = value;
            }
        }

        public bool DisplayFieldCaptions
        {
            get
            {
                return this.TableModel.ShowButtons;
            }
            set
            {
                this.TableModel.ShowButtons = value;
            }
        }

        /// <summary>
        /// Holds the resolved field for AddDataField so that Matches can serve as the Predicate
        /// passed to List.Find.
        /// </summary>
        private sealed class DataFieldMatcher
        {
            public IPivotField dataField;

            internal bool Matches(DataFieldModel candidate)
            {
                // A data field model matches when its h equals the FieldIndex of the held field's
                // model; the cast needs the held field to be a PivotField2.
                return ((PivotField2)this.dataField).Model.FieldIndex == candidate.h;
            }
        }
    }
}
