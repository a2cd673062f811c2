/*
 * Implements ISEVEN in two forms. The instance EvaluateBool reports failures through state.Error.
 * The static IsEven does the same work through a ref error slot and converts using the caller's
 * values and the range's CellInfo. Both give the Value error for logicals and for references that
 * fail the single-cell rule, and both test the integer part of the magnitude.
 */
using GrapeCity.Documents.Excel.Functions;
using System;
namespace GrapeCity.Documents.Excel {
    /// <summary>ISEVEN関数</summary>
    internal class IsEvenFunction : LogicalFunction {
        public IsEvenFunction() : base(new string[] { "ISEVEN" }) {
            this.RequiredArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Value });
        }
        public override bool EvaluateBool(ICalcState state, IEvaluationContext context) {
            RangeReference range = context.GetValue(state, 0);
            // A reference passes only if it has one area holding exactly one non-empty cell, so a
            // reference to an empty cell gives Value; a constant skips this check.
            if (range == null || (range.Kind == OperandKind.Reference && !(range.AreaCount == 1 && range.CountNonEmpty(CriteriaTypes.All) == 1))) {
                state.Error = CalcError.Value;
                return false;
            }
            CalcValue cell = range.GetCell(0, 0);
            if (cell.Kind == CellValueType2.Logical) {
                state.Error = CalcError.Value;
                return false;
            }
            CalcError error = CalcError.None;
            double number = ValueConverter.ToNumber(cell, ref error, context.Scope, context.Culture);
            if (error != CalcError.None) {
                state.Error = error;
                return false;
            }
            // Truncating the absolute value handles fractions and negatives: -3.7 becomes 3 and
            // gives false, and 2.9 becomes 2 and gives true.
            if (Math.Floor(Math.Abs(number)) % 2 == 0) {
                return true;
            } else {
                return false;
            }
        }
        /// <summary>ISEVEN関数の別実装</summary>
        public static bool IsEven(ref CalcError error, IIndexedValues values, RangeReference range) {
            // An error already in the slot makes this return false without reading the range.
            if (error != CalcError.None) {
                return false;
            }
            if (range == null || (range.Kind == OperandKind.Reference && !(range.AreaCount == 1 && range.CountNonEmpty(CriteriaTypes.All) == 1))) {
                error = CalcError.Value;
                return false;
            }
            CalcValue cell = range.GetCell(0, 0);
            if (cell.Kind == CellValueType2.Logical) {
                error = CalcError.Value;
                return false;
            }
            double number = ValueConverter.ToNumber(cell, ref error, values, range.CellInfo);
            if (error != CalcError.None) {
                return false;
            }
            if (Math.Floor(Math.Abs(number)) % 2 == 0) {
                return true;
            } else {
                return false;
            }
        }
    }
}
