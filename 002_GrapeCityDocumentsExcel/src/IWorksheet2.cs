/*
 * Defines the contract a worksheet object offers to the rest of the library. It covers identity
 * and visibility properties, cell reads and writes, row and column sizing, hiding and grouping,
 * structural edits, selection, and sheet-level collections. Cell members address cells in one of
 * three ways: a single (row, column) pair; a rectangle of (row, column, rowCount, columnCount); or
 * CellRange and CellRange3 values, often as an IEnumerable so one call covers several areas. Many
 * members end in unnamed bool flags with defaults. A caller that omits them gets the default
 * written in the signature, and those defaults differ between similar members.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Sheet-level collections such as Shapes, Charts, Tables and Validations are typed object, so
    /// a caller must cast each to the concrete type it expects.
    /// </summary>
    internal interface IWorksheet2
    {
        object Shapes { get; }

        ICoreHost Workbook { get; }

        string Name { get; set; }

        void Rename(string name);

        int Index { get; }

        int SheetId { get; set; }

        int Ordinal { get; }

        bool IsVisible { get; set; }

        bool IsSelected { get; set; }

        string CodeName { get; set; }

        object Tag2 { get; set; }

        string Comment { get; set; }

        bool IsHidden { get; set; }

        TextMetrics GetCellRange();

        int GetLastRow();

        void Activate();

        bool Contains2(CellRange range);

        FormulaFactory Layout { get; }

        object Comments2 { get; }

        object Charts { get; }

        object Pictures { get; }

        object Hyperlinks { get; }

        object Tables { get; }

        object Pivots { get; }

        object Slicers { get; }

        object Timelines { get; }

        object Sparklines { get; }

        object Drawings { get; }

        object Controls { get; }

        object Buttons { get; }

        object Notes { get; }

        object Filters { get; }

        object Validations { get; }

        /// <summary>
        /// Calculate defaults its flag to false while Evaluate3 defaults its flag to true, so
        /// omitting the last argument gives the two methods opposite settings.
        /// </summary>
        object Calculate(object formula, int row, int column, bool flag = false);

        object Evaluate3(string formula, int row, int column, bool flag = true);

        /// <summary>
        /// option is a three-state bool?, so null, true and false are distinct inputs and passing
        /// null is not the same as passing false.
        /// </summary>
        string FormatText(int row, int column, bool? option, bool flag1 = false, bool flag2 = false);

        int GetRowHeight(int row, int column);

        bool IsMerged(int row, int column);

        List<string> GetNames(string text);

        List<KeyValuePair<string, string>> GetNameValuePairs(string text);

        object Substitute(object value, Dictionary<string, object> values);

        void SetList(string name, List<string> items);

        void SetGroupedList(string name, string group, Dictionary<string, List<string>> items);

        string Prefix(string text, string prefix);

        string Suffix(string text, string suffix);

        object GetValue(string name);

        void Reset();

        /// <summary>
        /// Omitting the optional arguments passes CellUpdateFlags.All with notify set to true; a
        /// caller wanting less must pass a narrower flag set or notify false explicitly.
        /// </summary>
        void ApplyUpdates(IEnumerable<CellRange> ranges, CellUpdateFlags flags = CellUpdateFlags.All, bool notify = true);

        void NotifyRanges(IEnumerable<CellRange> ranges);

        bool IsInside(int row, int column, int rowCount, int columnCount);

        /// <summary>
        /// Single-cell overload of SetFormulaOrText; the next overload takes a set of ranges with
        /// the same text and flags, and both default option to null.
        /// </summary>
        void SetFormulaOrText(int row, int column, string text, bool flag1, bool flag2, bool? option = default);

        void SetFormulaOrText(IEnumerable<CellRange> ranges, string text, bool flag1, bool flag2, bool? option = default);

        void SetHyperlinkText(CellRange range, string text, bool flag1, bool flag2);

        bool IsValueMatch(CellRange range, object value);

        bool IsDateOrTimeCell(int row, int column);

        object ToDateValue(int row, int column, double value);

        /// <summary>
        /// This overload addresses a cell by coordinates and defaults flag1 to false and flag2 to
        /// true; the overload taking a CellRange3 further down has no flags.
        /// </summary>
        object GetCellValue(int row, int column, bool flag1 = false, bool flag2 = true);

        string GetCellNote(int row, int column);

        string GetTextWithFlag(int row, int column, bool flag);

        string SetValueByName(string name, object value);

        string SetValueByIndex(int index, object value);

        IEnumerable<double> GetNumbers(IEnumerable<CellRange> ranges);

        IEnumerable<object> GetObjects(IEnumerable<CellRange> ranges, bool flag = false);

        /// <summary>
        /// Addresses a rectangle by start row and column plus row and column counts, the same shape
        /// used by GetCellArray, ClearRange and the copy, move and swap members, and returns a 2-D
        /// object array.
        /// </summary>
        object[,] GetValues(int row, int column, int rowCount, int columnCount, bool flag = false);

        object GetValueAt(int row, int column);

        CellEntry[,] GetCellArray(int row, int column, int rowCount, int columnCount);

        void ClearRange(int row, int column, int rowCount, int columnCount, bool flag = true);

        void SetFlag(int row, int column, bool value);

        void SetDouble(int row, int column, double value);

        /// <summary>
        /// SetText defaults flag1 to true and flag2 to false, while SetObject's single flag
        /// defaults to false.
        /// </summary>
        void SetText(int row, int column, string value, bool flag1 = true, bool flag2 = false);

        void SetObject(int row, int column, object value, bool flag = false);

        void SetRangeValues(IEnumerable<CellRange> ranges, object value, bool flag1 = false, bool flag2 = true);

        void SetCellValue(int row, int column, object value);

        void SetCellFormat(int row, int column, object format);

        CellRange GetActiveRange();

        CellRange SetActiveRange(CellRange range);

        CellRange ExpandRange(CellRange range);

        bool IsEmptyAt(int row, int column);

        object GetCellValue(CellRange3 range);

        /// <summary>
        /// Every flag of GetFormattedValue and GetDisplayValue defaults to true, so a bare call
        /// turns all of them on.
        /// </summary>
        object GetFormattedValue(CellRange3 range, bool flag1 = true, bool flag2 = true, bool flag3 = true, bool flag4 = true);

        object GetDisplayValue(int row, int column, bool flag1 = true, bool flag2 = true, bool flag3 = true);

        int CountCells(CellRange range);

        void SetWidth(CellRange range, int width);

        double MeasureWidth(RenderTarget axis);

        /// <summary>
        /// Returns a nullable CellRange, so a null result is a legal outcome and callers must check
        /// HasValue before reading Value.
        /// </summary>
        CellRange? FindCell(int row, int column);

        IEnumerable<CellRange> GetAllRanges(bool flag);

        IEnumerable<CellRange> GetRanges(CellRange range);

        IEnumerable<CellRange> GetRangesAt(CellRange3 range);

        void Merge(IEnumerable<CellRange> ranges);

        bool CanMerge(IEnumerable<CellRange> ranges);

        void Unmerge();

        /// <summary>
        /// Insert and delete members take a start index and a count rather than a range, and each
        /// has a trailing flag that defaults to false.
        /// </summary>
        void InsertRows(int row, int count, bool flag = false);

        void InsertColumns(int column, int count, bool flag = false);

        void DeleteRows(int row, int count, bool flag = false);

        void DeleteColumns(int column, int count, bool flag = false);

        CellRange CopyRange(int row, int column, int rowCount, int columnCount, bool flag);

        void MoveRange(int row, int column, int rowCount, int columnCount, bool flag);

        void SwapRange(int row, int column, int rowCount, int columnCount, bool flag);

        /// <summary>
        /// SetRowHidden takes a row count and returns nothing, whereas SetColumnHidden handles a
        /// single column and returns a bool.
        /// </summary>
        void SetRowHidden(int row, int count, bool hidden);

        bool SetColumnHidden(int column, bool hidden);

        FilterRangeCollection RowHeights { get; }

        FilterRangeCollection ColumnWidths { get; }

        /// <summary>
        /// isCustom is an out parameter, so every implementation must assign it on each return path
        /// and the caller receives it alongside the returned height; GetColumnWidthValue follows
        /// the same pattern.
        /// </summary>
        double GetRowHeightValue(int row, out bool isCustom);

        void SetRowHeight(int row, double height);

        void SetColumnWidth(int column, double width);

        void SetRowLevel(int row, int level);

        double GetColumnWidthValue(int column, out bool isCustom);

        void SetRowPixels(int row, double pixels);

        void SetColumnPixels(int column, double pixels);

        void SetOutlineLevel(int column, int level);

        bool IsRowVisible(int row);

        bool IsColumnVisible(int column);

        bool IsRowCollapsed(int row);

        bool IsColumnCollapsed(int column);

        void ShowRow(int row);

        void ShowColumn(int column);

        void ApplyRangeStyle(FilterRangeCollection ranges, bool flag, ChangeOptions options);

        void ApplyRangeBorder(FilterRangeCollection ranges, bool flag, ChangeOptions options);

        void SetRowGroup(int row, int count, bool flag);

        void SetRowGroups(IEnumerable<IndexRange> ranges, bool flag);

        void SetColumnGroup(int column, int count, bool flag);

        void SetColumnGroups(IEnumerable<IndexRange> ranges, bool flag);

        CellRange GetUnion(CellRange range);

        CellRange GetIntersection(CellRange first, CellRange second);

        void SortRanges(IList<CellRange> ranges, bool flag = false);

        /// <summary>
        /// Returns a pair of AnchorCollection values, one of double and one of bool, read through
        /// Item1 and Item2 of the Tuple.
        /// </summary>
        Tuple<AnchorCollection<double>, AnchorCollection<bool>> GetRangeStatistics(IList<CellRange> ranges, bool flag = false);

        bool HasData();

        AnchorCollection<double> GetSumStatistic(IList<CellRange> ranges);

        bool IsProtected();

        void FillRange(CellRange range, int direction, object value, bool flag);

        void AutoFit(CellRange range, int mode);

        void AutoFitAll();

        void SetDataSource(object dataSource);

        /// <summary>
        /// A bare call passes UsedRangeType.All and a null AnchorCollection&lt;int&gt;;
        /// GetUsedColumnIndexes below has no range parameter at all.
        /// </summary>
        List<int> GetUsedRowIndexes(UsedRangeType type = UsedRangeType.All, AnchorCollection<int> range = null);

        List<int> GetUsedColumnIndexes(UsedRangeType type = UsedRangeType.All);

        CellRange3 GetSelection();

        int FindIndex(object value, bool flag = true);

        int FindIndexFrom(int start, object value);

        /// <summary>
        /// range is a nullable CellRange, so a call may pass null to mean no bounding range. mode
        /// defaults to ExportMode.Default.
        /// </summary>
        CellRange GetUsedRange(UsedRangeType type, CellRange? range, ExportMode mode = ExportMode.Default, bool flag = false);

        int GetRowOffset(int row, int offset);

        CellRange ExpandToBorders(CellRange range, bool flag);

        /// <summary>
        /// Takes an ICoreHost explicitly, the type the Workbook property returns, so any ICoreHost
        /// can be passed, including one other than this sheet's own Workbook.
        /// </summary>
        IWorksheet2 GetSheetAt(ICoreHost workbook, int index);

        void CopySheetFrom(IWorksheet2 sheet);

        void MoveSheetTo(IWorksheet2 sheet, bool flag);

        object GetRowMetadata(int row, int count);

        object GetColumnMetadata(int column, int count);

        void ClearFormats(CellRange range);

        void ClearContents(CellRange range);

        void SetPrintArea(int row, int column, int rowCount, int columnCount, int kind);

        void SetPrintRanges(IEnumerable<CellRange> ranges);

        void AddPicture(Stream stream, string type, double left, double top, double width, double height);

        /// <summary>
        /// The three pixel measurers default their flag to true; GetColumnPixelWidth takes the
        /// column first and then a row, the reverse of the row-first order used by most members
        /// here.
        /// </summary>
        double GetRowPixelHeight(int row, bool flag = true);

        double GetTextWidth(RenderTarget axis, int row, int column, bool flag = true);

        double GetColumnPixelWidth(int column, int row, bool flag = true);

        object GetRowSpan(int row);

        void AddHyperlink(string address, int index, string text);

        void AddHyperlinkTo(string address, string text);

        string GetHyperlinkTarget(string address);

        bool IsValueAt(CellRange range, int row, int column, object value);

        bool IsValueInRange(CellRange range, int row, int column, object value);

        bool IsGridlinesVisible { get; set; }

        void SetHiddenRows(List<int> rows);

        void SetCellIndent(CellRange3 range, int indent);

        void SetCellPadding(CellRange3 range, int padding);

        void RefreshLayout();

        void ApplyScope(IList<CellRange> ranges, SelectionScope scope, bool flag);

        object GetRangeValue(CellRange range);

        void ReplaceValue(object oldValue, object newValue, CellRange range, bool flag);

        void ClearValidation(CellRange range);

        void ReplaceText(object oldValue, object newValue, CellRange range, bool flag);

        void ClearHyperlinks(CellRange range);

        object GetFormulaValue(CellRange range);

        void ResetView();

        void SetSelectedRanges(List<CellRange> ranges, int activeIndex, bool flag);

        PageSetupInfo GetPageSetupAt(int index);
    }
}
