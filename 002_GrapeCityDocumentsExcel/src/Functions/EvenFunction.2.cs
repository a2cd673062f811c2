/*
 * Rounds away from zero to an even integer. Negative numbers are floored and other numbers are
 * ceiled (with tolerance), then moved one further if the result is odd. So 1.5 gives 2, 3 gives 4
 * and -1 gives -2.
 */
namespace GrapeCity.Documents.Excel.Functions
{
  internal class EvenFunction : NumberFunction
  {

    public EvenFunction()
      : base(new string[] { "EVEN" })
    {
      this.RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
    }

    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext data)
    {
      double num = data.GetNumber(context, 0);
      if (num < 0.0)
      {
        num = MathHelpers.FloorWithTolerance(num);
        if (num % 2.0 != 0.0)
          --num;
      }
      else
      {
        num = MathHelpers.CeilingWithTolerance(num);
        if (num % 2.0 != 0.0)
          ++num;
      }
      return num;
    }
  }
}
