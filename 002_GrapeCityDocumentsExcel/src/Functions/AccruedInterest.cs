/*
 * Computes accrued interest on a security. Seven numeric arguments are read, and any that are out
 * of range are refused with #NUM. A value from BondMath.YearFrac is then divided by a days-in-year
 * value from FinanceMath.DaysInYear, and the result is multiplied by rate and par. Errors raised
 * by the helpers come back through a local copy of the calc state's Error field.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class AccruedInterest : NumberFunction
    {
        public AccruedInterest() : base("ACCRINT")
        {
            // Seven numeric parameters are declared. Only the last one, basis, is built with an
            // extra 0 value and two false flags.
            this.RequiredArguments = new ParameterList(new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number, 0d, false, false));
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            var issue = b.GetNumber(a, 0);
            // skip Settlement - parameter not used
            b.GetNumber(a, 1);
            var maturity = b.GetNumber(a, 2);
            var rate = b.GetNumber(a, 3);
            var par = b.GetNumber(a, 4);
            var freq = b.GetNumber(a, 5);
            var basis = b.GetNumber(a, 6);
            // Frequency must be exactly 1, 2 or 4, and basis must lie between 0 and 4. An issue
            // date on or after the third date also fails, so equal dates give #NUM.
            if (rate <= 0 || par <= 0 || basis < 0 || 4 < basis || (freq != 1 && freq != 2 && freq != 4) || issue >= maturity)
            {
                a.Error = CalcError.Num;
                return 0;
            }

            // YearFrac takes the error by ref, so the state's current error is copied into e,
            // passed in, and written back before it is checked.
            var e = a.Error;
            var yf = BondMath.YearFrac(ref e, OleDateConverter.ToDateTimeRounded(issue), OleDateConverter.ToDateTimeRounded(maturity), NumberConverter.ToIntOrSetError(basis, a, CalcError.Num));
            a.Error = e;
            if (a.Error != 0)
                return 0;

            var d = FinanceMath.DaysInYear(OleDateConverter.ToDateTimeRounded(issue), NumberConverter.ToIntOrSetError(basis, a, CalcError.Num));
            // d is a divisor below, so zero or a negative value is refused here.
            if (yf < 0 || d <= 0)
            {
                a.Error = CalcError.Num;
                return 0;
            }

            var r1 = rate * par / Convert.ToDouble(freq);
            var r2 = yf / d;
            // freq cancels out. With rate 0.1, par 1000 and freq 2, r1 is 50 and r is 50 × 2 × yf
            // / d, which is 100 × yf / d.
            var r = r1 * freq * r2;
            return r;
        }
    }
}
