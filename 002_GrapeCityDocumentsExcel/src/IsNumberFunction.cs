/*
 * Implements ISNUMBER: true only when the argument's cell value has Kind Number. Numeric-looking
 * text is not converted, and an argument error gives false after state.Push().
 */
using GrapeCity.Documents.Excel.Functions;
namespace GrapeCity.Documents.Excel {
    /// <summary>ISNUMBER関数</summary>
    internal class IsNumberFunction : LogicalFunction {
        public IsNumberFunction() : base(new string[] { "ISNUMBER" }) {
            this.RequiredArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Element });
        }
        public override bool EvaluateBool(ICalcState state, IEvaluationContext context) {
            CalcValue value = context.GetCellInfo(state, 0);
            if (state.Error != CalcError.None) {
                state.Push();
                return false;
            }
            if (value.Kind == CellValueType2.Number) {
                return true;
            } else {
                return false;
            }
        }
    }
}
