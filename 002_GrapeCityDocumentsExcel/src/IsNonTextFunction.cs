/*
 * Implements ISNONTEXT as the complement of a text test: only a Text value gives false, and an
 * error raised during argument evaluation counts as non-text, returning true after state.Push().
 */
using GrapeCity.Documents.Excel.Functions;
namespace GrapeCity.Documents.Excel {
    /// <summary>ISNONTEXT関数</summary>
    internal class IsNonTextFunction : LogicalFunction {
        public IsNonTextFunction() : base(new string[] { "ISNONTEXT" }) {
            this.RequiredArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Element });
        }
        public override bool EvaluateBool(ICalcState state, IEvaluationContext context) {
            CalcValue value = context.GetCellInfo(state, 0);
            if (state.Error != CalcError.None) {
                state.Push();
                return true;
            }
            if (value.Kind == CellValueType2.Text) {
                return false;
            }
            return true;
        }
    }
}
