/*
 * Implements the spreadsheet COSH function with Math.Cosh and turns non-finite results into #NUM!.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
    #region COSH

    // Returns the hyperbolic cosine of any real number.
    // https://support.microsoft.com/en-us/office/cosh-function-479fd028-143e-4663-ba34-d620b82ba1cc
    internal class CoshFunction : FunctionBase2
    {
        public CoshFunction() : base(new[] { "COSH" })
        {
            ArgTypes = new ArgSpecList(ArgType.Number, 1);
        }

        protected override double Evaluate(EvalContext a, ArgumentList b)
        {
            double result = Math.Cosh(b.GetNumberBoxed(a, 0));
            // Math.Cosh overflows to infinity once |x| passes about 710, and a NaN input stays
            // NaN. Either case becomes #NUM!, overwriting any earlier error.
            if (double.IsNaN(result) || double.IsInfinity(result))
            {
                a.CalcErr = CalcError.Num;
                return 0;
            }

            return result;
        }
    }

    #endregion
}
