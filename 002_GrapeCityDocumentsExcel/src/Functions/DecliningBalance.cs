/*
 * Computes fixed-declining-balance depreciation for one period by replaying the schedule from
 * period 1. A rate rounded to three decimals is derived from cost, salvage and life. The first
 * period is prorated by the month count, and a period one past the life takes the remaining
 * months. Every other period depreciates the book value left after the earlier periods.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class DecliningBalance : NumberFunction
    {
        public override bool IsThreadSafe => true;

        public DecliningBalance() : base("DB")
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number, 12d, false, false));
        }

        public override string Format(FormatContext a) => a.cp[7];

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            var cost = b.GetNumber(a, 0);
            var salvage = b.GetNumber(a, 1);
            var life = b.GetNumber(a, 2);
            var period = b.GetNumber(a, 3);
            var month = b.GetNumber(a, 4);
            // elfStart is the last allowed period. Life 5 with month 7 allows periods up to 6,
            // because a partial first year adds one.
            var elfStart = NumberConverter.ToIntOrSetError(life, a, CalcError.Num) + (month < 12 ? 1 : 0);
            // Month must be between 1 and 12, and life and period must be at least 1. Negative
            // cost gives #NUM.
            if (cost < 0 || life < 1 || period < 1 || elfStart < period || month < 1 || 12 < month)
            {
                a.Error = CalcError.Num;
                return 0;
            }
            else if (cost == 0)
            {
                // Zero cost returns 0 before salvage / cost would divide by zero.
                return 0;
            }

            // For cost 1000, salvage 100 and life 5, 0.1^(1/5) is about 0.631, so rate is 0.369.
            var rate = System.Math.Round(1 - System.Math.Pow(salvage / cost, 1 / life), 3);
            var totalDpr = 0.0;
            var dpr = 0.0;

            for (var x = 1; x <= period; x++)
            {
                if (x == 1)
                {
                    // With month 12, period 1 is 1000 × 0.369 = 369. Period 2 is then (1000 − 369)
                    // × 0.369, about 232.84.
                    dpr = cost * rate * month / 12;
                }
                else if (x == life + 1)
                {
                    // This branch is reached only when month < 12, because otherwise period cannot
                    // exceed life.
                    dpr = (cost - totalDpr) * rate * (12 - month) / 12;
                }
                else
                {
                    dpr = (cost - totalDpr) * rate;
                }

                totalDpr += dpr;
            }

            // Only the last period's amount is returned. totalDpr exists so that each period
            // starts from the remaining book value.
            return dpr;
        }
    }
}
