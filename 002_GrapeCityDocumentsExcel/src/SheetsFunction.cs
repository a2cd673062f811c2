/*
 * Implements SHEETS. With no argument, or an empty constant, it returns Sheets.d for the workbook.
 * A reference counts its sheet span; text and logical constants give the Value error, and error
 * constants pass their error on. Any path that leaves count at 0 ends in NA.
 */
using GrapeCity.Documents.Excel.Functions;
using System;
using System.Linq;
namespace GrapeCity.Documents.Excel {
    /// <summary>SHEETS関数</summary>
    internal class SheetsFunction : NumberFunction {
        public SheetsFunction() : base(new string[] { "SHEETS" }) {
            this.RequiredArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Value });
        }
        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext context) {
            var r = context.GetValue(state, 0);
            var count = 0d;
            if (state.Error != CalcError.None) {
                return 0d;
            }
            if (r == null) {
                return state.Sheet.Workbook.Sheets.d;
            }
            if (r.Kind == OperandKind.Reference) {
                // A reference with a last sheet spans from its first to its last sheet, counted
                // inclusively by position: first at position 2 and last at 4 give 4 - 2 + 1 = 3.
                // Without one, the answer is 1.
                if (r.Cells.First().HasLastSheet) {
                    var sheetName = r.Cells.First().SheetName;
                    var secondSheetName = r.Cells.First().LastSheetName;
                    return (SheetFunction.GetSheetIndex(state, secondSheetName) - SheetFunction.GetSheetIndex(state, sheetName)) + 1;
                }
                return 1d;
            } else if (r.Kind == OperandKind.Const) {
                if (r.IsSingleCell) {
                    state.Error = CalcError.NA;
                    return 0d;
                }
                // A number constant matches no case here and reaches the NA check.
                switch (r.ValueType) {
                    case CellValueType2.Empty:
                        return state.Sheet.Workbook.Sheets.d;
                    case CellValueType2.Text:
                    case CellValueType2.Logical:
                        state.Error = CalcError.Value;
                        return 0;
                    case CellValueType2.Error:
                        state.Error = r.ErrorValue;
                        return 0;
                }
            }
            if (count <= 0) {
                state.Error = CalcError.NA;
                return 0d;
            }
            return count;
        }
    }
}
