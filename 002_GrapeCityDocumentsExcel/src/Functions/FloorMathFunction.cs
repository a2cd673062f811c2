using System;

namespace GrapeCity.Documents.Excel.Functions
{
    #region FLOOR.MATH

    // Rounds a number down to the nearest integer or to the nearest multiple of significance.
    // https://support.microsoft.com/en-us/office/floor-math-function-c302b599-fbdb-4177-ba19-2c2b1249a2f5
    internal class FloorMathFunction : NumberFunction
    {
        public FloorMathFunction() : base(new[] { "FLOOR.MATH" })
     {
         // Significance defaults to 1 and mode defaults to 0 when omitted.
         RequiredArguments = new ParameterList(new[] {
             new ParameterDescriptor(ExpectedValueTypes.Number), 
             new ParameterDescriptor(ExpectedValueTypes.Number, 1d, false, false),
             new ParameterDescriptor(ExpectedValueTypes.Number, 0d, false, false) });
     }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            double num = b.GetNumber(a, 0);
            double sig = b.GetNumber(a, 1);
            double mode = b.GetNumber(a, 2);

            // A zero number or a zero significance gives 0, not an error.
            if (num == 0 || sig == 0)
            {
                return 0;
            }

            if (num < 0 && mode != 0)
            {
                // If number is negative and mode is nonzero, it is rounded toward zero.
                return MathHelpers.CeilingWithTolerance(num / Math.Abs(sig)) * Math.Abs(sig);
            }
            else
            {
                // The sign of significance is ignored. For example, -5.5 with 2 floors -2.75 to
                // -3, giving -6. With a nonzero mode it takes the ceiling, -2, giving -4.
                return MathHelpers.FloorWithTolerance(num / Math.Abs(sig)) * Math.Abs(sig);
            }
        }
    }

    #endregion
}
