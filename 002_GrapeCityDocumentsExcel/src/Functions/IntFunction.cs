/*
 * Returns MathHelpers.FloorWithTolerance of one number, so 3.7 gives 3 and -3.2 gives -4.
 */
namespace GrapeCity.Documents.Excel.Functions
{
  internal class IntFunction : NumberFunction
  {
    public IntFunction()
      : base(new string[] { "INT" })
    {
      this.RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
    }

    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext data)
    {
      return MathHelpers.FloorWithTolerance(data.GetNumber(context, 0));
    }
  }
}
