/*
 * Implements the spreadsheet ASINH function from ln(x + √(x² + 1)). It has no range check, because
 * every finite real number has a result.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
    #region ASINH

    // Returns the inverse hyperbolic sine of a number.
    // https://support.microsoft.com/en-us/office/asinh-function-e3fd331e-3554-40da-a34d-5bee20b6b8c1
    internal class AsinhFunction : NumberFunction
    {
        public AsinhFunction() : base(new[] { "ASINH" })
        {
            RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            double x = b.GetNumber(a, 0);
            // Negative inputs use −asinh(−x) because, for large negative x, x + √(x² + 1) cancels
            // toward 0 and the log would be lost. For example, x = −1 gives −ln(1 + 1.414) ≈
            // −0.8814.
            return x < 0 ? -Math.Log(-x + Math.Sqrt(x * x + 1)) : Math.Log(x + Math.Sqrt(x * x + 1));
        }
    }

    #endregion
}
