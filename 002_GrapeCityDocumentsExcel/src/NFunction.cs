/*
 * Implements N, which turns a value into a number: numbers stay, logicals become 1 or 0, errors
 * pass through and everything else becomes 0. A constant that reports IsSingleCell is converted
 * element by element into a new grid; every other argument is answered from its cell at (0, 0).
 */
using GrapeCity.Documents.Excel.Functions;
namespace GrapeCity.Documents.Excel {
    /// <summary>N関数</summary>
    internal class NFunction : ValueFunction {
        public NFunction() : base(new string[] { "N" }) {
            this.RequiredArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Value });
        }
        public override RangeReference Evaluate2(ICalcState state, IEvaluationContext context) {
            RangeReference range = context.GetValue(state, 0);
            if (range.Kind == OperandKind.Const && range.IsSingleCell) {
                CellGrid3 area = range.GetArea(0, PoolMode.None);
                // GetLength(0) and GetLength(1) supply the row and column counts for the loops, so
                // a 2-by-3 array constant yields a 2-by-3 result.
                int rows = area.GetLength(0);
                int columns = area.GetLength(1);
                CellGrid3 grid = new CellGrid3(rows, columns, default(CalcValue), ZOrderMode.Default, PoolMode.None);
                for (int row = 0; row < rows; row = row + 1) {
                    for (int column = 0; column < columns; column = column + 1) {
                        grid[row, column] = NFunction.ToNumberValue(area[row, column]);
                    }
                }
                CellRange4 arrayResult = new CellRange4(state.Options, true);
                arrayResult.OnSetArea(grid);
                return arrayResult;
            }
            CellRange4 result = new CellRange4(state.Options, true);
            // For a reference only the first cell counts, so N over a range holding TRUE and then
            // 5 gives 1.
            result.OnSetValue(NFunction.ToNumberValue(range.GetCell(0, 0)));
            return result;
        }
        private static CalcValue ToNumberValue(CalcValue value) {
            CalcValue result = default(CalcValue);
            switch (value.Kind) {
                case CellValueType2.Number:
                    result.Number = value.Number;
                    break;
                case CellValueType2.Logical:
                    result.Number = value.Logical ? 1d : 0d;
                    break;
                case CellValueType2.Error:
                    result.Error = value.Error;
                    break;
                // Text, empty and every other kind become 0, so the text "12" gives 0 rather than
                // 12.
                default:
                    result.Number = 0;
                    break;
            }
            return result;
        }
    }
}
