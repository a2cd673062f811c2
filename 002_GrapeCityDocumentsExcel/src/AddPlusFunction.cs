/*
 * Implements the two-argument addition AddPlus, built like Add1 with a scalar EvaluateNumber2 path
 * and a broadcast EvaluateRef array path. Both paths go through one private Add that can force the
 * sum to exactly 0.
 */
using GrapeCity.Documents.Excel.Functions;
using System;
namespace GrapeCity.Documents.Excel {
    /// <summary>Add演算関数(3つ目)</summary>
    internal class AddPlusFunction : NumberFunction {
        public AddPlusFunction() : base(new string[] { "AddPlus" }) {
            this.RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 2);
            this.RequiresRange = true;
            this.ReturnsArray = true;
        }
        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext context) {
            return AddPlusFunction.Add(context.GetNumber(state, 0), context.GetNumber(state, 1));
        }
        /// <param name="number1">Double</param>
        /// <param name="number2">Double</param>
        private static double Add(double number1, double number2) {
            // When ValueComparer2.e holds for number1 and the negation of number2, the result is a
            // literal 0 instead of the floating-point sum; for example, the operands 5 and -5 are
            // checked here as 5 and 5.
            if (ValueComparer2.e(number1, -number2)) {
                return 0;
            }
            return number1 + number2;
        }
        /// <remarks>配列数式対応</remarks>
        public override RangeReference EvaluateRef(ICalcState state, IEvaluationContext context) {
            return BroadcastHelper.Broadcast(state, context, true, (CalcValue n1, CalcValue n2) => {
                CalcError me = CalcError.None;
                // A conversion error in either operand fills me, and the pair then yields that
                // error instead of a number.
                double d1 = ValueConverter.ToNumber(n1, ref me, context.Scope, context.Culture);
                double d2 = ValueConverter.ToNumber(n2, ref me, context.Scope, context.Culture);
                CalcValue c;
                c = default(CalcValue);
                if (me != CalcError.None) {
                    c.Error = me;
                } else {
                    c.Number = AddPlusFunction.Add(d1, d2);
                }
                return c;
            }, false, 0, 1);
        }
    }
}
