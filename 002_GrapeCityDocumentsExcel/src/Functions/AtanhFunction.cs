/*
 * Implements the spreadsheet ATANH function. EvaluateNumber2 reads the number and delegates to the
 * static AtanhValue, which reports failure through a ref error instead of the calc state. Any
 * error is copied onto a.Error only afterwards, and AtanhValue is internal so other code can reuse
 * it.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
    #region ATANH

    // Returns the inverse hyperbolic tangent of a number.
    // https://support.microsoft.com/en-us/office/atanh-function-1dc3e493-4a92-4374-8b02-ccef43516212
    internal class AtanhFunction : NumberFunction
    {
        public AtanhFunction() : base(new[] { "ATANH" })
        {
            RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            var err = CalcError.None;
            double x = b.GetNumber(a, 0);
            double ret = AtanhValue(ref err, x);
            if (err != CalcError.None)
            {
                a.Error = err;
            }

            return ret;
        }

        /// <summary>
        /// Sets err to #NUM! only while it is still None, so an error a caller already recorded
        /// wins.
        /// </summary>
        internal static double AtanhValue(ref CalcError err, double x)
        {
            // Both ±1 are excluded: (1 + x)/(1 − x) would become 0 or a division by zero there.
            if (x <= -1 || x >= 1)
            {
                // number out of range
                if (err == CalcError.None)
                {
                    err = CalcError.Num;
                }

                return 0;
            }

            // Uses ½·ln((1 + x)/(1 − x)). For example, x = 0.5 gives ln(3)/2 ≈ 0.5493.
            return Math.Log((1 + x) / (1 - x)) / 2;
        }
    }

    #endregion
}
