using System;

namespace GrapeCity.Documents.Excel.Functions
{
    #region ATAN2

    // Returns the arctangent from x- and y-coordinates.
    // https://support.microsoft.com/en-us/office/atan2-function-c04e007a-56af-41fb-9743-188444212b91
    internal class Atan2Function : FunctionBase2
    {
        public Atan2Function() : base(new[] { "ATAN2" })
        {
            ArgTypes = new ArgSpecList(new[] {
                new ArgSpec(ArgType.Number),
                new ArgSpec(ArgType.Number) });
        }

        protected override double Evaluate(EvalContext a, ArgumentList b)
        {
            double x = b.GetNumberBoxed(a, 0), y = b.GetNumberBoxed(a, 1);
            // The origin has no angle, so it reports #DIV/0!.
            if (x == 0 && y == 0)
            {
                a.CalcErr = CalcError.Div0;
                return 0;
            }

            // The spreadsheet passes x first, but Math.Atan2 takes (y, x). ATAN2(1, 1) = π/4.
            return Math.Atan2(y, x);
        }
    }

    #endregion
}
