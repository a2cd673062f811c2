/*
 * Implements the two-argument division Div with a scalar path and a broadcast array path; both
 * divide as doubles and turn any non-finite quotient into the Div0 error.
 */
using GrapeCity.Documents.Excel.Functions;
namespace GrapeCity.Documents.Excel {
    /// <summary>除算関数</summary>
    internal class DivFunction : NumberFunction {
        public DivFunction() : base(new string[] { "Div" }) {
            this.RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 2);
            this.RequiresRange = true;
            this.ReturnsArray = true;
        }
        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext context) {
            var v1 = context.GetNumber(state, 0);
            var v2 = context.GetNumber(state, 1);
            double d;
            d = v1 / v2;
            // Checking the quotient rather than the divisor covers 1/0 (infinity) and 0/0 (NaN)
            // alike; an overflowing quotient such as 1e308/0.1 is also reported as Div0. The raw
            // quotient is still returned beside the error.
            if (double.IsInfinity(d) || double.IsNaN(d)) {
                state.Error = CalcError.Div0;
            }
            return d;
        }
        /// <remarks>配列数式対応</remarks>
        public override RangeReference EvaluateRef(ICalcState state, IEvaluationContext context) {
            return BroadcastHelper.Broadcast(state, context, true, (CalcValue n1, CalcValue n2) =>
            {
                CalcError me = CalcError.None;
                double d1 = ValueConverter.ToNumber(n1, ref me, context.Scope, context.Culture);
                double d2 = ValueConverter.ToNumber(n2, ref me, context.Scope, context.Culture);
                CalcValue c;
                c = default(CalcValue);
                if (me != CalcError.None) {
                    c.Error = me;
                } else {
                    var d = d1 / d2;
                    // In the array path the error is stored in this element's value instead of in
                    // state.
                    if (double.IsInfinity(d) || double.IsNaN(d)) {
                        c.Error = CalcError.Div0;
                    } else {
                        c.Number = d;
                    }
                }
                return c;
            }, false, 0, 1);
        }
    }
}
