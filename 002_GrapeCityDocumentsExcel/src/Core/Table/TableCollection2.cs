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
    /// or cleared.
    /// The sheet's edit code of another version names the edits by letters: cf inserts columns,
    /// cg deletes rows, ch deletes columns, ci inserts and cj deletes cells, ck fills a range (from a
    /// block or at a cell); nd and ne tell whether cells may be inserted or deleted there, tt gives
    /// the block an insert shifts, dh refreshes the tables over a block, ayi clears the tables'
    /// contents in ranges, aye resolves the formulas of the tables once the workbook is loaded,
    /// ayf gives the tables that meet ranges, ia the text of a cell in a table (its column's name in
    /// a header), uz the cells of all tables. (The table style formats the sheet asks for, afs, afq,
    /// afr and aft, wait on the style model's CellFormatList.)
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

        void cf(int index, int count);

        void cg(int index, int count);

        void ch(int index, int count);

        void ci(int row, int column, int rowCount, int columnCount, bool shift);

        void cj(int row, int column, int rowCount, int columnCount, bool shift);

        void ck(CellRange5 source, CellRange5 destination, TableCollection2 target);

        void ck(CellRange5 source, int row, int column, TableCollection2 target);

        bool nd(CellRange5 range, bool shift);

        bool ne(CellRange5 range, bool shift);

        CellRange5 tt(int row, int column, int rowCount, int columnCount, bool shift);

        void dh(int row, int column, int rowCount, int columnCount);

        void ayi(IEnumerable<CellRange5> ranges, bool clearArrays, bool notify);

        void aye();

        IList<TableDefinition> ayf(List<CellRange5> ranges);

        string ia(int row, int column);

        CalcOperand uz();
    }
}
