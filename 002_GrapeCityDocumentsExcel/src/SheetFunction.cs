/*
 * Implements SHEET, which returns Sheets.eq for a sheet plus one. With no argument it uses the
 * current sheet; a reference uses the sheet named by its first shifted cell; a number or text
 * constant is used as a sheet name. GetSheetIndex returns 0 for an unknown name, which the final
 * check turns into NA.
 */
using GrapeCity.Documents.Excel.Functions;
using System;
using System.Linq;
namespace GrapeCity.Documents.Excel {
    /// <summary>SHEET関数</summary>
    internal class SheetFunction : NumberFunction {
        public SheetFunction() : base(new string[] { "SHEET" }) {
            this.RequiredArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Value });
        }
        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext context) {
            var r = context.GetValue(state, 0);
            var count = 0d;
            if (state.Error != CalcError.None) {
                return 0d;
            }
            if (r == null) {
                return state.Sheet.Workbook.Sheets.eq(state.Sheet) + 1;
            }
            if (r.Kind == OperandKind.Reference) {
                CalcError error = CalcError.None;
                string rs = r.ShiftReferences(state.Sheet.Name, ref error).First().SheetName;
                if (error != CalcError.None) {
                    state.Error = error;
                    return 0d;
                }
                count = GetSheetIndex(state, rs);
            } else {
                // A constant that reports IsSingleCell gives NA before its type is examined.
                if (r.IsSingleCell) {
                    state.Error = CalcError.NA;
                    return 0d;
                }
                switch (r.ValueType) {
                    case CellValueType2.Number:
                        // A number is turned into text by NumberToText with context.Settings.hq
                        // and then looked up as a sheet name.
                        count = GetSheetIndex(state, ValueConverter.NumberToText(r.NumberValue, context.Settings.hq));
                        break;
                    case CellValueType2.Text:
                        count = GetSheetIndex(state, r.TextValue);
                        break;
                    // An error constant passes its error on; a logical or empty constant matches
                    // no case and ends as NA.
                    case CellValueType2.Error:
                        state.Error = r.ErrorValue;
                        return 0d;
                }
            }
            if (count <= 0) {
                state.Error = CalcError.NA;
                return 0d;
            }
            return count;
        }
        /// <param name="sheetName">String</param>
        public static double GetSheetIndex(ICalcState state, string sheetName) {
            var sheet = state.Sheet.Workbook.Sheets[sheetName];
            if (sheet == null) {
                return 0d;
            }
            return state.Sheet.Workbook.Sheets.eq(sheet) + 1;
        }
    }
}
