/*
 * Validates the AMORDEGRC arguments and delegates the depreciation itself to
 * BondMath.AmortizeDegressive. Period and basis are passed as integers, and the helper's error is
 * copied back to the calc state.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class AmortizationDegressive : NumberFunction
    {
        public AmortizationDegressive() : base("AMORDEGRC")
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number, 0d, false, false));
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            var cost = b.GetNumber(a, 0);
            var dateP = b.GetNumber(a, 1);
            var firstPer = b.GetNumber(a, 2);
            var salv = b.GetNumber(a, 3);
            var per = b.GetNumber(a, 4);
            var rate = b.GetNumber(a, 5);
            var basis = b.GetNumber(a, 6);
            // periodCount is the reciprocal of the rate. Values strictly between 0 and 3 that are
            // not whole numbers are refused, as is the range between 4 and 5. Rate 0.3 gives about
            // 3.33 and passes; rate 0.22 gives about 4.55 and fails.
            var periodCount = 1 / rate;
            if (periodCount > 0 && periodCount < 1 ||
                (periodCount > 1 && periodCount < 2) ||
                (periodCount > 2 && periodCount < 3) ||
                (periodCount > 4 && periodCount < 5))
            {
                a.Error = CalcError.Num;
                return 0;
            }
            // A rate of 0 makes periodCount infinite, which slips past the range test above, so it
            // is caught here by rate <= 0. Basis 2 is refused along with values outside 0–4. The
            // second date may not come after the third.
            if (dateP > firstPer || basis < 0 || basis > 4 || rate <= 0 || basis == 2)
            {
                a.Error = CalcError.Num;
                return 0;
            }
            // AmortizeDegressive reports errors through its ref parameter. The state's error goes
            // in and the result comes back out.
            var e = a.Error;
            var r = BondMath.AmortizeDegressive(ref e, cost, dateP, firstPer, salv, NumberConverter.ToIntOrSetError(per, a, CalcError.Num), rate, NumberConverter.ToIntOrSetError(basis, a, CalcError.Num));
            a.Error = e;
            return r;
        }
    }
}
