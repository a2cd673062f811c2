/*
 * Defines the GAUSS worksheet function: it reads one number, returns MathHelper.av of it minus
 * 0.5, and turns an infinite result into a Num error.
 */
using GrapeCity.Documents.Excel.Functions;
using System;
namespace GrapeCity.Documents.Excel.Functions
{
    // Returns 0.5 less than the standard normal cumulative distribution function.
    internal class Gauss : NumberFunction
    {
        public Gauss() : base(new string[] { "GAUSS" })
        {
            RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
        }
        protected override double EvaluateNumber2(ICalcState pd, IEvaluationContext pe)
        {
            double n = pe.GetNumber(pd, 0);
            // An argument error stays on the state and 0 is returned.
            if (pd.Error != CalcError.None) return 0.0;
            n = MathHelper.av(n) - 0.5;
            if (Double.IsInfinity(n)) { pd.Error = CalcError.Num; return 0.0; }
            return n;
        }
    }
}
