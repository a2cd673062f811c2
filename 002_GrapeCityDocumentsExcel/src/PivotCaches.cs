// The workbook's pivot cache list is typed PivotCacheRegistry where the document declares it
// (SpreadsheetDocument.Styles) and cast to PivotCacheSet where the cache reader fills it: one class.
global using PivotCacheRegistry = GrapeCity.Documents.Excel.PivotCacheSet;
// The pivot cache the package's readers and writers name PivotCache2 is PivotTable2 (PivotTable2.cs,
// the cache with its record evaluation; the package's parts of it in src/PivotTable2.Package.cs).
global using PivotCache2 = GrapeCity.Documents.Excel.PivotTable2;

using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The workbook's pivot caches (SpreadsheetDocument.Styles): the list (ox, CachesToSave and Caches are
    /// one list), the release of a cache no pivot table uses any more, and the worksheet sources
    /// following the rows, columns and cells inserted into or deleted from their sheet.
    /// </summary>
    internal class PivotCacheSet
    {
        private readonly SpreadsheetDocument document;
        private readonly List<PivotCache2> caches = new List<PivotCache2>();

        public PivotCacheSet(SpreadsheetDocument document)
        {
            this.document = document;
        }

        public List<PivotCache2> ox => this.caches;

        /// <summary>
        /// The caches a save writes: all of them, less those SetUsedIds found unused (a cache added since
        /// counts as used).
        /// </summary>
        public List<PivotCache2> CachesToSave => this.unused == null || this.unused.Count == 0 ? this.caches : this.caches.FindAll(cache => !this.unused.Contains(cache));

        private HashSet<PivotCache2> unused;

        /// <summary>
        /// The ids (bj) of the caches some pivot table, slicer cache or timeline uses, gathered before
        /// a save (SpreadsheetDocument.CollectDrawingIds): the other caches are left out of CachesToSave.
        /// </summary>
        public void SetUsedIds(HashSet<int> ids)
        {
            this.unused = new HashSet<PivotCache2>();
            foreach (PivotCache2 cache in this.caches)
            {
                if (ids == null || !ids.Contains(cache.bj))
                {
                    this.unused.Add(cache);
                }
            }
        }

        public List<PivotCache2> Caches => this.caches;

        public List<PivotCache2> PivotCaches => this.caches;

        /// <summary>Drops the cache from the list when no pivot table of any sheet uses it any more.</summary>
        public void RemoveIfUnused(PivotCache2 cache)
        {
            if (cache == null)
            {
                return;
            }
            foreach (Worksheet2 sheet in this.document.GetAllSheets())
            {
                foreach (PivotTableModel table in sheet.Conditions.Tables)
                {
                    if (table.cache == cache)
                    {
                        return;
                    }
                }
            }
            this.caches.Remove(cache);
        }

        private IEnumerable<PivotCache2> SourcesOn(Worksheet2 sheet)
        {
            foreach (PivotCache2 cache in this.caches)
            {
                if (cache.bb == null && cache.bd != null && string.Equals(cache.bd, sheet.Name, System.StringComparison.OrdinalIgnoreCase))
                {
                    yield return cache;
                }
            }
        }

        /// <summary>Rows inserted into the sheet: the sources on it below them move down (or grow).</summary>
        public void InsertRows(int row, int count, Worksheet2 sheet)
        {
            foreach (PivotCache2 cache in this.SourcesOn(sheet))
            {
                cache.bc.InsertRows(row, count);
            }
        }

        /// <summary>Rows deleted from the sheet (Worksheet2.HideColumns): the sources on it shrink or move up.</summary>
        public void DeleteRows(int row, int count, Worksheet2 sheet)
        {
            foreach (PivotCache2 cache in this.SourcesOn(sheet))
            {
                cache.bc.RemoveRows(row, count);
            }
        }

        /// <summary>Columns inserted (Worksheet2.ShowRows): the sources on the sheet right of them move (or grow).</summary>
        public void InsertColumns(int column, int count, Worksheet2 sheet)
        {
            foreach (PivotCache2 cache in this.SourcesOn(sheet))
            {
                cache.bc.InsertColumns(column, count);
            }
        }

        /// <summary>Columns deleted (Worksheet2.ShowColumns): the sources on the sheet shrink or move left.</summary>
        public void DeleteColumns(int column, int count, Worksheet2 sheet)
        {
            foreach (PivotCache2 cache in this.SourcesOn(sheet))
            {
                cache.bc.RemoveColumns(column, count);
            }
        }

        /// <summary>Cells inserted in a block, shifting right or down: the sources follow the shift.</summary>
        public void InsertCells(int row, int column, int rowCount, int columnCount, bool shiftRight, Worksheet2 sheet)
        {
            CellRange5 block = new CellRange5(row, column, rowCount, columnCount);
            foreach (PivotCache2 cache in this.SourcesOn(sheet))
            {
                cache.bc.ApplyInsert(block, shiftRight);
            }
        }

        /// <summary>Cells deleted in a block, shifting left or up: the sources follow the shift.</summary>
        public void DeleteCells(int row, int column, int rowCount, int columnCount, bool shiftLeft, Worksheet2 sheet)
        {
            CellRange5 block = new CellRange5(row, column, rowCount, columnCount);
            foreach (PivotCache2 cache in this.SourcesOn(sheet))
            {
                cache.bc.ApplyRemove(block, shiftLeft);
            }
        }

        /// <summary>
        /// Cells of the sheet pasted onto destination (block after block): the caches whose
        /// worksheet source on the sheet lies under the pasted cells were built from data the paste
        /// replaced, so they are marked as needing a refresh (the cache's invalid flag).
        /// </summary>
        public void InvalidatePasted(CellRange5 source, CellRange5 destination, Worksheet2 sheet)
        {
            this.MarkReplaced(destination, sheet);
        }

        /// <summary>Cells of the sheet pasted at (row, column): as above, over the pasted block.</summary>
        public void InvalidatePasted(CellRange5 source, int row, int column, Worksheet2 sheet)
        {
            this.MarkReplaced(new CellRange5(row, column, source.RowCount, source.ColumnCount), sheet);
        }

        /// <summary>
        /// Cells of the sheet moved from source to (row, column): a source lying wholly within the
        /// moved cells moves with them; one the move cut through or covered at its target lost data
        /// it was built from and is marked as needing a refresh.
        /// </summary>
        public void CopyStyles(CellRange5 source, int row, int column, Worksheet2 sheet)
        {
            CellRange5 target = new CellRange5(row, column, source.RowCount, source.ColumnCount);
            foreach (PivotCache2 cache in this.SourcesOn(sheet))
            {
                if (source.ContainsRange(cache.bc))
                {
                    cache.bc.Offset(column - source.Column, row - source.Row);
                }
                else if (cache.bc.Intersects(source) || cache.bc.Intersects(target))
                {
                    cache.IsInvalid = true;
                }
            }
        }

        private void MarkReplaced(CellRange5 cells, Worksheet2 sheet)
        {
            foreach (PivotCache2 cache in this.SourcesOn(sheet))
            {
                if (cache.bc.Intersects(cells))
                {
                    cache.IsInvalid = true;
                }
            }
        }
    }
}
