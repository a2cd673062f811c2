/*
 * Implements the spreadsheet EVEN function. Each value is first rounded away from zero to an
 * integer with CellReader.Floor or Ceiling, and then moved one more step outward if that integer
 * is odd.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    #region EVEN

    // Rounds a positive number up and a negative number down to the next even integer.
    // https://support.microsoft.com/en-us/office/even-function-197b5f06-c795-4c1e-8696-3c3b8a646cf9
    internal class EvenFunction : FunctionBase2
    {
        public EvenFunction() : base(new[] { "EVEN" })
        {
            ArgTypes = new ArgSpecList(ArgType.Number, 1);
        }

        protected override double Evaluate(EvalContext a, ArgumentList b)
        {
            double x = b.GetNumberBoxed(a, 0);
            // Negatives go down, for example −2.5 → −3 (odd) → −4. In C#, x % 2 for a negative odd
            // number is −1, which still fails the test.
            if (x < 0)
            {
                // negative
                x = CellReader.Floor(x);
                if (x % 2 != 0)
                {
                    // odd
                    x -= 1;
                }
            }
            else
            {
                // positive
                x = CellReader.Ceiling(x);
                // Zero and positives go up, for example 3 → 3 (odd) → 4, 1.5 → 2 (even) → 2, and 0
                // → 0.
                if (x % 2 != 0)
                {
                    // odd
                    x += 1;
                }
            }

            return x;
        }
    }

    #endregion
}
