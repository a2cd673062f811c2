/*
 * Implements the spreadsheet ACOSH function. It reads one number, sets #NUM! for inputs below 1
 * and otherwise computes the inverse hyperbolic cosine from its logarithm formula.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
    #region ACOSH

    // Returns the inverse hyperbolic cosine of a number.
    // https://support.microsoft.com/en-us/office/acosh-function-dcd9d72a-5d9b-4ee5-a247-30ff2c250418
    internal class AcoshFunction : NumberFunction
    {
        public AcoshFunction() : base(new[] { "ACOSH" })
        {
            RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            double x = b.GetNumber(a, 0);
            // Exactly 1 is accepted and gives 0, because ln(1 + √0) = 0.
            if (x < 1)
            {
                // number out of range
                a.Error = CalcError.Num;
                return 0;
            }

            // Uses ln(x + √(x² − 1)). For example, x = 2 gives ln(2 + 1.732) ≈ 1.317.
            return Math.Log(x + Math.Sqrt(x * x - 1));
        }
    }

    #endregion
}
