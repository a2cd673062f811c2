/*
 * Computes the modified duration of a bond. Basis, frequency and date order are checked, and the
 * raw settlement and maturity serials are passed with coupon, yield and the integer-converted
 * frequency and basis to BondMath.MDuration.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class ModifiedDuration : NumberFunction
    {
        public ModifiedDuration() : base("MDURATION")
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number, 0d, false, false));
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            var serSettlement = b.GetNumber(a, 0);
            var serMaturity = b.GetNumber(a, 1);
            var coupon = b.GetNumber(a, 2);
            var ytm = b.GetNumber(a, 3);
            var losFreq = b.GetNumber(a, 4);
            var basis = b.GetNumber(a, 5);
            // Unlike DURATION, the dates are not floored, and equal settlement and maturity pass.
            // Only settlement after maturity fails, and serials below 1 are not refused.
            if (basis < 0 || basis > 4 || (losFreq != 1 && losFreq != 2 && losFreq != 4) || serSettlement - serMaturity > 0)
            {
                a.Error = CalcError.Num;
                return 0;
            }

            // Coupon and yield reach BondMath.MDuration without any range check in this method.
            var r = BondMath.MDuration(serSettlement, serMaturity, coupon, ytm, NumberConverter.ToIntOrSetError(losFreq, a, CalcError.Num), NumberConverter.ToIntOrSetError(basis, a, CalcError.Num));
            return r;
        }
    }
}
