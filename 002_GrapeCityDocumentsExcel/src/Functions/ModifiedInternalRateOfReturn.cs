/*
 * Computes the modified internal rate of return of a range of cash flows. Flows are read as
 * numbers in order. Positive flows, zero included, are discounted at the reinvestment rate and
 * negative ones at the finance rate, and the two sums are combined into one rate across the number
 * of flows. A null range throws, and a range that fails IsSingleCell, or lacks both signs, gives
 * #DIV/0!.
 */
using System;
using System.Linq;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class ModifiedInternalRateOfReturn : NumberFunction
    {
        public override bool IsThreadSafe => true;

        public ModifiedInternalRateOfReturn() : base("MIRR")
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number));
            this.AcceptsBlanks = true;
        }

        public override string Format(FormatContext a) => a.cp[8];

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            var scr = b.GetValue(a, 0);
            var finRate = b.GetNumber(a, 1); 
            var irrRate = b.GetNumber(a, 2); 
            int nCounterPosFlow = 0;
            int nCounterNegFlow = 0;
            double npv = 0d;
            double posSum = 0d;
            double negSum = 0d;

            if (a.Error != 0)
                return 0;

            if (scr == null) //空引数チェック
            {
                throw new ArgumentException("arr");
            }

            // A range that does not report IsSingleCell gives #DIV/0!, not #NUM as in IRR.
            if (!scr.IsSingleCell)
            {
                a.Error = CalcError.Div0;
                return 0;
            }

            // The value returned by Calculate becomes the state's error, and any error ends
            // evaluation.
            a.Error = scr.Calculate(true);
            if (a.Error != 0)
                return 0;

            // The array is sized by the non-empty count and filled in reading order by
            // TryGetNumber.
            var values = new double[scr.CountNonEmpty(CriteriaTypes.All)];
            var index = 0;
            scr.Prepare();

            var flowValue = 0.0;
            while (scr.TryGetNumber(out flowValue))
            {
                values[index++] = flowValue;
                if (flowValue >= 0d)
                    nCounterPosFlow++;
                else
                    nCounterNegFlow++;
            }

            // npv holds the number of flows read, not a present value.
            npv = nCounterNegFlow + nCounterPosFlow;
            for (int nFlow = 0; nFlow < npv; nFlow++)
            {
                var flow = values[nFlow];
                if (flow >= 0d)
                {
                    posSum += flow / Math.Pow(1d + irrRate, nFlow);
                }
                else
                {
                    negSum += flow / Math.Pow(1 + finRate, nFlow);
                }

            }

            // Without both a positive and a negative flow, one sum is 0 and the division below
            // would fail. A reinvestment rate at or below -1 is refused as well.
            if (negSum == 0d || posSum == 0d || irrRate <= -1d)
            {
                a.Error = CalcError.Div0;
                return 0;
            }

            // For flows -100, 60, 60 with finance rate 0.1 and reinvestment rate 0.12, posSum is
            // about 101.40 and negSum is -100. (101.40 × 1.12^3 / 112)^(1/2) is about 1.1278,
            // giving about 0.1278.
            var num17 = Math.Pow(-posSum * Math.Pow(1.0 + irrRate, npv) / (negSum * (1.0 + irrRate)), 1.0 / (npv - 1d));
            return num17 - 1.0;
        }
    }
}
