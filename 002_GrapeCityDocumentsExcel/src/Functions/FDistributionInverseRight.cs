/*
 * Computes the value whose right-tail F-distribution probability equals the given probability for
 * two degree-of-freedom counts. It checks the ranges, passes both degree counts through
 * ToIntOrSetError, inverts a beta CDF with the degree halves swapped, and maps the beta quantile
 * back to the F scale.
 */
using System;
namespace GrapeCity.Documents.Excel.Functions
{
    internal class FDistributionInverseRight : NumberFunction
    {
        public FDistributionInverseRight() : base(new string[]{"FINV", "F.INV.RT"})
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor[]{new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number)});
        }
        
        protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
        {
            double probability = args.GetNumber(context, 0);
            double degrees1 = args.GetNumber(context, 1);
            double degrees2 = args.GetNumber(context, 2);
            // Probability must lie in [0, 1] and each degree count in [1, 10^10). Anything else
            // gives #NUM!.
            if (probability < 0.0 || probability > 1.0 || degrees1 < 1.0 || degrees1 >= System.Math.Pow(10.0, 10.0) || degrees2 < 1.0 || degrees2 >= System.Math.Pow(10.0, 10.0))
            {
                context.Error = CalcError.Num;
                return 0.0;
            }
            double complement = 1.0 - probability;
            degrees1 = NumberConverter.ToIntOrSetError(degrees1, context, CalcError.Num);
            degrees2 = NumberConverter.ToIntOrSetError(degrees2, context, CalcError.Num);
            CalcError calcError = context.Error;
            // The shape parameters are degrees2/2 and then degrees1/2, on the interval [0, 1]. An
            // error from the inverse is copied back to the context.
            object beta = MathHelper.InverseBetaCdf(ref calcError, 1.0 - complement, degrees2 / 2.0, degrees1 / 2.0, 0.0, 1.0);
            context.Error = calcError;
            if (context.Error != CalcError.None)
            {
                return 0.0;
            }
            // Maps the beta quantile b to F = (1/b - 1)·(d2/d1). For b = 0.5 and d1 = d2 = 4 this
            // gives (2 - 1)·1 = 1.
            return (1.0 / (double)beta - 1.0) * (degrees2 / degrees1);
        }
    }
}
