/*
 * Implements the spreadsheet COS function. Arguments whose magnitude is below a fixed limit go to
 * Math.Cos, and very small results are snapped to exact 0. Larger arguments give #NUM!.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
    #region COS

    // Returns the cosine of the given angle.
    // https://support.microsoft.com/en-us/office/cos-function-0fb808a1-8801-4e8b-8119-ab4a1a17ab86
    internal class CosFunction : FunctionBase2
    {
        public CosFunction() : base(new[] { "COS" })
        {
            ArgTypes = new ArgSpecList(ArgType.Number, 1);
        }

        protected override double Evaluate(EvalContext a, ArgumentList b)
        {
            double x = b.GetNumberBoxed(a, 0);

            // At or beyond 134217728 in magnitude the function gives #NUM! instead of a cosine.
            if (Math.Abs(x) < 134217728.0D)
            {
                x = Math.Cos(x);
                // Results smaller in magnitude than this threshold are returned as plain 0.
                if (Math.Abs(x) < 2.2250738585072014E-308)
                {
                    return 0;
                }

                return x;
            }
            else
            {
                // Only the first error is kept: an error already stored on the context is not
                // overwritten.
                if (a.CalcErr == CalcError.None)
                {
                    a.CalcErr = CalcError.Num;
                }

                return 0;
            }
        }
    }

    #endregion
}
