/*
 * Computes interest paid at maturity. Issue date, settlement date, rate, par and basis are
 * checked, and a YearFrac value between the two dates is obtained for the basis. The result is par
 * × rate × that value divided by a days-in-year value. Any failure leaves an error on the calc
 * state and returns 0.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class AccruedInterestMaturity : NumberFunction
    {
        public AccruedInterestMaturity() : base("ACCRINTM")
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number, 0d, false, false));
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            var issue = b.GetNumber(a, 0);
            var settlement = b.GetNumber(a, 1);
            var rate = b.GetNumber(a, 2);
            var par = b.GetNumber(a, 3);
            var basis = b.GetNumber(a, 4);
            // Unlike ACCRINT, an issue date equal to the settlement date passes. Only an issue
            // date after settlement fails.
            if (rate <= 0 || par <= 0 || basis < 0 || 4 < basis || issue > settlement)
            {
                a.Error = CalcError.Num;
                return 0;
            }

            // The state's error is copied into e for YearFrac's ref parameter and then copied
            // back, so an error raised inside YearFrac stops the calculation.
            var e = a.Error;
            var yf = BondMath.YearFrac(ref e, OleDateConverter.ToDateTimeRounded(issue), OleDateConverter.ToDateTimeRounded(settlement), NumberConverter.ToIntOrSetError(basis, a, CalcError.Num));
            a.Error = e;
            if (a.Error != 0)
                return 0;

            var d = FinanceMath.DaysInYear(OleDateConverter.ToDateTimeRounded(issue), NumberConverter.ToIntOrSetError(basis, a, CalcError.Num));
            if (yf < 0 || d <= 0)
            {
                a.Error = CalcError.Num;
                return 0;
            }

            // For par 1000, rate 0.1, yf 180 and d 360, the result is 1000 × 0.1 × 180 / 360 = 50.
            return par * rate * yf / d;
        }
    }
}
