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

        /// <summary>Deletes the shapes of the notes whose cell lies within the range.</summary>
        void DeletePictures(CellRange5 range);

        /// <summary>The shape of the first note whose cell lies within the range, or null.</summary>
        object GetPicture(CellRange5 range);

        /// <summary>Adds the shape of a note (picture: the LegacyComment) copied from a note's shape (template) at the range.</summary>
        void AddPicture2(object picture, object template, CellRange5 range, bool option);

        /// <summary>Deletes the shapes of the threaded comments whose cell lies within the range.</summary>
        void DeleteShapeAt(CellRange5 removedRange);

        /// <summary>The shape of the first threaded comment whose cell lies within the range, or null.</summary>
        object GetShape(CellRange5 range);

        /// <summary>Adds the shape of a threaded comment (thread) copied from a thread's shape (template) at the range.</summary>
        void AddShape(object thread, object template, CellRange5 range, bool option);

        string GetCellText(int row, int column, bool? formatted, bool useCache = false, bool legacyReader = false);

        void SetCellValue(int row, int column, object value);

        /// <summary>The style id the cell shows (its own, else its row's, else its column's; 0 the default).</summary>
        int GetStyleIndex(int row, int column);

        /// <summary>The sheet's sparkline groups (a SparklineGroupCollection).</summary>
        ValidationSet SparklineGroups { get; }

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

        // What Worksheet2 gives its callers through this interface (its explicit Worksheet3
        // members, the letters the callers read them by): the workbook, the formula service, the
        // sheet's parts (kw pivot tables, ky hyperlinks, kx data validations, ld tables,
        // kz conditional formats, lc sparkline groups, le outlines, lf merges, lg the sheet,
        // kh the cell operations, kd the cell store, la columns, lb rows), the hidden rows (lj) and
        // columns (lk), values, texts, formulas evaluated at a cell, the page margins and count.

        IWorkbook2 Workbook { get; }

        IFormulaService dl { get; }

        object kw { get; }

        object ky { get; }

        object kx { get; }

        object ld { get; }

        object kz { get; }

        object lc { get; }

        object le { get; }

        object lf { get; }

        object lg { get; }

        int Index { get; }

        object kh { get; }

        object kd { get; }

        object la { get; }

        object lb { get; }

        object Calculate(object formula, int row, int column, bool flag);

        object si(string formula, int row, int column, bool flag);

        bool sx(CellRange5 range, object value);

        object hz(int row, int column, bool flag1, bool flag2);

        string ta(int row, int column);

        IEnumerable<double> @in(IEnumerable<CellRange5> ranges);

        IEnumerable<object> tc(IEnumerable<CellRange5> ranges, bool flag);

        object te(int row, int column);

        ITableFieldInfo[,] tf(int row, int column, int rowCount, int columnCount);

        object to(CalcOperand ranges);

        SizeD se();

        int sf();

        CellRefSet lj { get; }

        CellRefSet lk { get; }

        int ii(CellRange5 range);

        object Shapes { get; }

        object Sparklines { get; }

        object RowStyles { get; }

        void AddTable(object table);

        void SetRangeStyle(CellRange5 range, int index, object criteria, bool flag);

        object tp(CalcOperand ranges, bool option1, bool option2, bool option3, bool option4);

        object vn(int row);

        // Worksheet2's own members that the callers of this interface read.

        string Name { get; set; }

        IWorksheetOperations Charts { get; }

        IPivotEngine Conditions { get; }

        TableCollection2 Tables { get; }

        IDataValidation DataValidations { get; }

        IFormulaContext Formulas { get; }

        Worksheet4 ChartObjects { get; }

        string Encoding { get; set; }

        string Password { get; set; }

        bool IsProtected2 { get; set; }

        void AddPicture(System.IO.Stream stream, string imageType, double left, double top, double width, double height);

        void CloneHeaders(Worksheet3 source, bool flag);

        Worksheet3 CloneTo(IWorkbook2 workbook, int index);

        void CopyImages(Worksheet3 source);

        string GetAddress(int row, int column);

        object GetCellFormula(int row, int column);

        IEnumerable<CellRange5> GetCells(CalcOperand ranges);

        double GetColumnNumber(int index, out bool found);

        double GetNumber(int index, out bool found);

        IEnumerable<double> GetNumericValues(IEnumerable<CellRange5> ranges);

        object GetValueOrBlank(int row, int column, bool queryTableCells = true, bool queryStyleCells = true, bool queryConditionalCells = true);

        IEnumerable<object> GetValues(IEnumerable<CellRange5> ranges, bool convertTime = false);

        bool IsColumnFiltered(int index);

        bool IsColumnHidden2(int index);

        bool IsRowFiltered(int index);

        bool IsRowHidden2(int index);

        void SetRangesValue(IEnumerable<CellRange5> ranges, PartKinds kinds = PartKinds.All, bool clearArrays = true);

        // The letters the row and column model (RowModel) calls its sheet by.

        /// <summary>Rows (isRow) or columns are about to change (inserted, deleted, resized ...).</summary>
        void ul(CellRefSet spans, bool isRow, RangeAction action);

        /// <summary>Rows (isRow) or columns have changed.</summary>
        void uk(CellRefSet spans, bool isRow, RangeAction action);

        /// <summary>The width of a digit of the sheet's default font in the target's units.</summary>
        double ts(RenderTarget target);

        /// <summary>Fits the heights of the rows of the ranges to their contents (wrapped or unlocked rows).</summary>
        void up(List<CellRange5> ranges, bool includeMerged);

        /// <summary>The heights the rows of the ranges need for their contents (and which of them a merged cell set).</summary>
        System.Tuple<AnchorCollection<double>, AnchorCollection<bool>> ComputeRowHeights(IList<CellRange5> ranges, bool includeMerged = false);

        /// <summary>The widths the columns of the ranges need for their contents.</summary>
        AnchorCollection<double> ComputeColumnWidths(IList<CellRange5> ranges);

        System.Tuple<AnchorCollection<double>, AnchorCollection<bool>> uq(IList<CellRange5> ranges, bool includeMerged) => ComputeRowHeights(ranges, includeMerged);

        /// <summary>Whether the rows' heights are fitted to their contents whenever the row axis' sizes are built (RowModel; by the declared order after uq, the rows' fitted heights).</summary>
        bool ur();

        AnchorCollection<double> us(IList<CellRange5> ranges) => ComputeColumnWidths(ranges);

        /// <summary>Whether the columns' widths are fitted to their contents whenever the column axis' sizes are built (after us, the columns' fitted widths).</summary>
        bool ut();

        /// <summary>The sheet's id in its workbook (the sheetId of the file; Worksheet2 keeps it as UsedRangeCount).</summary>
        int UsedRangeCount { get; }

        int SheetId => UsedRangeCount;

        /// <summary>Writes a cell's text as the sheet's input does (a formula when it reads as one).</summary>
        void SetCellText(int row, int column, string formula, bool flag1, bool flag2, bool? flag3 = default);

        /// <summary>Writes a cell's text as plain text (never parsed as a formula).</summary>
        void SetCellString(int row, int column, string text, bool refresh = true, bool flag = false);

        void th(int row, int column, string text, bool flag1, bool flag2) => SetCellString(row, column, text, flag1, flag2);

        ISheet Rows { get; }

        ISheet Columns { get; }

        /// <summary>Shows (hidden false) or hides the rows of the spans, as a filter's result sets them.</summary>
        void um(IEnumerable<IndexSpan> spans, bool hidden) => Rows.SetHidden(spans, hidden);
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

        /// <summary>Rows deleted: the filter's rows go with them (the sheet's hidden rows are updated).</summary>
        void RemoveRows(int row, int count, Worksheet3 sheet);

        void InsertColumns(int column, int count);

        void DeleteColumns(int column, int count, Worksheet3 sheet);

        void InsertCells(int row, int column, int rowCount, int columnCount, bool shiftColumns);

        /// <summary>The filter of the source block moved to the target sheet at row, column (a cut and paste).</summary>
        void MoveRange(CellRange5 source, int row, int column, Worksheet3 sourceSheet, Worksheet3 targetSheet);

        /// <summary>Cells deleted: the filter moves with the cells; the rows to show again are returned.</summary>
        IEnumerable<IndexSpan> DeleteCells(int row, int column, int rowCount, int columnCount, bool shiftColumns);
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
