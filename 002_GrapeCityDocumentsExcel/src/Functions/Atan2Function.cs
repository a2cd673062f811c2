/*
 * Implements the spreadsheet ATAN2 function. It takes the x coordinate first and the y coordinate
 * second, and returns the angle of the point (x, y) in radians. The origin is reported as #DIV/0!.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
    #region ATAN2

    // Returns the arctangent from x- and y-coordinates.
    // https://support.microsoft.com/en-us/office/atan2-function-c04e007a-56af-41fb-9743-188444212b91
    internal class Atan2Function : NumberFunction
    {
        public Atan2Function() : base(new[] { "ATAN2" })
        {
            RequiredArguments = new ParameterList(new[] {
                new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Number) });
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            // Argument 0 is x and argument 1 is y, which is the reverse of Math.Atan2(y, x) below.
            double x = b.GetNumber(a, 0), y = b.GetNumber(a, 1);
            // The angle of (0, 0) is undefined, so the error is #DIV/0! rather than Math.Atan2's
            // 0.
            if (x == 0 && y == 0)
            {
                a.Error = CalcError.Div0;
                return 0;
            }

            // For example, x = 1 and y = 1 give π/4 ≈ 0.7854; x = −1 and y = 0 give π.
            return Math.Atan2(y, x);
        }
    }

    #endregion
}
