/*
 * Converts one radian value to degrees by multiplying by 180 and dividing by pi, so
 * 3.1415926535897931 gives 180.
 */
namespace GrapeCity.Documents.Excel.Functions
{
  internal class DegreesFunction : NumberFunction
  {

    public DegreesFunction()
      : base(new string[] { "DEGREES" })
    {
      this.RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
    }

    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext data)
    {
      return 180.0 * data.GetNumber(context, 0) / 3.1415926535897931;
    }
  }
}
