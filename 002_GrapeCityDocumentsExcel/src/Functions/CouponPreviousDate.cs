/*
 * Returns the coupon date on or before settlement as a number. It applies the shared basis,
 * frequency and date-order checks, then passes the rounded dates and the frequency to
 * FinanceMath.PreviousCouponDate.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class CouponPreviousDate : NumberFunction
    {
        public CouponPreviousDate() : base("COUPPCD")
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number, 0d, false, false));
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            var serSettlement = b.GetNumber(a, 0);
            var serMaturity = b.GetNumber(a, 1);
            var freq = b.GetNumber(a, 2);
            var basis = b.GetNumber(a, 3);

            // A basis outside 0–4 is still refused, even though basis is not passed on. Frequency
            // must be 1, 2 or 4, and settlement must precede maturity.
            if (basis < 0 || basis > 4 ||
                (freq != 1 && freq != 2 && freq != 4) ||
                serSettlement >= serMaturity)  // not change to <=
            {
                a.Error = CalcError.Num;
                return 0;
            }

            // The dates are rounded before the call, and the returned double is the function's
            // result without further conversion.
            var r = FinanceMath.PreviousCouponDate(OleDateConverter.ToDateTimeRounded(serSettlement), OleDateConverter.ToDateTimeRounded(serMaturity), NumberConverter.ToIntOrSetError(freq, a, CalcError.Num));
            return r;
        }
    }
}
