/*
 * Inverts the Fisher transformation as (e^{2y} - 1)/(e^{2y} + 1), which equals tanh(y), so y = 0
 * gives 0.
 */
using System;
namespace GrapeCity.Documents.Excel.Functions
{
    internal class FisherInverse : NumberFunction
    {
        public FisherInverse() : base(new string[]{"FISHERINV"})
        {
            this.RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
        }
        
        protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
        {
            double value = args.GetNumber(context, 0);
            double numerator = System.Math.Exp(2.0 * value) - 1.0;
            double denominator = System.Math.Exp(2.0 * value) + 1.0;
            // Above about y = 354.9, e^{2y} overflows and both parts become infinity, whose
            // quotient would be NaN, so the limit 1 is returned instead. Large negative y already
            // tends to -1.
            if (double.IsPositiveInfinity(numerator) && double.IsPositiveInfinity(denominator))
            {
                return 1.0;
            }
            return numerator / denominator;
        }
    }
}
