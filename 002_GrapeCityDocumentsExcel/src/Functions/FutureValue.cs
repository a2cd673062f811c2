/*
 * Computes the future value of an investment with constant payments and a constant rate. A zero
 * rate is handled linearly; otherwise the compound formula is used, and non-finite results are
 * passed through FunctionRegistry.ReplaceNonFinite.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class FutureValue : NumberFunction
    {
        public override bool IsThreadSafe => true;

        public FutureValue() : base("FV")
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number, 0d, false, false), new ParameterDescriptor(ExpectedValueTypes.Number, 0d, false, false));
        }

        public override string Format(FormatContext a) => a.cp[7];

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            var z = b.GetNumber(a, 0);
            var perNum = b.GetNumber(a, 1);
            var pmt = b.GetNumber(a, 2);
            var pv = b.GetNumber(a, 3);
            var type = b.GetNumber(a, 4);
            // Any nonzero type counts as payment at the start of a period.
            if (type != 0) type = 1;
            // A zero rate avoids dividing by z. Ten periods of payment -100 with pv 0 give 1000.
            if (z == 0)
                return -(pmt * perNum + pv);
            // For rate 0.1, 2 periods, payment -100, pv 0 and type 0, (1.21 − 1) / 0.1 = 2.1, so
            // the result is 210.
            var r1 = -(pv * Math.Pow(1 + z, perNum) + pmt * (1 + z * type) * (Math.Pow(1 + z, perNum) - 1) / z);
            var e = a.Error;
            // ReplaceNonFinite takes the error by ref, and its value and error are both kept.
            var r = FunctionRegistry.ReplaceNonFinite(ref e, r1);
            a.Error = e;
            return r;
        }
    }
}
