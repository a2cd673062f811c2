// The sheet files name the table store of a sheet and its table unqualified, without the tables'
// namespace in scope.
global using TableCollection2 = GrapeCity.Documents.Excel.Core.Table.TableCollection2;

using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Core.Table
{
    /// <summary>
    /// The tables of a sheet as the sheet reaches them (TableContainer holds them): the list, the
    /// cells they cover, the formats and texts they give their cells, the checks made before cells
    /// are inserted or deleted, and the edits the sheet passes on when its cells move, are copied
    /// or cleared: InsertColumns, DeleteRows, DeleteColumns, InsertCells and DeleteCells, CopyTo
    /// (a block, block after block, or at a cell); CanInsertOrDeleteArea and CanInsertOrDeleteCells
    /// tell whether cells may be inserted or deleted there, GetShiftBlock gives the block an insert
    /// shifts, UpdateHeaderNames refreshes the tables over a block, OnContentsCleared follows the
    /// clearing of ranges, ParseColumnFormulas resolves the formulas of the tables once the workbook
    /// is loaded, GetIntersectedTables gives the tables that meet ranges, GetHeaderColumnName the
    /// text of a cell in a table (its column's name in a header), GetCells the cells of all tables.
    /// (The table style formats the sheet asks for: GetStyleFormats, GetStyleVerticalLines,
    /// GetStyleHorizontalLines and GetStyleNumberFormats.)
    /// </summary>
    internal partial interface TableCollection2
    {
        /// <summary>The tables, in order.</summary>
        TableCollection Tables { get; }

        /// <summary>The cells the tables cover, over the whole sheet.</summary>
        CellRange5 UsedRange { get; }

        /// <summary>A table column's id by its position, for the formulas that name table columns.</summary>
        Dictionary<int, int> ColumnIdMap { get; }

        CellRange5 GetUsedRange(CellRange5 range);

        /// <summary>The tables that meet any of the ranges.</summary>
        IList<TableDefinition> GetIntersectedTables(List<CellRange5> ranges);

        bool IsColumnFree(int row, int count);

        bool IsColumnSpanFree(int column, int count);

        bool IsRowFree(int row, int count);

        bool IsRowSpanFree(int row, int count);

        bool CanInsertOrDeleteArea(CellRange5 range, bool shift);

        bool CanInsertOrDeleteCells(CellRange5 range, bool shift);

        void InsertRows(int index, int count);

        /// <summary>Copies the tables of the source block to the block at (row, column) of target.</summary>
        void CopyTo(CellRange5 source, int row, int column, TableCollection2 target);

        /// <summary>Copies all tables to another sheet (a copy of this one).</summary>
        void CopyTo(Worksheet2 target);

        void InsertColumns(int index, int count);

        void DeleteRows(int index, int count);

        void DeleteColumns(int index, int count);

        void InsertCells(int row, int column, int rowCount, int columnCount, bool shift);

        void DeleteCells(int row, int column, int rowCount, int columnCount, bool shift);

        void CopyTo(CellRange5 source, CellRange5 destination, TableCollection2 target);

        CellRange5 GetShiftBlock(int row, int column, int rowCount, int columnCount, bool shift);

        void UpdateHeaderNames(int row, int column, int rowCount, int columnCount);

        void OnContentsCleared(IEnumerable<CellRange5> ranges, bool clearArrays, bool notify);

        void ParseColumnFormulas();

        string GetHeaderColumnName(int row, int column);

        CalcOperand GetCells();
    }
}
