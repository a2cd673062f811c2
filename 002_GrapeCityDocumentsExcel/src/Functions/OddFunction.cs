/*
 * Rounds away from zero to an odd integer. Negative numbers are floored and other numbers are
 * ceiled (with tolerance), then moved one further if the result is even. So 0 gives 1, 2 gives 3
 * and -2.5 gives -3.
 */
namespace GrapeCity.Documents.Excel.Functions
{
  internal class OddFunction : NumberFunction
  {

    public OddFunction()
      : base(new string[] { "ODD" })
    {
      this.RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
    }

    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext data)
    {
      double num = data.GetNumber(context, 0);
      if (num < 0.0)
      {
        num = MathHelpers.FloorWithTolerance(num);
        if (num % 2.0 == 0.0)
          --num;
      }
      else
      {
        num = MathHelpers.CeilingWithTolerance(num);
        if (num % 2.0 == 0.0)
          ++num;
      }
      return num;
    }
  }
}
