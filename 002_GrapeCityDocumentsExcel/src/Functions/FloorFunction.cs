/*
 * Implements the spreadsheet FLOOR function. It reads the number and the significance and hands
 * both, together with the calc state, to MathHelper.Floor.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    #region FLOOR

    // Rounds a number down, toward zero, to the nearest multiple of significance.
    // https://support.microsoft.com/en-us/office/floor-function-14bb497c-24f4-431f-ac33-9a32f9530cde
    internal class FloorFunction : NumberFunction
    {
        public FloorFunction() : base(new[] { "FLOOR" })
        {
            RequiredArguments = new ParameterList(new[] {
                new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Number) });
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            double number = b.GetNumber(a, 0);
            double significance = b.GetNumber(a, 1);
            // The calc state a is passed along, so any handling of invalid number/significance
            // pairs rests with MathHelper.Floor; this method adds no checks.
            return MathHelper.Floor(number, significance, a);
        }
    }

    #endregion
}
