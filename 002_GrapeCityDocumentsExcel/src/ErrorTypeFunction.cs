/*
 * Implements ERROR.TYPE, which turns an error argument into the numeric code of its CalcError
 * value and gives NA for a non-error argument; the static ErrorTypeOf does the same mapping over
 * an explicit error slot, which it resets when it consumes the error.
 */
using GrapeCity.Documents.Excel.Functions;
namespace GrapeCity.Documents.Excel {
    /// <summary>[ERROR.TYPE]関数</summary>
    internal class ErrorTypeFunction : NumberFunction {
        public ErrorTypeFunction() : base(new string[] { "ERROR.TYPE" }) {
            this.RequiredArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Element });
        }
        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext context) {
            CalcValue value = context.GetCellInfo(state, 0);
            if (state.Error != CalcError.None) {
                // An error raised while evaluating the argument is itself the answer: in an array
                // context 0 is returned and the error stays in state; otherwise its code is
                // returned after state.Push().
                if (state.IsArrayContext) {
                    return 0;
                }
                CalcError error = state.Error;
                state.Push();
                return (int)error;
            }
            if (value.RawKind == CellValueType2.Error) {
                return (double)(int)value.Error;
            }
            state.Error = CalcError.NA;
            return 0;
        }
        public static double ErrorTypeOf(ref CalcError error, CalcValue value) {
            if (error != CalcError.None) {
                CalcError current = error;
                error = CalcError.None;
                return (double)(int)current;
            }
            if (value.RawKind == CellValueType2.Error) {
                return (double)(int)value.Error;
            }
            error = CalcError.NA;
            return 0;
        }
    }
}
