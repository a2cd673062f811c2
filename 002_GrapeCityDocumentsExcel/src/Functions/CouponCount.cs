/*
 * Returns how many coupons are payable between settlement and maturity. Basis must be 0–4,
 * frequency must be 1, 2 or 4, and settlement must come before maturity. Both serial numbers are
 * then converted to rounded dates and passed to FinanceMath.CouponsPayable.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class CouponCount : NumberFunction
    {
        public CouponCount() : base("COUPNUM")
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number, 0d, false, false));
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            var serSettlement = b.GetNumber(a, 0);
            var serMaturity = b.GetNumber(a, 1);
            var freq = b.GetNumber(a, 2);
            var basis = b.GetNumber(a, 3);

            // Any failed condition gives #NUM. Basis is range-checked but not truncated, so 2.5
            // passes this test.
            if (basis < 0 || basis > 4 ||
                (freq != 1 && freq != 2 && freq != 4) ||
                serSettlement >= serMaturity)  // not change to <=
            {
                a.Error = CalcError.Num;
                return 0;
            }

            // Basis is checked above but is not passed on. Only the two dates and the frequency
            // reach CouponsPayable, and the frequency has already been limited to 1, 2 or 4, so
            // its int conversion is exact.
            var r = FinanceMath.CouponsPayable(OleDateConverter.ToDateTimeRounded(serSettlement), OleDateConverter.ToDateTimeRounded(serMaturity), NumberConverter.ToIntOrSetError(freq, a, CalcError.Num));
            return r;
        }
    }
}
