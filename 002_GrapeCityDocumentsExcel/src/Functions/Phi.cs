/*
 * Defines PHI, which reads one number n and returns exp(-n²/2) times the constant below. For n = 0
 * that is about 0.3989 and for n = 1 about 0.2420; argument errors return 0 with the error kept.
 */
using GrapeCity.Documents.Excel.Functions;
using System;
namespace GrapeCity.Documents.Excel.Functions
{
    // Returns the probability density function for a standard normal distribution.
    internal class Phi : NumberFunction
    {
        public Phi() : base(new string[] { "PHI" })
        {
            RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
        }
        protected override double EvaluateNumber2(ICalcState pd, IEvaluationContext pe)
        {
            double n = pe.GetNumber(pd, 0);
            if (pd.Error != CalcError.None) return 0.0;
            n = Math.Exp(-n * n * 0.5) * 0.39894228040143267793994605993439;  // 1/(Sqrt(2*Pi)) = 0.398942280401433
            if (Double.IsInfinity(n)) { pd.Error = CalcError.Num; return 0.0; }
            return Math.Abs(n);
        }
    }
}
