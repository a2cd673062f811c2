/*
 * Computes the Macaulay duration of a bond. Basis, frequency and the settlement and maturity
 * serials are checked first, and the raw serials are then passed with coupon, yield and the
 * integer-converted frequency and basis to FinanceMath.MacaulayDuration.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class Duration : NumberFunction
    {
        public Duration() : base("DURATION")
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

            // Dates are compared after flooring, so settlement and maturity on the same day fail
            // even if their fractions differ. A settlement serial below 1 is also refused.
            if (basis < 0 || basis > 4 || (losFreq != 1 && losFreq != 2 && losFreq != 4) || (Math.Floor(serSettlement) >= Math.Floor(serMaturity) || serSettlement < 1))
            {
                a.Error = CalcError.Num;
                return 0;
            }

            // The raw serials, not rounded dates, go to MacaulayDuration. Coupon and yield are not
            // range-checked here, so any restriction on them rests with that helper.
            var r = FinanceMath.MacaulayDuration(serSettlement, serMaturity, coupon, ytm, NumberConverter.ToIntOrSetError(losFreq, a, CalcError.Num), NumberConverter.ToIntOrSetError(basis, a, CalcError.Num));
            return r;
        }
    }
}
