/*
 * Wraps one sheet model (IWorksheet2) as the public worksheet object. Most members pass reads and
 * writes straight to that model and add argument checks, wrapper collections built on first use,
 * and change notification. Edits to content run between OnBeforeContentsSet and
 * OnAfterContentsSet: the first clears Selection2 on every sheet of the workbook and walks this
 * sheet's shapes, and the second raises Changed with the ranges Selection2 then holds, but only
 * when a listener exists. Sheet events fire on this object first and are then passed to the parent
 * workbook. Explicit interface members serve drawing, image, PDF, HTML and JSON code, and FromJson
 * swaps the model for a freshly loaded copy and drops the cached wrappers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The constructor sets the model's Tag2 back to this instance, so the sheet model carries a
    /// reference to its public wrapper, and FromJson sets Tag2 again on the model it swaps in.
    /// </summary>
    internal class WorksheetImpl : IWorksheet, IWorksheetInternal, Drawing.IWorksheetDrawing, Drawing.IDrawingHost, IImageExporter
    {
        /// <summary>
        /// The model behind almost every member here. FromJson replaces it with a newly loaded
        /// sheet and then calls ResetCachedObjects, so wrappers built over the old model are
        /// dropped at that point.
        /// </summary>
        private IWorksheet2 _core;
        /// <summary>
        /// This field and those after it, down to _controls, hold wrappers that their properties
        /// create on first access and reuse afterwards. ResetCachedObjects sets most of them back
        /// to null, so the next access builds them again over the current model.
        /// </summary>
        private DefinedNames _names;
        private IOutline _outline;
        private IAutoFilter _autoFilter;
        private IHyperlinks _hyperlinks;
        private IComments _comments;
        private ICommentsThreaded _commentsThreaded;
        private IPivotTables _pivotTables;
        private ITables _tables;
        private ISort _sort;
        private RangeProviderImpl _rangeProvider;
        private IWorksheetView _sheetView;
        private IProtectionSettings _protectionOptions;
        private IPageSetup _pageSetup;
        private IPanes _panes;
        private IHPageBreaks _hPageBreaks;
        private IVPageBreaks _vPageBreaks;
        private IOutlineColumn _outlineColumn;
        /// <summary>
        /// Caches either the wrapper that CellType built from the model's CellType, or the value
        /// last assigned through the CellType setter.
        /// </summary>
        private BaseCellType _baseCellType;
        private IScenarios _scenarios;
        private Forms.ControlCollection _controls;

        #region Events
        public event EventHandler Activated;

        public event EventHandler BeforeDelete;

        public event EventHandler<RangeEventArgs> Changed;

        public event EventHandler Deactivated;

        public event EventHandler<RangeEventArgs> SelectionChange;

        internal void RaiseActivated()
        {
            // The delegate is copied into a local before the null check, so a handler removed on
            // another thread between the check and the call cannot turn the call into a null
            // invocation; the other Raise methods follow the same pattern.
            EventHandler handler = Activated;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private void RaiseBeforeDelete()
        {
            EventHandler handler = BeforeDelete;
            if (handler != null)
                handler(this, EventArgs.Empty);

            // Handlers on the sheet run before the workbook-level SheetBeforeDelete, which is
            // skipped when the sheet is no longer attached to a workbook.
            if (ParentWorkbook != null)
                ParentWorkbook.RaiseSheetBeforeDelete(new SheetEventArgs(this));
        }

        /// <summary>
        /// Callers test HasChangeListeners first, so the RangeEventArgs and its range are built
        /// only when a sheet or workbook handler will receive them.
        /// </summary>
        internal void RaiseChanged(RangeEventArgs args)
        {
            EventHandler<RangeEventArgs> handler = Changed;
            if (handler != null)
                handler(this, args);
            // The workbook's SheetChange is raised after the sheet's own Changed, with the same
            // argument object.
            if (ParentWorkbook != null)
                ParentWorkbook.RaiseSheetChange(args);
        }

        internal void RaiseDeactivated()
        {
            EventHandler handler = Deactivated;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised after the model's selection has already been updated, so handlers that read
        /// Selection see the new areas.
        /// </summary>
        private void RaiseSelectionChange(RangeEventArgs args)
        {
            EventHandler<RangeEventArgs> handler = SelectionChange;
            if (handler != null)
                handler(this, args);
            if (ParentWorkbook != null)
                ParentWorkbook.RaiseSheetSelectionChange(args);
        }
        #endregion

        /// <summary>
        /// Returns a <see cref="Boolean"/> indicating whether this <see cref="IWorksheet"/>
        /// contains an <see cref="IAutoFilter"/> object.
        /// </summary>
        public bool HasAutoFilter
        {
            // True only once the AutoFilter wrapper has been created, either by the AutoFilter
            // getter or by FilterData. A filter that exists in the model but has not been read
            // through those members reports false.
            get { return _autoFilter != null; }
        }

        public bool FixedPageBreaks
        {
            // Stored on the model's PrintSetup object; nothing is cached on the wrapper.
            get { return _core.PrintSetup.FixedPageBreaks; }
            set { _core.PrintSetup.FixedPageBreaks = value; }
        }

        public IHPageBreaks HPageBreaks
        {
            get
            {
                // Built with this sheet as owner on the first read. VPageBreaks below follows the
                // same pattern.
                if (_hPageBreaks == null)
                    _hPageBreaks = new HPageBreakCollection(this);
                return _hPageBreaks;
            }
        }

        public IVPageBreaks VPageBreaks
        {
            get
            {
                if (_vPageBreaks == null)
                    _vPageBreaks = new VPageBreakCollection(this);
                return _vPageBreaks;
            }
        }

        public byte[] BackgroundPicture
        {
            // Goes through the model's ToBytes and LoadFromBytes each time; nothing is stored on
            // the wrapper, so every read serializes again.
            get { return _core.ToBytes(); }
            set { _core.LoadFromBytes(value); }
        }

        public IWorksheetView SheetView
        {
            get
            {
                if (_sheetView == null)
                {
                    // Wraps the model rather than this object, so the view wrapper does not depend
                    // on the public sheet.
                    _sheetView = new SheetViewImpl(_core);
                }
                return _sheetView;
            }
        }

        public Visibility Visible
        {
            get { return _core.Visible; }
            // Only hiding runs the checks below. Making the sheet visible goes straight to the
            // final assignment.
            set
            {
                //Can't have 0 visible sheets
                if (value != Visibility.Visible)
                {
                    // Takes the ids from GetSheetIds and removes this sheet's index. If nothing
                    // remains, hiding would leave the workbook without a visible sheet, so it
                    // throws before any state has changed.
                    List<int> sheetsVisible = ParentWorkbook.Model.GetSheetIds();
                    sheetsVisible.Remove(_core.Index);
                    if (sheetsVisible.Count == 0)
                        throw new InvalidOperationException(Resources.LocalizedMessages.ExceptionNoVisibleSheet);

                    //Reset the visible sheet pointer if the sheet we are hiding is visible
                    if (ParentWorkbook.Model.Views.ActiveTab == _core.Index || ParentWorkbook.Model.Views.FirstSheet == _core.Index)
                    {
                        // Picks the nearest id after this sheet, or else the last id before it.
                        // Example: ids 0,1,2,3 and hiding 2 leaves 0,1,3; 0 and then 1 are taken
                        // in turn, 3 is greater than 2 and wins with a break, giving 3. Hiding 3
                        // leaves 0,1,2, and the result ends at 2.
                        int desiredSheetIndex = -1;
                        foreach (int sheetIndex in sheetsVisible)
                        {
                            if (sheetIndex < _core.Index)
                                desiredSheetIndex = sheetIndex;
                            if (sheetIndex > _core.Index)
                            {
                                desiredSheetIndex = sheetIndex;
                                break;
                            }
                        }

                        // -1 can only remain when no remaining id differs from this sheet's index.
                        // In that case the first remaining id is used.
                        desiredSheetIndex = desiredSheetIndex != -1 ? desiredSheetIndex : sheetsVisible.First();

                        // ActiveTab is moved only if it pointed at this sheet. A match on
                        // FirstSheet instead sets the model's ActiveSheet to the worksheet at the
                        // chosen index.
                        if (ParentWorkbook.Model.Views.ActiveTab == _core.Index)
                            ParentWorkbook.Model.Views.ActiveTab = (uint)desiredSheetIndex;
                        if (ParentWorkbook.Model.Views.FirstSheet == _core.Index)
                            ParentWorkbook.Model.ActiveSheet = ParentWorkbook.Model.Worksheets[desiredSheetIndex];
                    }
                }
                // The visibility is written last, after the pointers have been moved away, so the
                // model never holds a hidden active tab.
                _core.Visible = value;
            }
        }

        /// <summary>
        /// Returns the <see cref="IWorkbook"/> object that contains this <see cref="IWorksheet"/>
        /// object.
        /// </summary>
        IWorkbook IWorksheet.Workbook { get { return ParentWorkbook; } }

        #region Name, Index, and Tag Properties
        /// <summary>
        /// Returns or sets the name representing this <see cref="IWorksheet"/> object.
        /// </summary>
        public string Name
        {
            get { return _core.Name; }
            set
            {
                // Writes only when the name differs, so assigning the current name does nothing at
                // the model level.
                if (value != _core.Name)
                    _core.Name = value;
            }
        }
        #endregion

        #region ActiveCell, ActiveCellIndex, Selection and UsedRange Properties

        public IRange ActiveCell
        {
            get
            {
                // Returns null when the model has no selection. Otherwise it returns a 1×1 block
                // at SelectedRange, with X used as the row and Y as the column.
                if (_core.Selection == null)
                    return null;
                return RangeFactory.CreateBlock(this, _core.Selection.SelectedRange.X, _core.Selection.SelectedRange.Y, 1, 1, false);
            }
        }

        public int ActiveCellIndex
        {
            get
            {
                // SelectedCellType holds the index of the selected area that contains the active
                // cell, as set by SetActiveSelection and the SetSelection overloads. It is 0 when
                // there is no selection.
                if (_core.Selection == null)
                    return 0;
                return _core.Selection.SelectedCellType;
            }
        }

        public IRange Selection
        {
            get
            {
                if (_core.Selection == null)
                    return null;
                // All selected areas are returned together as one multi-area range with cell
                // scope.
                return RangeFactory.CreateFromItems(this, _core.Selection.SelectedRanges, SelectionScope.Cell);
            }
        }

        /// <summary>
        /// Combines the data, style, axis, comment and merge kinds, and passes false as the flag,
        /// whereas GetUsedRange passes true. The result is null when nothing counts as used.
        /// </summary>
        public IRange UsedRange => GetUsedRangeCore(UsedRangeType.Data | UsedRangeType.Style |
                                    UsedRangeType.Axis | UsedRangeType.Comment
                                   | UsedRangeType.Merge, false);
        #endregion

        #region Worksheet StandardWidth/Height Properties
        /// <summary>
        /// Returns or sets the standard width of all columns in the sheet.
        /// </summary>
        public double StandardWidth
        {
            get
            {
                // Reads and writes the model's ZoomScale. The setter raises the workbook's Changed
                // only when the stored value actually differs, so assigning the same value again
                // raises nothing.
                return _core.ZoomScale;
            }
            set
            {
                if (_core.ZoomScale != value)
                {
                    _core.ZoomScale = value;
                    ParentWorkbook.RaiseChanged();
                }
            }
        }
        /// <summary>
        /// Returns or sets the default column width of the worksheet in pixels.
        /// </summary>
        public double StandardWidthInPixel
        {
            get
            {
                return _core.ColumnOffsetPoints;
            }
            set
            {
                // A negative width throws ArgumentException with the property name as its message.
                // The value is stored in ColumnOffsetPoints as given, without unit conversion.
                if (value < 0)
                    throw new ArgumentException(nameof(StandardWidthInPixel));
                if (_core.ColumnOffsetPoints != value)
                {
                    _core.ColumnOffsetPoints = value;
                    ParentWorkbook.RaiseChanged();
                }
            }
        }

        /// <summary>
        /// Returns or sets the standard height of all rows in the sheet.
        /// </summary>
        public double StandardHeight
        {
            get
            {
                return _core.DefaultRowHeight4;
            }
            set
            {
                if (_core.DefaultRowHeight4 != value)
                {
                    // Whenever the height actually changes, the setter also turns ShowGridlines on
                    // before raising the workbook change.
                    _core.DefaultRowHeight4 = value;
                    _core.ShowGridlines = true;
                    ParentWorkbook.RaiseChanged();
                }
            }
        }
        /// <summary>
        /// Returns or sets the default row height of the worksheet in pixels.
        /// </summary>
        public double StandardHeightInPixel
        {
            get
            {
                // Converts points to pixels at 96 per 72. Example: a stored height of 15 reads as
                // 20, and setting 20 pixels stores 15 through the StandardHeight setter, so its
                // gridline and change rules also apply.
                return StandardHeight * 96d / 72d;
            }
            set
            {
                // Negative pixel heights are rejected here; the StandardHeight setter itself has
                // no range check.
                if (value < 0)
                    throw new ArgumentException(nameof(StandardHeightInPixel));
                StandardHeight = value * 72d / 96d;
            }
        }
        #endregion

        /// <summary>
        /// Returns or sets the index number of this worksheet.
        /// </summary>
        public int Index
        {
            // SheetDataAccess is the same object as _core. The Move methods assign this property
            // and then call RefreshLayout to apply the new order.
            get { return SheetDataAccess.Index; }
            set { SheetDataAccess.Index = value; }
        }

        #region RowCount and ColCount
        /// <summary>
        /// Returns or sets the number of rows in the worksheet.
        /// </summary>
        public int RowCount
        {
            get
            {
                // A value stored in ForcedColumns, as written by the setter, takes precedence.
                // Otherwise the count comes from Item1 of GetPrintMargins(false, true, false,
                // false). Nothing here clears the stored value once it has been set.
                if (SheetDataAccess.ForcedColumns.HasValue)
                    return SheetDataAccess.ForcedColumns.Value;
                return SheetDataAccess.GetPrintMargins(false, true, false, false).Item1;
            }
            set
            {
                SheetDataAccess.ForcedColumns = value;
            }
        }
        /// <summary>
        /// Returns or sets the number of columns in the worksheet.
        /// </summary>
        public int ColumnCount
        {
            get
            {
                // Mirrors RowCount: a value stored in DefaultRowHeight2 wins, otherwise Item2 of
                // the same GetPrintMargins call is used.
                if (SheetDataAccess.DefaultRowHeight2.HasValue)
                    return SheetDataAccess.DefaultRowHeight2.Value;
                return SheetDataAccess.GetPrintMargins(false, true, false, false).Item2;
            }
            set
            {
                SheetDataAccess.DefaultRowHeight2 = value;
            }
        }
        #endregion

        #region Outline property
        public IOutline Outline
        {
            get
            {
                if (_outline == null)
                {
                    _outline = new Outline2(this);
                }
                return _outline;
            }
        }
        #endregion

        /// <summary>
        /// Gets or sets a value indicating whether row outline
        /// controls are displayed or hidden.
        /// </summary>
        public bool ShowRowOutline
        {
            get { return _core.ShowRowOutline; }
            set { _core.ShowRowOutline = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether column outline
        /// controls are displayed or hidden.
        /// </summary>
        public bool ShowColumnOutline
        {
            get { return _core.ShowColumnOutline; }
            set { _core.ShowColumnOutline = value; }
        }

        public Drawing.IShapes Shapes
        {
            get
            {
                // Returns null when the model has no shape list. Otherwise the list is cast to
                // ChartBase and a ShapeCollection2 is attached to it once. Later reads, including
                // reads through any other wrapper of the same model, get that same helper.
                if (SheetDataAccess.Shapes == null)
                {
                    return null;
                }
                Drawing.ChartBase drawing = (Drawing.ChartBase)SheetDataAccess.Shapes;
                if (drawing.ShapeContainerHelper == null)
                {
                    Drawing.ShapeCollection2 helper = new Drawing.ShapeCollection2();
                    helper.Sheet = SheetDataAccess.Shapes;
                    drawing.ShapeContainerHelper = helper;
                }
                return drawing.ShapeContainerHelper as Drawing.ShapeCollection2;
            }
        }

        public Drawing.IBackgroundPictures BackgroundPictures
        {
            get
            {
                // The same attach-once pattern as Shapes, applied to the model's separate
                // background picture list.
                if (SheetDataAccess.BackgroundPictures == null)
                {
                    return null;
                }
                Drawing.ChartBase drawing = (Drawing.ChartBase)SheetDataAccess.BackgroundPictures;
                if (drawing.ShapeContainerHelper == null)
                {
                    Drawing.ShapeCollection2 helper = new Drawing.ShapeCollection2();
                    helper.Sheet = SheetDataAccess.BackgroundPictures;
                    drawing.ShapeContainerHelper = helper;
                }
                return drawing.ShapeContainerHelper as Drawing.ShapeCollection2;
            }
        }

        #region DataSort
        public ISort Sort
        {
            get
            {
                if (_sort == null)
                    _sort = new SheetSort(this);
                return _sort;
            }
        }
        #endregion

        public System.Drawing.Color TabColor
        {
            get
            {
                // Converted with explicit casts between ColorValue and System.Drawing.Color on
                // every get and set.
                return (System.Drawing.Color)_core.TabColor;
            }
            set
            {
                _core.TabColor = (ColorValue)value;
            }
        }

        /// <summary>
        /// Returns an <see cref="IRange"/> object containing all columns on the sheet.
        /// </summary>
        public IRange Columns
        {
            get
            {
                // A range 16384 columns wide and int.MaxValue rows tall, with column scope.
                int maxColumns = 16384;
                return RangeFactory.CreateFromItem(this,
                  new CellRange5(0, 0, int.MaxValue, maxColumns), SelectionScope.Column);
            }
        }

        /// <summary>
        /// Returns an <see cref="IRange"/> object containing all rows on the sheet.
        /// </summary>
        public IRange Rows
        {
            get
            {
                // A range 1048576 rows tall and int.MaxValue columns wide, with row scope.
                int maxRows = 1048576;
                return RangeFactory.CreateFromItem(this,
                  new CellRange5(0, 0, maxRows, int.MaxValue), SelectionScope.Row);
            }
        }

        /// <summary>
        /// Returns an <see cref="IRange"/> object containing all cells on the sheet.
        /// </summary>
        public IRange Cells
        {
            get
            {
                // Unlike Rows, the row extent here is int.MaxValue, and the width is 16384
                // columns, with cell scope.
                int maxRows = int.MaxValue;
                int maxColumns = 16384;
                return RangeFactory.CreateFromItem(this,
                  new CellRange5(0, 0, maxRows, maxColumns), SelectionScope.Cell);
            }
        }

        internal Workbook ParentWorkbook
        {
            get
            {
                // Null when the model is not attached to a document, and also null when the
                // document's Workbook is not a Workbook. Many members here dereference this
                // without a check, so they need an attached sheet.
                IWorkbookDocument model = _core.Workbook;
                if (model == null)
                    return null;
                return model.Workbook as Workbook;
            }
        }

        internal bool IsMerged(IEnumerable<CellRange5> areas)
        {
            return _core.IsMerged(areas);
        }

        internal void Merge(IEnumerable<CellRange5> areas, bool across = false)
        {
            // Besides merging the cells, the sparkline and legacy comment stores are merged over
            // the same areas. The before/after pair brings the Changed notification.
            OnBeforeContentsSet();
            _core.Merge(areas, across);
            SheetDataAccess.Sparklines.Merge(areas);
            SheetDataAccess.CellComments.Merge(areas);
            OnAfterContentsSet();
        }

        internal void Unmerge(IEnumerable<CellRange5> areas)
        {
            // Not wrapped in OnBeforeContentsSet/OnAfterContentsSet, so unmerging raises no
            // Changed event from here.
            _core.Unmerge(areas);
        }

        internal CellRange5 GetMergeArea(CellRange5 area)
        {
            return _core.GetMergeArea(area, false);
        }

        internal bool HasMerges(IEnumerable<CellRange5> areas)
        {
            return _core.HasMerges(areas);
        }

        internal void ApplyStyle(int row, int column, CellFormat4 style, bool updateModifySwitch = true)
        {
            // Applies the style through SetRowsOutline. When the workbook's AutoSave is on and the
            // style carries the border part, the border is also written through SetRangeFormat. A
            // 1×1 Changed event follows if anyone listens.
            _core.SetRowsOutline(row, column, style, updateModifySwitch);
            if (_core.Workbook.AutoSave && (style.appliedFlags & StyleParts.Border) == StyleParts.Border)
            {
                _core.SetRangeFormat(row, column, style.Border);
            }
            if (HasChangeListeners)
                RaiseChanged(new RangeEventArgs(RangeFactory.CreateBlock(this, row, column, 1, 1, false)));
        }

        internal void ApplyStyle(IEnumerable<CellRange5> areas, CellFormat4 style, bool updateModifySwitch = true)
        {
            // Borders go through a separate call. The border flag is cleared, the remaining parts
            // go to SetRangesOutline only if any are left, borders go to SetRangesFormat, and the
            // flag is then restored so the caller's style object ends as it began. Example:
            // Font|Border applies Font through the outline call and Border through the format
            // call; Border alone leaves 0, so the outline call is skipped.
            if ((style.appliedFlags & StyleParts.Border) == StyleParts.Border)
            {
                style.appliedFlags &= ~StyleParts.Border;
                if (style.appliedFlags != 0)
                    _core.SetRangesOutline(areas, style, updateModifySwitch);

                _core.SetRangesFormat(areas, style.Border, true);

                style.appliedFlags |= StyleParts.Border;
            }
            else
            {
                _core.SetRangesOutline(areas, style, updateModifySwitch);
            }
            if (HasChangeListeners)
                RaiseChanged(new RangeEventArgs(RangeFactory.CreateFromItems(this, areas, SelectionScope.Cell)));
        }

        public void Delete()
        {
            // A sheet without a workbook is left untouched. BeforeDelete fires while the sheet is
            // still in the workbook.
            if (ParentWorkbook == null)
                return;
            RaiseBeforeDelete();

            Workbook wb = ParentWorkbook;
            // When this is the active sheet, it is deactivated before removal. Afterwards,
            // whichever sheet the workbook reports as active is activated through the workbook's
            // internal method.
            if (ReferenceEquals(wb.ActiveSheet, this))
            {
                wb.DeactivateSheetInternal(this);
                wb.RemoveSheetAt(wb.Worksheets.IndexOf(this));
                if (wb.ActiveSheet != null)
                    wb.ActivateSheetInternal(wb.ActiveSheet as WorksheetImpl);
            }
            else
            {
                wb.RemoveSheetAt(ParentWorkbook.Worksheets.IndexOf(this));
            }
            // The layout is refreshed after removal in both branches.
            wb.Model.RefreshLayout();
        }

        public void Activate()
        {
            ParentWorkbook.ActiveSheet = this;
        }

        /// <summary>
        /// Compares references, so another wrapper around the same model would not count as active.
        /// </summary>
        internal bool IsActiveSheet => ReferenceEquals(ParentWorkbook.ActiveSheet, this);

        internal void SetSelection(IRange range)
        {
            // The range is widened with EntireMergeArea before being flattened into areas, so the
            // stored areas can be larger than the range passed in.
            List<CellRange5> areaList = new List<CellRange5>();
            RangeToAreaList(areaList, range.EntireMergeArea);
            // An empty area list throws before the model's selection is touched.
            if (areaList.Count == 0)
                throw new ArgumentException(Resources.LocalizedMessages.ExceptionRangeEmpty);

            // The active cell becomes the top-left of the first area. SelectedCellType is left as
            // it was.
            _core.Selection.SelectedRange = new IntPoint { X = areaList[0].Row, Y = areaList[0].Column };
            _core.Selection.SelectedRanges = areaList;
            // The event carries the range as passed in, not the widened areas.
            RaiseSelectionChange(new RangeEventArgs(range));
        }

        internal void SetActiveSelection(IRange range)
        {
            // The active cell is the top-left of the range, widened to its merge area, and is then
            // looked up among the current selection areas.
            CellRange5 activeArea = new CellRange5(range.Row, range.Column, 1, 1);
            activeArea = GetMergeArea(activeArea);
            List<CellRange5> rangesExceptActive = _core.Selection.SelectedRanges;
            bool selectionChanged = false;
            for (int i = 0; i < rangesExceptActive.Count; i++)
            {
                // Takes the first area that wholly contains it. Only the active cell and its area
                // index change; the selected areas stay the same. Example: with areas A1:B2 and
                // D4:E5, making E5 active sets index 1.
                if (rangesExceptActive[i].ContainsRange(activeArea))
                {
                    _core.Selection.SelectedRange = new IntPoint { X = activeArea.Row, Y = activeArea.Column };
                    _core.Selection.SelectedCellType = i;
                    // On this path the event is raised only when the sheet's own SelectionChange
                    // has handlers. A workbook-level handler alone does not trigger it, unlike
                    // SetSelection.
                    if (SelectionChange != null)
                        RaiseSelectionChange(new RangeEventArgs(RangeFactory.CreateFromItems(this, _core.Selection.SelectedRanges, SelectionScope.Cell)));
                    selectionChanged = true;
                    break;
                }
            }
            // If no existing area contains the new active cell, the whole selection is replaced by
            // the range through SetSelection.
            if (!selectionChanged)
                SetSelection(range);
        }

        internal void SetSelection(IRange selectedRange, IRange selectRange, int cellType, bool extendSelection = false)
        {
            // Replaces the selection with the areas of selectedRange. The active cell is the
            // top-left of selectRange, and cellType is stored as given, without checking it
            // against the area count.
            List<CellRange5> areaList = new List<CellRange5>();
            RangeToAreaList(areaList, selectedRange);

            IntPoint selectedCell = new IntPoint();
            selectedCell.X = selectRange.Row;
            selectedCell.Y = selectRange.Column;
            _core.Selection.SelectedRange = selectedCell;
            _core.Selection.SelectedCellType = cellType;
            _core.Selection.SelectedRanges = areaList;
            RaiseSelectionChange(new RangeEventArgs(selectedRange));
        }

        internal void SetSelection(IRange selectedRange, IRange selectRange, bool extendSelection = false)
        {
            // Starts from the current selection and appends to it. With extendSelection, the last
            // area is dropped first so that it is replaced. Example: two current areas plus extend
            // gives two areas with index 1; without extend it gives three areas with index 2.
            List<CellRange5> areaList = new List<CellRange5>();
            RangeToAreaList(areaList, Selection);
            if (extendSelection && areaList.Count > 0)
                areaList.RemoveAt(areaList.Count - 1);
            RangeToAreaList(areaList, selectedRange);

            IntPoint selectedCell = new IntPoint();
            selectedCell.X = selectRange.Row;
            selectedCell.Y = selectRange.Column;
            _core.Selection.SelectedRange = selectedCell;
            _core.Selection.SelectedCellType = areaList.Count - 1;
            _core.Selection.SelectedRanges = areaList;

            RaiseSelectionChange(new RangeEventArgs(selectedRange));
        }

        private void RangeToAreaList(IList<CellRange5> areaList, IRange range)
        {
            // Multi-area ranges recurse once per area. A single-area RangeImpl contributes its
            // first BlockArea; any other IRange is rebuilt from Row, Column and the counts of its
            // rows and columns.
            if (range.Areas.Count > 1)
            {
                foreach (IRange r in range.Areas)
                    RangeToAreaList(areaList, r);
            }
            else
            {
                RangeImpl rangeImpl = range as RangeImpl;
                if (rangeImpl != null)
                {
                    areaList.Add(rangeImpl.BlockArea[0]);
                }
                else
                {
                    CellRange5 area = new CellRange5();
                    area.Row = range.Row;
                    area.Column = range.Column;
                    area.RowCount = range.Rows.Count;
                    area.ColumnCount = range.Columns.Count;
                    areaList.Add(area);
                }
            }
        }

        internal void SetCellFormula(int row, int column, string formula, bool flag1, bool flag2)
        {
            // Exactly one leading "=" is removed, so "=SUM(A1:A3)" is stored as "SUM(A1:A3)" and
            // "==A1" as "=A1". Null is passed through unchanged. The three formula setters below
            // strip the prefix the same way.
            if (formula != null && formula.StartsWith("=", StringComparison.Ordinal))
                formula = formula.Substring(1);
            OnBeforeContentsSet();
            _core.SetCellText(row, column, formula, flag1, flag2, null);
            OnAfterContentsSet();
        }

        internal void SetRangesFormula(IList<CellRange5> areaList, string formula, bool flag1, bool flag2, bool flag3)
        {
            if (formula != null && formula.StartsWith("=", StringComparison.Ordinal))
                formula = formula.Substring(1);
            OnBeforeContentsSet();
            _core.SetRangesText((IEnumerable<CellRange5>)areaList, formula, flag1, flag2, flag3);
            OnAfterContentsSet();
        }

        internal void SetRangesArrayFormula(IList<CellRange5> areaList, string formula, bool flag1, bool flag2, bool flag3)
        {
            if (formula != null && formula.StartsWith("=", StringComparison.Ordinal))
                formula = formula.Substring(1);
            OnBeforeContentsSet();
            // Array formulas reach the model through SetRangesStyleText, while plain formulas use
            // SetRangesText.
            _core.SetRangesStyleText(areaList, formula, flag1, flag2, flag3);
            OnAfterContentsSet();
        }

        internal void SetRangeFormula(CellRange5 area, string formula, bool flag1, bool flag2)
        {
            if (formula != null && formula.StartsWith("=", StringComparison.Ordinal))
                formula = formula.Substring(1);
            OnBeforeContentsSet();
            _core.SetRangeText(area, formula, flag1, flag2);
            OnAfterContentsSet();
        }

        internal bool HasValues(IEnumerable<CellRange5> areas)
        {
            return _core.HasValues(areas);
        }

        internal bool HasFormulas(IEnumerable<CellRange5> areas)
        {
            return _core.HasFormulas(areas);
        }

        internal CellRange5 GetCellRange(int row, int column)
        {
            return _core.GetCellRange(row, column);
        }

        internal string GetFormula(int row, int column, bool? isArray, bool ifNeedFullName = false, bool ifQuote = false)
        {
            // Adds the "=" that the setters strip back onto any non-empty model text, e.g. "A1+1"
            // becomes "=A1+1". Null or empty text comes back as an empty string, never null.
            string formula = _core.GetCellText(row, column, isArray, ifNeedFullName, ifQuote);
            if (!string.IsNullOrEmpty(formula))
                return "=" + formula;
            return string.Empty;
        }

        #region IWorksheet.Evaluate
        /// <summary>
        /// Returns a <see cref="Object"/> representing the value of Excel style formula
        /// with sheet level resolution.
        /// </summary>
        /// <param name="formula">Excel formula to calculate</param>
        /// <returns>Calculated value of the formula</returns>
        public object Evaluate(string formula)
        {
            // Parses with FormulaKind.General, while Evaluate2 uses DynamicArray; both pass no
            // resolver.
            return Evaluate(formula, null, FormulaKind.General);
        }

        public object Evaluate2(string formula)
        {
            return Evaluate(formula, null, FormulaKind.DynamicArray);
        }

        /// <summary>
        /// Returns a <see cref="Object"/> representing the value of Excel style formula
        /// with sheet level resolution
        /// </summary>
        /// <param name="formula">Excel formula to calculate</param>
        /// <param name="resolver"> user defined resolver </param>
        /// <returns>Calculated value of the formula</returns>
        public object Evaluate(string formula, IFormulaResolver resolver)
        {
            return Evaluate(formula, resolver, FormulaKind.General);
        }

        public object Evaluate(string formula, IFormulaResolver resolver, FormulaKind kind)
        {
            // Null or empty input throws InvalidFormulaException. One leading "=" is removed
            // before parsing.
            if (string.IsNullOrEmpty(formula))
                throw new InvalidFormulaException("Formula cannot be null!");

            if (formula.StartsWith("=", StringComparison.Ordinal))
                formula = formula.Remove(0, 1);

            RangeReference fb = null;
            try
            {
                // With a resolver, the resolver overload is used and the kind argument takes no
                // part. Without one, the formula is parsed with the kind. Both parse at row 0,
                // column 0.
                if (resolver != null)
                    fb = ((IFormulaService)_core.Formulas).Parse(formula, 0, 0, resolver, false);
                else
                    fb = ((IFormulaService)_core.Formulas).Parse(formula, 0, 0, kind);
            }
            catch (InvalidFormulaException)
            {
                // A parse failure is rethrown with the formula, minus its "=", placed into the
                // localized message.
                throw new InvalidFormulaException(string.Format(Resources.ExcelMessages.InvalidFormula, formula));
            }

            // A result that is not a reference is returned as a value. A constant CellRange4
            // carrying a Tag returns that Tag; anything else returns ToObjectValue().
            if (fb.Kind != OperandKind.Reference)
            {
                if ((object)fb is CellRange4 constant && constant.Tag != null)
                    return constant.Tag;
                return fb.ToObjectValue();
            }

            // The first reference decides the sheet. A reference without a sheet name falls back
            // to this sheet's name.
            string defaultSheetName = GetRefDefaultSheetName(fb.Cells.First());
            List<CellRange5> areaList = new List<CellRange5>();
            CalcError err = CalcError.None;
            // A shifting error comes back as a CalcError value, not as an exception.
            IEnumerable<CellReference> references = fb.ShiftReferences(Name, ref err);
            if (err != CalcError.None)
                return err;

            foreach (CellReference c in references)
            {
                // If any reference names a different sheet than the first one, the whole result is
                // null; no range is built for a mix of sheets.
                if (GetRefDefaultSheetName(c) != defaultSheetName)
                {
                    return null;
                }

                // A reference with a SheetIndex above zero makes the result the #REF error value.
                if (c.SheetIndex > 0)
                    return CalcError.Ref;

                CellRange5 area = new CellRange5();
                area.Row = c.StartRow;
                area.Column = c.StartColumn;
                // The bounds are inclusive. Example: StartRow 2 and EndRow 4 give RowCount 3.
                area.RowCount = c.EndRow - c.StartRow + 1;
                area.ColumnCount = c.EndColumn - c.StartColumn + 1;
                areaList.Add(area);
            }

            // The range is built on the sheet found by name, so a formula naming another sheet
            // returns a range on that sheet.
            return RangeFactory.CreateFromItems(ParentWorkbook.Worksheets[defaultSheetName] as WorksheetImpl, areaList, SelectionScope.Cell);
        }

        private string GetRefDefaultSheetName(CellReference reference)
        {
            if (string.IsNullOrEmpty(reference.SheetName))
            {
                return Name; //Default to current sheet
            }
            return reference.SheetName;
        }

        internal string GetFormulas(IList<CellRange5> areaList)
        {
            return _core.GetRangesText(areaList);
        }

        internal void SetFormulas(IList<CellRange5> areaList, string formula)
        {
            _core.SetRangesFormula(areaList, formula);
        }

        public object GetValue(int row, int column)
        {
            // A call with two arguments binds to this overload rather than the one whose
            // ignoreFormula defaults to true, so here the model gets false for that argument.
            return _core.GetCellValue(row, column, false, true);
        }

        public object GetValue2(int row, int column)
        {
            // Reads through GetCellObject rather than GetCellValue.
            return _core.GetCellObject(row, column, false);
        }

        public object[,] GetValueRowCol(int firstRow, int firstColumn, int lastRow, int lastColumn)
        {
            // Passes false as the last argument; GetDisplayText calls the same model method with
            // true.
            return _core.GetValuesArray(firstRow, firstColumn, lastRow, lastColumn, false);
        }

        public object GetValue(int row, int column, bool ignoreFormula = true)
        {
            return _core.GetCellValue(row, column, ignoreFormula, true);
        }

        internal string GetRangeText(int firstRow, int firstColumn, int lastRow, int lastColumn)
        {
            return _core.GetRangeText(firstRow, firstColumn, lastRow, lastColumn);
        }

        internal void SetValue(int row, int column, object value)
        {
            // Writes the value without the before/after pair, so no Changed event is raised from
            // here.
            _core.SetCellObject(row, column, value);
        }

        internal void SetValueRowCol(IList<CellRange5> areaList, object value, bool ignoreStyle)
        {
            OnBeforeContentsSet();
            // Wrapped in the before/after pair. SetValueRowCol2 below differs only in calling
            // SetRangesObject.
            _core.SetRangesValueObject(areaList, value, ignoreStyle, true);
            OnAfterContentsSet();
        }

        internal void SetValueRowCol2(IList<CellRange5> areaList, object value, bool ignoreStyle)
        {
            OnBeforeContentsSet();
            _core.SetRangesObject(areaList, value, ignoreStyle, true);
            OnAfterContentsSet();
        }

        internal void Clear(int row, int column, int rowCount, int columnCount)
        {
            OnBeforeContentsSet();
            // Clearing goes through the model's ApplyRangeFormat with true, inside the
            // before/after pair.
            _core.ApplyRangeFormat(row, column, rowCount, columnCount, true);
            OnAfterContentsSet();
        }

        public void ClearRowColCachedValue()
        {
            // Calls the model's ClearFormats and then raises the workbook's Changed, not the sheet
            // event.
            _core.ClearFormats();
            ParentWorkbook.RaiseChanged();
        }

        public void SetText(int row, int column, string text)
        {
            _core.SetCellText(row, column, text, false, true, null);
        }

        internal void SetText(IList<CellRange5> areaList, string text)
        {
            _core.SetRangesText((IEnumerable<CellRange5>)areaList, text, false, true, null);
        }
        #endregion

        #region Hyperlinks
        /// <summary>
        /// Returns the collection of Hyperlink objects.
        /// </summary>
        public IHyperlinks Hyperlinks
        {
            get
            {
                if (_hyperlinks == null)
                    _hyperlinks = new HyperlinksImpl(this, null);
                return _hyperlinks;
            }
        }
        #endregion

        #region Comments
        public IComments Comments
        {
            get
            {
                if (_comments == null)
                {
                    _comments = new WorksheetCommentCollection(this);
                }
                return _comments;
            }
        }

        public ICommentsThreaded CommentsThreaded
        {
            get
            {
                if (_commentsThreaded == null)
                {
                    _commentsThreaded = new ThreadedCommentCollection(this);
                }
                return _commentsThreaded;
            }
        }
        #endregion

        public ITables Tables
        {
            get
            {
                if (_tables == null)
                {
                    // The TablesImpl wrapper is built once, but EnsureLoaded on the model's
                    // ChartObjects runs on every read, before the cached wrapper is returned.
                    _tables = new TablesImpl(this, SheetDataAccess.Tables);
                }
                ((Worksheet2)SheetDataAccess).ChartObjects.EnsureLoaded();
                return _tables;
            }
        }

        #region PageSetup property
        public IPageSetup PageSetup
        {
            get
            {
                if (_pageSetup == null)
                    _pageSetup = new PageSetupImpl(_core);
                return _pageSetup;
            }
        }
        #endregion

        #region Name Methods
        /// <summary>
        /// Returns the collection of worksheet level names.
        /// </summary>
        public INames Names
        {
            get
            {
                // Sheet-level names are built over the sheet's formula NameTable and the
                // workbook's CellMap.
                if (_names == null)
                    _names = new DefinedNames(_core.Formulas.NameTable, _core.Workbook.CellMap);
                return _names;
            }
        }
        #endregion

        internal void FromCsvStream(Stream stream, CsvOpenOptions options = null)
        {
            // Without options, default CsvOpenOptions are used. The stream and their settings go
            // to the model's WriteToStream.
            if (options == null)
                options = new CsvOpenOptions();
            _core.WriteToStream(stream, options.Settings);
        }

        #region Excel / Csv / Pdf

        public void Save(string path)
        {
            if (!VisibilityConverter.IsValidPath(path))
                throw new ArgumentException(Resources.LocalizedMessages.ExceptionInvalidArgument + path);

            // The format is chosen from the text after the last dot, lower-cased, so "Report.CSV"
            // gives Csv. A dot at index 0 (".pdf"), no dot, or a trailing dot ("book.") keeps the
            // Xlsx default.
            int posDot = path.LastIndexOf('.');
            SaveFileFormat saveFormat = SaveFileFormat.Xlsx;
            if (posDot > 0 && posDot < path.Length - 1)
            {
                string extension = path.Substring(path.LastIndexOf('.') + 1).ToLowerInvariant();
                if (extension == "xlsm")
                    saveFormat = SaveFileFormat.Xlsm;
                else if (extension == "csv")
                    saveFormat = SaveFileFormat.Csv;
                else if (extension == "pdf")
                    saveFormat = SaveFileFormat.Pdf;
            }

            // Xlsx and Xlsm, including the default, reach the stream overload, which throws
            // NotSupportedException. Only csv and pdf paths are written.
            Save(path, saveFormat);
        }

        public void Save(string path, SaveFileFormat saveFormat)
        {
            if (!VisibilityConverter.IsValidPath(path))
                throw new ArgumentException(Resources.LocalizedMessages.ExceptionInvalidArgument + path);

            // File.Create creates or overwrites the file, and the using block disposes the stream
            // even when saving throws.
            using (Stream stream = File.Create(path))
            {
                Save(stream, saveFormat);
            }
        }

        public void Save(Stream stream, SaveFileFormat saveFormat)
        {
            // A single sheet is written only as CSV or PDF. Xlsx and Xlsm throw
            // NotSupportedException, and any other format throws ArgumentException.
            if (saveFormat == SaveFileFormat.Xlsx || saveFormat == SaveFileFormat.Xlsm)
                throw new NotSupportedException();

            if (saveFormat == SaveFileFormat.Csv)
            {
                SaveToCsvStream(stream, null);
                return;
            }
            if (saveFormat == SaveFileFormat.Pdf)
            {
                SaveToPdfStream(stream, null);
                return;
            }
            throw new ArgumentException("Unsupported save format.", nameof(saveFormat));
        }

        public void Save(string path, SaveOptionsBase options)
        {
            if (!VisibilityConverter.IsValidPath(path))
                throw new ArgumentException(Resources.LocalizedMessages.ExceptionInvalidArgument + path);

            using (Stream stream = File.Create(path))
            {
                Save(stream, options);
            }
        }

        public void Save(Stream stream, SaveOptionsBase options)
        {
            // The options object is cast with "as". If its runtime type does not match its
            // FileFormat, the cast yields null and the CSV or PDF writer uses its defaults.
            if (options.FileFormat == SaveFileFormat.Xlsx || options.FileFormat == SaveFileFormat.Xlsm)
                throw new NotSupportedException();

            if (options.FileFormat == SaveFileFormat.Csv)
            {
                SaveToCsvStream(stream, options as CsvSaveOptions);
                return;
            }
            if (options.FileFormat == SaveFileFormat.Pdf)
            {
                SaveToPdfStream(stream, options as PdfSaveOptions);
                return;
            }
            throw new ArgumentException("Unsupported file format.", nameof(options));
        }

        private void SaveToCsvStream(Stream stream, CsvSaveOptions options = null)
        {
            // With no options, a default CsvSaveOptions supplies the settings passed to the
            // model's SaveToStream.
            if (options == null)
                options = new CsvSaveOptions();
            _core.SaveToStream(stream, options.Settings);
        }

        private void SaveToPdfStream(Stream stream, PdfSaveOptions options = null)
        {
            // PDF output depends on the static Workbook.PdfExporter. When it is null, nothing is
            // written and no error is raised.
            if (Workbook.PdfExporter != null)
                Workbook.PdfExporter.SaveSheet(stream, ParentWorkbook, options, Index);
        }
        #endregion

        internal bool HasChangeListeners
        {
            get
            {
                // True when the sheet's Changed or the workbook's sheet change handlers are
                // subscribed. It dereferences ParentWorkbook, so the sheet must be attached.
                return Changed != null || ParentWorkbook.HasSheetChangeHandlers;
            }
        }

        internal WorksheetImpl(IWorksheet2 core)
        {
            // Stores the model and points its Tag2 back at this wrapper.
            _core = core;
            _core.Tag2 = this;
        }

        internal IWorksheet2 SheetDataAccess
        {
            get
            {
                return _core;
            }
        }

        /// <summary>The sheet model under the letter the range formats read it by (SheetDataAccess).</summary>
        internal IWorksheet2 bv_ => _core;

        /// <summary>The sheet's workbook as the culture provider the range fonts and formats take.</summary>
        internal ICultureProvider bs_ => _core.Workbook as ICultureProvider;

        internal int SelectionRow
        {
            get
            {
                // Backed by the TopLeft point of the model's sheet view: X here, Y in
                // SelectionColumn. The setters replace the whole point and keep the other
                // coordinate.
                return _core.SheetView.TopLeft.X;
            }
            set
            {
                _core.SheetView.TopLeft = new IntPoint { X = value, Y = _core.SheetView.TopLeft.Y };
            }
        }

        internal int SelectionColumn
        {
            get
            {
                return _core.SheetView.TopLeft.Y;
            }
            set
            {
                _core.SheetView.TopLeft = new IntPoint { X = _core.SheetView.TopLeft.X, Y = value };
            }
        }

        #region Column Methods

        internal RangeMap<int> GetRangeValues(int firstRow, int firstColumn, int lastRow, int lastColumn)
        {
            return _core.GetRangeValues(firstRow, firstColumn, lastRow, lastColumn);
        }

        internal CellData[,] GetCellData(int firstRow, int firstColumn, int lastRow, int lastColumn)
        {
            return _core.GetRangeFormats2(firstRow, firstColumn, lastRow, lastColumn);
        }

        internal SheetData GetCellAreaInfo(CellRange5 area, bool needMerge, bool needStyle, bool needStyleSpan, bool needValue, bool needPictureInterval = false)
        {
            return _core.BuildRangeView(area, needMerge, needStyle, needStyleSpan, needValue, needPictureInterval);
        }

        internal ControlContext GetPrintContext()
        {
            return _core.PrintSetup as ControlContext;
        }

        internal IEnumerable<CellRange5> GetAllCellsCovered(CellRange5 area)
        {
            return _core.SplitRange(area);
        }

        internal object[,] GetDisplayText(int firstRow, int firstColumn, int lastRow, int lastColumn)
        {
            return _core.GetValuesArray(firstRow, firstColumn, lastRow, lastColumn, true);
        }

        internal object[,] GetDisplayTextFormula(int firstRow, int firstColumn, int lastRow, int lastColumn)
        {
            return _core.GetTextArray(firstRow, firstColumn, lastRow, lastColumn, false);
        }

        internal AnchorCollection<double> GetColumnWidths(RenderTarget target)
        {
            return _core.GetColumnSizes(target);
        }

        internal double GetColumnWidth(int column)
        {
            return _core.GetColumnWidth(column, false);
        }

        internal double GetColumnWidth(RenderTarget target, int column)
        {
            return _core.GetColumnWidthInUnits(target, column, false);
        }

        internal void SetColumnWidthPixel(int column, int count, double value)
        {
            // Sets the width of count columns from column. The event range covers every row of
            // those columns (Row 0, RowCount int.MaxValue).
            _core.SetDouble(column, count, value);
            if (HasChangeListeners)
                RaiseChanged(new RangeEventArgs(RangeFactory.CreateFromItem(this, new CellRange5() { Row = 0, Column = column, RowCount = int.MaxValue, ColumnCount = count }, SelectionScope.Cell)));
        }

        internal void SetColumnsWidthPixel(IEnumerable<CellRange5> areas, double value)
        {
            foreach (CellRange5 area in areas)
            {
                // A negative Column marks an area spanning the whole sheet. All 16384 columns are
                // set and the loop stops, so areas listed after it are skipped. Example: [whole
                // sheet, C:D] applies only the whole-sheet width.
                if (area.Column < 0)
                {
                    _core.SetDouble(0, 16384, value);
                    break;
                }
                _core.SetDouble(area.Column, area.ColumnCount, value);
            }
            if (HasChangeListeners)
                RaiseChanged(new RangeEventArgs(RangeFactory.CreateFromItems(this, areas, SelectionScope.Cell)));
        }

        /// <summary>
        /// Same walk as SetColumnsWidthPixel, but the value is stored with SetDoubleValue instead
        /// of SetDouble.
        /// </summary>
        internal void SetColumnsWidth(IEnumerable<CellRange5> areas, double value)
        {
            foreach (CellRange5 area in areas)
            {
                if (area.Column < 0)
                {
                    _core.SetDoubleValue(0, 16384, value);
                    break;
                }
                _core.SetDoubleValue(area.Column, area.ColumnCount, value);
            }
            if (HasChangeListeners)
                RaiseChanged(new RangeEventArgs(RangeFactory.CreateFromItems(this, areas, SelectionScope.Cell)));
        }

        internal double GetRowHeight(RenderTarget target, int row)
        {
            // The row height for a render target comes from the model's GetAverage.
            return _core.GetAverage(target, row, false);
        }

        internal void SetRowHeightPixel(int row, int count, double value)
        {
            // Sets count rows from row. The event range covers every column of those rows
            // (ColumnCount int.MaxValue).
            _core.SetNumber2(row, count, value);
            if (HasChangeListeners)
                RaiseChanged(new RangeEventArgs(RangeFactory.CreateFromItem(this, new CellRange5() { Row = row, Column = 0, RowCount = count, ColumnCount = int.MaxValue }, SelectionScope.Cell)));
        }

        internal void SetRowsHeightPixel(IEnumerable<CellRange5> areas, double value)
        {
            CalcOperand needResetRowHeights = new CalcOperand();
            foreach (CellRange5 area in areas)
            {
                // A negative Row marks an area spanning whole columns, which is mapped to all
                // 1048576 rows starting at 0.
                int rowStart = area.Row < 0 ? 0 : area.Row;
                int rowCount = area.Row < 0 ? 1048576 : area.RowCount;
                // An area is collected when the new height is zero or below, or when
                // GetCustomHeight reports true for its rows. A null or false answer leaves it out.
                if (value <= 0)
                {
                    needResetRowHeights.Add(area);
                }
                else
                {
                    bool? customHeight = _core.Rows.GetCustomHeight(rowStart, rowCount);
                    if (customHeight.HasValue && customHeight.Value)
                    {
                        needResetRowHeights.Add(area);
                    }
                }
                // The height is written for every area, collected or not.
                _core.SetNumber2(rowStart, rowCount, value);
            }
            // The collected areas are registered with the formula engine once, after all heights
            // have been set.
            if (!needResetRowHeights.IsEmpty)
            {
                _core.Formulas.Register(needResetRowHeights, false);
            }
            if (HasChangeListeners)
                RaiseChanged(new RangeEventArgs(RangeFactory.CreateFromItems(this, areas, SelectionScope.Cell)));
        }

        internal void SetRowsHiddenProperty(IEnumerable<CellRange5> areas, bool value)
        {
            CalcOperand dirtyAreas = new CalcOperand();
            foreach (CellRange5 area in areas)
            {
                // An area that is both an entire column and an entire row is the whole sheet:
                // SetBoolean covers all columns, and SetBooleanValue and SetLogical cover all
                // rows. An entire-column area uses SetBoolean on its columns; an entire-row area
                // uses the two row setters.
                if (area.IsEntireColumn)
                {
                    if (area.IsEntireRow)
                    {
                        _core.SetBoolean(0, 16384, value);
                        _core.SetBooleanValue(0, 1048576, value);
                        _core.SetLogical(0, 1048576, value);
                    }
                    else
                    {
                        _core.SetBoolean(area.Column, area.ColumnCount, value);
                    }
                    // The dirty area for column cases spans all 1048576 rows of the affected
                    // columns; for row cases it spans all 16384 columns of those rows.
                    dirtyAreas.Add(new CellRange5(0, area.Column, 1048576, area.ColumnCount));
                }
                else if (area.IsEntireRow)
                {
                    _core.SetBooleanValue(area.Row, area.RowCount, value);
                    _core.SetLogical(area.Row, area.RowCount, value);
                    dirtyAreas.Add(new CellRange5(area.Row, 0, area.RowCount, 16384));
                }
                else
                {
                    // Any area that is neither an entire row nor an entire column throws. Areas
                    // earlier in the sequence have already been applied by then.
                    throw new InvalidOperationException(Resources.LocalizedMessages.ExceptionInvalidOperation);
                }
            }
            // The affected areas are invalidated once, after all areas, and before Changed is
            // raised.
            _core.Formulas.InvalidateRanges(dirtyAreas);
            if (HasChangeListeners)
                RaiseChanged(new RangeEventArgs(RangeFactory.CreateFromItems(this, areas, SelectionScope.Cell)));
        }

        internal bool? GetRowsHiddenProperty(IEnumerable<CellRange5> areas)
        {
            // Only the first area is inspected: each branch returns. An empty sequence gives null.
            foreach (CellRange5 area in areas)
            {
                if (area.IsEntireColumn)
                {
                    if (area.IsEntireRow)
                    {
                        // For the whole sheet, the row state and the column state must both be
                        // known and agree; otherwise the answer is null.
                        bool? rowsHidden = _core.GetBooleanCell(0, 1048576);
                        bool? columnsHidden = _core.GetLogicalCell(0, 16384);
                        if (rowsHidden.HasValue && columnsHidden.HasValue && rowsHidden.Value == columnsHidden.Value)
                            return _core.GetBooleanCell(0, 1048576);
                        return null;
                    }
                    return _core.GetLogicalCell(area.Column, area.ColumnCount);
                }
                if (area.IsEntireRow)
                {
                    return _core.GetBooleanCell(area.Row, area.RowCount);
                }
                // For a partial area, the row state of its rows and the column state of its
                // columns must agree, as above.
                bool? rowsState = _core.GetBooleanCell(area.Row, area.RowCount);
                bool? columnsState = _core.GetLogicalCell(area.Column, area.ColumnCount);
                if (rowsState.HasValue && columnsState.HasValue && rowsState.Value == columnsState.Value)
                    return _core.GetBooleanCell(area.Row, area.RowCount);
                return null;
            }
            return null;
        }
        #endregion

        #region Range Method

        [CLSCompliant(false)]
        public IRangeProvider Range
        {
            get
            {
                if (_rangeProvider == null)
                    _rangeProvider = new RangeProviderImpl(this);
                return _rangeProvider;
            }
        }

        public CellFormat4 GetStyle(IEnumerable<CellRange5> areas)
        {
            // GetStyle, GetFormat and GetOutline each return one CellFormat4 for all the areas,
            // and differ only in which model getter they call.
            return _core.GetRangesStyle(areas);
        }

        public CellFormat4 GetFormat(IEnumerable<CellRange5> areas)
        {
            return _core.GetRangesFormat(areas);
        }

        public CellFormat4 GetOutline(IEnumerable<CellRange5> areas)
        {
            return _core.GetRangesOutline(areas);
        }

        internal CellFormat4 GetStyleInfo(IEnumerable<CellRange5> areas)
        {
            return _core.GetRangesStyleInfo(areas);
        }

        public CellFormat4 GetCellFormat(int row, int column)
        {
            return _core.GetCellFormat(row, column);
        }

        internal void Insert(IEnumerable<CellRange5> areas, InsertShiftDirection type = InsertShiftDirection.Auto)
        {
            OnBeforeContentsSet();
            // Changed is raised only when the model reports that it inserted something. The
            // Selection2 reset from OnBeforeContentsSet happens in either case. Delete below
            // follows the same rule.
            if (_core.Insert(areas, type))
                OnAfterContentsSet();
        }

        internal void Delete(IEnumerable<CellRange5> areas, DeleteShiftDirection type = DeleteShiftDirection.Auto)
        {
            OnBeforeContentsSet();
            if (_core.Delete(areas, type))
                OnAfterContentsSet();
        }

        internal void Paste(CellRange5 area, IRange other, bool fNotify, PasteType paste = PasteType.Default)
        {
            // Calculation is suspended for the whole paste. PasteInternal suspends again for each
            // block inside this scope.
            using (ParentWorkbook.Model.CellMap.SuspendCalculation(true, true))
            {
                OnBeforeContentsSet();
                // The other side of the paste is the first cell area of other; any further areas
                // of that range are not used.
                CellRange5 dest = ((RangeImpl)other).CellAreas[0];
                // sameWorkbook goes to PasteInternal as its notify flag, so Changed is raised per
                // block only when both sheets belong to the same workbook.
                bool sameWorkbook = ReferenceEquals(ParentWorkbook, other.Worksheet.Workbook);
                List<Tuple<CellRange5, List<CellRange5>>> pasteRanges = new List<Tuple<CellRange5, List<CellRange5>>>();
                // With fNotify, PreparePasteRanges returns a single pair without splitting around
                // hidden rows or columns.
                PreparePasteRanges(area, dest, pasteRanges, fNotify);
                foreach (Tuple<CellRange5, List<CellRange5>> pasteRange in pasteRanges)
                {
                    foreach (CellRange5 dRange in pasteRange.Item2)
                    {
                        PasteInternal(pasteRange.Item1, dRange, sameWorkbook, paste, (WorksheetImpl)other.Worksheet);
                    }
                }
            }
        }

        internal void PasteInternal(CellRange5 src, CellRange5 dest, bool notify, PasteType paste, WorksheetImpl otherWorksheet)
        {
            using (ParentWorkbook.Model.CellMap.SuspendCalculation(true, true))
            {
                // When values are pasted from more than 100 cells, the parser cache for the source
                // is cleared first. Example: 10×11 = 110 cells clears it; 10×10 = 100 does not.
                if ((paste & PasteType.Values) == PasteType.Values && src.RowCount * src.ColumnCount > 100)
                {
                    _core.Formulas.ClearParserCache(new CellRange5[] { src }, true);
                }
                // The other sheet's model is cast to Worksheet2 and passed with the paste type to
                // the model's Copy.
                _core.Copy(src, dest, otherWorksheet.SheetDataAccess as Worksheet2, paste);
                if (notify)
                    OnAfterContentsSet();
            }
        }

        /// <summary>
        /// Splits the visible part of the source range into blocks and maps each block onto the destination.
        /// </summary>
        private void PreparePasteRanges(CellRange5 src, CellRange5 dest, List<Tuple<CellRange5, List<CellRange5>>> pasteRanges, bool fNotify)
        {
            // fNotify skips the hidden-row and hidden-column split and maps the whole source onto
            // the whole destination.
            if (fNotify)
            {
                pasteRanges.Add(new Tuple<CellRange5, List<CellRange5>>(src, new List<CellRange5> { dest }));
                return;
            }

            // The row and column spans start as the full source extent, and the hidden rows and
            // columns of this sheet are then removed. Example: rows 0–4 with row 2 hidden become
            // the spans {0, 2 rows} and {3, 2 rows}.
            CellRefSet rowSpans = new CellRefSet();
            rowSpans.Add(new IndexSpan() { Start = src.Row, Count = src.RowCount }, true);
            CellRefSet columnSpans = new CellRefSet();
            columnSpans.Add(new IndexSpan() { Start = src.Column, Count = src.ColumnCount }, true);
            rowSpans.ExceptWith(_core.Rows.HiddenIndexes);
            columnSpans.ExceptWith((SheetDataAccess as Worksheet2).Columns.HiddenIndexes);

            List<CellRange5> sourceBlocks = new List<CellRange5>();
            int visibleRowCount = 0;
            int visibleColumnCount = 0;
            // One block is made per row span and column span pair, in row-major order. The offset
            // walk below relies on that order.
            foreach (IndexSpan rowSpan in rowSpans)
            {
                visibleRowCount += rowSpan.Count;
                foreach (IndexSpan columnSpan in columnSpans)
                {
                    sourceBlocks.Add(new CellRange5(rowSpan.Start, columnSpan.Start, rowSpan.Count, columnSpan.Count));
                }
            }
            foreach (IndexSpan columnSpan in columnSpans)
            {
                visibleColumnCount += columnSpan.Count;
            }
            // If every row or every column is hidden, nothing is added and the paste does nothing.
            if (visibleRowCount == 0 || visibleColumnCount == 0)
                return;

            List<CellRange5> destRanges = new List<CellRange5>();
            // The visible block is tiled when the destination is an exact multiple of it. Example:
            // visible 4×3 into an 8×3 destination gives two targets, at dest.Row and dest.Row+4.
            if (dest.RowCount % visibleRowCount == 0 && dest.ColumnCount % visibleColumnCount == 0)
            {
                int rowRepeat = dest.RowCount / visibleRowCount;
                int columnRepeat = dest.ColumnCount / visibleColumnCount;
                for (int r = 0; r < rowRepeat; r++)
                {
                    for (int c = 0; c < columnRepeat; c++)
                    {
                        destRanges.Add(new CellRange5(dest.Row + r * visibleRowCount, dest.Column + c * visibleColumnCount, visibleRowCount, visibleColumnCount));
                    }
                }
            }
            else
            {
                // Otherwise there is a single target of the visible size at the destination's
                // top-left, e.g. a 5×3 destination gets one 4×3 target.
                destRanges.Add(new CellRange5(dest.Row, dest.Column, visibleRowCount, visibleColumnCount));
            }

            // Blocks are packed together on the destination to close the gaps left by hidden
            // lines. A new row span adds the previous block's row count and resets the column
            // offset; a new column span in the same row adds the previous block's column count.
            // Example: blocks at rows 0 and 3 (2 rows each) get row offsets 0 and 2.
            CellRange5 previous = sourceBlocks[0];
            int rowOffset = 0;
            int columnOffset = 0;
            foreach (CellRange5 block in sourceBlocks)
            {
                List<CellRange5> targets = new List<CellRange5>();
                if (previous.Row != block.Row)
                {
                    rowOffset += previous.RowCount;
                    columnOffset = 0;
                }
                if (previous.Row == block.Row && previous.Column != block.Column)
                {
                    columnOffset += previous.ColumnCount;
                }
                foreach (CellRange5 target in destRanges)
                {
                    targets.Add(new CellRange5(target.Row + rowOffset, target.Column + columnOffset, block.RowCount, block.ColumnCount));
                }
                previous = block;
                pasteRanges.Add(new Tuple<CellRange5, List<CellRange5>>(block, targets));
            }
        }

        internal void CopyFrom(CellRange5 area, IRange source)
        {
            using (ParentWorkbook.Model.CellMap.SuspendCalculation(true, true))
            {
                OnBeforeContentsSet();
                // Within one workbook, the model pastes from the source's top-left. When the paste
                // reports success, Changed is raised; when it fails, nothing else happens and no
                // event fires.
                if (ReferenceEquals(ParentWorkbook, source.Worksheet.Workbook))
                {
                    if (_core.Paste(area, source.Row, source.Column, ((WorksheetImpl)source.Worksheet).SheetDataAccess as Worksheet2, PasteType.Default))
                    {
                        OnAfterContentsSet();
                        return;
                    }
                }
                else
                {
                    // Across workbooks, Paste with fNotify true copies the area in one piece.
                    // ClearRanges then runs on area for content, style, spans and floating
                    // objects, with flag true.
                    Paste(area, source, true, PasteType.Default);
                    ClearRanges(new List<CellRange5> { area }, PartKinds.Content | PartKinds.Style | PartKinds.Span | PartKinds.FloatingObjects, true);
                }
            }
        }

        #endregion

        #region Copy and move sheets in the workbook

        public IWorksheet Copy(IWorkbook book = null)
        {
            // A null book copies into this sheet's own workbook, and index -1 is handed to the
            // model's GetSheet.
            return Copy(book == null ? ParentWorkbook : (Workbook)book, -1);
        }

        public IWorksheet CopyBefore(IWorksheet beforeSheet)
        {
            return Copy((Workbook)beforeSheet.Workbook, beforeSheet.Index);
        }

        public IWorksheet CopyAfter(IWorksheet afterSheet)
        {
            // CopyBefore uses the target sheet's index, and CopyAfter uses one past it.
            return Copy((Workbook)afterSheet.Workbook, afterSheet.Index + 1);
        }

        private WorksheetImpl Copy(Workbook book, int index)
        {
            // The copy runs with this workbook's calculation suspended. Shapes are walked first,
            // then the model builds the sheet copy in the target workbook at the given index, and
            // a new wrapper takes it over.
            using (ParentWorkbook.Model.CellMap.SuspendCalculation(true, true))
            {
                FakeShapeIteration();
                WorksheetImpl ws = new WorksheetImpl(SheetDataAccess.GetSheet(book.Model, index));
                ws.FixUpCopiedShapeInContainer();
                return ws;
            }
        }

        private void FakeShapeIteration()
        {
            // Reading Shapes attaches the ShapeCollection2 helper if it is missing, and the loop
            // goes through every shape. GC.KeepAlive only keeps each item referenced up to that
            // call.
            foreach (Drawing.IShape shape in Shapes)
                GC.KeepAlive(shape);
        }

        private void FixUpCopiedShapeInContainer()
        {
            // Runs on the copy. Each FormControlShape in the copied shape list is replaced in
            // place by a new control copied into this sheet's Controls, at the same position and
            // size.
            List<Drawing.Shape2> shapes = ((Worksheet2)_core).Shapes.ShapeList;
            for (int i = 0; i < shapes.Count; i++)
            {
                Drawing.Shape2 shapeBase = shapes[i];
                if (shapeBase is Drawing.FormControlShape impl)
                {
                    Forms.ControlBase shape = (Forms.ControlBase)impl.FormulaText;
                    Forms.ControlCollection contain = (Forms.ControlCollection)Controls;
                    Forms.ControlBase newControl = shape.Copy(contain, shape.Left, shape.Top, impl.Width, impl.Height);

                    // If making the copy appended its drawing shape to the list, that entry is
                    // removed, searching from the end, so the new shape sits only at position i.
                    for (int j = shapes.Count - 1; j >= 0; j--)
                        if (ReferenceEquals(shapes[j], newControl.DrawingShape))
                        {
                            shapes.RemoveAt(j);
                            break;
                        }
                    Drawing.Shape2 core = newControl.DrawingShape;

                    string key = shape.Name;
                    // The original control's name is reused only when no control in the collection
                    // already has it; otherwise the name the copy received stays.
                    if (contain[key] == null)
                        newControl.Name = key;

                    shapes[i] = (Drawing.Shape2)core;
                }
            }
        }

        #region move

        public IWorksheet Move(IWorkbook book = null)
        {
            // Within the same workbook, the sheet moves to the end by setting Index to the sheet
            // count, and the same object is returned. Moving to another workbook copies the sheet
            // there at the end, deletes this sheet, and returns the copy.
            if (book == null || ReferenceEquals(book, ParentWorkbook))
            {
                Index = ParentWorkbook.Worksheets.Count;
                ParentWorkbook.Model.RefreshLayout();
                return this;
            }
            WorksheetImpl worksheet = Copy((Workbook)book, -1);
            Delete();
            return worksheet;
        }

        public IWorksheet MoveBefore(IWorksheet beforeSheet)
        {
            if (ReferenceEquals(beforeSheet.Workbook, ParentWorkbook))
            {
                // The index is adjusted for the sheet's own removal. Example: current 1,
                // before-sheet at 4 sets Index to 3; current 5, before-sheet at 2 sets Index to 2;
                // equal indexes change nothing.
                int currentIndex = Index;
                int targetIndex = beforeSheet.Index;
                if (currentIndex < targetIndex)
                    Index = targetIndex - 1;
                else if (currentIndex > targetIndex)
                    Index = targetIndex;

                ParentWorkbook.Model.RefreshLayout();
                return this;
            }

            // Across workbooks, the copy is inserted at the before-sheet's index, and this sheet
            // is then deleted.
            WorksheetImpl newSheet = Copy((Workbook)beforeSheet.Workbook, beforeSheet.Index);
            Delete();
            return newSheet;
        }

        public IWorksheet MoveAfter(IWorksheet afterSheet)
        {
            if (ReferenceEquals(afterSheet.Workbook, ParentWorkbook))
            {
                // Example: current 1, after-sheet at 4 sets Index to 4; current 5, after-sheet at
                // 2 sets Index to 3; equal indexes change nothing.
                int currentIndex = Index;
                int targetIndex = afterSheet.Index;
                if (currentIndex < targetIndex)
                {
                    Index = targetIndex;
                }
                else if (currentIndex > targetIndex)
                {
                    Index = targetIndex + 1;
                }
                ParentWorkbook.Model.RefreshLayout();
                return this;
            }

            WorksheetImpl newSheet = Copy((Workbook)afterSheet.Workbook, afterSheet.Index + 1);
            Delete();
            return newSheet;
        }

        #endregion

        #endregion

        internal IReadOnlyList<IRange> GetIntersectedCellAreas(IEnumerable<CellRange5> areas, bool include)
        {
            List<IRange> rangeList = new List<IRange>();
            // Each item from the model's GetRangeRows names its sheet, which is looked up by name
            // to build the range. The list is returned read-only.
            foreach (CellRange2 item in SheetDataAccess.GetRangeRows(areas, include))
            {
                rangeList.Add(ParentWorkbook.Worksheets[item.Name].Range[item.FirstRow, item.FirstColumn, item.LastRow, item.LastColumn]);
            }
            return rangeList.AsReadOnly();
        }

        internal IReadOnlyList<IRange> GetIntersectedCellAreasForProtect(IEnumerable<CellRange5> areas, bool include)
        {
            List<IRange> rangeList = new List<IRange>();
            // The same conversion as GetIntersectedCellAreas, but fed by GetRangeColumns.
            foreach (CellRange2 item in SheetDataAccess.GetRangeColumns(areas, include))
            {
                rangeList.Add(ParentWorkbook.Worksheets[item.Name].Range[item.FirstRow, item.FirstColumn, item.LastRow, item.LastColumn]);
            }
            return rangeList.AsReadOnly();
        }

        #region Protection
        public void Protect(string password = null)
        {
            // Protection is switched on first, which for worksheets also sets Enabled. A null or
            // empty password protects without writing a password.
            Protection = true;
            if (!string.IsNullOrEmpty(password))
            {
                _core.RowHeaders.SetPassword(password);
                _core.RowHeaders.HasPassword = true;
            }
        }

        public void Unprotect(string password = null)
        {
            // When a password is set, it must be given and must verify; otherwise
            // ArgumentException is thrown before protection is removed.
            if (_core.RowHeaders.HasPassword)
            {
                if (string.IsNullOrEmpty(password) || !_core.RowHeaders.VerifyPassword(password))
                    throw new ArgumentException(Resources.LocalizedMessages.ExceptionEncryptInvalidPassword);
            }
            _core.RowHeaders.Unprotect();
        }
        #endregion

        #region AutoFilter Methods
        /// <summary>
        /// Returns an <see cref="IAutoFilter"/> object that represents the AutoFilter
        /// associated with this worksheet.
        /// </summary>
        public IAutoFilter AutoFilter
        {
            get
            {
                // A table whose range contains the active cell takes precedence, and its own
                // AutoFilter is returned instead of the sheet's.
                foreach (ITable table in Tables)
                {
                    if (((RangeImpl)table.Range).BlockArea[0].ContainsRange(((RangeImpl)ActiveCell).BlockArea[0]))
                    {
                        return table.AutoFilter;
                    }
                }
                // The sheet filter wrapper is created only while the model's AutoFilterMode is on.
                // Once created, it is returned even if the mode is later turned off.
                if (_autoFilter == null && _core.AutoFilterMode)
                    _autoFilter = new GrapeCity.Documents.Excel.AutoFilter(this);
                return _autoFilter;
            }
        }

        /// <summary>
        /// Returns or sets a <see cref="Boolean"/> indicating whether the AutoFilter dropdown arrows
        /// are displayed on this worksheet.
        /// </summary>
        public bool AutoFilterMode
        {
            get
            {
                return _core.AutoFilterMode;
            }
            set
            {
                // Only switching the mode off is supported; true throws NotSupportedException.
                if (value)
                {
                    throw new NotSupportedException(Resources.LocalizedMessages.ExceptionNotSupported);
                }
                bool isTableRange = false;
                // When the active cell is inside a table, the table definition is passed to
                // AddTable and its own filter mode is turned off. The sheet's mode is left
                // untouched.
                foreach (ITable table in Tables)
                {
                    if (((RangeImpl)table.Range).BlockArea[0].ContainsRange(((RangeImpl)ActiveCell).BlockArea[0]))
                    {
                        Core.Table.TableDefinition tableCore = ((TableWrapper)table).Table;
                        SheetDataAccess.AddTable(tableCore);
                        tableCore.AutoFilterSettings.AutoFilterMode = false;
                        isTableRange = true;
                        break;
                    }
                }

                if (!isTableRange)
                {
                    _core.AutoFilterMode = false;
                }
            }
        }

        /// <summary>
        /// Returns a <see cref="Boolean"/> indicating whether this <see cref="IWorksheet"/>
        /// is in filter mode.
        /// </summary>
        public bool FilterMode
        {
            get
            {
                // The value comes from FilterMode on the model's Hyperlinks object.
                return _core.Hyperlinks.FilterMode;
            }
        }

        /// <summary>
        /// Removes one or more filters from this worksheet and displays all previously
        /// filtered rows.
        /// </summary>
        public void ShowAllData()
        {
            _core.ClearFilters();
        }

        internal void FilterData(CellRange5 area, int field, FilterCriteria criteria, bool fNotify, bool bProtected)
        {
            // Creates the wrapper so that HasAutoFilter reports true after any filtering call.
            if (_autoFilter == null)
                _autoFilter = new GrapeCity.Documents.Excel.AutoFilter(this);

            // When the area touches any table, the first table returned must contain the area
            // completely; a partial overlap throws. Only that first table is checked.
            IList<Core.Table.TableDefinition> tables = SheetDataAccess.Tables.GetIntersectedTables(new List<CellRange5> { area });
            // the auto filter is limited to table
            if (tables.Count > 0)
            {
                if (!tables[0].Area.ContainsRange(area))
                    throw new InvalidOperationException(Resources.LocalizedMessages.ExceptionFilterIntersectWithTable);
            }

            OnBeforeContentsSet();
            // The area is rebuilt through GetUsedRangeAreaFromFilter (the model's CreateRange)
            // before the model applies the criteria.
            _core.SetRangeStyle(GetUsedRangeAreaFromFilter(area), field, criteria, fNotify, bProtected);
            OnAfterContentsSet();
        }

        internal void ShowAllData(CellRange5 area, int field)
        {
            // Clearing one field's filter goes to the model's SetRangeSize with the area and
            // field.
            _core.SetRangeSize(area, field);
        }

        internal FilterCriteria BuildAutoFilterCriteria(object filter1, AutoFilterOperator op1, object filter2)
        {
            return _core.Hyperlinks.AutoFilter.CreateCriteria(filter1, op1, filter2);
        }

        internal CellRange5 GetUsedRangeAreaFromFilter(int row, int col, int rowCount, int colCount)
        {
            return _core.CreateRange(row, col, rowCount, colCount);
        }

        internal CellRange5 GetUsedRangeAreaFromFilter(CellRange5 area)
        {
            return _core.CreateRange(area.Row, area.Column, area.RowCount, area.ColumnCount);
        }
        #endregion

        #region Validation

        internal void AddDataValidation(ValidationType type, ValidationAlertStyle2 alertStyle, ValidationOperator2 validationOperator,
            object formula1, object formula2, IEnumerable<CellRange5> areas)
        {
            // Add and Insert pass the same arguments to differently named methods of the model's
            // DataValidations.
            _core.DataValidations.AddValidation(type, alertStyle, validationOperator, formula1, formula2, areas);
        }

        internal void InsertDataValidation(ValidationType type, ValidationAlertStyle2 alertStyle, ValidationOperator2 validationOperator,
            object formula1, object formula2, IEnumerable<CellRange5> areas)
        {
            _core.DataValidations.InsertValidation(type, alertStyle, validationOperator, formula1, formula2, areas);
        }

        internal void DeleteDataValidation(IEnumerable<CellRange5> areas)
        {
            _core.DataValidations.DeleteValidation(areas);
        }

        internal DataValidationRule GetDataValidation(IEnumerable<CellRange5> areas)
        {
            return _core.DataValidations.GetValidation(areas);
        }

        internal DataValidationRule GetDataValidationForSingle(IEnumerable<CellRange5> areas)
        {
            return _core.DataValidations.GetSingleValidation(areas);
        }

        internal IList<DataValidationRule> GetAllDataValidation()
        {
            // Returns the model's own list, not a copy.
            return _core.DataValidations.Validations;
        }

        #endregion

        internal void ResetCell(int row, int column)
        {
            _core.ResetCell(row, column);
        }

        #region IDrawingHost Members
        // The interface's other names for the theme colour and font (Worksheet2 gives agy/agz),
        // and what the sheet model answers for this sheet.
        ColorValue Drawing.IDrawingHost.agy(ThemeColor2 color)
        {
            return ((Drawing.IDrawingHost)this).GetThemeColor(color);
        }

        string Drawing.IDrawingHost.agz(ThemeFont font)
        {
            return ((Drawing.IDrawingHost)this).GetThemeFont(font);
        }

        /// <summary>
        /// Answers with the same GetThemeFont lookup as agz.
        /// </summary>
        string Drawing.IDrawingHost.GetThemeFontName(ThemeFont font)
        {
            return ((Drawing.IDrawingHost)this).GetThemeFont(font);
        }

        /// <summary>
        /// Returns the static current application, not anything tied to this sheet.
        /// </summary>
        IApplicationService Drawing.IDrawingHost.aha()
        {
            return SpreadsheetDocument.CurrentApplication;
        }

        IWorkbook2 Drawing.IDrawingHost.Workbook
        {
            get { return _core.Workbook as IWorkbook2; }
        }

        ICoreHost Drawing.IDrawingHost.aaj
        {
            get { return _core.Workbook; }
        }

        /// <summary>
        /// Passed through to the model's own IDrawingHost implementation.
        /// </summary>
        Drawing.eyo Drawing.IDrawingHost.po
        {
            get { return ((Drawing.IDrawingHost)_core).po; }
        }

        /// <summary>The model's shape lists (the public Shapes/BackgroundPictures wrap them).</summary>
        Drawing.ShapeCollection Drawing.IDrawingHost.Shapes
        {
            get { return _core.Shapes; }
        }

        Drawing.ShapeCollection Drawing.IDrawingHost.BackgroundPictures
        {
            get { return _core.BackgroundPictures; }
        }

        /// <summary>This sheet, which exports ranges as images.</summary>
        object Drawing.IDrawingHost.bp
        {
            get { return this; }
        }

        /// <summary>
        /// ahw and ahx forward to the model's GetRowAt and GetColumnAt with the same offset output.
        /// </summary>
        int Drawing.IDrawingHost.ahw(double position, RenderTarget kind, out double offset)
        {
            return _core.GetRowAt(position, kind, out offset);
        }

        int Drawing.IDrawingHost.ahx(double position, RenderTarget kind, out double offset)
        {
            return _core.GetColumnAt(position, kind, out offset);
        }

        CellFormat4 Drawing.IDrawingHost.ahm(int row, int column)
        {
            return _core.GetCellFormat(row, column);
        }

        /// <summary>
        /// With formatted, the model's cell text is returned; otherwise the cell value, with
        /// evaluate passed through.
        /// </summary>
        object Drawing.IDrawingHost.iv(int row, int column, bool formatted, bool evaluate)
        {
            if (formatted)
            {
                return _core.GetCellText(row, column, true);
            }
            return _core.GetCellValue(row, column, false, evaluate);
        }

        ColorValue Drawing.IDrawingHost.GetThemeColor(ThemeColor2 themeColor)
        {
            // The theme colour is resolved by the parent workbook's GetModelStyle.
            return ParentWorkbook.GetModelStyle(themeColor);
        }

        string Drawing.IDrawingHost.GetThemeFont(ThemeFont themeFont)
        {
            // The font name is looked up in the workbook theme's font scheme, indexed by the font
            // and the workbook.
            return ParentWorkbook.Model.Events.Theme.FontScheme.FontNames[themeFont, ParentWorkbook];
        }

        NumberFormatProvider Drawing.IDrawingHost.GetNumberCache()
        {
            return this.CoreHost.GetNumberCache();
        }

        Drawing.IDrawingObject Drawing.IDrawingHost.DrawingObject
        {
            get
            {
                // This host has no drawing object, so the getter throws on every read.
                throw new InvalidOperationException();
            }
        }

        /// <summary>The members a drawing asks of its host that the sheet model answers.</summary>
        private Drawing.IDrawingHost CoreHost
        {
            get { return (Drawing.IDrawingHost)_core; }
        }

        /// <summary>
        /// This member and the ones that follow, through ItemSource, pass straight through to the
        /// model's own IDrawingHost implementation.
        /// </summary>
        Drawing.IDrawingHost Drawing.IDrawingHost.ahk(CellReference reference)
        {
            return this.CoreHost.ahk(reference);
        }

        bool Drawing.IDrawingHost.IsHiddenAt(int index, bool isRow)
        {
            return this.CoreHost.IsHiddenAt(index, isRow);
        }

        Drawing.IDrawingRangeProvider Drawing.IDrawingHost.Range
        {
            get { return this.CoreHost.Range; }
        }

        string Drawing.IDrawingHost.GetCellText(int row, int column, bool formatted)
        {
            return this.CoreHost.GetCellText(row, column, formatted);
        }

        double Drawing.IDrawingHost.GetRowSum(int row, int count, bool considerFilteredRowsAndUserHidden)
        {
            return this.CoreHost.GetRowSum(row, count, considerFilteredRowsAndUserHidden);
        }

        double Drawing.IDrawingHost.GetColumnWidthInUnits(RenderTarget target, int column, int count, bool considerFilteredRowsAndUserHidden)
        {
            return this.CoreHost.GetColumnWidthInUnits(target, column, count, considerFilteredRowsAndUserHidden);
        }

        ThemeSchemeInfo Drawing.IDrawingHost.GetThemeScheme()
        {
            return this.CoreHost.GetThemeScheme();
        }

        double Drawing.IDrawingHost.avf(RenderTarget kind, int index, int count)
        {
            return this.CoreHost.avf(kind, index, count);
        }

        object Drawing.IDrawingHost.ControlHost
        {
            get { return this.CoreHost.ControlHost; }
        }

        object Drawing.IDrawingHost.aao
        {
            get { return this.CoreHost.aao; }
        }

        System.Collections.Generic.HashSet<string> Drawing.IDrawingHost.aak
        {
            get { return this.CoreHost.aak; }
        }

        System.Collections.Generic.Dictionary<int, int> Drawing.IDrawingHost.aan
        {
            get { return this.CoreHost.aan; }
        }

        Drawing.IControlShapeSheet Drawing.IDrawingHost.ControlSheet
        {
            get { return this.CoreHost.ControlSheet; }
        }

        Drawing.IShapeAdapter Drawing.IDrawingHost.ShapeAdapter
        {
            get { return this.CoreHost.ShapeAdapter; }
        }

        FormulaLink Drawing.IDrawingHost.aho(string formula, int row, int column, bool r1c1, bool local)
        {
            return this.CoreHost.aho(formula, row, column, r1c1, local);
        }

        void Drawing.IDrawingHost.ahp(FormulaLink link)
        {
            this.CoreHost.ahp(link);
        }

        string Drawing.IDrawingHost.ahq(FormulaBase formula, int row, int column, bool? explicitSheetName, bool local)
        {
            return this.CoreHost.ahq(formula, row, column, explicitSheetName, local);
        }

        object Drawing.IDrawingHost.sp(string formula, int row, int column, bool r1c1, bool array)
        {
            return this.CoreHost.sp(formula, row, column, r1c1, array);
        }

        Drawing.IItemSource Drawing.IDrawingHost.ItemSource
        {
            get { return this.CoreHost.ItemSource; }
            set { this.CoreHost.ItemSource = value; }
        }
        #endregion

        #region IWorksheetDrawing Members
        Drawing.IWorksheetDrawing Drawing.IWorksheetDrawing.GetWorksheetByName(string name)
        {
            // The as-cast gives null if the sheet found by name is not a WorksheetImpl.
            return ParentWorkbook.Worksheets[name] as WorksheetImpl;
        }

        public CellFormat4[,] GetRangeData(int firstRow, int firstColumn, int lastRow, int lastColumn)
        {
            return SheetDataAccess.GetRangeData(firstRow, firstColumn, lastRow, lastColumn);
        }

        CellFormat4 Drawing.IWorksheetDrawing.GetCellFormat(int row, int column)
        {
            return SheetDataAccess.GetCellFormat(row, column);
        }

        CellFormat4[,] Drawing.IWorksheetDrawing.GetRangeFormats(int firstRow, int firstColumn, int lastRow, int lastColumn)
        {
            return SheetDataAccess.GetRangeFormats(firstRow, firstColumn, lastRow, lastColumn);
        }

        public object[,] GetValuesArray(int firstRow, int firstColumn, int lastRow, int lastColumn, bool ignoreFormat = false)
        {
            return SheetDataAccess.GetValuesArray(firstRow, firstColumn, lastRow, lastColumn, ignoreFormat);
        }

        public object[,] GetTextArray(int firstRow, int firstColumn, int lastRow, int lastColumn, bool ignoreFormat = false)
        {
            return SheetDataAccess.GetTextArray(firstRow, firstColumn, lastRow, lastColumn, ignoreFormat);
        }

        CellFormat4 Drawing.IWorksheetDrawing.GetRangesStyle(IEnumerable<CellRange5> areas)
        {
            // Goes through the public GetStyle, which reads the model's GetRangesStyle.
            return GetStyle(areas);
        }

        object Drawing.IWorksheetDrawing.GetCellValue(int row, int column, bool ignoreFormula)
        {
            // Calls the three-argument GetValue, so ignoreFormula is passed on as given.
            return GetValue(row, column, ignoreFormula);
        }

        /// <summary>
        /// Builds a formula context at the given cell; ApplyFormula then attaches such a context to
        /// the sheet's formula service.
        /// </summary>
        public ISelectionState ParseFormula(string formula, int row, int column, bool flag1, bool flag2 = false)
        {
            return ((IFormulaService)SheetDataAccess.Formulas).CreateContext(formula, row, column, flag1, flag2);
        }

        public void ApplyFormula(ISelectionState state)
        {
            SheetDataAccess.Formulas.Attach(state);
        }

        public object EvaluateFormula(string formula, int row, int column, bool? isArray = null, bool flag = false)
        {
            // Evaluates with FormulaKind.General at the given row and column.
            return ((IFormulaService)SheetDataAccess.Formulas).Evaluate(formula, row, column, isArray, flag, FormulaKind.General, true, false);
        }

        public string FormatValue(object value, int row, int column, bool? isArray = null)
        {
            return ((IFormulaService)SheetDataAccess.Formulas).ToText(value, row, column, isArray, OutputFormat.General, true, false, false);
        }

        public CellReference ResolveReference(string reference, TableArea area, string tableName, string columnName, out int rowOffset, out int columnOffset)
        {
            // Resolves through the workbook's CellMap, so tables and names from any sheet can
            // answer.
            return _core.Workbook.CellMap.References.Resolve(reference, area, tableName, columnName, out rowOffset, out columnOffset);
        }

        public string GetAddress(int row, int column)
        {
            return _core.GetRangeText(row, column, 1, 1);
        }

        double Drawing.IWorksheetDrawing.GetColumnWidth(int column)
        {
            // The drawing view measures columns for the Screen target, while GetDefaultRowHeight
            // below uses the Pdf target.
            return GetColumnWidth(RenderTarget.Screen, column);
        }

        public double GetDefaultRowHeight(int row)
        {
            return GetRowHeight(RenderTarget.Pdf, row);
        }

        Drawing.IShapes Drawing.IWorksheetDrawing.Shapes
        {
            get
            {
                return Shapes;
            }
        }

        public Drawing.DrawingLayout Pictures
        {
            get
            {
                return SheetDataAccess.Pictures;
            }
        }

        public CellRefSet CreateSpillInfo(bool flag)
        {
            return SheetDataAccess.CreateSpillInfo(flag);
        }

        /// <summary>
        /// Unlike the public Evaluate, no leading "=" is removed and no errors are remapped. A
        /// reference result comes back as a copied list of references.
        /// </summary>
        public object Evaluate(string formula, bool flag = true)
        {
            RangeReference result = ((IFormulaService)_core.Formulas).Parse((object)formula, 0, 0, flag);
            if (result != null)
            {
                if (result.Kind != OperandKind.Reference)
                    return result.ToObjectValue();
                return new List<CellReference>(result.Cells);
            }
            // A null parse result becomes an empty list rather than null.
            return new List<CellReference>();
        }
        #endregion

        #region Pivot table
        /// <summary>
        /// Returns the pivot tables on this worksheet.
        /// </summary>
        public IPivotTables PivotTables
        {
            get
            {
                // The pivot tables wrapper is built over the model's Conditions object.
                if (_pivotTables == null)
                    _pivotTables = new PivotTablesImpl(this, _core.Conditions);
                return _pivotTables;
            }
        }
        #endregion

        #region Excel protection support
        /// <summary>
        /// Gets the current sheet protection settings.
        /// </summary>
        public IProtectionSettings ProtectionSettings
        {
            get
            {
                // The protection settings read and write the model's RowHeaders object, the same
                // one that Protection and Protect use.
                if (_protectionOptions == null)
                    _protectionOptions = new ProtectionSettingsImpl(_core.RowHeaders);
                return _protectionOptions;
            }
        }

        /// <summary>
        /// Sets or gets a value that specifies whether the sheet is protected.
        /// </summary>
        public bool Protection
        {
            get
            {
                return _core.RowHeaders.IsProtected;
            }
            set
            {
                _core.RowHeaders.IsProtected = value;

                // Enabled follows the protection flag only when Type reports a worksheet.
                if (Type == SheetType.Worksheet)
                    _core.RowHeaders.Enabled = value;
            }
        }
        #endregion

        #region Panes/Split
        public IPanes Panes
        {
            get
            {
                if (_panes == null)
                    _panes = new PanesImpl(_core);
                return _panes;
            }
        }

        public IPane ActivePane
        {
            get
            {
                int paneIndex = 0;
                // Maps the active pane region to an index: TopLeft 0, TopRight 1, BottomLeft 2,
                // BottomRight 3. Without pane information, the index stays 0.
                if (_core.SheetView.Pane != null)
                {
                    switch (_core.SheetView.Pane.ActivePane)
                    {
                        case PaneRegion.BottomRight:
                            paneIndex = 3;
                            break;
                        case PaneRegion.TopRight:
                            paneIndex = 1;
                            break;
                        case PaneRegion.BottomLeft:
                            paneIndex = 2;
                            break;
                        case PaneRegion.TopLeft:
                            paneIndex = 0;
                            break;
                    }
                }
                // A new PaneImpl is created on every read, so two reads give different objects.
                return new PaneImpl(_core, paneIndex);
            }
        }

        public int FreezeRow { get { return _core.FreezeRow; } }
        public int FreezeColumn { get { return _core.FreezeColumn; } }

        /// <summary>
        /// The freeze and split members below forward directly to the model, without change events.
        /// </summary>
        public void FreezePanes(int rows, int columns) { _core.FreezePanes(rows, columns); }
        public void FreezeTrailingPanes(int fromBottom, int fromRight) { _core.FreezeTrailingPanes(fromBottom, fromRight); }
        public void UnfreezePanes() { _core.UnfreezePanes(); }

        public void UnfreezeTrailingPanes() { _core.UnfreezeTrailingPanes(); }

        public int SplitRow { get { return _core.SplitRow; } }
        public int SplitColumn { get { return _core.SplitColumn; } }

        public void SplitPanes(int rows, int columns) { _core.SplitPanes(rows, columns); }

        public void UnsplitPanes() { _core.UnsplitPanes(); }
        #endregion

        internal bool AreAllSet(IEnumerable<CellRange5> areas, bool flag)
        {
            // AreAllSet and SetAll pass the areas and flag to the model's IsRangesAll and
            // SetRangesBool.
            return _core.IsRangesAll(areas, flag);
        }

        internal void SetAll(IEnumerable<CellRange5> areas, bool flag)
        {
            _core.SetRangesBool(areas, flag);
        }

        internal void ClearRanges(IEnumerable<CellRange5> areas, PartKinds kinds, bool flag = true)
        {
            OnBeforeContentsSet();
            _core.SetRangesValue(areas, kinds, flag);
            // Comments and sparklines are removed only when kinds is exactly All; a combination of
            // parts short of All leaves them.
            if (kinds == PartKinds.All)
            {
                foreach (CellRange5 area in areas)
                {
                    SheetDataAccess.CellComments.Remove(area);
                    SheetDataAccess.Sparklines.Remove(area);
                }
            }
            // Shapes anchored in the cleared areas are removed from them whenever floating objects
            // are part of the clear (over a copy of the list, as a removed shape leaves it).
            if ((kinds & PartKinds.FloatingObjects) == PartKinds.FloatingObjects)
            {
                foreach (Drawing.IShape shape in Shapes.ToList())
                {
                    ((Drawing.ShapeFormat)shape).Anchor.RemoveInRanges(areas);
                }
            }
            OnAfterContentsSet();
        }

        internal void SortCore(int row, int column, int rowCount, int columnCount, SortOrientation orientation, bool skipBlank, ISortField[] sortFields, bool sortLeftToRight = false)
        {
            OnBeforeContentsSet();
            // The sort area is clipped to the used range, counting data, style, axis, comment,
            // hyperlink, merge, pivot table and table content.
            UsedRangeType usedRangeType = UsedRangeType.Data | UsedRangeType.Style | UsedRangeType.Axis |
                UsedRangeType.Comment | UsedRangeType.Hyperlink | UsedRangeType.Merge | UsedRangeType.PivotTable | UsedRangeType.Table;
            CellRange5 area = GetUsedRangeArea(new CellRange5(row, column, rowCount, columnCount), usedRangeType, ExportMode.Default, false);
            // Each sort field must be a SortFieldBase, whose sort condition is passed to the model
            // with the orientation cast to SheetSortOrientation.
            _core.ApplyValidation(area.Row, area.Column, area.RowCount, area.ColumnCount, (SheetSortOrientation)orientation, skipBlank, sortFields.Select(x => ((SortFieldBase)x).GetSortCondition()).ToArray(), sortLeftToRight);
            OnAfterContentsSet();
        }

        internal AnchorCollection<double> GetRowHeights(RenderTarget target)
        {
            return _core.GetNumericSeries(target);
        }

        internal bool DirtyFlag
        {
            // Backed by the model's ShowFormulas value.
            get { return _core.ShowFormulas; }
            set { _core.ShowFormulas = value; }
        }

        LegacyCommentsSheet Drawing.IWorksheetDrawing.LegacyComments
        {
            get { return SheetDataAccess.CellComments; }
        }

        CommentsSheet Drawing.IWorksheetDrawing.Sparklines
        {
            get { return SheetDataAccess.Sparklines; }
        }

        IHyperlinks2 Drawing.IWorksheetDrawing.Names
        {
            get { return SheetDataAccess.Names; }
        }

        IList<CellRange5> Drawing.IWorksheetDrawing.GetAreas(IRange range)
        {
            // Expects a RangeImpl and returns its BlockArea list directly.
            return ((RangeImpl)range).BlockArea;
        }

        IRange Drawing.IWorksheetDrawing.CreateRange(IEnumerable<CellRange5> areas)
        {
            return RangeFactory.CreateFromItems(this, areas, SelectionScope.Cell);
        }

        IRange Drawing.IWorksheetDrawing.CreateRange(CellRange5 area)
        {
            return RangeFactory.CreateFromItem(this, area, SelectionScope.Cell);
        }

        IWorkbook Drawing.IWorksheetDrawing.Workbook
        {
            get { return ParentWorkbook; }
        }

        public SheetType Type
        {
            get
            {
                // The model's IsSelected value decides the type: false gives Worksheet, true gives
                // Chart.
                if (!SheetDataAccess.IsSelected)
                    return SheetType.Worksheet;
                return SheetType.Chart;
            }
        }

        public object Tag
        {
            // Stored on the model, so after FromJson swaps the model this reads the loaded sheet's
            // Tag.
            get { return SheetDataAccess.Tag; }
            set { SheetDataAccess.Tag = value; }
        }

        #region CellType Handle
        /// <summary>
        /// Current base cell type
        /// </summary>
        public BaseCellType CellType
        {
            get
            {
                // Returns the cached wrapper when present. A model without a cell type gives null,
                // and nothing is cached.
                if (_baseCellType != null)
                    return _baseCellType;
                if (SheetDataAccess.CellType == null)
                    return null;
                // The model's TypeName picks the wrapper class as listed; any other value becomes
                // a JsonCellType.
                switch (SheetDataAccess.CellType.TypeName)
                {
                    case "5":
                        _baseCellType = new CheckBoxCellType(SheetDataAccess.CellType);
                        break;
                    case "6":
                        _baseCellType = new ButtonCellType(SheetDataAccess.CellType);
                        break;
                    case "7":
                        _baseCellType = new ComboBoxCellType(SheetDataAccess.CellType);
                        break;
                    case "8":
                        _baseCellType = new HyperLinkCellType(SheetDataAccess.CellType);
                        break;
                    case "12":
                        _baseCellType = new CheckBoxListCellType(SheetDataAccess.CellType);
                        break;
                    case "16":
                        _baseCellType = new RangeTemplateCellType(SheetDataAccess.CellType);
                        break;
                    default:
                        _baseCellType = new JsonCellType(SheetDataAccess.CellType);
                        break;
                }
                return _baseCellType;
            }
            set
            {
                // Stores the wrapper as given and writes its style to the model. Null or an
                // unlisted type writes a null style.
                _baseCellType = value;
                GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle style = null;
                if (_baseCellType is CheckBoxCellType)
                {
                    style = ((CheckBoxCellType)_baseCellType).Style;
                }
                else if (_baseCellType is ButtonCellType)
                {
                    style = ((ButtonCellType)_baseCellType).Style;
                }
                else if (_baseCellType is HyperLinkCellType)
                {
                    style = ((HyperLinkCellType)_baseCellType).Style;
                }
                else if (_baseCellType is ComboBoxCellType)
                {
                    style = ((ComboBoxCellType)_baseCellType).Style;
                }
                else if (_baseCellType is JsonCellType)
                {
                    style = ((JsonCellType)_baseCellType).Style;
                }
                else if (_baseCellType is RangeTemplateCellType)
                {
                    style = ((RangeTemplateCellType)_baseCellType).CellStyle;
                }
                else if (_baseCellType is CheckBoxListCellType)
                {
                    style = ((CheckBoxListCellType)_baseCellType).CellStyle;
                }
                SheetDataAccess.CellType = style;
            }
        }
        #endregion

        #region Data Source
        public bool IsCalculationOnly => false;

        /// <summary>
        /// DataSource of the sheet
        /// </summary>
        public object DataSource
        {
            get { return SheetDataAccess.DataSource; }
            set
            {
                // A JObject is first turned into a JsonDataSource from its compact JSON text; its
                // result then also passes the IValueSource check below.
                if (value is Newtonsoft.Json.Linq.JObject)
                {
                    value = new JsonDataSource((value as Newtonsoft.Json.Linq.JObject).ToString(Newtonsoft.Json.Formatting.None));
                }

                // An IValueSource is replaced by the value it returns before being stored on the
                // model.
                if (value is IValueSource)
                    value = (value as IValueSource).GetValue();

                SheetDataAccess.DataSource = value;
            }
        }

        /// <summary>
        /// True if columns are generated automatically when using DataSource
        /// </summary>
        public bool AutoGenerateColumns
        {
            get { return SheetDataAccess.AutoGenerateColumns; }
            set { SheetDataAccess.AutoGenerateColumns = value; }
        }
        #endregion

        #region OutLine Column
        public IOutlineColumn OutlineColumn
        {
            get
            {
                if (_outlineColumn == null)
                {
                    _outlineColumn = new OutlineColumnAdapter(this);
                }
                return _outlineColumn;
            }
        }
        #endregion

        #region Scenario
        public IScenarios Scenarios
        {
            get
            {
                if (_scenarios == null)
                    _scenarios = new ScenarioCollection(_core);
                return _scenarios;
            }
        }
        #endregion

        #region AutoMerge
        public List<IAutoMergeRangeInfo> AutoMergeRangesInfo
        {
            get
            {
                // Builds a new list on each read, with one info object per auto-merge entry in the
                // model, so editing the list does not change the model.
                List<IAutoMergeRangeInfo> list = new List<IAutoMergeRangeInfo>();
                foreach (IPivotCellInfo item in _core.ChartObjects.AutoMergeRanges.Entries)
                {
                    list.Add(new WorksheetAutoMergeRangeInfo(this, item));
                }
                return list;
            }
        }
        #endregion

        #region Freeze Trailing col/Row
        public int FreezeTrailingRow
        {
            get
            {
                return _core.FreezeTrailingRow;
            }
        }

        public int FreezeTrailingColumn
        {
            get
            {
                return _core.FreezeTrailingColumn;
            }
        }
        #endregion

        public System.Drawing.Color FrozenLineColor
        {
            get
            {
                return _core.FrozenLineColor;
            }
            set
            {
                _core.FrozenLineColor = value;
            }
        }

        #region Forms / Controls
        public Forms.IControlCollection Controls
        {
            get
            {
                if (_controls == null)
                {
                    // The control collection is tied to the ControlSyncBase exposed as the model's
                    // drawing-host ControlHost.
                    _controls = new Forms.ControlCollection(this, (ControlSyncBase)((Drawing.IDrawingHost)SheetDataAccess).ControlHost);
                }
                return _controls;
            }
        }
        #endregion

        public bool IsReadOnlyStub
        {
            set
            {
                // The setter throws on every call.
                throw new InvalidOperationException();
            }
        }

        private void OnBeforeContentsSet()
        {
            // Clears Selection2 on every sheet of the workbook, so the Changed event raised
            // afterwards reports only what this edit leaves there.
            foreach (IWorksheet sheet in ParentWorkbook.Worksheets)
            {
                ((WorksheetImpl)sheet).SheetDataAccess.Selection2 = null;
            }
            // Walks the shapes, which also attaches the shape helper before the model is changed.
            FakeShapeIteration();
        }

        private void OnAfterContentsSet()
        {
            // The event carries whatever ranges Selection2 holds after the edit, and is built only
            // when listeners exist.
            if (HasChangeListeners)
                RaiseChanged(new RangeEventArgs(RangeFactory.CreateFromItems(this, SheetDataAccess.Selection2.GetRanges(), SelectionScope.Cell)));
        }

        public void Select(bool replace = true)
        {
            // The workbook records this sheet's name as selected; with replace, the sheet also
            // becomes active.
            ParentWorkbook.SetSheetNames(replace, new string[] { Name });
            if (replace)
                ParentWorkbook.ActiveSheet = this;
        }

        public int GetRowAt(double offset, RenderTarget target, out double remainder)
        {
            return _core.GetRowAt(offset, target, out remainder);
        }

        public int GetColumnAt(double offset, RenderTarget target, out double remainder)
        {
            return _core.GetColumnAt(offset, target, out remainder);
        }

        public double GetColumnWidth(int column, int count)
        {
            // Measures count columns from column for the Screen target, passing false to the
            // model.
            return _core.GetColumnWidthInUnits(RenderTarget.Screen, column, count, false);
        }

        public double GetRowHeightRange(int row, int count)
        {
            // Sums count rows from row through the model's GetRowSum with false.
            return _core.GetRowSum(row, count, false);
        }

        #region Used range
        public IRange GetUsedRange(UsedRangeType type = UsedRangeType.All)
        {
            // Passes true as the flag, whereas UsedRange passes false.
            return GetUsedRangeCore(type, true);
        }

        private IRange GetUsedRangeCore(UsedRangeType type = UsedRangeType.All, bool flag = false)
        {
            CellRange5 area = GetUsedRangeArea(null, type, ExportMode.Default, flag);
            // An empty area gives null rather than an empty range.
            if (!area.IsEmpty)
                return RangeFactory.CreateFromItem(this, area, SelectionScope.Cell);
            return null;
        }

        internal CellRange5 GetUsedRangeArea(CellRange5? range, UsedRangeType type = UsedRangeType.All, ExportMode mode = ExportMode.Default, bool flag = false)
        {
            CellRange5 result = CellRange5.Empty;
            int firstRow = int.MaxValue;
            int lastRow = int.MinValue;
            int firstColumn = int.MaxValue;
            int lastColumn = int.MinValue;
            // The model is asked once; the sentinels only record whether it returned any rows or
            // columns.
            CellRange5 used = _core.GetUsedRange(type, range, mode, flag);
            if (used.RowCount > 0)
            {
                firstRow = Math.Min(firstRow, used.StartRow);
                lastRow = Math.Max(lastRow, used.EndRow);
            }
            if (used.ColumnCount > 0)
            {
                firstColumn = Math.Min(firstColumn, used.StartColumn);
                lastColumn = Math.Max(lastColumn, used.EndColumn);
            }
            // When columns are used but no rows, the row part becomes row 0 with a count of 1.
            if (firstRow == int.MaxValue && lastRow == int.MinValue && firstColumn != int.MaxValue && lastColumn != int.MinValue)
            {
                result.Row = 0;
                result.RowCount = 1;
            }
            else if (firstRow != int.MaxValue && lastRow != int.MinValue)
            {
                result.Row = firstRow;
                // The row count is last minus first. Example: StartRow 2 and EndRow 6 give Row 2,
                // RowCount 4.
                result.RowCount = lastRow - firstRow;
            }
            // The column part mirrors the row part: with rows but no columns, it becomes column 0
            // with a count of 1.
            if (firstColumn == int.MaxValue && lastColumn == int.MinValue && firstRow != int.MaxValue && lastRow != int.MinValue)
            {
                result.Column = 0;
                result.ColumnCount = 1;
            }
            else if (firstColumn != int.MaxValue && lastColumn != int.MinValue)
            {
                result.Column = firstColumn;
                result.ColumnCount = lastColumn - firstColumn;
            }
            return result;
        }
        #endregion

        public PageSettings GetPageSettings(PageType pageType)
        {
            PageSettings settings = new PageSettings();
            IPageSetup pageSetup = PageSetup;
            // First-page header and footer texts are used only when the setup asks for a different
            // first page and the first page is requested. Even-page texts are chosen likewise.
            if (pageSetup.DifferentFirstPageHeaderFooter && pageType == PageType.FirstPage)
            {
                settings.CenterFooter = pageSetup.FirstPage.CenterFooter.Text;
                settings.LeftFooter = pageSetup.FirstPage.LeftFooter.Text;
                settings.RightFooter = pageSetup.FirstPage.RightFooter.Text;
                settings.CenterFooterPicture = pageSetup.FirstPage.CenterFooter.Picture;
                settings.LeftFooterPicture = pageSetup.FirstPage.LeftFooter.Picture;
                settings.RightFooterPicture = pageSetup.FirstPage.RightFooter.Picture;
                settings.CenterHeader = pageSetup.FirstPage.CenterHeader.Text;
                settings.LeftHeader = pageSetup.FirstPage.LeftHeader.Text;
                settings.RightHeader = pageSetup.FirstPage.RightHeader.Text;
                settings.CenterHeaderPicture = pageSetup.FirstPage.CenterHeader.Picture;
                settings.LeftHeaderPicture = pageSetup.FirstPage.LeftHeader.Picture;
                settings.RightHeaderPicture = pageSetup.FirstPage.RightHeader.Picture;
            }
            else if (pageSetup.OddAndEvenPagesHeaderFooter && pageType == PageType.EvenPage)
            {
                settings.CenterFooter = pageSetup.EvenPage.CenterFooter.Text;
                settings.LeftFooter = pageSetup.EvenPage.LeftFooter.Text;
                settings.RightFooter = pageSetup.EvenPage.RightFooter.Text;
                settings.CenterFooterPicture = pageSetup.EvenPage.CenterFooter.Picture;
                settings.LeftFooterPicture = pageSetup.EvenPage.LeftFooter.Picture;
                settings.RightFooterPicture = pageSetup.EvenPage.RightFooter.Picture;
                settings.CenterHeader = pageSetup.EvenPage.CenterHeader.Text;
                settings.LeftHeader = pageSetup.EvenPage.LeftHeader.Text;
                settings.RightHeader = pageSetup.EvenPage.RightHeader.Text;
                settings.CenterHeaderPicture = pageSetup.EvenPage.CenterHeader.Picture;
                settings.LeftHeaderPicture = pageSetup.EvenPage.LeftHeader.Picture;
                settings.RightHeaderPicture = pageSetup.EvenPage.RightHeader.Picture;
            }
            else
            {
                // The default header and footer serve every other case, including odd pages and a
                // first page when the different-first-page option is off.
                settings.CenterFooter = pageSetup.CenterFooter;
                settings.LeftFooter = pageSetup.LeftFooter;
                settings.RightFooter = pageSetup.RightFooter;
                settings.CenterFooterPicture = pageSetup.CenterFooterPicture;
                settings.LeftFooterPicture = pageSetup.LeftFooterPicture;
                settings.RightFooterPicture = pageSetup.RightFooterPicture;
                settings.CenterHeader = pageSetup.CenterHeader;
                settings.LeftHeader = pageSetup.LeftHeader;
                settings.RightHeader = pageSetup.RightHeader;
                settings.CenterHeaderPicture = pageSetup.CenterHeaderPicture;
                settings.LeftHeaderPicture = pageSetup.LeftHeaderPicture;
                settings.RightHeaderPicture = pageSetup.RightHeaderPicture;
            }
            // The print flags and margins are copied the same way for every page type.
            settings.ScaleWithDocHeaderFooter = pageSetup.ScaleWithDocHeaderFooter;
            settings.BlackAndWhite = pageSetup.BlackAndWhite;
            settings.Draft = pageSetup.Draft;
            settings.PrintGridlines = pageSetup.PrintGridlines;
            settings.PrintErrors = pageSetup.PrintErrors;
            settings.AlignMarginsHeaderFooter = pageSetup.AlignMarginsHeaderFooter;
            settings.CenterHorizontally = pageSetup.CenterHorizontally;
            settings.CenterVertically = pageSetup.CenterVertically;
            settings.LeftMargin = pageSetup.LeftMargin;
            settings.TopMargin = pageSetup.TopMargin;
            settings.RightMargin = pageSetup.RightMargin;
            settings.BottomMargin = pageSetup.BottomMargin;
            settings.HeaderMargin = pageSetup.HeaderMargin;
            settings.FooterMargin = pageSetup.FooterMargin;
            // The paper size is multiplied by 72, and width and height are swapped for landscape.
            // Example: 8.5 × 11 becomes 612 × 792 in portrait and 792 wide by 612 high in
            // landscape.
            if (pageSetup.Orientation == PageOrientation.Landscape)
            {
                settings.PaperWidth = pageSetup.PaperHeight * 72d;
                settings.PaperHeight = pageSetup.PaperWidth * 72d;
            }
            else
            {
                settings.PaperWidth = pageSetup.PaperWidth * 72d;
                settings.PaperHeight = pageSetup.PaperHeight * 72d;
            }
            return settings;
        }

        #region Image
        public void ToImage(string path)
        {
            this.ToImage(path, null);
        }

        public void ToImage(string path, ImageSaveOptions options)
        {
            ToImageRange(path, null, options);
        }

        public void ToImageRange(string path, RangeImpl range, ImageSaveOptions imageSaveFormat)
        {
            // Without a PdfExporter, nothing happens and no file is created.
            if (Workbook.PdfExporter != null)
            {
                // EMF and WMF are rejected before the file is created, so a bad extension leaves
                // no empty file.
                Drawing.ImageType imageType = GetImageType(path);

                if (imageType == Drawing.ImageType.EMF || imageType == Drawing.ImageType.WMF)
                {
                    throw new ArgumentException(Resources.LocalizedMessages.ValueInfiniteText);
                }
                using (Stream stream = File.Create(path))
                {
                    ToImageRange(stream, imageType, range, imageSaveFormat);
                    stream.Close();
                }
            }
        }

        public void ToImage(Stream stream, Drawing.ImageType type, ImageSaveOptions imageSaveFormat)
        {
            ToImageRange(stream, type, null, imageSaveFormat);
        }

        public Drawing.ImageType GetImageType(string path)
        {
            // Compares the text after the last dot, ignoring case. Without a dot, LastIndexOf
            // gives -1, so the whole path is compared. Example: "chart.JPG" gives JPG.
            string extension = path.Substring(path.LastIndexOf(".", StringComparison.Ordinal) + 1);
            if (string.Equals(extension, "png", StringComparison.OrdinalIgnoreCase))
            {
                return Drawing.ImageType.PNG;
            }
            else if (string.Equals(extension, "jpg", StringComparison.OrdinalIgnoreCase))
            {
                return Drawing.ImageType.JPG;
            }
            else if (string.Equals(extension, "jpeg", StringComparison.OrdinalIgnoreCase))
            {
                return Drawing.ImageType.JPEG;
            }
            else if (string.Equals(extension, "gif", StringComparison.OrdinalIgnoreCase))
            {
                return Drawing.ImageType.GIF;
            }
            else if (string.Equals(extension, "emf", StringComparison.OrdinalIgnoreCase))
            {
                return Drawing.ImageType.EMF;
            }
            else if (string.Equals(extension, "wmf", StringComparison.OrdinalIgnoreCase))
            {
                return Drawing.ImageType.WMF;
            }
            else if (string.Equals(extension, "svg", StringComparison.OrdinalIgnoreCase))
            {
                return Drawing.ImageType.SVG;
            }
            else
            {
                // Any extension not listed, such as "tiff", falls back to PNG.
                return Drawing.ImageType.PNG;
            }
        }

        public void ToImage(Stream stream, Drawing.ImageType type)
        {
            this.ToImageRange(stream, type, null, null);
        }

        public void ToImageRange(Stream stream, Drawing.ImageType type, RangeImpl range, ImageSaveOptions imageSaveFormat)
        {
            // The type is checked before the exporter, so EMF and WMF throw even when no exporter
            // exists.
            if (type == Drawing.ImageType.EMF || type == Drawing.ImageType.WMF)
            {
                throw new ArgumentException(Resources.LocalizedMessages.ValueInfiniteText);
            }
            if (Workbook.PdfExporter != null)
                Workbook.PdfExporter.ToImage(stream, this, type, range, false, true, imageSaveFormat);
        }

        public void ToImage(string path, object shape, object options)
        {
            if (Workbook.PdfExporter != null)
            {
                Drawing.ImageType imageType = GetImageType(path);
                if (imageType == Drawing.ImageType.EMF || imageType == Drawing.ImageType.WMF)
                {
                    throw new ArgumentException(Resources.LocalizedMessages.ValueInfiniteText);
                }
                using (Stream stream = File.Create(path))
                {
                    ToImage(stream, imageType, shape, options);
                    stream.Close();
                }
            }
        }

        public void ToImage(Stream stream, object excelType, object shape, object options)
        {
            // excelType must be a boxed ImageType for this unboxing cast.
            Drawing.ImageType type = (Drawing.ImageType)excelType;
            if (type == Drawing.ImageType.EMF || type == Drawing.ImageType.WMF)
            {
                throw new ArgumentException(Resources.LocalizedMessages.ValueInfiniteText);
            }
            // A shape that is not a Shape2, or options that are not ImageSaveOptions, reach the
            // exporter as null.
            if (Workbook.PdfExporter != null)
                Workbook.PdfExporter.ToImage(stream, shape as Drawing.Shape2, type, options as ImageSaveOptions);
        }

        public void ExportImage(Stream stream, string sheetName, CellRange5 range, bool adjustScale)
        {
            if (Workbook.PdfExporter != null)
            {
                // Renders the named sheet's range as PNG at three times scale on both axes.
                ImageSaveOptions options = new ImageSaveOptions
                {
                    ScaleX = 3,
                    ScaleY = 3
                };
                Workbook.PdfExporter.ToImage(stream, this, Drawing.ImageType.PNG, RangeFactory.CreateFromItem(ParentWorkbook.Worksheets[sheetName] as WorksheetImpl, range, SelectionScope.Cell), adjustScale, false, options);
            }
        }

        public object RenderReference(CellReference reference, bool flag, out SizeD size)
        {
            // The rendered area is capped at 40 rows and 40 columns. Example: a 100×3 reference
            // renders 40×3 cells.
            CellRange5 area = new CellRange5(reference.StartRow, reference.StartColumn, Math.Min(reference.RowCount, 40), Math.Min(reference.ColumnCount, 40));
            string sheetName;
            if (string.IsNullOrEmpty(reference.SheetName))
                sheetName = Name;
            else
                sheetName = reference.SheetName;
            SizeD renderedSize;
            // A reference without a sheet name renders from this sheet.
            object result = Workbook.PdfExporter.RenderRange(this, RangeFactory.CreateFromItem((WorksheetImpl)ParentWorkbook.Worksheets[sheetName], area, SelectionScope.Cell), flag, out renderedSize);
            size = renderedSize;
            return result;
        }
        #endregion

        #region Html / Json
        public void ToHtml(Stream stream, string name, Dictionary<string, Drawing.Shape2> pictures, HtmlSaveOptions options)
        {
            this.ToHtml(stream, name, new ImageStore(pictures), options);
        }

        public void ToHtml(Stream stream, string name, ImageStore imageWriter, HtmlSaveOptions options)
        {
            // Without an HtmlExporter, the method returns and the stream is untouched.
            if (Workbook.HtmlExporter == null)
                return;
            StreamWriter sw = null;
            // Only the exact Encoding.UTF8 instance is swapped for a UTF8Encoding without a byte
            // order mark. Any other encoding object is used as given.
            if (ReferenceEquals(options.Encoding, Encoding.UTF8))
            {
                sw = new StreamWriter(stream, new UTF8Encoding(false));
            }
            else
            {
                sw = new StreamWriter(stream, options.Encoding);
            }
            // AutoFlush pushes the write into the stream. The writer is not disposed, so the
            // caller's stream stays open.
            sw.AutoFlush = true;
            // A null image store is replaced with an empty one.
            if (imageWriter == null)
                imageWriter = new ImageStore();
            string result = Workbook.HtmlExporter.CreateWorksheetHtml(SheetDataAccess as Worksheet2, name, imageWriter, options.InternalSettings);
            sw.Write(result);
        }

        public string ToJson(SerializationOptions options = null)
        {
            JsonWriter2 writer = new JsonStringBuilder();
            IWorksheet2 core = SheetDataAccess;
            SheetSerializer serializer = new SheetSerializer();
            ApplySerializationOptions(options, serializer);
            serializer.Write((Worksheet2)core, writer);
            return writer.ToString();
        }

        public void ToJson(Stream stream, SerializationOptions options = null)
        {
            JsonWriter2 writer = JsonWriterFactory.CreateStreamWriter(stream);
            IWorksheet2 core = SheetDataAccess;
            SheetSerializer serializer = new SheetSerializer();
            ApplySerializationOptions(options, serializer);
            serializer.Write((Worksheet2)core, writer);
        }

        private static void ApplySerializationOptions(SerializationOptions options, SheetSerializer serializer)
        {
            if (options != null)
            {
                // The caller's settings are cloned before ShowTabs is forced on, so the options
                // object passed in is not modified.
                ViewOptions2 settings = options.InternalSettings.Clone();
                settings.ShowTabs = true;
                serializer.ExportOptions = settings;
                return;
            }
            // Without options, default view options are used, with ShowTabs on.
            serializer.ExportOptions = new ViewOptions2() { ShowTabs = true };
        }

        public void FromJson(string json, DeserializationOptions options = null)
        {
            // The JSON is loaded into a separate temporary workbook with calculation off. It
            // shares this workbook's dynamic-array setting so formulas parse the same way.
            Workbook temp = new Workbook(new FeatureFactory());
            temp.AllowDynamicArray = ParentWorkbook.AllowDynamicArray;
            // The sheet JSON becomes the single sheet of a workbook document:
            // {"sheets":{"jsonSheet": ...}}.
            string workbookJson = "{\"sheets\":{\"jsonSheet\":" + json + "}}";

            temp.EnableCalculation = false;

            // The caller's DoNotRecalculateAfterLoad is remembered, to decide the final Dirty
            // call. The temporary load itself never recalculates.
            bool dirty = options != null && options.DoNotRecalculateAfterLoad;

            DeserializationOptions clone = new DeserializationOptions();
            clone.DoNotRecalculateAfterLoad = true;

            if (options != null)
            {
                clone.IgnoreFormula = options.IgnoreFormula;
                clone.IgnoreStyle = options.IgnoreStyle;
            }

            // Only IgnoreFormula and IgnoreStyle are copied from the caller's options into the
            // clone used for loading.
            temp.FromJson(workbookJson, clone);

            // Pivot tables in the loaded sheet are given the matching pivot caches of this
            // workbook before the sheet is copied over.
            LinkPivotCaches(temp.Model);

            WorksheetImpl loadSheet = (WorksheetImpl)temp.Worksheets[0];

            string originalSheetName = Name;

            string loadName = loadSheet.Name;
            // The current used range is cleared completely, with flag false, before the model is
            // swapped.
            RangeImpl usedRange = (RangeImpl)GetUsedRange(UsedRangeType.All);
            if (usedRange != null)
                ClearRanges(usedRange.CellAreas, PartKinds.All, false);

            // Builds a "Normal" named style in the temporary workbook from its first style record.
            LoadStylePool(temp);

            bool isActive = IsActiveSheet;
            IWorkbookDocument model = ParentWorkbook.Model;
            // Whether the sheet is active, and its index, are captured before the swap, because
            // both are read through the current model. The formula engine of the sheet's
            // ChartObjects is then reset.
            int index = Index;

            ((FeatureBuilder)SheetDataAccess.ChartObjects.FormulaEngine).Reset();
            // Name caches are cleared for the workbook and for every sheet's formula service
            // before the loaded sheet arrives.
            model.CellMap.NameTable.ClearCache();
            foreach (IWorksheet2 sheet in model.Worksheets)
            {
                sheet.ChartObjects.Formulas.NameTable.ClearCache();
            }

            // The loaded sheet is copied in just after the current one and points back at this
            // wrapper. Removing the old one at index then leaves the new sheet at the old
            // position. Example: index 2 inserts at 3, removes 2, and the new sheet ends at 2.
            _core = loadSheet.SheetDataAccess.GetSheet(model, index + 1, false);
            _core.Tag2 = this;

            // Renderers are refreshed on each pivot table of the new model, and the workbook's
            // name cache is cleared again afterwards.
            foreach (PivotTableModel pivotTable in _core.Conditions.Tables)
            {
                pivotTable.RefreshRenderer();
            }
            model.CellMap.NameTable.ClearCache();

            model.Worksheets.RemoveAt(index);

            // When the replaced sheet was the first one, the workbook takes its theme font scheme
            // from the temporary workbook.
            if (index == 0)
                model.Events.Theme.FontScheme = temp.Model.Events.Theme.FontScheme;

            // An active sheet hands the active position to the new model; otherwise only the
            // layout is refreshed.
            if (isActive)
            {
                model.ActiveSheet = _core;
            }
            else
            {
                model.RefreshLayout();
            }

            // Name now reads the new model. If it already equals the loaded name, references to
            // the previous name are repointed with SetNameRef; otherwise the sheet is renamed to
            // the loaded name.
            if (loadName.Equals(Name))
            {
                _core.SetNameRef(originalSheetName, loadName);
            }
            else
            {
                Name = loadName;
            }

            // After the change event, the cached wrappers built over the old model are dropped.
            ParentWorkbook.RaiseChanged();
            ResetCachedObjects();

            // The workbook is marked dirty unless the caller asked for no recalculation after the
            // load.
            if (!dirty)
                ParentWorkbook.Dirty();
        }

        public void FromJson(Stream stream, DeserializationOptions options = null)
        {
            // The stream is rewound to the start, which requires a seekable stream.
            stream.Position = 0;
            // Disposing the StreamReader also closes the caller's stream.
            using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
            {
                string json = sr.ReadToEnd();
                FromJson(json, options);
            }
        }
        #endregion

        public void AutoMerge(IRange range, AutoMergeDirection direction = AutoMergeDirection.Column, AutoMergeMode mode = AutoMergeMode.Free, AutoMergeSelectionMode selection = AutoMergeSelectionMode.Source)
        {
            CalcOperand helper = new CalcOperand();
            RangeImpl block = range as RangeImpl;
            // A range that is not a RangeImpl is ignored, and nothing is added or cleared.
            if (block != null)
            {
                foreach (CellRange5 area in block.CellAreas)
                {
                    // The range's own areas must not overlap one another; the check runs before
                    // anything is changed.
                    if (helper.Intersects(area))
                        throw new ArgumentException(Resources.ExcelMessages.AutoMergeRangeCannotIntersect);
                    helper.Add(area);
                }

                // When adding, no area may overlap an existing auto-merge entry. Clearing
                // (direction None) skips this check.
                if (direction != AutoMergeDirection.None)
                {
                    foreach (IPivotCellInfo info in _core.ChartObjects.AutoMergeRanges.Entries)
                    {
                        if (helper.Intersects(info.Range))
                            throw new ArgumentException(Resources.ExcelMessages.AutoMergeRangeAlreadyExists);
                    }
                }

                foreach (CellRange5 area in block.CellAreas)
                {
                    // Direction None clears auto-merge from each area. Otherwise each area is
                    // added with the direction, mode and selection cast to the model's types, in
                    // the Viewport region.
                    if (direction == AutoMergeDirection.None)
                    {
                        _core.ChartObjects.ClearAutoMerge(area);
                    }
                    else
                    {
                        _core.ChartObjects.AddAutoMerge(new DrawingAnchor(area, (PivotAxis)direction, (ProtectionLevel)mode, (CellSourceType)selection, PaneRegion2.Viewport));
                    }
                }
            }
        }

        private void LoadStylePool(Workbook temp)
        {
            IWorkbookModel styles = temp.Model.Events.StyleModel;
            // Skipped when LastRow is 0 or below. Otherwise the "Normal" entry of the temporary
            // workbook's named values is overwritten with a state built from the first style
            // record.
            if (styles.LastRow > 0)
            {
                CellFormatRecord normalRecord = styles.Styles[0];
                CellFormatState normalStyle = new CellFormatState();
                normalStyle.FormatCodeText = "Normal";
                normalStyle.FontIndex = 0;
                normalStyle.Format = normalRecord.ToCellFormat(styles as StyleSheet);
                styles.NamedValues["Normal"] = normalStyle;
            }
        }

        private void LinkPivotCaches(IWorkbookDocument model)
        {
            // Each cache of this workbook is offered to every pivot table in the loaded model. A
            // table without a cache whose sheetIndex equals the CacheId receives it.
            foreach (PivotCache2 pivotCache in ParentWorkbook.Model.Styles.PivotCaches)
            {
                int cacheId = pivotCache.CacheId;
                foreach (IWorksheet2 sheet in model.Worksheets)
                {
                    foreach (PivotTableModel pivotTable in sheet.Conditions.Tables)
                    {
                        // Once a table has a cache, later caches skip it, so the first match
                        // stays.
                        if (pivotTable.cache == null && cacheId == pivotTable.sheetIndex)
                            pivotTable.cache = pivotCache;
                    }
                }
            }
        }

        /// <summary>
        /// Marked as supported only on Windows.
        /// </summary>
        [System.Runtime.Versioning.SupportedOSPlatform("windows")]
        public void PrintOut(PrintOutOptions options = null)
        {
            IContextData context = AppContext.Current.CreatePrintContext();
            // The print writer comes from the application context and is disposed when printing
            // ends. Null options become PrintOutOptions.Default.
            using (PrintOutWriterBase writer = (PrintOutWriterBase)context.Handle)
            {
                writer.Print(ParentWorkbook, (PdfExporterBase)context.Target, GetPrintOutOptions(options), Index);
            }
        }

        public void ConvertBarcodesToPictures(Drawing.ImageType imageType)
        {
            List<CellRange5> convertedAreas = new List<CellRange5>();
            // Each value store is scanned for formula segments whose cached value is a barcode.
            foreach (CellValueStore store in SheetDataAccess.ChartObjects.ValueStores)
            {
                SpanList segments = store.EffectiveRuns;
                for (int i = 0; i < segments.Count; i++)
                {
                    SegmentInfo segment = segments[i];
                    if (segment.Kind == ValueFlags.Formula)
                    {
                        // Segment ends are exclusive: rows run from Start up to End minus 1.
                        for (int row = segment.Start; row < segment.End; row++)
                        {
                            object value = store.GetValueObjectCached(row);
                            if (value is BarcodeBase)
                            {
                                int column = store.StoreIndex;
                                // The picture covers the whole merge area containing the cell, not
                                // just the cell.
                                CellRange5 area = SheetDataAccess.GetMergeArea(new CellRange5(row, column, 1, 1), false);
                                System.Drawing.RectangleF bounds = SheetDataAccess.GetRangeBounds(area.Column, area.ColumnCount, area.Row, area.RowCount);
                                // The bounds are inset by one unit on every side. Example: 100×20
                                // at (10,30) becomes 98×18 at (11,31).
                                bounds.Offset(1f, 1f);
                                bounds.Size = new System.Drawing.SizeF(bounds.Width - 2f, bounds.Height - 2f);
                                MemoryStream stream = new MemoryStream();
                                try
                                {
                                    Workbook.PdfExporter.RenderBarcode(stream, imageType, value, this, bounds.Width, bounds.Height);
                                    // The picture name joins the sheet name, the column letter and
                                    // the 1-based row, e.g. row index 4 gives "...5_Barcode". It
                                    // moves and sizes with its cells.
                                    Shapes.AddPicture(Name + "_" + CellReferenceHelper.GetColumnLetter(column) + (row + 1).ToString() + "_Barcode", stream, imageType, bounds.Left, bounds.Top, bounds.Width, bounds.Height).Placement = Drawing.Placement.MoveAndSize;
                                    convertedAreas.Add(area);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                }
            }
            // Content is cleared in one call, and only for the areas that received a picture.
            SheetDataAccess.SetRangesValue(convertedAreas, PartKinds.Content, true);
        }

        private static PrintOutOptions GetPrintOutOptions(PrintOutOptions options)
        {
            // Null options become PrintOutOptions.Default.
            if (options == null)
                options = PrintOutOptions.Default;
            return options;
        }

        private void ResetCachedObjects()
        {
            // Drops the wrappers that hold the old model, so their properties rebuild them over
            // the new one on next access.
            _names = null;
            _outline = null;
            _autoFilter = null;
            _hyperlinks = null;
            _comments = null;
            _commentsThreaded = null;
            _pivotTables = null;
            _tables = null;
            _sort = null;
            _sheetView = null;
            _protectionOptions = null;
            _pageSetup = null;
            _panes = null;
            _hPageBreaks = null;
            _vPageBreaks = null;
            IWorkbookDocument model = ParentWorkbook.Model;
            // The model's cache is flushed before Close is called on it.
            model.FlushCache();
            model.Close();
        }

        public object GetPrintLayout()
        {
            return Workbook.PdfExporter.GetPrintLayout(this);
        }

        #region Shape Json
        public void FromJson(Drawing.Shape2 shape, string json)
        {
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                JsonTokenReader reader = new JsonTokenReader(new StreamReader(stream));
                AttributeBag attributes = new AttributeBag();
                Drawing.OOModels.DrawingAnchor anchor;
                // Rebuilds a shape from JSON according to its type. Shape-like types read an
                // anchor and load it into the shape.
                switch (shape.Type)
                {
                    case Drawing.ShapeType.AutoShape:
                    case Drawing.ShapeType.Group:
                    case Drawing.ShapeType.Callout:
                    case Drawing.ShapeType.FreeForm:
                    case Drawing.ShapeType.TextBox:
                    case Drawing.ShapeType.Line:
                        anchor = ShapeSerializer.ReadAnchor(reader, attributes);
                        shape.LoadFromModel(anchor, ParentWorkbook);
                        break;
                    // Charts are read from the raw JSON. The sheet is added as an attribute before
                    // the anchor is applied to the model.
                    case Drawing.ShapeType.Chart:
                        anchor = ChartSerializer.ReadChart(json, attributes);
                        attributes.Entries.Add(new Tuple<string, object>("sheet", SheetDataAccess as Worksheet2));
                        WorkbookJsonSerializer.ApplyShapeAnchor(attributes, true);
                        shape.LoadFromModel(anchor, ParentWorkbook);
                        break;
                    case Drawing.ShapeType.Picture:
                    case Drawing.ShapeType.Graphic:
                        // A graphic frame is read like a plain shape, and the method returns at
                        // that point.
                        if (shape.IsGraphicFrame)
                        {
                            anchor = ShapeSerializer.ReadAnchor(reader, attributes);
                            shape.LoadFromModel(anchor, ParentWorkbook);
                            return;
                        }
                        // Other pictures read their properties into a dictionary, build a picture
                        // model for this sheet, and insert it with fresh column and row offset
                        // lists.
                        Dictionary<string, object> properties = new Dictionary<string, object>();
                        StyleConverter3.ReadPropertiesInto(properties, reader);
                        PictureModel picture = PictureSerializer.ReadPicture(SheetDataAccess as Worksheet2, properties);
                        AnchorCollection<double> columnOffsets = new AnchorCollection<double>();
                        AnchorCollection<double> rowOffsets = new AnchorCollection<double>();
                        StyleConverter3.ApplyChartFontScale(SheetDataAccess as Worksheet2, columnOffsets, rowOffsets);
                        PictureSerializer.InsertPicture(ParentWorkbook.Model as SpreadsheetDocument, columnOffsets, rowOffsets, picture, shape);
                        break;
                    // Form controls throw NotSupportedException. Types not listed are left
                    // unchanged.
                    case Drawing.ShapeType.FormControl:
                        throw new NotSupportedException();
                }
            }
        }

        public string ToJson(Drawing.Shape2 shape)
        {
            JsonWriter2 writer = JsonWriterFactory.CreateStringWriter();
            // Mirrors FromJson(shape, json). Types not listed write nothing, and the writer's
            // empty text is returned.
            switch (shape.Type)
            {
                case Drawing.ShapeType.AutoShape:
                case Drawing.ShapeType.Group:
                case Drawing.ShapeType.Callout:
                case Drawing.ShapeType.FreeForm:
                case Drawing.ShapeType.TextBox:
                case Drawing.ShapeType.Line:
                    ShapeSerializer.WriteShape(shape, writer);
                    break;
                case Drawing.ShapeType.Chart:
                    ChartSerializer.WriteChart(shape, writer, null, null);
                    break;
                case Drawing.ShapeType.Picture:
                case Drawing.ShapeType.Graphic:
                    // A graphic frame is written as a plain shape; other pictures go through the
                    // picture writer.
                    if (shape.IsGraphicFrame)
                    {
                        ShapeSerializer.WriteShape(shape, writer);
                    }
                    else
                    {
                        PictureSerializer.WritePicture(shape as Drawing.PictureShape, writer, null, null);
                    }
                    break;
                // Form controls throw NotSupportedException here as well.
                case Drawing.ShapeType.FormControl:
                    throw new NotSupportedException();
            }
            return writer.ToString();
        }
        #endregion

        public Tuple<double, double> MeasureImage(string path)
        {
            // Both overloads return the size the PdfExporter measures, as a pair of doubles.
            return Workbook.PdfExporter.MeasureImage(path);
        }

        public Tuple<double, double> MeasureImage(Stream stream)
        {
            return Workbook.PdfExporter.MeasureImage(stream);
        }
    }
}
