/*
 * Implements the spreadsheet ATAN function by passing its single numeric argument to Math.Atan.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
    #region ATAN

    // Returns the arctangent, or inverse tangent, of a number.
    // https://support.microsoft.com/en-us/office/atan-function-50746fa8-630a-406b-81e8-40c0c58d0553
    internal class AtanFunction : NumberFunction
    {
        public AtanFunction() : base(new[] { "ATAN" })
        {
            RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            double x = b.GetNumber(a, 0);
            // No range check is needed because every real input maps into (−π/2, π/2); ATAN(1) ≈
            // 0.7854.
            return Math.Atan(x);
        }
    }

    #endregion
}
