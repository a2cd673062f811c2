/*
 * Returns the day count from settlement to the next coupon date. After the shared basis, frequency
 * and date-order checks, the rounded dates, frequency and basis are passed to
 * FinanceMath.DaysAfterSettlement, and its value is returned unchanged.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class CouponDaysAfterSettlement : NumberFunction
    {
        public CouponDaysAfterSettlement() : base("COUPDAYSNC")
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number, 0d, false, false));
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            var serSettlement = b.GetNumber(a, 0);
            var serMaturity = b.GetNumber(a, 1);
            var freq = b.GetNumber(a, 2);
            var basis = b.GetNumber(a, 3);

            // Basis outside 0–4, a frequency other than 1, 2 or 4, or settlement on or after
            // maturity gives #NUM.
            if (basis < 0 || basis > 4 ||
                (freq != 1 && freq != 2 && freq != 4) ||
                serSettlement >= serMaturity)  // not change to <=
            {
                a.Error = CalcError.Num;
                return 0;
            }

            // Both serials go through ToDateTimeRounded, so fractional parts of the serials do not
            // survive into the day count.
            var r = FinanceMath.DaysAfterSettlement(OleDateConverter.ToDateTimeRounded(serSettlement), OleDateConverter.ToDateTimeRounded(serMaturity), NumberConverter.ToIntOrSetError(freq, a, CalcError.Num), NumberConverter.ToIntOrSetError(basis, a, CalcError.Num));
            return r;
        }
    }
}
