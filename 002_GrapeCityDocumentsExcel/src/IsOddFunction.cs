/*
 * Implements ISODD as a ValueFunction so that it can return an array. After the same single-cell
 * validation as ISEVEN, a value that reports IsSingleCell is mapped element by element into a
 * logical grid. A reference or multi-area value is answered from its first cell alone, and any
 * other shape gives the Num error.
 */
using GrapeCity.Documents.Excel.Functions;
using System;
namespace GrapeCity.Documents.Excel {
    /// <summary>ISODD関数</summary>
    internal class IsOddFunction : ValueFunction {
        public IsOddFunction() : base(new string[] { "ISODD" }) {
            this.RequiredArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Value });
        }
        public override RangeReference Evaluate2(ICalcState state, IEvaluationContext context) {
            RangeReference range = context.GetValue(state, 0);
            RangeReference result = new CellRange4(context.Settings, true);
            if (range == null || (range.Kind == OperandKind.Reference && !(range.AreaCount == 1 && range.CountNonEmpty(CriteriaTypes.All) == 1))) {
                state.Error = CalcError.Value;
                return result;
            }
            if (range.IsSingleCell) {
                CellGrid3 area = range.GetArea(0, PoolMode.None);
                int rows = area.Rows;
                int columns = area.Columns;
                // The grid matches the area's size and every element starts as false, so a kind
                // the switch does not list, such as Empty, stays false.
                CellGrid3 grid = new CellGrid3(rows, columns, new CalcValue() { Logical = false }, ZOrderMode.Default, PoolMode.None);
                var cells = area.AllCells;
                // The cursor walks the output grid in step with the input cells; Advance runs
                // before each write, so each input cell writes to its own output element.
                var cursor = grid.AllCells.GetChunkCursor();
                foreach (CalcValue cell in cells) {
                    cursor.Advance();
                    switch (cell.RawKind) {
                        case CellValueType2.Number:
                        case CellValueType2.Text:
                            CalcError error = CalcError.None;
                            double number = ValueConverter.ToNumber(cell, ref error, context.Scope, context.Culture);
                            if (error != CalcError.None) {
                                cursor.Current2 = new CalcValue() { Error = error };
                            } else {
                                // Odd means the truncated magnitude leaves a remainder of 1, and
                                // comparing against 0.5 tests that on a whole number. Example:
                                // -7.2 becomes 7 and gives true.
                                cursor.Current2 = new CalcValue() { Logical = Math.Floor(Math.Abs(number)) % 2 > 0.5 };
                            }
                            break;
                        case CellValueType2.Error:
                            // Error values pass through unchanged into the result grid.
                            cursor.Current2 = cell;
                            break;
                        case CellValueType2.Logical:
                        case CellValueType2.UserDefined:
                        case CellValueType2.Array:
                            cursor.Current2 = new CalcValue() { Error = CalcError.Value };
                            break;
                        case CellValueType2.Lambda:
                            cursor.Current2 = new CalcValue() { Error = CalcError.Value };
                            break;
                    }
                }
                result.OnSetArea(grid);
            } else if (range.IsMultiArea || range.Kind == OperandKind.Reference) {
                CalcValue first = range.GetCell(0, 0);
                // Unlike the array branch, this path reports problems through state, so one bad
                // first cell makes the whole result an error.
                if (first.Kind == CellValueType2.Logical) {
                    state.Error = CalcError.Value;
                    return result;
                }
                CalcError firstError = CalcError.None;
                double value = ValueConverter.ToNumber(first, ref firstError, context.Scope, context.Culture);
                if (firstError != CalcError.None) {
                    state.Error = firstError;
                    return result;
                }
                result.OnSetLogical(Math.Floor(Math.Abs(value)) % 2 > 0.5);
            } else {
                state.Error = CalcError.Num;
             }
            return result;
        }
    }
}
