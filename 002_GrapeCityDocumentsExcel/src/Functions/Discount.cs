/*
 * Computes a security's discount rate. The first two arguments are read as cell elements and
 * converted to numbers with the context's culture, each after an IsOmitted check. Price,
 * redemption and basis are then read as plain numbers. After range checks, the two serials become
 * dates, and a days-in-year value and a YearFrac value are computed. (redemption − price) /
 * redemption is then scaled by d / yf. Every failure sets an error on the calc state and returns
 * 0.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class Discount : NumberFunction
    {
        public Discount() : base("DISC")
        {
            // The two date arguments are declared as Element, unlike the numeric ones, so they can
            // be converted through ArgumentReader below.
            this.RequiredArguments = new ParameterList(new ParameterDescriptor(ExpectedValueTypes.Element), new ParameterDescriptor(ExpectedValueTypes.Element), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number, 0d, false, false));
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            // When IsOmitted returns false, the function answers #N/A. The same test guards
            // arguments 1, 2 and 3.
            if (b.IsOmitted(0) is var flag && flag == false) 
            {
                a.Error = CalcError.NA;
                return 0;
            }

            var result1 = double.NaN;
            var result1Error = CalcError.None;

            // GetCellInfo may set an error on the calc state, which is checked before conversion.
            var parameter2 = b.GetCellInfo(a, 0);
            if (a.Error != 0)
                return 0;

            // ToNumber reports through its own ref variable. That error is copied to the state
            // only when it is set.
            var r = ArgumentReader.ToNumber(parameter2, ref result1Error, b.Culture, a);
            if (result1Error != CalcError.None)
            {
                a.Error = result1Error;
                return 0;
            }

            result1 = r;

            if (b.IsOmitted(1) is var flag2 && flag2 == false)
            {
                a.Error = CalcError.NA;
                return 0;
            }

            var result2 = double.NaN;
            var result2Error = CalcError.None;
            // The second argument repeats the same three steps: fetch it, check the state, then
            // convert it with the culture.
            var parameter6 = b.GetCellInfo(a, 1);
            if (a.Error != 0)
                return 0;

            var r1 = ArgumentReader.ToNumber(parameter6, ref result2Error, b.Culture, a);
            if (result2Error != CalcError.None)
            {
                a.Error = result2Error;
                return 0;
            }

            result2 = r1;

            if (b.IsOmitted(2) is var flag3 && flag3 == false)
            {
                a.Error = CalcError.NA;
                return 0;
            }

            if (b.IsOmitted(3) is var flag4 && flag4 == false)
            {
                a.Error = CalcError.NA;
                return 0;
            }

            var pr = b.GetNumber(a, 2);
            var redemp = b.GetNumber(a, 3);
            var basis = b.GetNumber(a, 4);
            // result1 must be strictly earlier than result2, so equal serials give #NUM. Price and
            // redemption must be positive.
            if (result1 >= result2 || pr <= 0 || redemp <= 0 || basis < 0 || 4 < basis)
            {
                a.Error = CalcError.Num;
                return 0;
            }

            double yf, d;
            DateTime dateResult1, dateResult2;
            // An out-of-range serial throws ArgumentOutOfRangeException during conversion. It
            // becomes #NUM here instead of escaping.
            try
            {
                dateResult1 = OleDateConverter.ToDateTimeRounded(result1);
                dateResult2 = OleDateConverter.ToDateTimeRounded(result2);
            }
            catch (System.ArgumentOutOfRangeException)
            {
                a.Error = CalcError.Num;
                return 0;
            }

            // Here the days-in-year value is computed before YearFrac, and basis is converted
            // separately for each call.
            d = FinanceMath.DaysInYear(dateResult1, NumberConverter.ToIntOrSetError(basis, a, CalcError.Num));
            var e = a.Error;
            yf = BondMath.YearFrac(ref e, dateResult1, dateResult2, NumberConverter.ToIntOrSetError(basis, a, CalcError.Num));
            a.Error = e;
            if (a.Error != 0)
                return 0;

            // yf is a divisor, so 0 fails as well as negative values.
            if (yf <= 0 || d <= 0)
            {
                a.Error = CalcError.Num;
                return 0;
            }

            // Price 97 and redemption 100 give 0.03, which is then multiplied by d / yf. With d
            // 360 and yf 180, the result is 0.06.
            return (redemp - pr) / redemp *
                (d / yf);

        }
    }
}
