/*
 * Computes the number of periods needed for an investment with constant payments and a constant
 * rate. A zero rate is solved linearly; otherwise a logarithmic formula is used after refusing
 * rates at or below -1.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class NumberOfPeriods : NumberFunction
    {
        public NumberOfPeriods() : base("NPER")
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number, 0d, false, false), new ParameterDescriptor(ExpectedValueTypes.Number, 0d, false, false));
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            var rate = b.GetNumber(a, 0);
            var pmt = b.GetNumber(a, 1);
            var pv = b.GetNumber(a, 2);
            var fv = b.GetNumber(a, 3);
            var type = b.GetNumber(a, 4);
            // Any nonzero type counts as payment at the start of a period.
            if (type != 0) type = 1;
            // With a zero rate the count is linear: pv 1000, fv 0 and payment -100 give 10. A zero
            // payment gives #DIV/0!.
            if (rate == 0)
            {
                if (pmt == 0)
                {
                    a.Error = CalcError.Div0;
                    return 0;
                }

                var r = -(pv + fv) / pmt;
                return r;
            }
            // 1 + rate must be positive for the logarithm in the denominator.
            if (rate <= -1)
            {
                a.Error = CalcError.Num;
                return 0;
            }

            // For rate 0.01, payment -100, pv 1000, fv 0 and type 0, the ratio is -100 / -90,
            // about 1.1111, and ln 1.1111 / ln 1.01 is about 10.59.
            var r1 = Math.Log((pmt * (1 + rate * type) - fv * rate) / (pv * rate + pmt * (1 + rate * type))) / Math.Log(1 + rate);
            return r1;
        }
    }
}
