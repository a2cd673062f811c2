/*
 * Implements the two-argument subtraction Sub, first minus second, with a scalar EvaluateNumber2
 * and a broadcast EvaluateRef array path that both call the private Subtract helper.
 */
using GrapeCity.Documents.Excel.Functions;
namespace GrapeCity.Documents.Excel {
    /// <summary>Sub演算関数</summary>
    internal class SubFunction : NumberFunction {
        public SubFunction() : base(new string[] { "Sub" }) {
            this.RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 2);
            this.RequiresRange = true;
            this.ReturnsArray = true;
        }
        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext context) {
            // Argument order matters: Sub(7, 2) gives 7 - 2 = 5.
            return SubFunction.Subtract(context.GetNumber(state, 0), context.GetNumber(state, 1));
        }
        private static double Subtract(double number1, double number2) {
            return number1 - number2;
        }
        /// <remarks>配列数式対応</remarks>
        public override RangeReference EvaluateRef(ICalcState state, IEvaluationContext context) {
            return BroadcastHelper.Broadcast(state, context, true, (CalcValue n1, CalcValue n2) => {
                CalcError me = CalcError.None;
                // Both operand conversions use the context's scope and culture and share one error
                // slot, so a failure in either yields an error element instead of a difference.
                double d1 = ValueConverter.ToNumber(n1, ref me, context.Scope, context.Culture);
                double d2 = ValueConverter.ToNumber(n2, ref me, context.Scope, context.Culture);
                CalcValue c;
                c = default(CalcValue);
                if (me != CalcError.None) {
                    c.Error = me;
                } else {
                    c.Number = SubFunction.Subtract(d1, d2);
                }
                return c;
            }, false, 0, 1);
        }
    }
}
