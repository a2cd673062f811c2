/*
 * Implements ISNA: true only for the NA error, whether it is raised in state while the argument is
 * evaluated, in which case state.Push() is called, or held as the cell's error value. Every other
 * error and every non-error value gives false.
 */
using GrapeCity.Documents.Excel.Functions;
namespace GrapeCity.Documents.Excel {
    /// <summary>ISNA関数</summary>
    internal class IsNaFunction : LogicalFunction {
        public IsNaFunction() : base(new string[] { "ISNA" }) {
            this.RequiredArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Element });
        }
        public override bool EvaluateBool(ICalcState state, IEvaluationContext context) {
            CalcValue value = context.GetCellInfo(state, 0);
            if (state.Error != CalcError.None) {
                if (state.Error == CalcError.NA) {
                    state.Push();
                    return true;
                }
                state.Push();
                return false;
            }
            if (value.Kind == CellValueType2.Error && value.Error == CalcError.NA) {
                return true;
            }
            return false;
        }
    }
}
