/*
 * Implements the spreadsheet DEGREES function by scaling its single radian argument by 180/π.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
    #region DEGREES

    // Converts radians to degrees.
    // https://support.microsoft.com/en-us/office/degrees-function-4d6ec4db-e694-4b20-912e-e5473469de9f
    internal class DegreesFunction : FunctionBase2
    {
        public DegreesFunction() : base(new[] { "DEGREES" })
        {
            ArgTypes = new ArgSpecList(ArgType.Number, 1);
        }

        protected override double Evaluate(EvalContext a, ArgumentList b)
        {
            double x = b.GetNumberBoxed(a, 0);
            // For example, x = π gives 180 and x = 1 gives about 57.2958.
            return 180D * x / Math.PI;
        }
    }

    #endregion
}
