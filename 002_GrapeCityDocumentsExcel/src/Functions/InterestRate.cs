/*
 * Computes the interest rate of a fully invested security. It checks the dates, the amounts and
 * the basis, obtains a YearFrac value and a days-in-year value for the rounded dates, and scales
 * the relative gain by their ratio.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class InterestRate : NumberFunction
    {
        public InterestRate() : base("INTRATE")
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number, 0d, false, false));
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            var serSettlement = b.GetNumber(a, 0);
            var serMaturity = b.GetNumber(a, 1);
            var inv = b.GetNumber(a, 2);
            var redemp = b.GetNumber(a, 3);
            var basis = b.GetNumber(a, 4);
            // Settlement must come strictly before maturity, tested as a difference. Investment
            // and redemption must be positive, and basis must be within 0–4.
            if (serSettlement - serMaturity >= 0 || inv <= 0 || redemp <= 0 || basis < 0 || 4 < basis)
            {
                a.Error = CalcError.Num;
                return 0;
            }

            // The state's error is routed through e because YearFrac takes it by ref. It is
            // written back before the check.
            var e = a.Error;
            var yf = BondMath.YearFrac(ref e, OleDateConverter.ToDateTimeRounded(serSettlement), OleDateConverter.ToDateTimeRounded(serMaturity), NumberConverter.ToIntOrSetError(basis, a, CalcError.Num));
            a.Error = e;
            if (a.Error != 0)
                return 0;

            var d = FinanceMath.DaysInYear(OleDateConverter.ToDateTimeRounded(serSettlement), NumberConverter.ToIntOrSetError(basis, a, CalcError.Num));
            // yf divides the result, so zero is refused along with negative values.
            if (yf <= 0 || d <= 0)
            {
                a.Error = CalcError.Num;
                return 0;
            }

            // Investment 1000 and redemption 1050 give 0.05, which is scaled by d / yf. With d 360
            // and yf 90, the result is 0.2.
            var r = (redemp - inv) / inv * (d / yf);
            return r;

        }
    }
}
