/*
 * Returns the next coupon date after settlement as a number. It checks basis, frequency and date
 * order, then passes the rounded settlement and maturity dates and the frequency to
 * FinanceMath.NextCouponDate.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class CouponNextDate : NumberFunction
    {
        public CouponNextDate() : base("COUPNCD")
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number, 0d, false, false));
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            var serSettlement = b.GetNumber(a, 0);
            var serMaturity = b.GetNumber(a, 1);
            var freq = b.GetNumber(a, 2);
            var basis = b.GetNumber(a, 3);

            // Basis must lie within 0–4 even though it is not used afterwards, and frequency must
            // be 1, 2 or 4. Settlement equal to maturity fails.
            if (basis < 0 || basis > 4 ||
                (freq != 1 && freq != 2 && freq != 4) ||
                serSettlement >= serMaturity)  // not change to <=
            {
                a.Error = CalcError.Num;
                return 0;
            }

            // Only the dates and the frequency reach NextCouponDate. Its double result is returned
            // directly as the cell's number.
            var r = FinanceMath.NextCouponDate(OleDateConverter.ToDateTimeRounded(serSettlement), OleDateConverter.ToDateTimeRounded(serMaturity), NumberConverter.ToIntOrSetError(freq, a, CalcError.Num));
            return r;
        }
    }
}
