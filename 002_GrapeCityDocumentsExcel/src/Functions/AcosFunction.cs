using System;

namespace GrapeCity.Documents.Excel.Functions
{
    #region ACOS

    // Returns the arccosine, or inverse cosine, of a number.
    // https://support.microsoft.com/en-us/office/acos-function-cb73973d-b261-46ed-974e-92fb9d214e51
    internal class AcosFunction : FunctionBase2
    {
        public AcosFunction() : base(new[] { "ACOS" })
        {
            ArgTypes = new ArgSpecList(ArgType.Number, 1);
        }

        protected override double Evaluate(EvalContext a, ArgumentList b)
        {
            double x = b.GetNumberBoxed(a, 0);
            // The valid domain is [-1, 1]. ACOS(1.5) reports #NUM!.
            if (x < -1 || x > 1)
            {
                // number out of range
                a.CalcErr = CalcError.Num;
                return 0;
            }

            // The result is in radians, from 0 to π.
            return Math.Acos(x);
        }
    }

    #endregion
}
