/*
 * Computes the effective annual rate from a nominal rate and a number of compounding periods per
 * year. Both values are read as cell elements and converted with the context's culture after
 * IsOmitted checks, and each conversion error is returned at once. The result is (1 + rate / n)^n
 * − 1, with n truncated to an integer. A non-finite result becomes #NUM.
 */
using System;
using System.Numerics;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class EffectiveRate : NumberFunction
    {
        public EffectiveRate() : base("EFFECT")
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor(ExpectedValueTypes.Element), new ParameterDescriptor(ExpectedValueTypes.Element));
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            var bg = b.Culture;
            // When IsOmitted returns false, the result is #N/A. The second argument gets the same
            // test.
            if (b.IsOmitted(0) == false)
            {
                a.Error = CalcError.NA;
                return 0;
            }

            var ear = double.NaN;
            var earError = CalcError.None;
            var r = ArgumentReader.ToNumber(b.GetCellInfo(a, 0), ref earError, bg, a);
            if (earError != CalcError.None)
            {
                a.Error = earError;
                return 0;
            }

            ear = r;

            if (b.IsOmitted(1) == false)
            {
                a.Error = CalcError.NA;
                return 0;
            }

            var npery = double.NaN;
            var nperError = CalcError.None;
            var r1 = ArgumentReader.ToNumber(b.GetCellInfo(a, 1), ref nperError, bg, a);
            if (nperError != CalcError.None)
            {
                a.Error = nperError;
                return 0;
            }

            npery = r1;

            // The check uses the raw count, so 1.5 passes and is truncated to 1 below, while 0.9
            // fails. Zero or a negative nominal rate gives #NUM.
            if (ear <= 0 || npery < 1)
            {
                a.Error = CalcError.Num;
                return 0;
            }

            // A nominal rate of 0.0525 with 4 periods gives 1.013125^4 − 1, about 0.053543.
            var rnom = (Math.Pow(1 + (ear / (int)npery), (int)npery)) - 1;
            // A very large period count or rate can overflow Math.Pow; that case is reported as
            // #NUM instead of returning infinity.
            if (double.IsInfinity(rnom) || double.IsNaN(rnom))
            {
                a.Error = CalcError.Num;
                return 0;
            }
            return rnom;
        }
    }
}
