/*
 * Implements the two-argument multiplication Mul with a scalar EvaluateNumber2 and an EvaluateRef
 * array path that multiplies each pair passed in by BroadcastHelper.
 */
using GrapeCity.Documents.Excel.Functions;
namespace GrapeCity.Documents.Excel {
    /// <summary>乗算関数</summary>
    internal class MulFunction : NumberFunction {
        public MulFunction() : base(new string[] { "Mul" }) {
            this.RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 2);
            this.RequiresRange = true;
            this.ReturnsArray = true;
        }
        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext context) {
            var v1 = context.GetNumber(state, 0);
            var v2 = context.GetNumber(state, 1);
            // The product is returned as is; an overflowing product such as 1e200 * 1e200 stays
            // infinity, since only division here checks for non-finite results.
            return v1 * v2;
        }
        /// <remarks>配列数式対応</remarks>
        public override RangeReference EvaluateRef(ICalcState state, IEvaluationContext context) {
            return BroadcastHelper.Broadcast(state, context, true, (CalcValue n1, CalcValue n2) => {
                CalcError me = CalcError.None;
                // A failed conversion of either operand makes this element an error value.
                double d1 = ValueConverter.ToNumber(n1, ref me, context.Scope, context.Culture);
                double d2 = ValueConverter.ToNumber(n2, ref me, context.Scope, context.Culture);
                CalcValue c;
                c = default(CalcValue);
                if (me != CalcError.None) {
                    c.Error = me;
                } else {
                    c.Number = d1 * d2;
                }
                return c;
            }, false, 0, 1);
        }
    }
}
