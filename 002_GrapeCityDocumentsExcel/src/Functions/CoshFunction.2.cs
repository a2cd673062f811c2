/*
 * Returns the hyperbolic cosine of one number. An overflowing result, such as Math.Cosh(1000)
 * being infinity, reports #NUM! and returns 0, replacing any earlier error.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
  internal class CoshFunction : NumberFunction
  {

    public CoshFunction()
      : base(new string[] { "COSH" })
    {
      this.RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
    }

    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext data)
    {
      double num = Math.Cosh(data.GetNumber(context, 0));
      if (double.IsNaN(num) || double.IsInfinity(num))
      {
        context.Error = CalcError.Num;
        return 0.0;
      }
      return num;
    }
  }
}
