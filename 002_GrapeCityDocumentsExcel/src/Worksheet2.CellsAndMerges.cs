/*
 * Handles a worksheet's paste, row and column sizing, offset-to-cell lookups, outline grouping,
 * merging and reading of cell values and text. Almost every method passes its work on to stores
 * held on the sheet, mainly Rows, Columns, ChartObjects, Charts and Formulas. Paste fans one
 * source range out to each store's copy routine in turn, collects the names it meets into a
 * NameRegistry that CopyDefinedNames resolves at the end, and clears the shared ColumnIndexMap
 * before and after. The offset lookups walk visible rows or columns and subtract their sizes from
 * the offset. The value getters can turn serial numbers into DateTime or TimeSpan using the
 * per-cell kind map in Charts.RowHeights and, for cells of Unknown kind, the cell's number format.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    internal partial class Worksheet2 : DocumentBase, Worksheet3, IWorksheet2, IWorksheet4, GrapeCity.Documents.Excel.Drawing.IDrawingAnchor, GrapeCity.Documents.Excel.Drawing.IDrawingHost, ICalcHost
    {

        /// <summary>
        /// Copies the source block so its top-left lands at (row, column) on target. It throws
        /// InvalidOperationException when CanPasteRange refuses, and otherwise returns true. Each
        /// flag in pasteType turns on one group of stores. For example, a pasteType of Values alone
        /// copies only through ChartObjects.CopyCells: the Formats and Formulas branches are
        /// skipped and calculation is not switched off.
        /// </summary>
        public bool Paste(CellRange5 source, int row, int column, Worksheet2 target, PasteType pasteType = PasteType.Default)
        {
            if (!CanPasteRange(source, row, column, target))
                throw new InvalidOperationException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionInvalidPasteOperation);
            var values = (pasteType & PasteType.Values) == PasteType.Values;
            // Calculation is switched off on the target book only when Values is not requested and
            // calculation was on. It is switched back on near the end of the method, before the
            // registration of ranges that need recalculation.
            var disableUpdateDep = !values && target.Book.EnableCalculation;
            if (disableUpdateDep)
                target.Book.EnableCalculation = false;
            // ColumnIndexMap is shared state. It is emptied here and again before returning, so
            // the copy routines start from an empty map and leave none of their entries behind.
            ColumnIndexMap.Clear();
            // Gathers the defined names that the copied content refers to, from pivot tables,
            // validations and formula addresses. CopyDefinedNames brings them across once all the
            // stores have been copied.
            var names = new NameRegistry();
            var formats = (pasteType & PasteType.Formats) == PasteType.Formats;
            if (formats)
            {
                PivotTables.InsertRule(names, source, row, column, target.PivotTables);
                DataValidations.MoveTo(names, source, row, column, target.DataValidations);
                CellComments.CopyTo(source, row, column, target.CellComments);
                Sparklines.CopyRange(source, row, column, target.Sparklines);
                // Sheet-scoped names that fall in the source range are moved to the target's name
                // store here. The names merely referenced by the content are handled later through
                // the registry.
                Names.MoveTo(source, row, column, target.Names);
            }
            var formulas = (pasteType & PasteType.Formulas) == PasteType.Formulas;
            if (formulas)
            {
                // Every range address found in the source formulas goes into the registry, so the
                // names those formulas use exist on the target after CopyDefinedNames.
                foreach (var address in Formulas.GetRangeAddresses(source))
                    names.Names.Add(address);
            }
            // The cell contents are copied whatever the flags, with the Values and Formulas flags
            // passed on. The boolean returned decides whether the source and target ranges are
            // registered for recalculation at the end.
            var needRecalc = ChartObjects.CopyCells(source, row, column, target.ChartObjects, values, formulas);
            if (formats)
            {
                // Charts.TryCopyCell and Styles.TryCopy are skipped when OverlapsTable reports
                // that the source is part of a larger table on this sheet and the target layout
                // regions do not meet the destination block. The remaining format stores are
                // copied in every case.
                if (!OverlapsTable(source, new CellRange5(row, column, source.RowCount, source.ColumnCount), target))
                {
                    Charts.TryCopyCell(source, row, column, target.Charts);
                    Styles.TryCopy(source, row, column, target.Styles);
                }
                Tables.CopyTo(source, row, column, target.Tables);
                RowOptions.CopyTo(source, row, column, target.RowOptions);
                ColumnOptions.CopyTo(source, row, column, target.ColumnOptions);
                CellTypes.CopyTo(source, row, column, target.CellTypes);
                CellStyles.CopyTo(source, row, column, target.CellStyles);
                RowStyles.CopyTo(source, row, column, target.RowStyles);
                CellTexts.CopyTo(source, row, column, target.CellTexts);
                CellFormats.CopyTo(source, row, column, target.CellFormats);
                Conditions.MoveTo(source, row, column, target.Conditions);
                // Unlike most calls in this branch, this call is given this sheet, not target.
                Book.Styles.CopyStyles(source, row, column, this);
                Hyperlinks.MoveRange(source, row, column, this, target);
                Filters.CopyTo(source, row, column, target.Filters);
                ChartObjects.au(source, row, column, target.ChartObjects);
                PrintOptions.CopyTo(source, row, column, target.PrintOptions);
                Alignments.CopyTo(source, row, column, target.Alignments);
            }
            if (shapes != null && formats)
                shapes.CopyShapesToCell(source, row, column, target, true);
            if (backgroundPictures != null && formats)
                backgroundPictures.CopyShapesToCell(source, row, column, target, true);
            // && binds tighter than ||, so row sizes go across either when formats are pasted from
            // a whole-row source, or whenever RowHeights is set, even without Formats.
            if (formats && source.IsEntireRow || (pasteType & PasteType.RowHeights) == PasteType.RowHeights)
                Rows.CutRows(source.StartRow, source.RowCount, row, target.Rows);
            // Column widths follow the same rule: either formats are pasted from a whole-column
            // source, or ColumnWidths is set.
            if (formats && source.IsEntireColumn || (pasteType & PasteType.ColumnWidths) == PasteType.ColumnWidths)
                Columns.CutRows(source.StartColumn, source.ColumnCount, column, target.Columns);
            // Runs after every store has had the chance to add names to the registry, so this step
            // must stay after the copy steps above.
            CopyDefinedNames(target, names);
            if (disableUpdateDep)
                target.Book.EnableCalculation = true;
            // The ranges are registered only after calculation has been switched back on, so the
            // recalculation sees the restored setting.
            if (needRecalc)
            {
                Formulas.Register(source);
                var targetRange = new CellRange5(row, column, source.RowCount, source.ColumnCount);
                target.Formulas.Register(targetRange);
            }
            ColumnIndexMap.Clear();
            return true;
        }

        /// <summary>
        /// For each collected name, a sheet-level copy from this sheet is tried first, and only if
        /// the target sheet lacks the name and this sheet has it. A book-level copy follows when no
        /// sheet-level copy was made and the target book lacks the name. A name the target sheet
        /// already has therefore still reaches the book-level check. Each definition is added
        /// through Copy().
        /// </summary>
        private void CopyDefinedNames(Worksheet2 target, NameRegistry names)
        {
            foreach (var name in names.Names)
            {
                var isFound = false;
                // The test is made on the target's own names, so an existing definition there is
                // never overwritten. A name missing from both the sheet and the book of the source
                // is skipped without error.
                if (!target.Formulas.Names.ContainsName(name))
                {
                    CellFormat5 nameInfo = Formulas.Names[name];
                    if (nameInfo != null)
                    {
                        target.Formulas.Names.Add(nameInfo.Copy());
                        isFound = true;
                    }
                }
                if (!isFound && !target.Book.CellMap.Names.ContainsName(name))
                {
                    CellFormat5 bookNameInfo = Book.CellMap.Names[name];
                    if (bookNameInfo != null)
                        target.Book.CellMap.Names.Add(bookNameInfo.Copy());
                }
            }
        }

        /// <summary>
        /// Scans this sheet's tables, not the target's. It returns true for the first table that
        /// holds the source without being equal to it, provided the target sheet's layout ranges do
        /// not intersect targetRange. A source that matches a table exactly, or that no table
        /// holds, gives false.
        /// </summary>
        private bool OverlapsTable(CellRange5 source, CellRange5 targetRange, Worksheet2 targetSheet)
        {
            CalcOperand regions = targetSheet.GetLayoutRanges();
            foreach (GrapeCity.Documents.Excel.Core.Table.TableDefinition table in Tables.Tables)
            {
                if (table.Range.ContainsRange(source))
                {
                    if (!table.Range.Equals(source) && !regions.Intersects(targetRange))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Inserts count rows or count columns at index through the matching row or column model.
        /// Nothing is removed here.
        /// </summary>
        public void ResizeAxis(int index, int count, bool isRow)
        {
            if (isRow)
            {
                Rows.InsertRows(index, count);
            }
            else
            {
                Columns.InsertRows(index, count);
            }
        }

        /// <summary>
        /// The requested rows are limited to the groups that Charts.GetRowIndices reports. Each
        /// group gets one height, taken from the largest value Charts.GetColumnWidth returns for
        /// the group's entries.
        /// </summary>
        public void AutoFitRows(int row, int count)
        {
            CellRefSet rows = new CellRefSet();
            // The requested span goes through a CellRefSet first, so a count of zero or less
            // leaves the set empty and the method returns before doing any work.
            rows.Add(row, count, true);
            if (rows.Count == 0)
                return;
            CalcOperand blocks = new CalcOperand();
            foreach (IndexSpan span in rows)
                blocks.Add(new CellRange5(span.Start, 0, span.Length, 16384));
            var rowIndices = Charts.GetRowIndices();
            rowIndices.IntersectWith(blocks);
            blocks.Compact();
            var fonts = new RangeMap<int>();
            // Every cell starts with the font index of format 0, and the loop below then overlays
            // each entry's own font index.
            fonts.Fill(blocks, Charts.GetRowFormat(0).FontIndex);
            foreach (RowSpan<int> group in rowIndices)
            {
                foreach (RangeEntry<int> block in group.Entries)
                {
                    fonts.Set(new CellRange5(group.StartRow, block.Start, group.Count, block.Length), Charts.GetRowFormat(block.Value).FontIndex);
                }
            }
            foreach (RowSpan<int> group in rowIndices)
            {
                double height = 0d;
                foreach (RangeEntry<int> block in group.Entries)
                {
                    var blockHeight = Charts.GetColumnWidth(block.Value);
                    if (height < blockHeight)
                        height = blockHeight;
                }
                // This size is applied to the rows of the current group only, so each group keeps
                // its own fitted height.
                height = Math.Round(height * 1.1 * 4d) / 4d;
                Rows.SetSizes(group.StartRow, group.Length, height);
            }
        }
        public AnchorCollection<double> GetColumnSizes(RenderTarget target)
        {
            return Columns.GetSizes(target);
        }
        public double GetColumnWidth(int column, bool considerFilteredRowsAndUserHidden = true)
        {
            return Columns.GetSize(column, considerFilteredRowsAndUserHidden);
        }
        /// <summary>
        /// Adds up the widths of count consecutive columns starting at column. A count of zero or
        /// less gives 0.
        /// </summary>
        public double GetColumnWidth(int column, int count, bool considerFilteredRowsAndUserHidden = true)
        {
            double sum = 0d;
            for (int i = 0; i < count; i++)
                sum += Columns.GetSize(column + i, considerFilteredRowsAndUserHidden);
            return sum;
        }
        public double GetColumnWidthInUnits(RenderTarget target, int column, bool considerFilteredRowsAndUserHidden = true)
        {
            return Columns.GetSizeIn(target, column, considerFilteredRowsAndUserHidden);
        }
        /// <summary>
        /// Sums the per-column widths in the target's units one column at a time. A count of zero
        /// or less gives 0.
        /// </summary>
        public double GetColumnWidthInUnits(RenderTarget target, int column, int count, bool considerFilteredRowsAndUserHidden = true)
        {
            double sum = 0d;
            for (int i = 0; i < count; i++)
                sum += GetColumnWidthInUnits(target, column + i, considerFilteredRowsAndUserHidden);
            return sum;
        }
        public void SetBoolean(int column, int count, bool hidden)
        {
            Columns.SetHidden(column, count, hidden, true);
        }
        public void HideColumns(IEnumerable<IndexSpan> spans, bool hidden)
        {
            Columns.SetHidden(spans, hidden);
        }
        public void SetDouble(int column, int count, double value)
        {
            Columns.SetSizeInUnits(column, count, value);
        }
        /// <summary>
        /// The cast throws InvalidCastException if Columns is not a RowModel. SetRowHeightChecked
        /// then handles the columns as its index range.
        /// </summary>
        public void SetDoubleValue(int column, int count, double value)
        {
            ((RowModel)Columns).SetRowHeightChecked(column, count, value);
        }
        public AnchorCollection<double> GetNumericSeries(RenderTarget target)
        {
            return Rows.GetSizes(target);
        }
        public double GetAverage(RenderTarget target, int row, bool considerFilteredRowsAndUserHidden = true)
        {
            return Rows.GetSizeIn(target, row, considerFilteredRowsAndUserHidden);
        }
        /// <summary>
        /// Each row is measured for RenderTarget.Pdf, whatever target the caller uses elsewhere. A
        /// count of zero or less gives 0.
        /// </summary>
        public double GetRowSum(int row, int count, bool considerFilteredRowsAndUserHidden = true)
        {
            double sum = 0d;
            for (int i = 0; i < count; i++)
            {
                sum += GetAverage(RenderTarget.Pdf, row + i, considerFilteredRowsAndUserHidden);
            }
            return sum;
        }

        /// <summary>
        /// Clears any size overrides before setting the new height. A height of zero or less also
        /// sets the secondary flag on these rows, and a positive height clears it. The height comes
        /// in pixels (the sheet's pixel setters) and is kept in points.
        /// </summary>
        public void SetNumber2(int row, int count, double height)
        {
            Rows.HeightOverrideValue.ClearRange(row, count);
            // The pixel value is stored in points at 96 pixels per 72 points. For example, 20
            // pixels is stored as 15 and 32 pixels as 24.
            Rows.SetSizes(row, count, height * 72d / 96d);
            if (height <= 0d)
                Rows.SetSecondaryFlag(row, count, true);
            else
                Rows.SetSecondaryFlag(row, count, false);
        }

        /// <summary>
        /// Walks from row 0 over up to 1048576 rows, the full row count of a sheet. Rows whose
        /// hidden state is true are skipped, and a null state counts as visible. Each visible row's
        /// Pdf height is subtracted from the offset. For example, with heights 15 and 15 and an
        /// offset of 20, the remainder is 5 after row 0 and -10 after row 1, so the result is row 1
        /// with remainder 5.
        /// </summary>
        public int GetRowAt(double offset, RenderTarget target, out double remainder)
        {
            var next = (double)offset;
            // Used only when the walk ends without reaching the offset. A RowCount of zero or less
            // becomes int.MaxValue.
            int rows = this.RowCount <= 0 ? int.MaxValue : this.RowCount;
            for (int i = 0; i < 1048576; i++)
            {
                bool? hidden = Rows.GetHiddenState(i, 1);
                if (!hidden.HasValue || !hidden.Value)
                {
                    var rowHeight = GetAverage(RenderTarget.Pdf, i, true);
                    next -= rowHeight;
                    // An offset that lands on a row boundary, as judged by
                    // NumericExtensions.IsNearZero for the target, gives the next row with
                    // remainder 0. An offset of exactly 15 with a first row of 15 therefore
                    // returns 1.
                    if (NumericExtensions.IsNearZero(next, target))
                    {
                        remainder = 0d;
                        return i + 1;
                    }
                    if (next < 0d)
                    {
                        // Adding the row's height back gives the distance from the top of row i to
                        // the offset.
                        remainder = next + rowHeight;
                        return i;
                    }
                }
            }
            remainder = 0d;
            return rows;
        }
        public int GetRowIndexAt(double offset, RenderTarget target)
        {
            return GetRowAt(offset, target, out _);
        }
        public int GetColumnIndexAt(double offset, RenderTarget target)
        {
            return GetColumnAt(offset, target, out _);
        }
        /// <summary>
        /// Does the same walk as GetRowAt over up to 16384 columns. Widths come from
        /// GetHeightInPoints, and for Pdf they are converted with FontMetrics.PointsToPixels. A
        /// column that ends exactly at the offset gives the next index with remainder 0.
        /// </summary>
        public int GetColumnAt(double offset, RenderTarget target, out double remainder)
        {
            var next = (double)offset;
            GetCharWidth(target);
            // The fallback result when the offset lies beyond every visible column. A ColumnCount
            // of zero or less becomes int.MaxValue.
            int cols = this.ColumnCount <= 0 ? int.MaxValue : this.ColumnCount;
            for (int i = 0; i < 16384; i++)
            {
                bool? hidden = Columns.GetHiddenState(i, 1);
                if (!hidden.HasValue || !hidden.Value)
                {
                    double columnWidth = 0d;
                    if (target == RenderTarget.Pdf)
                        columnWidth = FontMetrics.PointsToPixels(GetHeightInPoints(target, i), -1);
                    else
                        columnWidth = GetHeightInPoints(target, i);

                    next -= columnWidth;
                    if (NumericExtensions.IsNearZero(next, target))
                    {
                        remainder = 0d;
                        return i + 1;
                    }
                    if (next < 0d)
                    {
                        remainder = next + columnWidth;
                        return i;
                    }
                }
            }
            remainder = 0d;
            return cols;
        }
        /// <summary>
        /// Each edge of the rectangle is turned into an index, and the counts are end minus start
        /// plus one. For example, a top edge in row 2 and a bottom edge in row 5 give 4 rows. An
        /// edge that sits exactly on a boundary falls in the following row or column.
        /// </summary>
        public CellRange5 GetCellRange(RectD rect, RenderTarget target)
        {
            var rowStart = GetRowIndexAt(rect.Top, target);
            var columnStart = GetColumnIndexAt(rect.Left, target);
            var rowEnd = GetRowIndexAt(rect.Bottom, target);
            var columnEnd = GetColumnIndexAt(rect.Right, target);
            return new CellRange5(rowStart, columnStart, rowEnd - rowStart + 1, columnEnd - columnStart + 1);
        }
        /// <summary>
        /// Without a Book, DefaultColumnWidth is used, and for Pdf it is scaled by 96/72. For
        /// example, 8 becomes about 10.67. With a Book, the result is the book's own measurement
        /// for the target.
        /// </summary>
        public double GetCharWidth(RenderTarget target)
        {
            if (Book == null)
            {
                if (target == RenderTarget.Pdf)
                    return DefaultColumnWidth / 72d * 96d;
                return DefaultColumnWidth;
            }
            return Book.MeasureWidth(target);
        }
        /// <summary>
        /// Returns the row model's nullable hidden state for the span. IsHiddenAt reads a null
        /// result as false.
        /// </summary>
        public bool? GetBooleanCell(int row, int count)
        {
            return Rows.GetHiddenState(row, count);
        }
        public bool? GetLogicalCell(int column, int count)
        {
            return Columns.GetHiddenState(column, count);
        }
        /// <summary>
        /// Gives back the Descriptors set of the row or column model itself, with nothing built for
        /// the call.
        /// </summary>
        public CellRefSet CreateSpillInfo(bool rows)
        {
            if (rows)
                return Rows.Descriptors;
            return Columns.Descriptors;
        }
        public bool IsHiddenAt(int index, bool isRow)
        {
            if (isRow)
                return Rows.GetHiddenState(index, 1).GetValueOrDefault();
            return Columns.GetHiddenState(index, 1).GetValueOrDefault();
        }
        public void SetBooleanValue(int row, int count, bool hidden)
        {
            Rows.SetHidden(row, count, hidden, true);
        }
        public void HideRows(IEnumerable<IndexSpan> spans, bool hidden)
        {
            Rows.SetHidden(spans, hidden);
        }
        public void SetLogical(int row, int count, bool flag)
        {
            Rows.SetSecondaryFlag(row, count, flag);
        }
        public void ApplyDrawingPositions(CellRefSet spans, bool isRow, RangeAction action)
        {
            Pictures.ApplyPositions(spans, isRow, action);
        }
        public void ApplyDrawingSizes(CellRefSet spans, bool isRow, RangeAction action)
        {
            Pictures.ApplySizes(spans, isRow, action);
        }
        /// <summary>
        /// Passes true to GetDisplaySize for both axes.
        /// </summary>
        public double GetAxisSize(int index, bool isRow)
        {
            if (isRow)
                return Rows.GetDisplaySize(index, true);
            return Columns.GetDisplaySize(index, true);
        }
        /// <summary>
        /// Returns the sorted, duplicate-free start and end boundaries of style runs and of row
        /// size, descriptor and style runs. Each collapsed point contributes itself and the index
        /// after it.
        /// </summary>
        public List<int> GetUsedIndexes(UsedRangeType usedRange = UsedRangeType.All, AnchorCollection<int> styles = null)
        {
            var ret = new HashSet<int>();
            if ((usedRange & UsedRangeType.Style) == UsedRangeType.Style)
            {
                if (styles == null)
                    styles = Charts.GetIndexRanges();
                if (styles != null)
                {
                    foreach (RangeEntry<int> f in styles)
                    {
                        ret.Add(f.Start);
                        ret.Add(f.End);
                    }
                }
            }
            if ((usedRange & UsedRangeType.Axis) == UsedRangeType.Axis)
            {
                foreach (RangeEntry<double> p in Rows.SizeRuns)
                {
                    ret.Add(p.Start);
                    ret.Add(p.End);
                }
                foreach (IndexSpan p in Rows.Descriptors)
                {
                    ret.Add(p.Start);
                    ret.Add(p.End);
                }
                foreach (RangeEntry<int> p in Rows.at)
                {
                    ret.Add(p.Start);
                    ret.Add(p.End);
                }
                foreach (int p in Rows.CollapsedPoints)
                {
                    // A collapsed point p gives both p and p + 1. For example, 7 adds 7 and 8,
                    // which marks it as a run of length one.
                    ret.Add(p);
                    ret.Add(p + 1);
                }
            }
            var r = ret.ToList();
            r.Sort();
            return r;
        }
        /// <summary>
        /// Collects column boundaries in the same way as GetUsedIndexes does for rows. Before the
        /// style boundaries are read, adjacent style entries that hold the same value are joined,
        /// so that a gap between them adds no boundaries.
        /// </summary>
        public List<int> GetUsedIndexesByType(UsedRangeType usedRange = UsedRangeType.All)
        {
            var ret = new HashSet<int>();
            if ((usedRange & UsedRangeType.Style) == UsedRangeType.Style)
            {
                AnchorCollection<int> styles = Charts.GetIndexRanges();
                if (styles != null)
                {
                    // The walk goes backwards and fills the gap between neighbours that share a
                    // value. For example, [0,3) holding 5 and [6,8) holding 5 give SetValue(3, 3,
                    // 5), which fills columns 3 to 5, so the boundaries become 0 and 8 once the
                    // runs join.
                    for (int i = styles.Count - 1; i > 0; i--)
                    {
                        if (styles[i].Value == styles[i - 1].Value)
                        {
                            var start = styles[i - 1].End;
                            var d = styles[i].Start - styles[i - 1].End;
                            styles.SetValue(start, d, styles[i - 1].Value);
                        }
                    }

                    foreach (RangeEntry<int> f in styles)
                    {
                        ret.Add(f.Start);
                        ret.Add(f.End);
                    }
                }
            }
            if ((usedRange & UsedRangeType.Axis) == UsedRangeType.Axis)
            {
                foreach (RangeEntry<double> p in Columns.SizeRuns)
                {
                    ret.Add(p.Start);
                    ret.Add(p.End);
                }
                foreach (IndexSpan p in Columns.Descriptors)
                {
                    ret.Add(p.Start);
                    ret.Add(p.End);
                }
                foreach (RangeEntry<int> p in Columns.at)
                {
                    ret.Add(p.Start);
                    ret.Add(p.End);
                }
                foreach (int p in Columns.CollapsedPoints)
                {
                    ret.Add(p);
                    ret.Add(p + 1);
                }
            }
            var r = ret.ToList();
            r.Sort();
            return r;
        }
        /// <summary>
        /// The value is kept in the row model's ShowHeaders flag. ProtectDrawingObjects below uses
        /// the column model's flag in the same way.
        /// </summary>
        public bool ProtectContents
        {
            get
            {
                return Rows.ShowHeaders;
            }
            set
            {
                Rows.ShowHeaders = value;
            }
        }
        public bool ProtectDrawingObjects
        {
            get
            {
                return Columns.ShowHeaders;
            }
            set
            {
                Columns.ShowHeaders = value;
            }
        }
        /// <summary>
        /// Reads the row model's MaxLevel. ColumnCustomCount reads the same value from the column
        /// model.
        /// </summary>
        public int FirstVisibleRow
        {
            get
            {
                return Rows.MaxLevel;
            }
        }
        public int ColumnCustomCount
        {
            get
            {
                return Columns.MaxLevel;
            }
        }

        /// <summary>
        /// Reads and writes the zoomLevel field directly, with no range check.
        /// </summary>
        public int SheetIndex
        {
            get
            {
                return zoomLevel;
            }
            set
            {
                zoomLevel = value;
            }
        }
        public bool IsRowHidden(int row)
        {
            return Rows.IsCollapsed(row);
        }
        public bool IsColumnHidden(int column)
        {
            return Columns.IsCollapsed(column);
        }
        /// <summary>
        /// Toggles the outline groups at row in the row model and at col in the column model.
        /// </summary>
        public void ResetCell(int row, int col)
        {
            Rows.ToggleGroupsAt(row);
            Columns.ToggleGroupsAt(col);
        }
        /// <summary>
        /// A range that spans entire rows adds only its rows, and one that spans entire columns
        /// adds only its columns. Any other range adds both. A whole-sheet range matches the first
        /// test, so it adds rows only. Both sets are then removed through RemoveRangesFrom.
        /// </summary>
        public void ApplyRanges(IEnumerable<CellRange5> ranges)
        {
            CellRefSet rowSet = new CellRefSet(), columnSet = new CellRefSet();
            foreach (var block in ranges)
            {
                if (block.IsEntireRow)
                    rowSet.Add(block.Row, block.RowCount, true);
                else if (block.IsEntireColumn)
                    columnSet.Add(block.Column, block.ColumnCount, true);
                else
                {
                    rowSet.Add(block.Row, block.RowCount, true);
                    columnSet.Add(block.Column, block.ColumnCount, true);
                }
            }
            Rows.RemoveRangesFrom(rowSet);
            Columns.RemoveRangesFrom(columnSet);
        }
        /// <summary>
        /// Any range that does not span entire rows goes to the column model, including an ordinary
        /// block of cells. Only whole-row ranges go to the row model.
        /// </summary>
        public void ApplyRange(CellRange5 range)
        {
            if (!range.IsEntireRow)
                Columns.AddHiddenRows(range.Column, range.ColumnCount);
            else
                Rows.AddHiddenRows(range.Row, range.RowCount);
        }
        /// <summary>
        /// Applies the same row or column choice as ApplyRange. The used data cells inside the
        /// range are then registered with Formulas, so that formulas depending on them are
        /// recalculated. An empty used range registers nothing.
        /// </summary>
        public void ClearRange(CellRange5 range)
        {
            if (!range.IsEntireRow)
                Columns.RemoveHiddenRows(range.Column, range.ColumnCount);
            else
                Rows.RemoveHiddenRows(range.Row, range.RowCount);
            CellRange5 modified = GetUsedRange(UsedRangeType.Data, range, ExportMode.Default, false);
            if (!modified.IsEmpty)
            {
                Formulas.Register(modified);
            }
        }
        /// <summary>
        /// A whole-column range that is not also whole-row reads the column model's outline level
        /// index at its first column. A whole-row range reads the row model's index at its first
        /// row. Any other range throws InvalidOperationException.
        /// </summary>
        public int GetRowHeight(CellRange5 range)
        {
            if (range.IsEntireColumn && !range.IsEntireRow)
                return Columns.GetOutlineLevelIndex(range.Column);
            if (range.IsEntireRow)
                return Rows.GetOutlineLevelIndex(range.Row);
            throw new InvalidOperationException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionInvalidOperation);
        }
        /// <summary>
        /// Uses the same tests as GetRowHeight, but a range that is neither whole-row nor
        /// whole-column is ignored without an exception.
        /// </summary>
        public void SetRowHeight(CellRange5 range, int level)
        {
            if (range.IsEntireColumn && !range.IsEntireRow)
                Columns.SetOutlineLevels(range.Column, range.ColumnCount, level);
            else if (range.IsEntireRow)
                Rows.SetOutlineLevels(range.Row, range.RowCount, level);
        }
        /// <summary>
        /// Returns the group-summary test for index on the chosen axis. It makes no change.
        /// </summary>
        public bool SetHidden(bool isRow, int index)
        {
            if (isRow)
                return Rows.IsRowInGroupSummary(index);
            return Columns.IsRowInGroupSummary(index);
        }
        /// <summary>
        /// Collapses or expands the group at the range's first column, or at its first row for
        /// whole-row ranges. The used data cells of the range are then registered with Formulas for
        /// recalculation.
        /// </summary>
        public void SetRangeHidden(CellRange5 range, bool collapsed)
        {
            if (!range.IsEntireRow)
                Columns.SetGroupCollapsed(range.Column, collapsed);
            else
                Rows.SetGroupCollapsed(range.Row, collapsed);
            CellRange5 modified = GetUsedRange(UsedRangeType.Data, range, ExportMode.Default, false);
            if (!modified.IsEmpty)
            {
                Formulas.Register(modified);
            }
        }
        public void ClearCells(CellRange5 range)
        {
            ChartObjects.AddRange2(range);
        }

        public IEnumerable<CellRange5> SplitRange(CellRange5 range)
        {
            return ChartObjects.GetRangeOverlaps(range);
        }

        public IEnumerable<CellRange5> GetCells(CalcOperand ranges)
        {
            return ChartObjects.GetRangeSetOverlaps(ranges);
        }

        public IEnumerable<CellRange5> GetCells(bool flag)
        {
            return ChartObjects.GetMergedRanges(flag);
        }

        public bool HasMerges(IEnumerable<CellRange5> ranges)
        {
            return ChartObjects.CanMergeRanges(ranges);
        }

        public CellRange5 GetCellRegion(int row, int column)
        {
            return ChartObjects.GetRangeAt2(row, column);
        }
        /// <summary>
        /// Both tests must pass: Conditions must report the area as free, and ChartObjects must
        /// contain the ranges. Merge throws when this is false.
        /// </summary>
        public bool IsMerged(IEnumerable<CellRange5> ranges)
        {
            return Conditions.IsAreaFree(ranges)
                && ChartObjects.ContainsRanges(ranges);
        }
        /// <summary>
        /// Runs inside a CellMap batch that is closed by the using block, even when the
        /// precondition throws. Each feature store merges in turn, and the selection is updated
        /// last.
        /// </summary>
        public void Merge(IEnumerable<CellRange5> ranges, bool rowsShifted = false)
        {
            using (Book.CellMap.BeginBatch(true, true))
            {
                if (!IsMerged(ranges))
                    throw new InvalidOperationException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionInvalidOperation);
                if (rowsShifted)
                {
                    // With rowsShifted, each range is split into single-row ranges that keep its
                    // columns. For example, a range with StartRow 2 and EndRow 5 becomes three
                    // one-row ranges for rows 2, 3 and 4.
                    List<CellRange5> newRanges = new List<CellRange5>();
                    foreach (var item in ranges)
                    {
                        for (int r = item.StartRow; r < item.EndRow; r++)
                        {
                            newRanges.Add(new CellRange5(r, item.Column, 1, item.ColumnCount));
                        }
                    }
                    ranges = newRanges;
                }

                CellComments.Merge(ranges);
                Sparklines.Merge(ranges);
                Names.Validate(ranges);
                Charts.RemoveItems(ranges);
                CellTypes.Merge(ranges);
                CellStyles.Merge(ranges);
                CellIndexes.Merge(ranges);
                Alignments.Merge(ranges);
                RowStyles.Merge(ranges);
                Styles.AddCells(ranges);
                DataValidations.Validate(ranges);
                PivotTables.MergeRanges(ranges);
                ChartObjects.MergeRanges(ranges);
                Filters.Merge(ranges);
                if (ranges.Any())
                {
                    // The selection is replaced only when part of it lies outside the merged
                    // ranges. The active cell then moves to the start of the first range, with the
                    // row in X and the column in Y.
                    CalcOperand oldSelection = new CellRangeList(Selection.Ranges).ToGrid();
                    CalcOperand newSelection = new CellRangeList(ranges).ToGrid();
                    oldSelection.Subtract(newSelection);
                    if (!oldSelection.IsEmpty)
                    {
                        Selection.ActiveCell = new IntPoint { X = ranges.First().Row, Y = ranges.First().Column };
                        Selection.Ranges = ranges.ToList();
                    }
                }
            }
        }
        /// <summary>
        /// Registers the range through ChartObjects.AddRange2. It then applies horizontal and
        /// vertical centring with wrapping, and sets Flags so that only those three alignment
        /// properties count as set.
        /// </summary>
        public void CenterRange(CellRange5 range)
        {
            ChartObjects.AddRange2(range);
            CellFormat4 format = new CellFormat4();
            format.Alignment = new AlignmentInfo();
            format.Alignment.HorizontalAlignment = HorizontalAlignment.Center;
            format.Alignment.VerticalAlignment = VerticalAlignment.Center;
            format.Alignment.WrapText = true;
            format.Alignment.Flags = AlignmentProperties.HAlignment | AlignmentProperties.VAlignment | AlignmentProperties.WrapText;
            format.Trim();
            Charts.SetCellFormat(range, format);
        }
        /// <summary>
        /// Runs in a CellMap batch whose second argument is false, unlike Merge. ChartObjects is
        /// updated first, and then the cells that were covered by each merge are cleared.
        /// </summary>
        public void Unmerge(IEnumerable<CellRange5> ranges)
        {
            using (Book.CellMap.BeginBatch(true, false))
            {
                ChartObjects.SetRangesCache(ranges);
                RefreshBorders(ranges);
            }
        }
        /// <summary>
        /// Clears every cell of the range except the top-left one, in two parts. For example, a 3x2
        /// range at (1, 1) clears column 1 of rows 2 and 3, then column 2 of rows 1 to 3. A range
        /// of a single row or column clears only the part whose count is above one.
        /// </summary>
        private void RefreshBorders(IEnumerable<CellRange5> ranges)
        {
            foreach (var r in ranges)
            {
                if (r.RowCount > 1)
                    ClearCells(new CellRange5(r.Row + 1, r.Column, r.RowCount - 1, 1), null);
                if (r.ColumnCount > 1)
                    ClearCells(new CellRange5(r.Row, r.Column + 1, r.RowCount, r.ColumnCount - 1), null);
            }
        }
        public CellRange5 GetMergeArea(CellRange5 range, bool flag)
        {
            return ChartObjects.GetRangeRows(range, flag);
        }
        public CellRange5? FindCell(int row, int column)
        {
            return ChartObjects.GetRangeNullable(row, column);
        }
        public void ResetCells()
        {
            ChartObjects.ResetBeginning();
        }
        public ValueFlags GetCellData(int row, int column)
        {
            return ChartObjects.GetShapeAt(row, column);
        }
        public bool HasValues(IEnumerable<CellRange5> ranges)
        {
            // Returns false for an empty sequence, and otherwise true as soon as one range passes
            // IsInsideRange.
            return ranges.Any() && ranges.Any(IsInsideRange);
        }
        /// <summary>
        /// Returns true when any range overlaps. Otherwise the spill store is consulted, but only
        /// when Formulas.HasCircularRef is set, and in that case Formulas is first enabled as a
        /// side effect.
        /// </summary>
        public bool HasFormulas(IEnumerable<CellRange5> ranges)
        {
            if (ranges.Any())
            {
                if (ranges.Any(HasOverlap))
                    return true;
                if (!Formulas.HasCircularRef)
                    return false;
                Formulas.SetEnabled(true);
                return ChartObjects.SpillStore.ContainsAny(ranges);
            }
            return false;
        }
        /// <summary>
        /// Searches every range group for the cell. Note that ContainsCell takes the column before
        /// the row. If no group holds the cell, the spill store is searched when HasCircularRef is
        /// set, and otherwise the result is CellRange5.Empty.
        /// </summary>
        public CellRange5 GetCellRange(int row, int column)
        {
            foreach (List<CellRange5> group in ChartObjects.RangeGroups.Values)
            {
                foreach (var range in group)
                {
                    if (range.ContainsCell(column, row))
                        return range;
                }
            }
            if (!Formulas.HasCircularRef)
                return CellRange5.Empty;
            Formulas.SetEnabled(true);
            return ChartObjects.SpillStore.FindRange(row, column);
        }
        public string GetCellText(int row, int column, bool? formatted, bool useCache = false, bool legacyReader = false)
        {
            // Returns null when BoolCells has a model, its cell test succeeds and PageSetup holds
            // a formula value for the cell. Otherwise the text comes from ChartObjects.
            if (!BoolCells.e.Model.IsEmpty && BoolCells.e.GetCellValue(row, column) && PageSetup.GetFormulaValue(row, column) != null)
            {
                return null;
            }
            return ChartObjects.GetFormattedText(row, column, formatted, useCache, legacyReader);
        }
        public int GetCellIndex(int row, int column)
        {
            return ChartObjects.GetFormulaIdAt(row, column);
        }
        /// <summary>
        /// A negative formula id means the cell is not hidden. Otherwise the cell's sheet format
        /// decides, through Protection.IsHidden.
        /// </summary>
        public bool IsCellHidden(int row, int column)
        {
            int index = GetCellIndex(row, column);
            if (index < 0)
                return false;
            return Book.GetSheetFormat(index).Protection.IsHidden;
        }
        public string GetRangesText(IList<CellRange5> ranges)
        {
            return Charts.BuildFormula(ranges);
        }
        public void SetRangesFormula(IEnumerable<CellRange5> ranges, string text)
        {
            Charts.AssignText(ranges, text);
        }
        /// <summary>
        /// Normalizes the requested range and clips it to the union of two bounds: those from
        /// ChartObjects.GetBounds and those covered by the style index map. Style ends are
        /// exclusive, so one is subtracted to get the last index.
        /// </summary>
        public CellRange5 CreateRange(int row, int column, int rowCount, int columnCount)
        {
            ChartObjects.GetBounds(out int minFirst, out int maxFirst, out int minSecond, out int maxSecond);
            int styleMinFirst = int.MaxValue;
            int styleMaxFirst = 0;
            int styleMinSecond = -1;
            int styleMaxSecond = 0;
            RangeMap<int> indices = Charts.GetIndices();
            if (indices != null && indices.Count > 0)
            {
                // The first and last row spans give the bounds on one axis. The first and last
                // entries of each span give the bounds on the other.
                styleMinSecond = indices[0].StartRow;
                styleMaxSecond = indices[indices.Count - 1].EndRow - 1;
                foreach (RowSpan<int> group in indices)
                {
                    RangeEntry<int> first = group.Entries[0];
                    if (styleMinFirst > first.Start)
                        styleMinFirst = first.Start;
                    RangeEntry<int> last = group.Entries[group.Entries.Count - 1];
                    if (styleMaxFirst < last.End - 1)
                        styleMaxFirst = last.End - 1;
                }
            }
            int firstStart = Math.Min(minFirst, styleMinFirst);
            int firstEnd = Math.Max(maxFirst, styleMaxFirst);
            int secondStart = Math.Min(minSecond, styleMinSecond);
            int secondEnd = Math.Max(maxSecond, styleMaxSecond);
            CellRange5 bounds = new CellRange5(firstStart, secondStart, firstEnd - firstStart + 1, secondEnd - secondStart + 1);
            CellRange5 result = new CellRange5(row, column, rowCount, columnCount);
            result.Normalize();
            result.Intersect(bounds);
            return result;
        }
        /// <summary>
        /// Reads the per-cell kind from Charts.RowHeights. TimeSpan and DateTime count as dates.
        /// Unknown counts as a date only when the value is a double and the cell's format treats it
        /// as a date or time. Double, other kinds and values of zero or less count as no date.
        /// </summary>
        public bool IsDateCell(int row, int col)
        {
            int index = Charts.RowHeights.GetValue(row, col);

            if (index > 0)
            {
                ValueKind3 kind = (ValueKind3)index;
                switch (kind)
                {
                    case ValueKind3.Unknown:
                        {
                            var o = ChartObjects.GetValue(row, col, true);
                            if (o is double)
                            {
                                var doubleValue = (double)o;
                                var formula = ChartObjects.GetFormula(row, col);
                                return Charts.Options.Parse(formula, Book.Culture).GetFormatter().IsDateTimeFormat(doubleValue);
                            }
                            return false;
                        }
                    case ValueKind3.TimeSpan:
                        return true;
                    case ValueKind3.DateTime:
                        return true;
                    case ValueKind3.Double:
                        return false;
                    default:
                        return false;
                }
            }
            return false;
        }

        /// <summary>
        /// The r1 and c1 arguments are counts, not end indexes, as the callers pass them. Only
        /// cells whose kind entry meets the block are visited, and array positions are found by
        /// subtracting the block's origin.
        /// </summary>
        void ConvertDateValues(int r0, int c0, int r1, int c1, object[,] x)
        {
            CellRange5 util = new CellRange5(r0, c0, r1, c1);
            RangeMap<int> kinds = Charts.RowHeights;
            if (kinds.Intersects(util))
            {
                // The kind map is cloned before it is narrowed, so the sheet's own map is left
                // untouched.
                RangeMap<int> kk = kinds.Clone();
                kk.IntersectWith(util);
                kk.Compact();
                for (int s0bi = 0; s0bi < kk.Count; ++s0bi)
                {
                    RowSpan<int> c = kk[s0bi];
                    for (int cIndex = c.StartRow; cIndex < c.EndRow; ++cIndex)
                    {
                        int arrayRow = cIndex - util.Row;
                        for (int s1bi = 0; s1bi < c.Entries.Count; ++s1bi)
                        {
                            RangeEntry<int> d = c.Entries[s1bi];
                            for (int columnIndex = d.Start; columnIndex < d.End; ++columnIndex)
                            {
                                int arrayColumn = columnIndex - util.Column;
                                double val0;
                                object val1 = x[arrayRow, arrayColumn];
                                if (val1 is double)
                                {
                                    val0 = (double)val1;
                                    // Numbers at or past either bound are left as doubles, without
                                    // looking up the kind.
                                    if (val0 >= 2958466d || val0 <= -657435d)
                                    {
                                        x[arrayRow, arrayColumn] = val0;
                                        continue;
                                    }
                                    ValueKind3 index = (ValueKind3)kinds.GetValue(cIndex, columnIndex);
                                    switch (index)
                                    {
                                        case ValueKind3.TimeSpan:
                                            // Serial values are counted in days, so 1.5 becomes a
                                            // TimeSpan of one day and twelve hours.
                                            x[arrayRow, arrayColumn] = TimeSpan.FromDays(val0);
                                            continue;
                                        case ValueKind3.DateTime:
                                            x[arrayRow, arrayColumn] = OleDateConverter.ToDateTime(val0);
                                            continue;
                                        case ValueKind3.Unknown:
                                            break;
                                        default:
                                            // Kinds other than TimeSpan, DateTime and Unknown
                                            // leave the double unchanged. Only Unknown goes on to
                                            // the format check below.
                                            continue;
                                    }
                                    var formula = ChartObjects.GetFormula(cIndex, columnIndex);
                                    TextFormatter nf = Charts.Options.Parse(formula, Book.Culture).GetFormatter();
                                    if (nf.IsTimeSpanFormat(val0))
                                    {
                                        x[arrayRow, arrayColumn] = TimeSpan.FromDays(val0);
                                    }
                                    else if (nf.IsDateTimeFormat(val0))
                                    {
                                        x[arrayRow, arrayColumn] = OleDateConverter.ToDateTime(val0);
                                    }
                                }
                            }
                        }

                    }

                }
            }
        }
        /// <summary>
        /// Converts one serial number using the same rules as ConvertDateValues. For an Unknown
        /// cell, the number format is tried for a time span before a date. A value that matches
        /// neither test comes back as the same double.
        /// </summary>
        public object SetNumber(int row0based, int col0based, double _doubleValue)
        {
            if (_doubleValue >= 2958466d || _doubleValue <= -657435d)
            {
                return _doubleValue;
            }

            ValueKind3 index = (ValueKind3)Charts.RowHeights.GetValue(row0based, col0based);
            switch (index)
            {
                case ValueKind3.TimeSpan:
                    return TimeSpan.FromDays(_doubleValue);
                case ValueKind3.DateTime:
                    return OleDateConverter.ToDateTime(_doubleValue);
                case ValueKind3.Unknown:
                    var formula = ChartObjects.GetFormula(row0based, col0based);
                    TextFormatter nf = Charts.Options.Parse(formula, Book.Culture).GetFormatter();
                    if (nf.IsTimeSpanFormat(_doubleValue))
                    {
                        return TimeSpan.FromDays(_doubleValue);
                    }
                    if (nf.IsDateTimeFormat(_doubleValue))
                    {
                        return OleDateConverter.ToDateTime(_doubleValue);
                    }
                    break;
            }
            return _doubleValue;
        }
        /// <summary>
        /// Only double values are converted, and only when convertTime is set. Values of any other
        /// type are returned as ChartObjects gave them.
        /// </summary>
        public object GetCellValue(int row0basedIx, int col0basedIx, bool convertTime = false, bool useFormat = true)
        {
            var t = ChartObjects.GetValue(row0basedIx, col0basedIx, useFormat);
            if (t is double)
            {
                if (convertTime)
                    t = SetNumber(row0basedIx, col0basedIx, (double)t);
            }
            return t;
        }
        /// <summary>
        /// Reads the raw cell store without creating a cell. A missing cell gives null, and a
        /// formula cell gives its computed value, not the stored formula.
        /// </summary>
        public object GetCellObject(int row0based, int col0based, bool convertTime = false)
        {
            global::CellData cell = PageSetup.CellStore.GetCell(row0based, col0based, false);
            if (cell == null)
                return null;
            if (cell.Kind == ValueKind2.Formula)
                return PageSetup.GetFormulaValue(row0based, col0based);
            return cell.GetValue();
        }

        public IndexedValue GetCellTarget(int row0based, int col0based)
        {
            return ChartObjects.GetCellValueInfo(row0based, col0based);
        }
        public IEnumerable<object> GetValues(IEnumerable<CellRange5> r, bool convertTime = false)
        {
            return new CellValueEnumerator(-2) { Sheet = this, Source = r, Reverse = convertTime };
        }
        /// <summary>
        /// The array is indexed from zero at the requested origin. ConvertDateValues then replaces
        /// date and time serials in place.
        /// </summary>
        public object[,] GetValuesArray(int row0basedStart, int col0basedStart, int row0basedCount, int col0basedCount, bool convertTime = false)
        {
            var value = ChartObjects.GetValueBlock(row0basedStart, col0basedStart, row0basedCount, col0basedCount);
            if (convertTime)
                ConvertDateValues(row0basedStart, col0basedStart, row0basedCount, col0basedCount, value);
            return value;
        }
        public object[,] GetTextArray(int row0basedStart, int col0basedStart, int row0basedCount, int col0basedCount, bool convertTime = false)
        {
            IEnumerable<IndexSpan> p = Columns.GetSpans(col0basedStart, col0basedCount, false);
            IEnumerable<IndexSpan> r = Rows.GetSpans(row0basedStart, row0basedCount, false);
            object[,] value = ChartObjects.GetValueArray(p, r);

            if (convertTime)
                ConvertDateValues(row0basedStart, col0basedStart, row0basedCount, col0basedCount, value);

            return value;
        }
        /// <summary>
        /// The array's size comes from the summed counts of the row and column spans. Each format
        /// block then fills rowGroup.d rows and indexBlock.Length columns. For example, a group
        /// with d of 2 and blocks of 3 and 1 columns fills a 2x3 area and then a 2x1 area next to
        /// it.
        /// </summary>
        public CellFormat4[,] GetRangeData(int row0basedStart, int col0basedStart, int row0basedCount, int col0basedCount)
        {
            IList<IndexSpan> p0 = Columns.GetSpans(col0basedStart, col0basedCount, false).ToList();
            IList<IndexSpan> r0 = Rows.GetSpans(row0basedStart, row0basedCount, false).ToList();
            var c0 = p0.ToList();

            var r1 = r0.ToList();
            var colCount = c0.Sum(span => span.Count);
            var returnValue = new CellFormat4[r1.Sum(span => span.Count), colCount];
            // FindRanges takes the row spans first; its bands are rows and their entries columns.
            var array = FindRanges(r0, p0, false);
            if (!array.IsEmpty)
            {
                int row0based = 0, column0based = 0;
                foreach (RowSpan<int> rowGroup in array)
                {
                    column0based = 0;
                    foreach (RangeEntry<int> indexBlock in rowGroup.Entries)
                    {
                        var xf = Book.GetSheetFormat(indexBlock.Value);
                        for (int p2 = 0; p2 < indexBlock.Length; p2++)
                        {
                            for (int p3 = 0; p3 < rowGroup.d; p3++)
                            {
                                returnValue[row0based + p3, column0based + p2] = xf;
                            }
                        }
                        column0based += indexBlock.Length;
                    }
                    row0based += rowGroup.d;
                }
            }
            return returnValue;
        }
        /// <summary>
        /// Clips the spans to the inclusive range from beg to end, of length end - beg + 1, and
        /// returns the count that remains. For example, with beg 4 and end 6, a span covering rows
        /// 0 to 9 gives 3.
        /// </summary>
        private int CountRows(int beg, int end, IList<IndexSpan> rBlocks)
        {
            CellRefSet cp = new CellRefSet(rBlocks);
            cp.Clip(beg, end - beg + 1);
            return cp.Count;
        }
        public string GetRangeText(int row0based, int col0based, int row0basedCount, int col0basedCount)
        {
            return FormatValue(row0based, col0based, row0basedCount, col0basedCount, false);
        }
        /// <summary>
        /// Builds the top-left cell's text. Null values, barcodes, shapes and reference values give
        /// an empty string. With raw set, any non-double value is returned through ToString.
        /// </summary>
        public string FormatValue(int row0based, int col0based, int row0basedCount, int col0basedCount, bool raw)
        {
            var cellValue = GetCellValue(row0based, col0based, false, true);
            if (cellValue == null || cellValue is BarcodeBase || cellValue is ShapeInfo || FontMetrics.IsReferenceValue(cellValue))
                return String.Empty;

            if (raw && !(cellValue is double))
                return cellValue.ToString();

            // For a block of more than one cell, every cell must equal the top-left value,
            // otherwise the result is empty. A 2x2 block holding 5, 5, 5 and 6 therefore gives an
            // empty string.
            if (row0basedCount > 1 || col0basedCount > 1)
            {
                var v = GetValuesArray(row0based, col0based, row0basedCount, col0basedCount, false);
                for (int r = 0; r < row0basedCount; r++)
                {
                    for (int c = 0; c < col0basedCount; c++)
                    {
                        if (!object.Equals(v[r, c], cellValue))
                            return String.Empty;
                    }
                }
            }
            if (cellValue is CalcError)
                return CalcErrors.GetErrorText((CalcError)cellValue);
            // A zero is shown as empty text when SheetView.ShowScrollBars is off.
            if (cellValue is double && (double)cellValue == 0d && !SheetView.ShowScrollBars)
                return String.Empty;
            RangeMap<string> p1 = GetCellFormatCodes(new CellRange5(row0based, col0based, row0basedCount, col0basedCount));
            string fmt = Book.GetSheetFormat(0).FormatCode;
            if (!p1.IsEmpty)
            {
                // The first format code found is kept only if every code group in the block has
                // the same key. If any differs, fmt becomes null and the value is formatted as
                // General. If the block has no codes at all, format 0's code is used.
                fmt = p1[0].Entries[0].Value;
                foreach (KeyValuePair<string, CalcOperand> p2 in p1.GroupByValue())
                {
                    if (fmt != p2.Key)
                    {
                        fmt = null;
                        break;
                    }
                }
            }

            string format = string.IsNullOrEmpty(fmt) ? "General" : fmt;
            // The width passed to the formatter is the first column's, measured for
            // RenderTarget.Screen.
            var width = GetHeightInPoints(RenderTarget.Screen, col0based);
            return FormatValue(format, cellValue, width);
        }
    }
}
