/*
 * Evaluates PDURATION: the number of periods for pv to grow to fv at rate, computed as (ln fv - ln
 * pv) / ln(1 + rate).
 */
using System;
namespace GrapeCity.Documents.Excel.Functions
{
    internal class PeriodDurationFunction : NumberFunction
    {
        public PeriodDurationFunction() : base(new string[]{"PDURATION"})
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[]{new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number)});
        }

        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext args)
        {
            double rate = args.GetNumber(state, 0);
            double pv = args.GetNumber(state, 1);
            double fv = args.GetNumber(state, 2);
            // All three must be positive, which keeps every logarithm defined; rate 0.1, pv 100,
            // fv 121 gives 2.
            if (rate <= 0 || pv <= 0 || fv <= 0)
            {
                state.Error = CalcError.Num;
                return 0;
            }
            return (System.Math.Log(fv) - System.Math.Log(pv)) / System.Math.Log(1 + rate);
        }
    }
}
