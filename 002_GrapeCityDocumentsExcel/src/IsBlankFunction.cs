/*
 * Implements ISBLANK: true only when the argument's cell value has Kind Empty; an error from
 * evaluating the argument gives false after state.Push() is called.
 */
using GrapeCity.Documents.Excel.Functions;
namespace GrapeCity.Documents.Excel {
    /// <summary>ISBLANK関数</summary>
    internal class IsBlankFunction : LogicalFunction {
        public IsBlankFunction() : base(new string[] { "ISBLANK" }) {
            this.RequiredArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Element });
        }
        public override bool EvaluateBool(ICalcState state, IEvaluationContext context) {
            CalcValue value = context.GetCellInfo(state, 0);
            if (state.Error != CalcError.None) {
                state.Push();
                return false;
            }
            return value.Kind == CellValueType2.Empty;
        }
    }
}
