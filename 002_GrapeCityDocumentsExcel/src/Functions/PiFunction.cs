/*
 * Takes no arguments and returns the double value of pi, 3.1415926535897931.
 */
namespace GrapeCity.Documents.Excel.Functions
{
  internal class PiFunction : NumberFunction
  {

    public PiFunction()
      : base(new string[] { "PI" })
    {
    }

    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
    {
      return 3.1415926535897931;
    }
  }
}
