/*
 * Rounds the first number to the nearest multiple of the second by flooring num1 / num2 + 0.5 and
 * scaling back up. MROUND(7, 3) gives floor(2.83) * 3 = 6, and MROUND(8, 3) gives floor(3.17) * 3
 * = 9.
 */
namespace GrapeCity.Documents.Excel.Functions
{
  internal class MRoundFunction : NumberFunction
  {

    public MRoundFunction()
      : base(new string[] { "MROUND" })
    {
      this.RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number) });
    }

    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext data)
    {
      RangeReference data1 = data.GetValue(context, 0);
      // Each argument must pass IntegerHelpers.IsScalarCell; otherwise the result is #VALUE!.
      if (!IntegerHelpers.IsScalarCell(data1))
      {
        context.Error = CalcError.Value;
        return 0.0;
      }
      RangeReference data2 = data.GetValue(context, 1);
      if (!IntegerHelpers.IsScalarCell(data2))
      {
        context.Error = CalcError.Value;
        return 0.0;
      }
      double num1 = data1.EvaluateNumber(context);
      double num2 = data2.EvaluateNumber(context);
      if (context.Error != CalcError.None)
        return 0.0;
      // A zero on either side returns 0 without an error. Mixed signs report #NUM!, so only
      // same-signed pairs reach the rounding step.
      if (num1 == 0.0 || num2 == 0.0)
        return 0.0;
      if (num1 < 0.0 && num2 > 0.0 || num2 < 0.0 && num1 > 0.0)
      {
        context.Error = CalcError.Num;
        return 0.0;
      }
      return MathHelpers.FloorWithTolerance(num1 / num2 + 0.5) * num2;
    }
  }
}
