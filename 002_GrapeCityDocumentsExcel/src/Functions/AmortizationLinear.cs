/*
 * Validates the AMORLINC arguments in three #NUM checks and hands the calculation to
 * BondMath.AmortizeLinear. Period and basis are converted to integers, and the helper's error is
 * carried back into the calc state.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class AmortizationLinear : NumberFunction
    {
        public AmortizationLinear() : base("AMORLINC")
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
            // Cost below salvage fails; cost equal to salvage passes.
            if (cost < salv)
            {
                a.Error = CalcError.Num;
                return 0;
            }
            // dateP may not come after firstPer. Equal dates are allowed.
            if (dateP > firstPer)
            {
                a.Error = CalcError.Num;
                return 0;
            }
            // Basis must be 0, 1, 3 or 4 and the rate must be positive. Unlike AMORDEGRC, there is
            // no test on 1 / rate.
            if (basis < 0 || basis > 4 || rate <= 0 || basis == 2)
            {
                a.Error = CalcError.Num;
                return 0;
            }
            // The state's error is passed by ref into AmortizeLinear and written back, so an error
            // raised there is returned alongside its result.
            var e = a.Error;
            var r = BondMath.AmortizeLinear(ref e, cost, dateP, firstPer, salv, NumberConverter.ToIntOrSetError(per, a, CalcError.Num), rate, NumberConverter.ToIntOrSetError(basis, a, CalcError.Num));
            a.Error = e;
            return r;
        }
    }
}
