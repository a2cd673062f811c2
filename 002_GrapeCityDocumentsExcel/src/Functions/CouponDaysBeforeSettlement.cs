/*
 * Returns the day count from the start of the coupon period to settlement. The same basis,
 * frequency and date-order checks as the other coupon functions run first. The work is then done
 * by FinanceMath.DaysBeforeSettlement on the rounded dates.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class CouponDaysBeforeSettlement : NumberFunction
    {
        public CouponDaysBeforeSettlement() : base("COUPDAYBS")
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number, 0d, false, false));
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            var serSettlement = b.GetNumber(a, 0);
            var serMaturity = b.GetNumber(a, 1);
            var freq = b.GetNumber(a, 2);
            var basis = b.GetNumber(a, 3);

            // Basis must be within 0–4 and frequency must be 1, 2 or 4. Settlement must be
            // strictly before maturity. Any failure sets #NUM.
            if (basis < 0 || basis > 4 || 
                (freq != 1 && freq != 2 && freq != 4) || 
                serSettlement >= serMaturity)  // not change to <=
            {
                a.Error = CalcError.Num;
                return 0;
            }

            // Frequency and basis are both converted to int with CalcError.Num as the error to
            // record. Basis may be fractional at this point.
            var r = FinanceMath.DaysBeforeSettlement(OleDateConverter.ToDateTimeRounded(serSettlement), OleDateConverter.ToDateTimeRounded(serMaturity), NumberConverter.ToIntOrSetError(freq, a, CalcError.Num), NumberConverter.ToIntOrSetError(basis, a, CalcError.Num));
            return r;
        }
    }
}
