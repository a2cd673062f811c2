/*
 * Implements the spreadsheet CEILING function. A zero number or zero significance gives 0, and a
 * positive number with a negative significance gives #NUM!. Otherwise the quotient
 * number/significance is rounded by the MathHelpers tolerance helpers and scaled back by the
 * significance.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    #region CEILING

    // Rounds a number up to the nearest integer or to the nearest multiple of significance.
    // https://support.microsoft.com/en-us/office/ceiling-function-0a5cd4f3-96dd-4544-97e9-a5e753454f15
    internal class CeilingFunction : NumberFunction
    {
        public CeilingFunction() : base(new[] { "CEILING" })
        {
            RequiredArguments = new ParameterList(new[] {
                new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Number) }); 
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            double number = b.GetNumber(a, 0);
            double significance = b.GetNumber(a, 1);
            // A zero in either argument returns 0 without an error, and this is checked before the
            // sign test.
            if (number == 0 || significance == 0)
            {
                return 0;
            }

            // A positive number cannot round up to a multiple of a negative step.
            if (number > 0 && significance < 0)
            {
                a.Error = CalcError.Num;
                return 0;
            }

            // A negative number with a positive step has the step negated and is floored. For
            // example, −2.5 with 2 becomes −2.5/−2 = 1.25, which floors to 1 and gives −2, the
            // multiple above −2.5.
            if (number < 0 && 0 < significance)
            {
                significance = -significance;
                return MathHelpers.FloorWithTolerance(number / significance) * significance;
            }
            else
            {
                // Covers same-sign pairs. For example, 2.5 with 1 gives 3, and −2.5 with −2 gives
                // 1.25, which ceils to 2 and gives −4.
                return MathHelpers.CeilingWithTolerance(number / significance) * significance;
            }
        }
    }

    #endregion
}
