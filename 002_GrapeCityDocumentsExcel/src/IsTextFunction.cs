/*
 * Implements ISTEXT: true only when the argument's cell value has Kind Text; an argument error
 * gives false after state.Push().
 */
using GrapeCity.Documents.Excel.Functions;
namespace GrapeCity.Documents.Excel {
    /// <summary>ISTEXT関数</summary>
    internal class IsTextFunction : LogicalFunction {
        public IsTextFunction() : base(new string[] { "ISTEXT" }) {
            this.RequiredArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Element });
        }
        public override bool EvaluateBool(ICalcState state, IEvaluationContext context) {
            CalcValue value = context.GetCellInfo(state, 0);
            if (state.Error != CalcError.None) {
                state.Push();
                return false;
            }
            if (value.Kind == CellValueType2.Text) {
                return true;
            }
            return false;
        }
    }
}
