/*
 * Computes the interest part of one loan payment. FinanceMath.Payment gives the full periodic
 * payment, and FinanceMath.InterestOfPeriod derives the interest for the requested period from pv,
 * that payment and the rate.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class InterestPayment : NumberFunction
    {
        public override bool IsThreadSafe => true;

        public InterestPayment() : base("IPMT")
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number, 0d, false, false), new ParameterDescriptor(ExpectedValueTypes.Number, 0d, false, false));
        }

        public override string Format(FormatContext a) => a.cp[7];

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            var rate = b.GetNumber(a, 0);
            var period = b.GetNumber(a, 1);
            var nper = b.GetNumber(a, 2);
            var pv = b.GetNumber(a, 3);
            var fv = b.GetNumber(a, 4);
            var type = b.GetNumber(a, 5);
            // Period must lie in [1, nper + 1): for nper 12, period 12.5 passes but 13 fails. An
            // nper below 1 fails, and the rate is not checked here.
            if (period < 1 || period >= nper + 1 || nper < 1)
            {
                a.Error = CalcError.Num;
                return 0;
            }

            // Type is converted to int as given, without the 0-or-1 coercion that FV uses.
            var x = FinanceMath.Payment(rate, nper, pv, fv, NumberConverter.ToIntOrSetError(type, a, CalcError.Num));
            // Period is passed as period − 1, the count of periods before it, so period 1 becomes
            // 0.
            var r = FinanceMath.InterestOfPeriod(pv, x, rate, period - 1);
            return r;
        }


    }
}
