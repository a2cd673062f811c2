/*
 * Implements the spreadsheet LOG function. The base defaults to 10 through the second argument
 * spec. Non-positive inputs give #NUM!, base 1 gives #DIV/0!, and other results are passed through
 * CellReader.RoundGeneral.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
    #region LOG

    // Returns the logarithm of a number to a specified base.
    // https://support.microsoft.com/en-us/office/log-function-4e82f196-179e-4c59-84b9-03de731dfdcc
    internal class LogFunction : FunctionBase2
    {
        public LogFunction() : base(new[] { "LOG" })
        {
            ArgTypes = new ArgSpecList(new[] { new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number, 10, false, false) });
        }

        protected override double Evaluate(EvalContext a, ArgumentList b)
        {
            var number = b.GetNumberBoxed(a, 0);
            var math_base = b.GetNumberBoxed(a, 1);
            // This test runs before the base-1 test, so LOG(0, 1) reports #NUM!, not #DIV/0!.
            if (number <= 0 || math_base <= 0)
            {
                a.CalcErr = CalcError.Num;
                return 0;
            }

            // ln(1) = 0 would be the divisor in the change of base, so base 1 is reported as
            // #DIV/0!.
            if (math_base == 1)
            {
                a.CalcErr = CalcError.Div0;
                return 0;
            }

            // Math.Log(number, base) can be off in the last bits (Math.Log(1000, 10) gives
            // 2.9999999999999996), so the value goes through RoundGeneral before it is returned.
            return CellReader.RoundGeneral(Math.Log(number, math_base));
        }
    }

    #endregion
}
