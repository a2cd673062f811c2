/*
 * Implements the spreadsheet ASIN function. It reads one number, sets #NUM! on the calc state for
 * inputs outside [-1, 1] and otherwise returns radians, so ASIN(1) ≈ 1.5708.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
    #region ASIN

    // Returns the arcsine, or inverse sine, of a number.
    // https://support.microsoft.com/en-us/office/asin-function-81fc4bf6-fa0a-4fe8-8e3f-f17bf2739e20
    internal class AsinFunction : NumberFunction
    {
        public AsinFunction() : base(new[] { "ASIN" })
        {
            RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            double x = b.GetNumber(a, 0);
            // The endpoints are allowed, so only magnitudes strictly above 1 fail.
            if (x < -1 || x > 1)
            {
                // number out of range
                a.Error = CalcError.Num;
                return 0;
            }

            return Math.Asin(x);
        }
    }

    #endregion
}
