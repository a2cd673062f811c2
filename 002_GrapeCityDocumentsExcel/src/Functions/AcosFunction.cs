/*
 * Implements the spreadsheet ACOS function. The single numeric argument is read through the
 * evaluation context. Inputs outside [-1, 1] set #NUM! on the calc state; any other input returns
 * the angle in radians, so ACOS(0.5) ≈ 1.0472.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
    #region ACOS

    // Returns the arccosine, or inverse cosine, of a number.
    // https://support.microsoft.com/en-us/office/acos-function-cb73973d-b261-46ed-974e-92fb9d214e51
    internal class AcosFunction : NumberFunction
    {
        public AcosFunction() : base(new[] { "ACOS" })
        {
            RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            double x = b.GetNumber(a, 0);
            // Both endpoints are valid inputs: ACOS(-1) = π and ACOS(1) = 0.
            if (x < -1 || x > 1)
            {
                // number out of range
                a.Error = CalcError.Num;
                // The 0 is only a placeholder; callers see the failure through a.Error.
                return 0;
            }

            return Math.Acos(x);
        }
    }

    #endregion
}
