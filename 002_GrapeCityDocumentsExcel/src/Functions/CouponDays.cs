/*
 * Returns the number of days in the coupon period that contains settlement. Basis, frequency and
 * the order of the dates are checked first. Then the rounded dates, the frequency and the basis
 * are handed to FinanceMath.CouponPeriodDays.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class CouponDays : NumberFunction
    {
        public CouponDays() : base("COUPDAYS")
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number, 0d, false, false));
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            var serSettlement = b.GetNumber(a, 0);
            var serMaturity = b.GetNumber(a, 1);
            var freq = b.GetNumber(a, 2);
            var basis = b.GetNumber(a, 3);

            // Frequency must be exactly 1, 2 or 4, and basis must lie within 0–4. A failure gives
            // #NUM and 0.
            if (basis < 0 || basis > 4 ||
                (freq != 1 && freq != 2 && freq != 4) ||
                serSettlement >= serMaturity)  // not change to <=
            {
                a.Error = CalcError.Num;
                return 0;
            }

            // Frequency is already limited to whole values, so its conversion is exact. Basis is
            // only range-checked, so a value such as 1.5 reaches ToIntOrSetError as is.
            var r = FinanceMath.CouponPeriodDays(OleDateConverter.ToDateTimeRounded(serSettlement), OleDateConverter.ToDateTimeRounded(serMaturity), NumberConverter.ToIntOrSetError(freq, a, CalcError.Num), NumberConverter.ToIntOrSetError(basis, a, CalcError.Num));
            return r;
        }
    }
}
