/*
 * Implements the CELL information function: the first argument names the kind of information, and
 * the optional second argument is a reference that selects the cell. Evaluate2 dispatches on that
 * text to private helpers. Each helper resolves the target sheet through GetSheet or
 * ValidateSheet, maps the reference to a position through GetCellPosition and queries the
 * worksheet. A helper reports failure by setting state.Error, mostly to NA when the sheet cannot
 * be found, and returns 0 or an empty string.
 */
using System;
using GrapeCity.Documents.Excel.Functions;
using System.Linq;
using System.Text;
namespace GrapeCity.Documents.Excel {
    /// <summary>CELL関数</summary>
    internal class CellFunction : ValueFunction {
        public CellFunction() : base(new string[] { "CELL" }) {
            // Argument 0 is the info type text and argument 1 a reference; Evaluate2 handles
            // argument 1 coming back null as its own path, where only the filename type is served.
            this.RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Text), new ParameterDescriptor(ExpectedValueTypes.Reference, null, false, false) });
        }
        public override RangeReference Evaluate2(ICalcState state, IEvaluationContext context) {
            string type = context.GetText(state, 0);
            var refr = context.GetValue(state, 1);
            // This result object is returned on every path, including error paths, so callers read
            // state.Error rather than expecting a null result.
            RangeReference result = new CellRange4(context.Settings, true);
            // An error from evaluating either argument stops evaluation here, before the type text
            // is examined.
            if (state.Error != CalcError.None) {
                return result;
            }
            // With no reference, filename is answered for the workbook's active sheet through a
            // reference that carries only that sheet's name; any other type, or no active sheet,
            // gives the Value error.
            if (refr == null) {
                if (string.Compare(type, "filename", StringComparison.OrdinalIgnoreCase) == 0) {
                    var activeSheet = state.Sheet.Workbook.ActiveSheet;
                    if (activeSheet != null) {
                        result.OnSetText(GetFileName(state, new CellReference() { SheetName = activeSheet.Name }));
                    } else {
                        state.Error = CalcError.Value;
                    }
                } else {
                    state.Error = CalcError.Value;
                }

                return result;
            }
            // A reference with zero areas yields the Null error before any cell is read.
            if (refr.AreaCount == 0) {
                state.Error = CalcError.Null;
                return result;
            }
            // Most types inspect only this first cell; address and type pass the whole reference,
            // and contents reads refr.GetCell(0, 0).
            CellReference cell = refr.Cells.First();
            // Type names are matched by ordinal, case-insensitive comparison, so "ADDRESS" and
            // "Address" take the same branch.
            if (string.Compare(type, "address", StringComparison.OrdinalIgnoreCase) == 0) {
                result.OnSetText(GetAddress(state, refr.Cells.ToArray()));
                return result;
            }
            if (string.Compare(type, "col", StringComparison.OrdinalIgnoreCase) == 0) {
                result.OnSetNumber(GetColumn(state, cell));
                return result;
            }
            if (string.Compare(type, "color", StringComparison.OrdinalIgnoreCase) == 0) {
                result.OnSetNumber(GetColor(state, cell));
                return result;
            }
            if (string.Compare(type, "contents", StringComparison.OrdinalIgnoreCase) == 0) {
                result.OnSetValue(refr.GetCell(0, 0));
                return result;
            }
            if (string.Compare(type, "filename", StringComparison.OrdinalIgnoreCase) == 0) {
                result.OnSetText(GetFileName(state, cell));
                return result;
            }
            if (string.Compare(type, "format", StringComparison.OrdinalIgnoreCase) == 0) {
                result.OnSetText(GetFormat(state, cell));
                return result;
            }
            if (string.Compare(type, "parentheses", StringComparison.OrdinalIgnoreCase) == 0) {
                result.OnSetNumber(GetParentheses(state, cell));
                return result;
            }
            if (string.Compare(type, "prefix", StringComparison.OrdinalIgnoreCase) == 0) {
                result.OnSetText(GetPrefix(state, cell));
                return result;
            }
            if (string.Compare(type, "protect", StringComparison.OrdinalIgnoreCase) == 0) {
                result.OnSetNumber(GetProtect(state, cell));
                return result;
            }
            if (string.Compare(type, "row", StringComparison.OrdinalIgnoreCase) == 0) {
                result.OnSetNumber(GetRow(state, cell));
                return result;
            }
            if (string.Compare(type, "type", StringComparison.OrdinalIgnoreCase) == 0) {
                result.OnSetText(GetTypeCode(state, refr));
                return result;
            }
            // Width produces a one-row, two-column array: the number from GetWidth, then its
            // logical flag; if GetWidth returns (10, false), the array is {10, FALSE}.
            if (string.Compare(type, "width", StringComparison.OrdinalIgnoreCase) == 0) {
                Tuple<double, bool> width = GetWidth(state, cell);
                CellGrid3 grid = new CellGrid3(1, 2, default(CalcValue), ZOrderMode.Default, PoolMode.None);
                grid[0, 0] = new CalcValue() { Number = width.Item1 };
                grid[0, 1] = new CalcValue() { Logical = width.Item2 };
                result.OnSetArea(grid);
                return result;
            }
            // Any type text that matches none of the branches above gives the Value error.
            state.Error = CalcError.Value;
            return result;
        }
        /// <summary>
        /// Builds the address text for every cell of the reference, joined by commas; the sheet
        /// prefix comes from the first cell only. An indexed first cell is prefixed with the
        /// workbook's GetFormula text and the sheet name, or fails with NA when that text is empty.
        /// A first cell naming another sheet gets the bracketed workbook SheetName, or [Book1] when
        /// that is empty, and fails with NA if the sheet is absent.
        /// </summary>
        private static string GetAddress(ICalcState state, CellReference[] refrs) {
            var builder = new StringBuilder();
            var hasSheetIndex = (refrs[0].SheetIndex != 0);
            var sheetName = refrs[0].SheetName;
            string externalName = "";
            if (hasSheetIndex) {
                externalName = state.Sheet.Workbook.GetFormula(refrs[0].SheetIndex, sheetName);
                if (string.IsNullOrEmpty(externalName)) {
                    state.Error = CalcError.NA;
                    return string.Empty;
                }
                builder.Append(externalName);
                ReferenceFormatter.AppendSheetName(builder, refrs[0].SheetName);
            } else if (!string.IsNullOrEmpty(sheetName) && !state.Sheet.Name.Equals(sheetName)) {
                if (state.Sheet.Workbook.Sheets[sheetName] == null) {
                    state.Error = CalcError.NA;
                    return string.Empty;
                }
                if (string.IsNullOrEmpty(state.Sheet.Workbook.SheetName)) {
                    builder.Append("[Book1]");
                } else {
                    builder.Append($"[{state.Sheet.Workbook.SheetName}]");
                }
                ReferenceFormatter.AppendSheetName(builder, refrs[0].SheetName);
            }
            for (int i = 0; i < refrs.Length; i++) {
                if (i > 0) {
                    builder.Append(',');
                }
                var refr = refrs[i];
                // With the workbook's IsProtected flag set, each corner is written as R and C
                // indexed names; otherwise it is written as column letters followed by the row
                // number. Both forms are 1-based.
                if (state.Sheet.Workbook.IsProtected) {
                    // Stored indexes are zero-based and get +1; relative ones are first added to
                    // state.Row or state.Depth. Example: an absolute StartRow of 4 and StartColumn
                    // of 2 give row 5 and column 3.
                    var row = refr.IsRowRelative ? (state.Row + refr.StartRow + 1) : (refr.StartRow + 1);
                    var column = refr.IsColumnRelative ? (state.Depth + refr.StartColumn + 1) : (refr.StartColumn + 1);
                    ReferenceFormatter.AppendIndexedName(builder, "R", row, false);
                    ReferenceFormatter.AppendIndexedName(builder, "C", column, false);
                } else {
                    var row = refr.IsRowRelative ? (state.Row + refr.StartRow + 1) : (refr.StartRow + 1);
                    var column = refr.IsColumnRelative ? (state.Depth + refr.StartColumn + 1) : (refr.StartColumn + 1);
                    ReferenceFormatter.AppendColumnLetters(builder, column, false);
                    ReferenceFormatter.AppendRowNumber(builder, row, false);
                }
                if (i > 0) {
                    // A multi-cell area gets a colon and its end corner, computed the same way
                    // from EndRow and EndColumn.
                    if (refr.ColumnCount > 1 || refr.RowCount > 1) {
                        builder.Append(':');
                        if (state.Sheet.Workbook.IsProtected) {
                            var endRow = refr.IsRowRelative ? (state.Row + refr.EndRow + 1) : (refr.EndRow + 1);
                            var endColumn = refr.IsColumnRelative ? (state.Depth + refr.EndColumn + 1) : (refr.EndColumn + 1);
                            ReferenceFormatter.AppendIndexedName(builder, "R", endRow, false);
                            ReferenceFormatter.AppendIndexedName(builder, "C", endColumn, false);
                        } else {
                            var endRow = refr.IsRowRelative ? (state.Row + refr.EndRow + 1) : (refr.EndRow + 1);
                            var endColumn = refr.IsColumnRelative ? (state.Depth + refr.EndColumn + 1) : (refr.EndColumn + 1);
                            ReferenceFormatter.AppendColumnLetters(builder, endColumn, false);
                            ReferenceFormatter.AppendRowNumber(builder, endRow, false);
                        }
                    }
                }
            }
            return builder.ToString();
        }
        /// <summary>
        /// The sheet is checked first, so a reference to a missing sheet yields NA instead of a
        /// column number; ColumnArrayFunction.ColumnNumber does the numbering.
        /// </summary>
        private static double GetColumn(ICalcState state, CellReference cell) {
            ValidateSheet(state, cell);
            if (state.Error != CalcError.None) {
                return 0d;
            }
            return ColumnArrayFunction.ColumnNumber(state, cell);
        }
        /// <summary>
        /// Evaluates the reference to one value and classifies it: "b" for empty, "l" for text, and
        /// "v" for numbers, errors, logicals and any other kind.
        /// </summary>
        private static string GetTypeCode(ICalcState state, RangeReference refr) {
            CalcValue value = refr.Evaluate(state);
            switch (value.RawKind) {
                case CellValueType2.Number:
                    return "v";
                case CellValueType2.Empty:
                    return "b";
                case CellValueType2.Error:
                    return "v";
                case CellValueType2.Logical:
                    return "v";
                case CellValueType2.Text:
                    return "l";
            }
            return "v";
        }
        /// <summary>
        /// Builds a path-like name for the referenced sheet, or NA if the sheet cannot be resolved.
        /// An indexed reference takes its prefix from GetDefinedName at the index minus one.
        /// Otherwise the prefix is the directory of the workbook's SheetCodeName, a separator and
        /// the bracketed workbook SheetName. The sheet name comes last and falls back to the
        /// current sheet. An empty prefix returns an empty string without setting an error.
        /// </summary>
        private static string GetFileName(ICalcState state, CellReference cell) {
            var builder = new StringBuilder();
            var sheet = GetSheet(state, cell);
            if (sheet == null) {
                state.Error = CalcError.NA;
                return string.Empty;
            }
            var hasSheetIndex = (cell.SheetIndex != 0);
            var workbook = state.Sheet.Workbook;
            string fileName = string.Empty;
            if (hasSheetIndex) {
                fileName = workbook.GetDefinedName(cell.SheetIndex - 1, cell.SheetName);
            } else {
                fileName = PathHelper.GetDirectory(workbook.SheetCodeName);
            }
            if (string.IsNullOrEmpty(fileName)) {
                return string.Empty;
            }
            builder.Append(fileName);
            if (!hasSheetIndex) {
                builder.Append(System.IO.Path.DirectorySeparatorChar);
                builder.Append("[" + workbook.SheetName + "]");
            }
            if (string.IsNullOrEmpty(cell.SheetName)) {
                builder.Append(state.Sheet.Name);
            } else {
                builder.Append(cell.SheetName);
            }
            return builder.ToString();
        }
        /// <summary>
        /// Returns 1 when the resolved sheet reports IsCellHidden at the cell's position, else 0;
        /// an unresolvable sheet gives NA.
        /// </summary>
        private static double GetProtect(ICalcState state, CellReference cell) {
            IWorksheet3 sheet = GetSheet(state, cell);
            if (sheet == null) {
                state.Error = CalcError.NA;
                return 0d;
            }
            Tuple<int, int> position = GetCellPosition(state, cell);
            return sheet.IsCellHidden(position.Item1, position.Item2) ? 1 : 0;
        }
        /// <summary>
        /// Returns 1 when the resolved sheet reports a comment at the cell's position, else 0; an
        /// unresolvable sheet gives NA.
        /// </summary>
        private static double GetColor(ICalcState state, CellReference cell) {
            IWorksheet3 sheet = GetSheet(state, cell);
            if (sheet == null) {
                state.Error = CalcError.NA;
                return 0d;
            }
            Tuple<int, int> position = GetCellPosition(state, cell);
            return sheet.HasComment(position.Item1, position.Item2) ? 1 : 0;
        }
        /// <summary>
        /// Returns the sheet's GetFormulaText at the cell's position, or an empty string with NA
        /// when the sheet cannot be resolved.
        /// </summary>
        private static string GetFormat(ICalcState state, CellReference cell) {
            IWorksheet3 sheet = GetSheet(state, cell);
            if (sheet == null) {
                state.Error = CalcError.NA;
                return string.Empty;
            }
            Tuple<int, int> position = GetCellPosition(state, cell);
            return sheet.GetFormulaText(position.Item1, position.Item2);
        }
        /// <summary>
        /// Returns 1 when the sheet reports a formula at the cell's position, else 0; an
        /// unresolvable sheet gives NA.
        /// </summary>
        private static double GetParentheses(ICalcState state, CellReference cell) {
            IWorksheet3 sheet = GetSheet(state, cell);
            if (sheet == null) {
                state.Error = CalcError.NA;
                return 0d;
            }
            Tuple<int, int> position = GetCellPosition(state, cell);
            return sheet.HasFormula(position.Item1, position.Item2) ? 1 : 0;
        }
        /// <summary>
        /// Returns the sheet's display text at the cell's position, or an empty string with NA for
        /// an unresolvable sheet.
        /// </summary>
        private static string GetPrefix(ICalcState state, CellReference cell) {
            IWorksheet3 sheet = GetSheet(state, cell);
            if (sheet == null) {
                state.Error = CalcError.NA;
                return string.Empty;
            }
            Tuple<int, int> position = GetCellPosition(state, cell);
            return sheet.GetDisplayText(position.Item1, position.Item2);
        }
        /// <summary>
        /// Works like GetColumn: NA for a missing sheet, otherwise the row number from
        /// RowArrayFunction.RowNumber.
        /// </summary>
        private static double GetRow(ICalcState state, CellReference cell) {
            ValidateSheet(state, cell);
            if (state.Error != CalcError.None) {
                return 0d;
            }
            return RowArrayFunction.RowNumber(state, cell);
        }
        /// <summary>
        /// Returns the (number, flag) pair from the sheet's GetValueWithStatus at the cell's
        /// position; a missing sheet gives NA and (0, false).
        /// </summary>
        private static Tuple<double, bool> GetWidth(ICalcState state, CellReference cell) {
            IWorksheet3 sheet = GetSheet(state, cell);
            if (sheet == null) {
                state.Error = CalcError.NA;
                return new Tuple<double, bool>(0d, false);
            }
            Tuple<int, int> position = GetCellPosition(state, cell);
            return sheet.GetValueWithStatus(position.Item1, position.Item2);
        }
        /// <summary>
        /// Applies the same existence checks as the address prefix without building any text. An
        /// indexed reference needs non-empty GetFormula text, and a reference to another named
        /// sheet needs that sheet in the workbook; either failure sets NA. An empty sheet name, or
        /// the current sheet's own name, passes.
        /// </summary>
        private static void ValidateSheet(ICalcState state, CellReference cell) {
            var hasSheetIndex = (cell.SheetIndex != 0);
            var sheetName = cell.SheetName;
            if (hasSheetIndex) {
                if (string.IsNullOrEmpty(state.Sheet.Workbook.GetFormula(cell.SheetIndex, sheetName))) {
                    state.Error = CalcError.NA;
                    return;
                }
            } else if (!string.IsNullOrEmpty(sheetName) && !state.Sheet.Name.Equals(sheetName)) {
                if (state.Sheet.Workbook.Sheets[sheetName] == null) {
                    state.Error = CalcError.NA;
                    return;
                }
            }
        }
        /// <summary>
        /// Resolves the worksheet a cell belongs to. An indexed reference goes through
        /// GetSheetByIndex, another sheet's name through a lookup by name, and an empty or matching
        /// name gives the current sheet. Each caller turns a null return into NA.
        /// </summary>
        private static IWorksheet3 GetSheet(ICalcState state, CellReference cell) {
            var hasSheetIndex = (cell.SheetIndex != 0);
            var sheetName = cell.SheetName;
            if (hasSheetIndex) {
                return state.Sheet.Workbook.GetSheetByIndex(cell.SheetIndex, sheetName);
            } else {
                if (!string.IsNullOrEmpty(sheetName) && !state.Sheet.Name.Equals(sheetName)) {
                    return state.Sheet.Workbook.Sheets[sheetName];
                } else {
                    return state.Sheet;
                }
            }
        }
        /// <summary>
        /// Converts a reference to a zero-based (row, column), without the +1 that GetAddress adds.
        /// A relative row is StartRow plus state.Column and a relative column is StartColumn plus
        /// state.Depth; absolute parts are used as stored, so StartRow 3 and StartColumn 1 give (3,
        /// 1).
        /// </summary>
        public static Tuple<int, int> GetCellPosition(ICalcState state, CellReference cell) {
            int row;
            if (cell.IsRowRelative) {
                row = cell.StartRow + state.Column;
            } else {
                row = cell.StartRow;
            }
            int column;
            if (cell.IsColumnRelative) {
                column = cell.StartColumn + state.Depth;
            } else {
                column = cell.StartColumn;
            }
            return new Tuple<int, int>(row, column);
        }
    }
}
