using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The worksheet as the calculation, filter, template and export code reads and changes it:
    /// the cells' values and texts, hidden rows and columns, sizes and the used range. Worksheet2
    /// is the worksheet that implements it.
    /// </summary>
    internal interface Worksheet3
    {
        object GetCellValue(int row, int column, bool convertTime = false, bool useFormat = true);

        string GetCellText(int row, int column, bool? formatted, bool useCache = false, bool legacyReader = false);

        void SetCellValue(int row, int column, object value);

        /// <summary>The merged range that holds the cell, or null.</summary>
        CellRange5? FindCell(int row, int column);

        IEnumerable<CellRange5> SplitRange(CellRange5 range);

        bool IsCellHidden(int row, int column);

        bool IsHiddenAt(int index, bool isRow);

        void HideColumns(int column, int count, bool skipCheck = false);

        void ShowColumns(int column, int count, bool skipCheck = false);

        double GetColumnWidthInUnits(RenderTarget target, int column, bool considerFilteredRowsAndUserHidden = true);

        double GetColumnWidthInUnits(RenderTarget target, int column, int count, bool considerFilteredRowsAndUserHidden = true);

        double GetRowSum(int row, int count, bool considerFilteredRowsAndUserHidden = true);

        CellRange5 GetUsedRange(UsedRangeType type, CellRange5? within, ExportMode mode = ExportMode.Default, bool exact = false);
    }

    /// <summary>
    /// A part of a sheet that holds things by cell (rows, comments, links, validations, filters,
    /// pivot tables): the smallest range within the bounds that holds all of them.
    /// </summary>
    internal interface IFilterSheet
    {
        CellRange5 GetUsedRange(CellRange5 range);
    }

    /// <summary>
    /// A sheet's auto filter part as the worksheet keeps it (AutoFilterSheet): the filter, whether
    /// it is on and filtering, its used range, and how it follows cells inserted, deleted, copied
    /// and shifted.
    /// </summary>
    internal interface ISheetModel
    {
        AutoFilterColumn AutoFilter { get; }

        bool AutoFilterMode { get; set; }

        bool FilterMode { get; }

        CellRange5 UsedRange { get; }

        CellRange5 GetUsedRange(CellRange5 range);

        bool CanInsertCells(CellRange5 cells, bool shiftColumns);

        bool CanDeleteCells(CellRange5 cells, bool shiftColumns);

        void Copy(CellRange5 source, CellRange5 target, ISheetModel targetSheet);

        void Copy(CellRange5 source, int row, int column, ISheetModel targetSheet);

        void ShiftRange(int row, int count);
    }

    /// <summary>The data sources a workbook's templates are filled from, by name.</summary>
    internal interface IDataSourceRegistry
    {
        void AddSource(string name, object dataSource);

        object GetSource(string name);

        IDictionary<string, object> GetAllSources();
    }

    /// <summary>Works out a formula text for a name or a value of a template.</summary>
    internal interface IFormulaResolver
    {
        object Evaluate(string formula);
    }
}
