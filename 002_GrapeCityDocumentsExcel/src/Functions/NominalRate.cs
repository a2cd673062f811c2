/*
 * Converts an effective annual rate into a nominal rate for a whole number of compounding periods.
 * Both arguments are fetched as cell elements first and then converted with the context's culture,
 * and the formula n × ((1 + rate)^(1/n) − 1) is applied.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class NominalRate : NumberFunction
    {
        public NominalRate() : base("NOMINAL")
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor(ExpectedValueTypes.Element), new ParameterDescriptor(ExpectedValueTypes.Element));
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            // Both cell fetches happen before either conversion, so an error in the second
            // argument is reported even when the first would fail to convert.
            var paran1 = b.GetCellInfo(a, 0);
            if (a.Error != 0)
                return 0;

            var paran2 = b.GetCellInfo(a, 1);
            if (a.Error != 0)
                return 0;
            var bg = b.Culture;
            var result1Error = CalcError.None;
            var r = ArgumentReader.ToNumber(paran1, ref result1Error, bg, a);
            if (result1Error != CalcError.None)
            {
                a.Error = result1Error;
                return 0;
            }


            var result1Doub = r;
            var result2Error = CalcError.None;
            var r1 = ArgumentReader.ToNumber(paran2, ref result2Error, bg, a);
            if (result2Error != CalcError.None)
            {
                a.Error = result2Error;
                return 0;
            }


            // The number of periods is floored, so 4.9 counts as 4. Anything below 1, or a rate at
            // or below 0, gives #NUM.
            var result2Doub = System.Math.Floor(r1);

            if (result1Doub <= 0 || result2Doub < 1)
            {
                a.Error = CalcError.Num;
                return 0;
            }

            var nper = result2Doub;
            // An effective rate of 0.053543 with 4 periods gives 4 × (1.053543^0.25 − 1), about
            // 0.0525, the reverse of EFFECT.
            var nom = nper * (Math.Pow(1.0 + result1Doub, 1.0 / nper) - 1.0);
            return nom;
        }
    }
}
