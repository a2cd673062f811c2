/*
 * Computes the interest for one period of a loan repaid in equal principal instalments, as r4 × r1
 * × (r2 / r3 − 1), with a zero r3 giving #DIV/0!.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class InterestPaymentStraightLine : NumberFunction
    {
        public override bool IsThreadSafe => true;

        public InterestPaymentStraightLine() : base("ISPMT")
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number));
        }

        public override string Format(FormatContext a) => a.cp[7];

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            var r1 = b.GetNumber(a, 0);
            var r2 = b.GetNumber(a, 1);
            var r3 = b.GetNumber(a, 2);
            var r4 = b.GetNumber(a, 3);
            // r3 is the divisor in the formula, so it is tested before any arithmetic.
            if (r3 == 0)
            {
                a.Error = CalcError.Div0;
                return 0;
            }

            // With r1 0.1, r2 1, r3 4 and r4 1000, the result is 1000 × 0.1 × (0.25 − 1) = -75.
            var r = r4 * r1 * (r2 / r3 - 1);
            return r;
        }
    }
}
