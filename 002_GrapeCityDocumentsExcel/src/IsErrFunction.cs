/*
 * Implements ISERR: true for any error except NA, whether the error arrives in state while the
 * argument is evaluated or sits in the cell as an error value. Both state cases call state.Push()
 * before returning.
 */
using GrapeCity.Documents.Excel.Functions;
namespace GrapeCity.Documents.Excel {
    /// <summary>ISERR関数</summary>
    internal class IsErrFunction : LogicalFunction {
        public IsErrFunction() : base(new string[] { "ISERR" }) {
            this.RequiredArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Element });
        }
        public override bool EvaluateBool(ICalcState state, IEvaluationContext context) {
            CalcValue value = context.GetCellInfo(state, 0);
            if (state.Error != CalcError.None) {
                if (state.Error != CalcError.NA) {
                    state.Push();
                    return true;
                }
                state.Push();
                return false;
            }
            return (value.RawKind == CellValueType2.Error && !(value.Error == CalcError.NA)) ;
        }
    }
}
