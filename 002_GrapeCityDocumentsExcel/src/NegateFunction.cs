/*
 * Implements unary minus, registered under the name Sub with one number argument; for example, 5
 * gives -5. It sets no ReturnsArray flag.
 */
using GrapeCity.Documents.Excel.Functions;
namespace GrapeCity.Documents.Excel {
    /// <summary>Sub演算関数 (Unary)</summary>
    internal class NegateFunction : NumberFunction {
        public NegateFunction() : base(new string[] { "Sub" }) {
            this.RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
            this.RequiresRange = true;
        }
        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext context) {
            return -context.GetNumber(state, 0);
        }
    }
}
