/*
 * Keeps the workbook's list of pivot caches (PivotTable2 objects) and keeps each cache's source
 * range in step with edits to the sheet it reads from. AddTable builds a cache from either a plain
 * cell range or a TableItem, fills it through PivotCalculations.Build, stamps the refresh time and
 * appends it to the shared list. The row, column and cell insert and delete handlers walk that
 * list, pick the caches whose sheet name matches, and move, grow or shrink the stored source
 * range. RemoveUnboundTable drops a cache only when no worksheet's pivot model still points at it.
 * NextId hands out cache ids, and FilterByIds fills a second list with the caches whose ids were
 * asked for.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Resources;
using GrapeCity.Documents.Excel.Core.Table;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Every range-adjusting method compares SheetName with the sheet's Name, so a cache is tied to
    /// its sheet only by that name string.
    /// </summary>
    internal class TableManager : TableManagerBase
    {
        public ICoreHost Workbook;
        /// <summary>
        /// Master list of caches in insertion order. Tables returns this same list, not a copy, so
        /// removals through Tables change it.
        /// </summary>
        private readonly List<PivotTable2> tables = new List<PivotTable2>();
        public IList<PivotTable2> Tables => tables;
        /// <summary>
        /// Subset rebuilt from scratch by each FilterByIds call. It is not updated when caches are
        /// later added to or removed from tables.
        /// </summary>
        private readonly List<PivotTable2> filteredTables = new List<PivotTable2>();
        public IList<PivotTable2> FilteredTables => filteredTables;
        public TableManager(ICoreHost workbook)
        {
            this.Workbook = workbook;
        }
        public PivotTable2 AddTable(PivotSourceType sourceType, CellRange range, IWorksheet2 sheet)
        {
            // Ranges with fewer than two rows are rejected before any cache object is created.
            if (range.RowCount < 2)
                throw new InvalidOperationException(ResourceStrings.ExceptionPivotInvalidRangeWhenAdd(GetCulture()));

            var table = new PivotTable2(this, sheet);
            table.SourceType = sourceType;
            table.CacheType = range;
            table.SheetName = sheet.Name;

            // Build runs before UpdateRichData and before the cache is added, so if it throws,
            // tables is left unchanged.
            PivotCalculations.Build(sheet, range, table);

            table.UpdateRichData();
            // The refresh time comes from the local clock at the moment the cache is built.
            table.RefreshedDate = DateConversion.FromDateTime(DateTime.Now);
            tables.Add(table);
            return table;
        }
        /// <summary>
        /// Overload for a TableItem source. It keeps a reference to the item and its name and
        /// builds from the item's Range. Unlike the range overload, it does not check the row
        /// count.
        /// </summary>
        public PivotTable2 AddTable(PivotSourceType sourceType, TableItem source, IWorksheet2 sheet)
        {
            var table = new PivotTable2(this, sheet);
            table.SourceType = sourceType;
            table.SheetName = sheet.Name;
            table.TableName = source.Name;
            table.table = source;

            PivotCalculations.Build(sheet, source.Range, table);

            table.UpdateRichData();
            table.RefreshedDate = DateConversion.FromDateTime(DateTime.Now);
            tables.Add(table);
            return table;
        }
        /// <summary>
        /// Removes the cache from tables only when no pivot model on any worksheet uses it as its
        /// cache. The search compares references and stops at the first match, and a table that is
        /// not in the list is simply not removed.
        /// </summary>
        public void RemoveUnboundTable(PivotTable2 table)
        {
            var found = false;
            var worksheets = this.Workbook.Worksheets;
            for (var i = 0; i < worksheets.Count; i++)
            {
                foreach (PivotTableModel model in ((IPivotEngine)((Worksheet3)worksheets[i]).kz).Tables)
                {
                    if (model.cache == table)
                    {
                        found = true;
                        break;
                    }
                }
                if (found)
                    break;
            }
            if (!found)
                this.Tables.Remove(table);
        }
        /// <summary>
        /// Clears and refills filteredTables in the order of tables, keeping only caches whose
        /// CacheId is in ids. An empty set leaves the list empty.
        /// </summary>
        public void FilterByIds(HashSet<int> ids)
        {
            this.filteredTables.Clear();
            foreach (var table in this.tables)
                if (ids.Contains(table.CacheId))
                    this.filteredTables.Add(table);
        }
        /// <summary>
        /// Returns one more than the largest cacheId. An empty list gives 1, and ids 1 and 4 give
        /// 5. Gaps left by removed caches are not reused.
        /// </summary>
        public int NextId()
        {
            var maxId = 0;
            foreach (PivotTable2 table in this.Tables)
                if (table.cacheId > maxId)
                    maxId = table.cacheId;
            return maxId + 1;
        }
        public void InsertRows(int row, int count, IWorksheet2 sheet)
        {
            // Each cache on this sheet falls into one of three cases. Rows inserted at or above
            // Top move the whole source range. Rows inserted below Top but before Bottom add count
            // to RowCount. Rows inserted at or after Bottom leave the range as is.
            foreach (PivotTable2 table in this.Tables)
                if (table.SheetName == sheet.Name)
                    if (row <= table.CacheType.Top)
                    {
                        // CellRange is a struct (it is wrapped in Nullable), so the copy is
                        // changed and then written back to cacheType. Changing the copy alone
                        // would not reach the table.
                        var range = table.CacheType; range.Offset(0, count);
                        table.cacheType = new CellRange?(range);
                    }
                    else if (row < table.CacheType.Bottom)
                    {
                        var range = table.CacheType; range.RowCount += count;
                        table.cacheType = new CellRange?(range);
                    }
        }
        public void DeleteRows(int row, int count, IWorksheet2 sheet)
        {
            // end is one past the last deleted row and is compared with the source's Top and
            // Bottom below.
            var end = row + count;
            foreach (var table in this.Tables)
                if (table.SheetName == sheet.Name)
                    if (end <= table.CacheType.Top)
                    {
                        // The deletion lies wholly above the source, so the whole range is offset
                        // up by count rows.
                        var range = table.CacheType; range.Offset(0, -count);
                        table.cacheType = new CellRange?(range);
                    }
                    else if (row <= table.CacheType.Top)
                    {
                        // The deletion starts at or above Top and runs into the source, so the
                        // kept rows run from end to Bottom and are placed at row. For example, row
                        // 3 and count 4 (end 7) with Top 5 and Bottom 12 give Row 3 and RowCount
                        // 5. If end reaches Bottom, the range is left unchanged.
                        if (end < table.CacheType.Bottom)
                        {
                            var range = table.CacheType; range.RowCount = table.CacheType.Bottom - end; range.Row = row;
                            table.cacheType = new CellRange?(range);
                        }
                    }
                    else if (row < table.CacheType.Bottom)
                    {
                        // The deletion starts inside the source, and only the part before Bottom
                        // counts. For example, row 8 and count 10 (end 18) with Bottom 12 remove 4
                        // rows.
                        var removed = Math.Min(end, table.CacheType.Bottom) - row;
                        var range = table.CacheType; range.RowCount -= removed;
                        table.cacheType = new CellRange?(range);
                    }
        }
        public void InsertColumns(int column, int count, IWorksheet2 sheet)
        {
            // Same three cases as InsertRows, but on Left and Right, changing the column offset or
            // ColumnCount.
            foreach (var table in this.Tables)
                if (table.SheetName == sheet.Name)
                    if (column <= table.CacheType.Left)
                    {
                        var range = table.CacheType; range.Offset(count, 0);
                        table.cacheType = new CellRange?(range);
                    }
                    else if (column < table.CacheType.Right)
                    {
                        var range = table.CacheType; range.ColumnCount += count;
                        table.cacheType = new CellRange?(range);
                    }
        }
        public void DeleteColumns(int column, int count, IWorksheet2 sheet)
        {
            // Same cases as DeleteRows on columns. For example, column 3 and count 4 (end 7)
            // against Left 5 and Right 12 give Column 3 and ColumnCount 5.
            var end = column + count;
            foreach (var table in this.Tables)
                if (table.SheetName == sheet.Name)
                    if (end <= table.CacheType.Left)
                    {
                        var range = table.CacheType; range.Offset(-count, 0);
                        table.cacheType = new CellRange?(range);
                    }
                    else if (column <= table.CacheType.Left)
                    {
                        if (end < table.CacheType.Right)
                        {
                            var range = table.CacheType; range.ColumnCount = table.CacheType.Right - end; range.Column = column;
                            table.cacheType = new CellRange?(range);
                        }
                    }
                    else if (column < table.CacheType.Right)
                    {
                        var removed = Math.Min(end, table.CacheType.Right) - column;
                        var range = table.CacheType; range.ColumnCount -= removed;
                        table.cacheType = new CellRange?(range);
                    }
        }
        public void ShiftTablesForCellInsert(int row, int column, int rowCount, int columnCount, bool shiftRight, IWorksheet2 sheet)
        {
            // The inserted block is built as a CellRange so its Top, Bottom, Left and Right edges
            // can be compared with the source range.
            CellRange inserted = default(CellRange);
            inserted.Row = row; inserted.Column = column; inserted.RowCount = rowCount; inserted.ColumnCount = columnCount;
            var area = inserted;
            foreach (var table in this.Tables)
                if (table.SheetName == sheet.Name)
                    if (shiftRight)
                    {
                        // When shifting right, a cache is touched only if the block spans the
                        // source's full height. A block covering only some of its rows leaves the
                        // range unchanged.
                        if (area.Top <= table.CacheType.Top && area.Bottom >= table.CacheType.Bottom)
                        {
                            if (area.Left <= table.CacheType.Left)
                            {
                                var moved = table.CacheType; moved.Offset(area.ColumnCount, 0);
                                table.cacheType = new CellRange?(moved);
                            }
                            else if (area.Left < table.CacheType.Right)
                            {
                                var widened = table.CacheType; widened.ColumnCount += area.ColumnCount;
                                table.cacheType = new CellRange?(widened);
                            }
                        }
                    }
                    else if (area.Left <= table.CacheType.Left && area.Right >= table.CacheType.Right)
                        if (area.Top <= table.CacheType.Top)
                        {
                            // When shifting down, the block must span the source's full width. If
                            // it starts at or above Top, the range moves down by the block's
                            // RowCount; if it starts inside, RowCount grows by that amount.
                            var moved = table.CacheType; moved.Offset(0, area.RowCount);
                            table.cacheType = new CellRange?(moved);
                        }
                        else if (area.Top < table.CacheType.Bottom)
                        {
                            var heightened = table.CacheType; heightened.RowCount += area.RowCount;
                            table.cacheType = new CellRange?(heightened);
                        }
        }
        public void ShiftTablesForCellDelete(int row, int column, int rowCount, int columnCount, bool shiftLeft, IWorksheet2 sheet)
        {
            CellRange deleted = default(CellRange);
            deleted.Row = row; deleted.Column = column; deleted.RowCount = rowCount; deleted.ColumnCount = columnCount;
            var area = deleted;
            foreach (var table in this.Tables)
                if (table.SheetName == sheet.Name)
                    if (shiftLeft)
                    {
                        // As with insert, the shift-left case needs the deleted block to cover
                        // every row of the source. The source then moves left, is trimmed from its
                        // left edge, or is narrowed from the right.
                        if (area.Top <= table.CacheType.Top && area.Bottom >= table.CacheType.Bottom)
                        {
                            if (area.Right <= table.CacheType.Left)
                            {
                                var moved = table.CacheType; moved.Offset(-area.ColumnCount, 0);
                                table.cacheType = new CellRange?(moved);
                            }
                            else if (area.Left <= table.CacheType.Left)
                            {
                                //从表格左边开始删除 但没删除整列
                                if (area.Right < table.CacheType.Right)
                                {
                                    // The kept columns run from the deleted block's Right edge to
                                    // the source's Right edge and are re-placed at the block's
                                    // Left edge.
                                    var trimmed = table.CacheType;
                                    trimmed.ColumnCount = table.CacheType.Right - area.Right; //删除足够多 改变表格的宽度
                                    trimmed.Column = area.Left;
                                    table.cacheType = new CellRange?(trimmed);
                                }

                            }
                            else if (area.Left < table.CacheType.Right)
                            {
                                //从表格右边开始删除 所以变窄
                                var removed = Math.Min(area.Right, table.CacheType.Right) - area.Left;
                                // The amount removed is capped at the source's Right edge, so a
                                // block reaching past the source removes only the columns inside
                                // it.
                                var narrowed = table.CacheType; narrowed.ColumnCount -= removed;
                                table.cacheType = new CellRange?(narrowed);
                            }
                        }
                    }
                    else if (area.Left <= table.CacheType.Left && area.Right >= table.CacheType.Right)
                    {
                        // The shift-up case requires the deleted block to span the source's full
                        // width. Otherwise the cache is left alone.
                        if (area.Bottom <= table.CacheType.Top)
                        {
                            //删除的行在表格外侧 所以上移
                            var moved = table.CacheType; moved.Offset(0, -area.RowCount);
                            table.cacheType = new CellRange?(moved);
                        }
                        else if (area.Top <= table.CacheType.Top)
                        {
                            //删除的行从表格上方开始但是没有删除整行
                            if (area.Bottom < table.CacheType.Bottom)
                            {
                                // The kept rows run from the block's Bottom edge to the source's
                                // Bottom edge and are re-placed at the block's Top edge.
                                var trimmed = table.CacheType;
                                trimmed.RowCount = table.CacheType.Bottom - area.Bottom; //删除足够多 改变表格的高度
                                trimmed.Row = area.Top;
                                table.cacheType = new CellRange?(trimmed);
                            }
                        }
                        else if (area.Top < table.CacheType.Bottom)
                        {
                            //删除的行在表格下方侧 所以变窄
                            var removed = Math.Min(area.Bottom, table.CacheType.Bottom) - area.Top;
                            var shortened = table.CacheType; shortened.RowCount -= removed;
                            table.cacheType = new CellRange?(shortened);
                        }
                    }
        }
        public void OnRangeChanged(CellRange source, CellRange target, IWorksheet2 sheet)
        {
        }
        public void OnRangeChanged(CellRange range, int start, int end, IWorksheet2 sheet)
        {
        }
        public void OnRangeMoved(CellRange range, int start, int end, IWorksheet2 sheet)
        {
        }
        /// <summary>
        /// Gives the culture used for exception messages: the workbook's culture when both Workbook
        /// and its Culture are set, otherwise the current thread culture.
        /// </summary>
        private System.Globalization.CultureInfo GetCulture()
        {
            if (this.Workbook != null && this.Workbook.Culture != null)
                return this.Workbook.Culture.Info;
            return System.Globalization.CultureInfo.CurrentCulture;
        }
    }
}
