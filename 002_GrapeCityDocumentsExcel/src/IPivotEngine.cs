/*
 * Contract for the per-sheet store of pivot tables: it holds the table list and owning Worksheet3,
 * adds and removes tables, and answers whether rows, columns, areas or copy and move targets are
 * free, alongside the insert, delete, copy and move operations themselves. Further members return
 * format lists, name ranges and resolved references for an area, clone the store onto another
 * Worksheet3, and act on the tables tied to one PivotCache2. Also declared here are an image-data
 * extractor contract, pivot option enums and the grand-total label.
 */
using System;
using System.Collections;
using System.Collections.Generic;


namespace GrapeCity.Documents.Excel
{
    internal interface IPivotEngine : IFilterSheet
    {
        ObjectCollection<PivotTableModel> Tables { get; }

        Worksheet3 Sheet { get; }


        /// <summary>
        /// Takes a PivotCache2 plus a name and row and column counts and returns the new
        /// PivotTableModel.
        /// </summary>
        PivotTableModel AddTable(PivotCache2 startCell, string tableName, int rowCount, int colCount);



        bool IsColumnFree(int rowIndex, int columnIndex);



        bool IsColumnSpanFree(int rowIndex, int columnIndex);



        bool IsRowFree(int rowIndex, int columnIndex);



        bool IsRowSpanFree(int rowIndex, int columnIndex);



        bool CanInsertOrDeleteArea(CellRange5 coordinates, bool throwIfFormatIntersects);



        bool CanInsertOrDeleteCells(CellRange5 coordinates, bool throwIfFormatIntersects);



        /// <summary>
        /// Each Can check takes the source engine as a parameter, so it can compare two different
        /// sheets; the range-and-range overload has the same shape as Copy(from, to, target), and
        /// the index-and-count ones match Copy(from, count, destinationIndex, target) and MoveTo.
        /// </summary>
        bool CanCopyTo(CellRange5 newRange, CellRange5 existingRange, IPivotEngine source);



        bool CanCopyTo(CellRange5 newRange, int index, int count, IPivotEngine source);



        bool CanMoveTo(CellRange5 newRange, int index, int count, IPivotEngine source);



        void InsertRows(int index, int count);



        void DeleteRows(int index, int count);


        void InsertColumns(int index, int count);


        void DeleteColumns(int index, int count);



        void ShiftTablesIntoRange(int rowIndex, int columnIndex, int rowCount, int columnCount, bool totalsRow);



        void PullTablesIntoRange(int rowIndex, int columnIndex, int rowCount, int columnCount, bool insertOptions);



        void Copy(CellRange5 from, CellRange5 to, IPivotEngine target);


        void Copy(CellRange5 from, int count, int destinationIndex, IPivotEngine target);


        void MoveTo(CellRange5 from, int count, int insertOption, IPivotEngine clipboardSheet);


        bool IsAreaFree(IEnumerable<CellRange5> rows);



        void ValidateNoPartialOverlap(IEnumerable<CellRange5> value);


        void RemoveTablesIn(IEnumerable<CellRange5> value);

        /// <summary>The cells the sheet's pivot tables take (PivotSheet.UsedRange).</summary>
        CellRange5 UsedRange { get; }


        void RemoveTable(PivotTableModel tableToDelete);


        CalcOperand GetAllRanges();


        CellFormatList<BorderLine> GetFilterAreas(CellRange5 area);


        CellFormatList<BorderLine> GetTotalAreas(CellRange5 area);


        CellFormatList<CellFormat4> GetCellFormat(CalcOperand row);


        CellFormat4 GetCellFormat(int rowIndex, int columnIndex);


        RangeMap<string> GetTableNameRanges(CellRange5 area);


        PivotSheet CloneTo(Worksheet3 style);



        /// <summary>
        /// Besides the returned list, the ref CalcError lets the call hand back an error; C#
        /// requires the variable to be assigned before it is passed.
        /// </summary>
        List<CellRange5> ResolveReference(string refersToFormula, CellReference cultureset, Dictionary<string, string> customNames, ref CalcError calcError);


        string GetItemName(CellRange5 coordinates, bool isA1);


        /// <summary>
        /// These four calls act on the tables tied to one PivotCache2; UpdateTablesOf also takes an
        /// integer index.
        /// </summary>
        void InvalidateTablesOf(PivotCache2 startCell);


        void ResetTablesOf(PivotCache2 startCell);


        void UpdateTablesOf(PivotCache2 startCell, int tableStyleIndex);


        void RefreshTablesOf(PivotCache2 startCell);


        void RenameSource(string oldName, string newName);



        void ClearOverlappingItems(IEnumerable<CellRange5> a);
    }


    internal interface IBinaryValueEncoder
    {
        bool IsLayoutEnabled { get; }


        byte[] ExtractImageData(object template);
    }


    /// <summary>
    /// Default is 0, so an unset summary function reads as Default; Index is the last value, 15.
    /// </summary>
    internal enum PivotSummaryFunction
    {
        Default,

        Avg,

        Blank,

        Count,

        CountA,

        Data,

        Grand,

        Max,

        Min,

        Product,

        StdDev,

        StdDevP,

        Sum,

        Var,

        VarP,

        Index
    }


    internal enum PivotFieldPlacement
    {
        Hidden,
        AxisPage,
        AxisRow,
        AxisCol,
        AxisValues
    }

    internal enum PivotSortMode
    {
        Ascending,
        Descending,
        Manual
    }



    internal enum PivotChangeKind
    {
        Blank,
        Formatting,
        Drill,
        Formula,
    }


    internal enum PivotSelectionScope
    {
        Selection,
        Data,
        Field,
    }


    internal enum PivotSubtotalScope
    {
        None,
        All,
        Row,
        Column,
    }


    internal static class PivotLabels
    {
        #region Ts(English)

        internal const string GrandTotalLabel = "Grand Total";

        #endregion

    }
}
