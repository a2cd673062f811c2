/*
 * Computes n! by multiplying 1 through n, after converting the argument to an integer. Values
 * outside 0 to 170 report #NUM!, so 0 gives 1 and 5 gives 120.
 */
namespace GrapeCity.Documents.Excel.Functions
{
  internal class FactFunction : NumberFunction
  {
    public FactFunction()
      : base(new string[] { "FACT" })
    {
      this.RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
    }

    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext data)
    {
      double number = data.GetNumber(context, 0);
      int valueEx = NumberConverter.ToIntOrSetError(number, context, CalcError.Num);
      if (valueEx < 0 || valueEx > 170)
      {
        context.Error = CalcError.Num;
        return 0.0;
      }
      double num = 1.0;
      for (int index = 1; index <= valueEx; ++index)
        num *= index;
      return num;
    }
  }
}
