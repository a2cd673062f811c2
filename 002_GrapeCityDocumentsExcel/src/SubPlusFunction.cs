/*
 * Implements the subtraction SubPlus, built like Sub with scalar and broadcast array paths, except
 * that its Subtract helper can force the result to exactly 0.
 */
using GrapeCity.Documents.Excel.Functions;
namespace GrapeCity.Documents.Excel {
    /// <summary>Sub演算関数</summary>
    internal class SubPlusFunction : NumberFunction {
        public SubPlusFunction() : base(new string[] { "SubPlus" }) {
            this.RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 2);
            this.RequiresRange = true;
            this.ReturnsArray = true;
        }
        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext context) {
            return SubPlusFunction.Subtract(context.GetNumber(state, 0), context.GetNumber(state, 1));
        }
        private static double Subtract(double number1, double number2) {
            // When ValueComparer2.e holds for the two operands the result is a literal 0 rather
            // than the floating-point difference; otherwise number1 - number2 is returned.
            if (ValueComparer2.e(number1, number2)) {
                return 0;
            }
            return number1 - number2;
        }
        /// <remarks>配列数式対応</remarks>
        public override RangeReference EvaluateRef(ICalcState state, IEvaluationContext context) {
            return BroadcastHelper.Broadcast(state, context, true, (CalcValue n1, CalcValue n2) => {
                CalcError me = CalcError.None;
                // A conversion failure in either operand yields an error element instead of a
                // number.
                double d1 = ValueConverter.ToNumber(n1, ref me, context.Scope, context.Culture);
                double d2 = ValueConverter.ToNumber(n2, ref me, context.Scope, context.Culture);
                CalcValue c;
                c = default(CalcValue);
                if (me != CalcError.None) {
                    c.Error = me;
                } else {
                    c.Number = SubPlusFunction.Subtract(d1, d2);
                }
                return c;
            }, false, 0, 1);
        }
    }
}
