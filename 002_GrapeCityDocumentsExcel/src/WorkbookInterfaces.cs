/*
 * Declares the workbook-side contracts. They comprise a worksheet collection indexed by position
 * or name and a workbook exposing styles, culture, calculation state and defined names. Alongside
 * these are a sheet context for cell text, formulas, selection and view queries, and a read-only
 * indexed collection. Sheets are typed CalcEngine2 throughout.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Implements both IEnumerable&lt;CalcEngine2&gt; and the non-generic IEnumerable, so foreach
    /// yields CalcEngine2 items; the two indexers look sheets up by int position or by string name.
    /// </summary>
    internal interface IWorksheetCollection : IEnumerable<CalcEngine2>, IEnumerable
    {
        int IndexOf(CalcEngine2 sheet);

        bool Contains(CalcEngine2 sheet);

        CalcEngine2 this[int index] { get; }

        CalcEngine2 this[string worksheetName] { get; }

        int Count { get; }
    }

    internal interface IWorkbook2
    {
        string Name { get; set; }

        string FullName { get; set; }

        StyleTable Styles { get; }

        FormatContext Culture { get; }

        CalcEngine2 ActiveSheet { get; }

        IWorksheetCollection Worksheets { get; }

        IWorksheetCollection SheetTabs { get; }

        int CalculationMode { get; }

        bool IsCalculating { get; }

        InvalidFormulaHandling InvalidFormulaMode { get; }

        int SetCellValueAt(int index, object value);

        CellResult AddDefinedName(int sheetIndex, string name, string formula);

        /// <summary>
        /// resolvedSheet and resolvedIndex are out parameters, so every implementation assigns both
        /// on each return path in addition to returning the CellResult.
        /// </summary>
        CellResult ResolveDefinedName(int sheetIndex, string name, NameResolveContext context, string bookName, string sheetName, out int resolvedSheet, out int resolvedIndex);

        string GetDefinedNameFormula(int sheetIndex, string name);

        /// <summary>
        /// Returns a Worksheet2, not a range type, despite the method's name.
        /// </summary>
        Worksheet2 GetDefinedNameRange(int sheetIndex, string name);

        int GetDefinedNameIndex(int sheetIndex, string name);

        int GetSheetIndex(string name);

        NumberFormatter GetNamedStyle(string name);

        bool IsNameDefined(int sheetIndex, string name, string formula);

        Dictionary<string, int> Properties { get; }
    }

    internal interface IWorksheetContext
    {
        CalcEngine2 GetSheetByAlias(HitTestArea store);

        bool TryGetValue(string name, object value, out string result);

        CellRange3 GetDocument();

        string GetCellText(int row, int column);

        CellReference CreateShape(string name, double size);

        CellRange GetRangeByName(string name);

        string GetCellAddress(int row, int column);

        IList<CellRange> GetRangeList();

        IList<CellRange> GetRangeItems();

        FilterRangeCollection GetSelectionRange();

        bool HasSelection();

        CellAddress3 ActiveCell { get; }

        int Index { get; }

        void SetCellText(string name, int index, string text);

        void SelectCell(CellRange3 range);

        bool IsSelectable(IEnumerable<CellRange> ranges);

        void SetCellFormula(int row, int column, string formula);

        IntervalSet<int> GetRowNumbers();

        void SetCellStyle(int row, int column, string style);

        string GetCellFormula(int row, int column);

        IntervalSet<string> GetRangeStrings(CellRange range);

        bool IsScrollEnabled { get; set; }

        /// <summary>
        /// error is passed by ref, so the caller must initialize it before the call and the method
        /// may replace it; the ranges found come back as a List&lt;CellRange&gt;.
        /// </summary>
        List<CellRange> Evaluate2(string formula, CellResult result, Dictionary<string, string> names, ref CalcError error);

        bool IsRowInView(int row, int count);

        bool IsColumnInView(int column, int count);

        bool IsCellInView(int row, int column);

        string GetDisplayText(int row, int column);

        string GetEditText(int row, int column);

        /// <summary>
        /// Returns a Tuple whose Item1 is a double and Item2 a bool.
        /// </summary>
        Tuple<double, bool> GetCellSize(int row, int column);

        /// <summary>
        /// Same signature as IWorksheet2.SetColumnHidden, as GetCellNote below is for
        /// IWorksheet2.GetCellNote, so one class implementing both interfaces can serve each pair
        /// with a single method.
        /// </summary>
        bool SetColumnHidden(int column, bool hidden);

        string GetCellNote(int row, int column);

        int GetIndexOf(int index, bool flag);

        int GetIndexFrom(int index, bool flag);
    }

    internal interface IRangeCollection
    {
        int Count { get; }

        CalcValue2 this[int index] { get; }
    }
}
