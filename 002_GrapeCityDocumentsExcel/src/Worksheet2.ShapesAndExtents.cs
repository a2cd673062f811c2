/*
 * Works out how far a worksheet's content reaches and handles comment shapes by cell range.
 * GetPrintMargins starts from the used range and raises its last row and column with one private
 * extent helper per object kind, then with axis spans, outline depth, the selection and fallback
 * sizes. Each helper returns a (row, column) tuple, with (0, 0) meaning nothing found. Picture and
 * threaded-comment shapes are found by whether their anchor range lies inside a given range, then
 * read, deleted or cloned from a template. CopyStateTo carries cached collections, view settings,
 * table bindings and user-defined cell objects over to a second Worksheet2.
 */
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Documents.Excel.Core.Table;
using GrapeCity.Documents.Excel.Resources;
using GrapeCity.Documents.Excel.Drawing;
using System;
using Microsoft.Extensions.Logging;

namespace GrapeCity.Documents.Excel
{
    internal partial class Worksheet2
        : DocumentBase, Worksheet3, IWorksheet2, IWorksheet4, GrapeCity.Documents.Excel.Drawing.IDrawingAnchor, GrapeCity.Documents.Excel.Drawing.IDrawingHost, ICalcHost
    {
        #region fields & constaints
        static readonly ILogger logger = AppLogger.CreateLogger<Worksheet2>();

        static readonly double DefaultRowHeight3 = 20;

        static readonly double DefaultColumnWidth = 5.0;

        static readonly string DefaultFormat = "General";

        static readonly string DefaultNumberFormat = "General";
        #endregion

        #region method

        /// <summary>
        /// Returns (lastRow, lastColumn) as a pair of counts. skipObjects leaves out shapes,
        /// sparklines, rules, comments, cell types, span lookups, validations and tables.
        /// skipValidationRanges leaves out only GetMergeExtent. lookupFlag is only passed to
        /// SpanIndexLookup. forcedSizeOnly ignores the selection ranges and, at the end, replaces
        /// the result with any forced sizes. Every step below can only raise a bound, except that
        /// final replacement.
        /// </summary>
        public Tuple<int, int> GetPrintMargins(bool skipObjects, bool lookupFlag, bool forcedSizeOnly, bool skipValidationRanges)
        {
            var usedRange = GetUsedRange(UsedRangeType.Data | UsedRangeType.Merge | UsedRangeType.PivotTable, null, ExportMode.Json, false);

            int lastRow = usedRange.EndRow;
            int lastCol = usedRange.EndColumn;

            if (!skipObjects)
            {
                var drawingUR = GetShapeExtent();

                var commentUR = GetExternalDataExtent();

                var ssingUr = GetFilterExtent();

                var sticksUr = GetChartExtent();

                var cellTypeUr = CellTypes.b();

                // Rows are raised by the lookup's EndIndex and columns by its StartIndex. Each
                // extent tuple feeds Item1 into rows and Item2 into columns.
                var spanLookup = new SpanIndexLookup(Charts, Rows.@as, lookupFlag);

                lastRow = Math.Max(lastRow, spanLookup.EndIndex);
                lastRow = Math.Max(lastRow, drawingUR.Item1);
                lastRow = Math.Max(lastRow, commentUR.Item1);
                lastRow = Math.Max(lastRow, ssingUr.Item1);
                lastRow = Math.Max(lastRow, sticksUr.Item1);
                lastRow = Math.Max(lastRow, cellTypeUr.Item1);

                lastCol = Math.Max(lastCol, spanLookup.StartIndex);
                lastCol = Math.Max(lastCol, drawingUR.Item2);
                lastCol = Math.Max(lastCol, commentUR.Item2);
                lastCol = Math.Max(lastCol, ssingUr.Item2);
                lastCol = Math.Max(lastCol, sticksUr.Item2);
                lastCol = Math.Max(lastCol, cellTypeUr.Item2);

                if (!skipValidationRanges)
                {
                    var validationUr = GetMergeExtent();
                    lastRow = Math.Max(lastRow, validationUr.Item1);
                    lastCol = Math.Max(lastCol, validationUr.Item2);
                }

                // A table's region is counted even where its cells are empty. Its row bound is
                // Range.g + Range.i and its column bound is Range.h + Range.j.
                foreach (TableDefinition table in Tables.Tables) //Check tableregion
                {
                    lastRow = Math.Max(table.Range.g + table.Range.i, lastRow);
                    lastCol = Math.Max(table.Range.h + table.Range.j, lastCol);
                }
            }

            // The active cell's X and Y are raised by one, so an active cell at X = 9 makes
            // lastRow at least 10.
            var selectionUr = Selection.ActiveCell;
            lastRow = Math.Max(lastRow, selectionUr.X + 1);
            lastCol = Math.Max(lastCol, selectionUr.Y + 1);

            var dvUr = RowOptions.b();

            lastRow = Math.Max(lastRow, dvUr.Item1);
            lastCol = Math.Max(lastCol, dvUr.Item2);

            var cformatUr = ColumnOptions.b();

            lastRow = Math.Max(lastRow, cformatUr.Item1);
            lastCol = Math.Max(lastCol, cformatUr.Item2);

            // Adding one means a sheet with outline depth 0 still reaches a bound of 1 here.
            lastRow = Math.Max(lastRow, Rows.OutlineDepth + 1);
            lastCol = Math.Max(lastCol, Columns.OutlineDepth + 1);

            // Only the last span of each list is read, so the spans are taken to be in ascending
            // order. The hidden-row span adds one to its iux, while the two spans above do not.
            var rowIni = Rows.ao;
            if (rowIni != null && rowIni.SpanCount > 0)
            {
                lastRow = Math.Max(rowIni[rowIni.SpanCount - 1].iux, lastRow);
            }

            var colIni = Columns.ao;
            if (colIni != null && colIni.SpanCount > 0)
            {
                lastCol = Math.Max(colIni[colIni.SpanCount - 1].iux, lastCol);
            }

            var rowHidden = Rows.ay;
            if (rowHidden != null && rowHidden.SpanCount > 0)
            {
                lastRow = Math.Max(rowHidden[rowHidden.SpanCount - 1].iux + 1, lastRow);
            }

            // When ForcedColumns is set it is a floor for rows. Otherwise a row bound of 0 or 1
            // falls back to 200. For example, an empty sheet whose active cell has X = 0 arrives
            // with lastRow = 1 and leaves with 200.
            if (ForcedColumns != null)
            {
                lastRow = Math.Max(lastRow, ForcedColumns.Value);
            }
            else if (lastRow == 0 || lastRow == 1)
            {
                lastRow = 200;
            }

            // Columns follow the same rule with DefaultRowHeight2 as the floor and 20 as the
            // fallback. This runs before the selection ranges, so a wide selection can still push
            // past 20.
            if (DefaultRowHeight2 != null)
            {
                lastCol = Math.Max(lastCol, DefaultRowHeight2.Value);
            }
            else if (lastCol == 0 || lastCol == 1)
            {
                lastCol = 20;
            }

            var multi = Selection.Ranges;
            // consider whole row/column/sheet
            if (multi != null && !forcedSizeOnly)
            {
                foreach (var item in multi)
                {
                    // A selection that neither spans whole rows or columns nor has Excel's full
                    // 1048576 rows or 16384 columns raises both bounds.
                    if (!item.IsEntireRow && !item.IsEntireColumn && item.RowCount != 1048576 && item.ColumnCount != 16384)
                    {
                        lastCol = Math.Max(lastCol, item.Column + item.ColumnCount);
                        lastRow = Math.Max(lastRow, item.Row + item.RowCount);
                    }
                    else
                    {
                        // Whole-row selections raise only the row bound and whole-column
                        // selections only the column bound. A whole-sheet selection raises
                        // neither. For example, entire rows with Row = 5 and RowCount = 5 give
                        // lastRow at least 10 and leave lastCol unchanged.
                        if (item.IsEntireRow || item.ColumnCount == 16384)
                        {
                            if (!item.IsEntireColumn && item.RowCount != 1048576)
                            {
                                lastRow = Math.Max(lastRow, item.Row + item.RowCount);
                            }
                        }
                        if (item.IsEntireColumn || item.RowCount == 1048576)
                        {
                            if (!item.IsEntireRow && item.ColumnCount != 16384)
                            {
                                lastCol = Math.Max(lastCol, item.Column + item.ColumnCount);
                            }
                        }
                    }
                }
            }

            // Plain assignment rather than Math.Max, so forced sizes can shrink the result
            // computed above.
            if (forcedSizeOnly)
            {
                if (ForcedColumns != null)
                {
                    lastRow = ForcedColumns.Value;
                }
                if (DefaultRowHeight2 != null)
                {
                    lastCol = DefaultRowHeight2.Value;
                }
            }

            return new Tuple<int, int>(lastRow, lastCol);
        }

        public void ClearRangesFormat(IEnumerable<CellRange5> ranges)
        {
            Conditions.ClearOverlappingItems(ranges);
        }

        /// <summary>
        /// Nothing happens for null or empty ranges, a null format, or when Conditions has no
        /// tables. The requested ranges are gathered into one CalcOperand first, so each pivot
        /// table is matched against the same set.
        /// </summary>
        public void SetRangesStyle(IEnumerable<CellRange5> ranges, CellFormat4 format)
        {
            if (ranges == null || !ranges.Any<CellRange5>() || format == null) return;
            if (!Conditions.Tables.Any()) return;
            var items = new CalcOperand();
            foreach (var item in ranges)
            {
                items.o(item);
            }
            foreach (PivotTableModel pivottable in Conditions.Tables)
            {
                // The table is refreshed when SelectionRanges is null, because the next step reads
                // it.
                if (pivottable.SelectionRanges == null)
                {
                    pivottable.Refresh();
                }
                // The table's selection set from aa() is combined with the requested ranges
                // through p. Tables whose result has j set are skipped.
                var rs = pivottable.SelectionRanges.aa();
                rs.p(items);
                if (rs.j) continue;
                foreach (CellRun r in rs)
                {
                    // Each run covers rows ivk up to ivl, excluding ivl, and each column span
                    // covers iux up to iuy, excluding iuy. SetCellFormat takes the column before
                    // the row.
                    for (int row = r.ivk; row < r.ivl; row++)
                    {
                        foreach (IndexSpan col in r.e)
                        {
                            for (int column = col.iux; column < col.iuy; column++)
                            {
                                pivottable.SetCellFormat(column, row, format);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns the lowest bottom edge and rightmost edge among the counted shapes into row and
        /// column indexes on the screen target. One is added to turn an index into a count.
        /// </summary>
        private Tuple<int, int> GetShapeExtent()
        {
            var shapes = Shapes;
            if (shapes == null) return new Tuple<int, int>(0, 0);
            // Only visible shapes count, and comment shapes count only when initially
            // visible, so hidden comments do not enlarge the extent.
            var list = shapes.Where(item => item.Visible
                    && (!(item is GrapeCity.Documents.Excel.Drawing.CommentShape2 comment) || comment.InitiallyVisible)).ToList();
            if (list.Count == 0) return new Tuple<int, int>(0, 0);
            var maxbottom = list.Max(item => item.Height + item.Top);
            var maxright = list.Max(item => item.Left + item.Width);
            var lastrow = GetRowIndexAt(maxbottom, RenderTarget.Screen) + 1;
            var lastcol = GetColumnIndexAt(maxright, RenderTarget.Screen) + 1;
            return new Tuple<int, int>(lastrow, lastcol);
        }

        /// <summary>
        /// Filters is cast through object, so a collection of any other type yields (0, 0) instead
        /// of an exception. Each sparkline's g.r raises the row and g.q raises the column.
        /// </summary>
        private Tuple<int, int> GetExternalDataExtent()
        {
            var sparklines = (object)Filters as SparklineGroupCollection;
            int lastrow = 0;
            int lastcol = 0;
            if (sparklines != null)
            {
                foreach (SparklineGroup item in sparklines.rd)
                {
                    foreach (Sparkline2 item1 in item.af)
                    {
                        lastrow = Math.Max(lastrow, item1.g.r);
                        lastcol = Math.Max(lastcol, item1.g.q);
                    }
                }
            }
            return new Tuple<int, int>(lastrow, lastcol);
        }

        /// <summary>
        /// Reads the conditional-format rules held in PivotTables. Unbounded ranges are skipped so
        /// that whole rows, whole columns or ranges reaching the sheet's limits do not stretch the
        /// extent.
        /// </summary>
        private Tuple<int, int> GetFilterExtent()
        {
            var sing = PivotTables;
            int lastrow = 0;
            int lastcol = 0;
            foreach (ConditionalFormat2 item in sing.Rules)
            {
                foreach (CellRange5 range in item.bu)
                {
                    if (!range.IsEntireRow && !range.IsEntireColumn && range.EndRow < 1048576 && range.EndColumn < 16384)
                    {
                        lastrow = Math.Max(lastrow, range.EndRow);
                        lastcol = Math.Max(lastcol, range.EndColumn);
                    }
                }
            }
            return new Tuple<int, int>(lastrow, lastcol);
        }

        /// <summary>
        /// Applies the same bounded-range filter to data validation ranges and returns (0, 0) when
        /// Rules is null. GetPrintMargins calls it unless skipValidationRanges is set.
        /// </summary>
        public Tuple<int, int> GetMergeExtent()
        {
            int lastrow = 0;
            int lastcol = 0;
            if (DataValidations.Rules != null)
            {
                foreach (DataValidationRule item in DataValidations.Rules)
                {
                    foreach (CellRange5 range in item.k)
                    {
                        if (!range.IsEntireRow && !range.IsEntireColumn && range.EndRow < 1048576 && range.EndColumn < 16384)
                        {
                            lastrow = Math.Max(lastrow, range.EndRow);
                            lastcol = Math.Max(lastcol, range.EndColumn);
                        }
                    }
                }
            }
            return new Tuple<int, int>(lastrow, lastcol);
        }

        /// <summary>
        /// Reads the row and column bounds straight from the comment sheet's f.n member, with no
        /// looping over comments.
        /// </summary>
        private Tuple<int, int> GetChartExtent()
        {
            CommentSheet commentSheet = (object)CellComments as CommentSheet;
            var lastrow = commentSheet.Comments.f.n.r;
            var lastcol = commentSheet.Comments.f.n.q;
            return new Tuple<int, int>(lastrow, lastcol);
        }

        /// <summary>
        /// Returns null rather than (0, 0) for a null shape. The c values of ao.n and ao.p are
        /// added for the horizontal position, and those of ao.o and ao.q for the vertical one. Each
        /// sum is then converted to an index plus one.
        /// </summary>
        private Tuple<int, int> GetShapeCellSpan(GrapeCity.Documents.Excel.Drawing.CommentShape shape)
        {
            if (shape == null) return null;
            var x1 = shape.ao.n.c;
            var x2 = shape.ao.p.c;
            var y1 = shape.ao.o.c;
            var y2 = shape.ao.q.c;
            var lastrow = GetRowIndexAt(y1 + y2, RenderTarget.Screen) + 1;
            var lastcol = GetColumnIndexAt(x1 + x2, RenderTarget.Screen) + 1;
            return new Tuple<int, int>(lastrow, lastcol);
        }

        /// <summary>
        /// Acts only when ForcedColumns has a value. Only the last range is checked, but when it
        /// starts past row count - 1 the whole selection is cleared. It is replaced by one range
        /// built from count - 1 and that range's StartColumn. For example, count = 100 and StartRow
        /// = 150 leave a single range at 99.
        /// </summary>
        private void LimitSelectionColumns(int count)
        {
            if (!ForcedColumns.HasValue) return;
            var multi = Selection.Ranges;
            if (multi == null || multi.Count == 0) return;
            var lastMulti = multi[multi.Count - 1];
            if (lastMulti.StartRow > count - 1)
            {
                multi.Clear();
                multi.Add(new CellRange5(count - 1, lastMulti.StartColumn, 1, 1));
            }
        }

        /// <summary>
        /// Mirrors LimitSelectionColumns for columns. It is gated by DefaultRowHeight2 and compares
        /// the last range's StartColumn with count - 1.
        /// </summary>
        private void LimitSelectionRows(int count)
        {
            if (!DefaultRowHeight2.HasValue) return;
            var multi = Selection.Ranges;
            if (multi == null || multi.Count == 0) return;
            var lastMulti = multi[multi.Count - 1];
            if (lastMulti.StartColumn > count - 1)
            {
                multi.Clear();
                multi.Add(new CellRange5(lastMulti.StartRow, count - 1, 1, 1));
            }
        }
        #endregion

        /// <summary>
        /// Gathers into one CalcOperand the cell-text ranges, when there are any, and the data
        /// range of each table that has a BindingPath. It also adds a range for every row whose
        /// value at column 0 in CellFormats.g has a non-null h, then the formula indexes from av().
        /// </summary>
        public CalcOperand BuildOccupiedRanges()
        {
            var rs = new CalcOperand();
            CalcOperand cf = this.CellTexts.e.Model.av();
            if (cf != null && cf.i > 0)
            {
                rs.n(cf);
            }

            foreach (TableDefinition table in this.Tables.Tables) //Check tableregion
            {
                if (table.BindingPath != null)
                {
                    CellRange5 region = table.DataRange;
                    rs.o(region);
                }
            }

            var cc1 = this.CellFormats.g;
            foreach (RowSpan<int> rowinterval in cc1.Model)
            {
                int startRow = rowinterval.ivn;
                int endRow = rowinterval.ivo;
                // Row intervals run from ivn up to ivo, excluding ivo. Each matching row adds a
                // CellRange5 with 1048576 as its third argument.
                for (int row = startRow; row < endRow; row++)
                {
                    var value = cc1.GetCellValue(0, row);
                    if (value != null && value.h != null)
                    {
                        rs.o(new CellRange5(0, row, 1048576, 1));
                    }
                }
            }
            var ssingRange = this.Formulas.GetIndexes(true);
            rs.v(ssingRange.av());
            return rs;
        }

        /// <summary>
        /// Each cached collection is passed through c with the target book's matching cache, rather
        /// than being assigned directly. A null cache on the source leaves the target's value
        /// untouched.
        /// </summary>
        public void CopyStateTo(Worksheet2 target)
        {
            target.autoGenerateColumns = this.autoGenerateColumns;
            if (this.cachedStyles != null)
                target.cachedStyles = this.cachedStyles.c(target.Book.DefaultCache);

            if (this.cachedFormats != null)
                target.cachedFormats = this.cachedFormats.c(target.Book.AlternateCache);

            if (this.borderCache != null)
                target.borderCache = this.borderCache.c(target.Book.BorderCache);

            if (this.styleCache != null)
                target.styleCache = this.styleCache.c(target.Book.StyleCache);

            // Tables are matched by index. The target must already hold a table at every index of
            // the source, each with at least as many columns, or the indexers throw. Column
            // formulas go through SetColumnFormulaSilently.
            if (this.pivotTables != null)
            {
                var tables = this.pivotTables.Tables;
                for (int i = 0, count = tables.Count; i < count; i++)
                {
                    var item = tables[i];
                    var targetTable = target.Tables.Tables[i];
                    targetTable.AutoColumnGeneration = item.AutoColumnGeneration;
                    targetTable.BindingPath = item.BindingPath;
                    targetTable.CanAutoExpand = item.CanAutoExpand;
                    targetTable.IsExpandBoundRows = item.IsExpandBoundRows;
                    for (int j = 0; j < item.Columns.Count; j++)
                    {
                        var column = item.Columns[j];
                        targetTable.Columns[j].SetColumnFormulaSilently = column.ColumnFormula;
                    }
                }
            }

            if (this.cachedOptions != null)
            {
                target.cachedOptions = this.cachedOptions.c(target.Book.ConditionCache);
            }

            if (this.cachedNames != null)
            {
                target.cachedNames = this.cachedNames.c(target.Book.StringCache);
            }

            target.IntOption5 = this.IntOption5;
            target.TextOption2 = this.TextOption2;
            target.IntOption2 = this.IntOption2;

            // copy SheetView object

            target.SheetView.Scaling = SheetView.Scaling;
            target.SheetView.ZoomScaleNormal = SheetView.ZoomScaleNormal;
            target.SheetView.ShowNotes = SheetView.ShowNotes;
            target.SheetView.ZoomScale = SheetView.ZoomScale;
            target.SheetView.ShowFormulas = SheetView.ShowFormulas;
            target.SheetView.ShowPageBreaks = SheetView.ShowPageBreaks;
            target.SheetView.ShowColumnHeaders = SheetView.ShowColumnHeaders;
            target.SheetView.ShowRowHeaders = SheetView.ShowRowHeaders;

            target.cachedChart = this.cachedChart;

            target.IntOption3 = this.IntOption3;
            target.IntOption1 = this.IntOption1;
            target.TextOption1 = this.TextOption1;

            target.DoubleOption1 = this.DoubleOption1;
            target.DoubleOption2 = this.DoubleOption2;
            target.TextOption7 = this.TextOption7;
            target.TextOption8 = this.TextOption8;

            target.ShowColumnOutline = this.ShowColumnOutline;
            target.ShowRowOutline = this.ShowRowOutline;

            // The Dictionary copy constructor gives the target its own dictionary, but the values
            // inside are the same objects as in the source.
            target.properties = new Dictionary<string, object>(this.properties);

            if (this.cachedLayouts != null)
            {
                target.cachedLayouts = this.cachedLayouts.c(target.Book.FormatCache);
            }

            // copy new drawing shape
            if (shapes != null && target.shapes != null)
            {
                for (int i = 0, len = Math.Min(shapes.Count, target.shapes.Count); i < len; i++)
                {
                    target.shapes[i].hw = shapes[i].hw;
                }
            }

            // Only runs flagged ValueFlags.UserDefined are copied. Each run covers indexes c up to
            // e, excluding e, in column j, and null values are skipped. Each value is written into
            // the target with dr.
            for (var j = 0; j < this.ChartObjects.Columns.Count; j++)
            {
                var holder = this.ChartObjects.Columns[j];
                if (holder == null)
                {
                    continue;
                }

                for (var i = 0; i < holder.RunCount; i++)
                {
                    var value = holder.Runs[i];
                    if (value.iml != ValueFlags.UserDefined)
                    {
                        continue;
                    }

                    for (var k = value.c; k < value.e; k++)
                    {
                        var obj = this.ChartObjects.GetValue(k, j, true);
                        if (obj == null)
                        {
                            continue;
                        }
                        target.ChartObjects.dr(k, j, obj);
                    }
                }
            }

            if (this.ChartObjects.CellStore != null)
            {
                // Every stored range is found by intersecting with CellRange5.MaxRange and
                // appended to the target's CellStore.
                foreach (var item in this.ChartObjects.CellStore.GetIntersecting(CellRange5.MaxRange))
                {
                    target.ChartObjects.CellStore.AppendRange(item);
                }
            }

            if (this.PrintSetup.Orientation != null)
            {
                target.PrintSetup.Orientation.g = this.PrintSetup.Orientation.g;
                target.PrintSetup.Orientation.h = this.PrintSetup.Orientation.h;
            }
        }

        #region Image

        /// <summary>
        /// A non-array value is stored with dr and its single cell refreshed. An array goes to the
        /// four-argument overload with false.
        /// </summary>
        public void SetCellValue(int row, int column, object value)
        {
            if (!(value is System.Array))
            {
                this.ChartObjects.dr(row, column, value);
                this.RefreshCell(row, column, 1, 1);
            }
            else
            {
                SetCellValue(row, column, value, false);
            }
        }

        /// <summary>
        /// FindPictures returns a finished list, so deleting shapes does not change the sequence
        /// being looped over.
        /// </summary>
        public void DeletePictures(CellRange5 range)
        {
            if (shapes == null) return;
            foreach (var item in FindPictures(range))
            {
                item.Delete(true);
            }
        }

        /// <summary>
        /// Returns the first picture whose comment range lies inside the range. It returns null
        /// when there are no shapes or no match.
        /// </summary>
        public object GetPicture(CellRange5 range)
        {
            if (shapes != null)
            {
                var shapelist = FindPictures(range);
                if (!shapelist.Any()) return null;
                return shapelist[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Clones the template over the given range using the comment's o.g and o.h, then links the
        /// comment and adds the shape. The casts throw InvalidCastException if picture or template
        /// have other types.
        /// </summary>
        public void AddPicture2(object picture, object template, CellRange5 range, bool option)
        {
            var img = (LegacyComment)picture;

            var pic = (GrapeCity.Documents.Excel.Drawing.CommentShape2)((GrapeCity.Documents.Excel.Drawing.CommentShape2)template).CopyTo(new RenderArea(range.Row, range.Column, range.RowCount, range.ColumnCount), img.o.g, img.o.h, this, -1, option);
            pic.Comment = img;
            Shapes.AddShapeItem(pic);
        }
        #endregion

        private void DeleteShapes(CellRange5 range)
        {
            foreach (var item in FindShapes(range))
            {
                item.Delete(true);
            }
        }

        /// <summary>
        /// Returns the first threaded-comment shape inside the range, or null. FindShapes returns
        /// an empty list when there are no shapes.
        /// </summary>
        public object GetShape(CellRange5 range)
        {
            var shapelist = FindShapes(range);
            if (!shapelist.Any()) return null;
            return shapelist[0];
        }

        /// <summary>
        /// Does the same as AddPicture2 for threaded comments. The thread's br.g and br.h place the
        /// copy, and the thread is linked before the shape is added.
        /// </summary>
        public void AddShape(object thread, object template, CellRange5 range, bool option)
        {
            var commentThread = (GrapeCity.Documents.Excel.Drawing.CommentThread)thread;
            var shape = (GrapeCity.Documents.Excel.Drawing.ThreadedCommentShape)((GrapeCity.Documents.Excel.Drawing.ThreadedCommentShape)template).CopyTo(new RenderArea(range.Row, range.Column, range.RowCount, range.ColumnCount), commentThread.br.g, commentThread.br.h, this, -1, option);
            shape.CommentThread = commentThread;
            Shapes.AddShapeItem(shape);
        }

        /// <summary>
        /// Matches only threaded-comment shapes whose thread range br lies wholly inside the given
        /// range. A partial overlap is not enough.
        /// </summary>
        private List<GrapeCity.Documents.Excel.Drawing.Shape2> FindShapes(CellRange5 range)
        {
            if (shapes == null) return new List<GrapeCity.Documents.Excel.Drawing.Shape2>();
            return shapes.Where(shape => shape is GrapeCity.Documents.Excel.Drawing.ThreadedCommentShape threaded
                    && range.ContainsRange(threaded.CommentThread.br)).ToList();
        }

        /// <summary>
        /// Unlike FindShapes, this does not check shapes for null. Its callers check it first.
        /// </summary>
        private List<GrapeCity.Documents.Excel.Drawing.Shape2> FindPictures(CellRange5 range)
        {
            return this.shapes.Where(shape => shape is GrapeCity.Documents.Excel.Drawing.CommentShape2 picture
                    && range.ContainsRange(picture.Comment.o)).ToList();
        }

        /// <summary>
        /// Removes the comment threads in the range from Sparklines first, then deletes their
        /// shapes.
        /// </summary>
        public void DeleteShapeAt(CellRange5 removedRange)
        {
            this.Sparklines.RemoveCommentAt(removedRange);

            this.DeleteShapes(removedRange);
        }

        /// <summary>
        /// The thread is cast through object because the parameter's CommentThread is the Drawing
        /// type and the target cast is a different CommentThread type.
        /// </summary>
        public void RecordCommand(GrapeCity.Documents.Excel.Drawing.CommentThread thread)
        {
            this.Sparklines.AddCommentThread((CommentThread)(object)thread);
        }

        /// <summary>
        /// Flushes pending ranges on both axes, columns first.
        /// </summary>
        public void ResetAxes()
        {
            Columns.FlushPendingRanges();
            Rows.FlushPendingRanges();
        }

        /// <summary>
        /// Looks up a CellFormat4 by styleIndex through Culture.sr.apn and applies it as an outline
        /// to every range.
        /// </summary>
        public void ApplyBorders(List<CellRange5> ranges, int styleIndex, bool option)
        {
            CellFormat4 format = Culture.sr.apn(styleIndex);
            SetRangesOutline(ranges, format, option);
        }

        /// <summary>
        /// Returns null when the stored value at index is not a ContentEntry.
        /// </summary>
        public ContentEntry GetStyleAt(int index)
        {
            return this.ChartObjects.Book.dc.GetValue(index) as ContentEntry;
        }

        private bool IsActiveSelection(Selection2 selection) { return selection.Anchor == SheetView.Pane.ActivePane; }

        private bool IsInsideRange(CellRange5 range) { return Formulas.ColumnIndexes.ai(range); }

        /// <summary>
        /// Tests only the range's top-left cell, at (Column, Row), against every item of every
        /// group. It returns true on the first item containing it.
        /// </summary>
        private bool HasOverlap(CellRange5 range)
        {
            foreach (var value in ChartObjects.RangeGroups.Values)
            {
                foreach (var item in value)
                {
                    if (item.ContainsCell(range.Column, range.Row))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #region tool class

        /// <summary>
        /// Counts consecutive increases in row and column. A repeated value leaves a streak as it
        /// was, and a decrease resets it to 0. All fields start at -1. For example, Track(0, 0)
        /// gives streaks 0 and 0, Track(1, 0) gives 1 and 0, and Track(0, 5) gives 0 and 1.
        /// </summary>
        private class StreakTracker
        {
            public void Track(int row, int column)
            {
                if (row > LastRow)
                {
                    RowStreak++;
                }
                else if (row < LastRow)
                {
                    RowStreak = 0;
                }

                if (column > LastColumn)
                {
                    ColumnStreak++;
                }
                else if (column < LastColumn)
                {
                    ColumnStreak = 0;
                }

                LastColumn = column;
                LastRow = row;
            }

            public int RowStreak = -1;

            public int ColumnStreak = -1;

            public int LastRow = -1;

            public int LastColumn = -1;
        }

        /// <summary>
        /// Plain holder of four cell coordinates with no checks between start and end.
        /// </summary>
        private class CellBounds
        {
            public int StartRow
            {
                get { return this.startRow; }
                set { this.startRow = value; }
            }

            public int StartColumn
            {
                get { return this.startColumn; }
                set { this.startColumn = value; }
            }

            public int EndRow
            {
                get { return this.endRow; }
                set { this.endRow = value; }
            }

            public int EndColumn
            {
                get { return this.endColumn; }
                set { this.endColumn = value; }
            }

            private int startRow;
            private int startColumn;
            private int endRow;
            private int endColumn;
        }

        private class NameReference
        {
            public NameReference(int row, int column, string name)
            {
                Index5 = row;
                Offset = column;
                Label = name;
            }

            public int Index5
            {
                get { return this.row; }
                set { this.row = value; }
            }

            public int Offset
            {
                get { return this.column; }
                set { this.column = value; }
            }

            public string Label
            {
                get { return this.name; }
                set { this.name = value; }
            }

            /// <summary>
            /// Builds the quoted label, a localized message and an absolute reference. The column
            /// part comes from CellReferenceHelper.e(Offset) and the row part is Index5 + 1, so row
            /// 4 appears as $5.
            /// </summary>
            public override string ToString()
            {
                return "'" + Label + "' " + LocalizedMessages.WorkbookReferenceFileUriNotSupportedText + " $" + CellReferenceHelper.e(Offset) + "$" + (Index5 + 1).ToString();
            }

            private int row;

            private int column;

            private string name;
        }

        /// <summary>
        /// Resolves each cell by looking up its int in the range map and casting it to ValueKind3.
        /// </summary>
        private class CellValueProvider : CellResolver
        {
            public CellValueProvider(RangeMap<int> intervals)
            {
                values = intervals;
            }

            public override ValueKind3 Resolve(int row, int column)
            {
                return (ValueKind3)this.values.c(row, column);
            }

            private readonly RangeMap<int> values;
        }
        #endregion
    }
}
