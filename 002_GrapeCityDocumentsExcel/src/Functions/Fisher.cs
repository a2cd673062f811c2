/*
 * Returns the Fisher transformation 0.5·ln((1 + x)/(1 - x)) for x strictly between -1 and 1, and
 * #NUM! at or beyond either bound. For example, x = 0.5 gives 0.5·ln 3 ≈ 0.549.
 */
using System;
namespace GrapeCity.Documents.Excel.Functions
{
    internal class Fisher : NumberFunction
    {
        public Fisher() : base(new string[]{"FISHER"})
        {
            this.RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
        }
        
        protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
        {
            double value = args.GetNumber(context, 0);
            if (value <= -1.0 || value >= 1.0)
            {
                context.Error = CalcError.Num;
                return 0.0;
            }
            return System.Math.Log((1.0 + value) / (1.0 - value)) / 2.0;
        }
    }
}
