/*
 * Implements ISERROR: true for every error, whether raised in state during argument evaluation
 * (followed by state.Push()) or present as an error value; every other value gives false.
 */
using GrapeCity.Documents.Excel.Functions;
namespace GrapeCity.Documents.Excel {
    /// <summary>ISERROR関数</summary>
    internal class IsErrorFunction : LogicalFunction {
        public IsErrorFunction() : base(new string[] { "ISERROR" }) {
            this.RequiredArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Element });
        }
        public override bool EvaluateBool(ICalcState state, IEvaluationContext context) {
            CalcValue value = context.GetCellInfo(state, 0);
            if (state.Error != CalcError.None) {
                state.Push();
                return true;
            }
            if (value.RawKind == CellValueType2.Error) {
                return true;
            }
            return false;
        }
    }
}
