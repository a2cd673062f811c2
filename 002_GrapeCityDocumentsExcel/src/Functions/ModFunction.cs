/*
 * Returns num1 - num2 * floor(num1 / num2), so the remainder takes the divisor's sign. For
 * example, MOD(-7, 3) is -7 - 3 * (-3) = 2. A zero divisor reports #DIV/0!.
 */
namespace GrapeCity.Documents.Excel.Functions
{
  internal class ModFunction : NumberFunction
  {

    public ModFunction()
      : base(new string[] { "MOD" })
    {
      this.RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number) });
    }

    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext data)
    {
      double num1 = data.GetNumber(context, 0);
      double num2 = data.GetNumber(context, 1);
      if (num2 == 0.0)
      {
        context.Error = CalcError.Div0;
        return 0.0;
      }
      return num1 - num2 * MathHelpers.FloorWithTolerance(num1 / num2);
    }
  }
}
