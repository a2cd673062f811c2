/*
 * Computes declining-balance depreciation for one period by running the schedule from period 1 at
 * factor / life per period. Each period is capped so the book value never falls below salvage, and
 * the last period's amount is returned.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class DoubleDecliningBalance : NumberFunction
    {
        public override bool IsThreadSafe => true;

        public DoubleDecliningBalance() : base("DDB")
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number, 2d, false, false));
        }

        public override string Format(FormatContext a) => a.cp[7];

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            var cost = b.GetNumber(a, 0);
            var salvage = b.GetNumber(a, 1);
            var life = b.GetNumber(a, 2);
            var period = b.GetNumber(a, 3);
            var factor = b.GetNumber(a, 4);
            var totalDpr = 0.0;
            var dpr = 0.0;

            // Period must be positive and no greater than life, and factor must be positive.
            if (life <= 0 || cost < 0 || life < period || factor <= 0 || period <= 0)
            {
                a.Error = CalcError.Num;
                return 0;
            }
            else if (cost <= salvage)
            {
                // Cost at or below salvage leaves nothing to depreciate, so the result is 0.
                return 0;
            }

            for (var x = 1; x <= period; x++)
            {
                // For cost 2400, salvage 300, life 10 and factor 2, period 1 is 480 and period 2
                // is 1920 × 0.2 = 384.
                dpr = (cost - totalDpr) * (factor / life);
                // Once the book value reaches salvage the cap is 0, so later periods return 0. A
                // fractional period such as 2.5 runs x = 1 and 2 only.
                dpr = System.Math.Min(dpr, cost - totalDpr - salvage);
                totalDpr += dpr;
            }

            return dpr;
        }
    }
}
