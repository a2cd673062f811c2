/*
 * Implements ISREF: the answer depends only on whether the argument evaluated to
 * OperandKind.Reference; an argument error triggers state.Push() but does not change the result.
 */
using GrapeCity.Documents.Excel.Functions;
namespace GrapeCity.Documents.Excel {
    /// <summary>ISREF関数</summary>
    internal class IsRefFunction : LogicalFunction {
        public IsRefFunction() : base(new string[] { "ISREF" }) {
            this.RequiredArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Value });
        }
        public override bool EvaluateBool(ICalcState state, IEvaluationContext context) {
            RangeReference range = context.GetValue(state, 0);
            if (state.Error != CalcError.None) {
                state.Push();
            }
            if (range.Kind == OperandKind.Reference) {
                return true;
            }
            return false;
        }
    }
}
