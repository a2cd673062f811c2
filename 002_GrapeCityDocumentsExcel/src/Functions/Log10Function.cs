/*
 * Returns the base-10 logarithm of one number. Values at or below zero report #NUM! and return 0;
 * otherwise Math.Log10 is used, so 1000 gives 3.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
  internal class Log10Function : NumberFunction
  {

    public Log10Function()
      : base(new string[] { "LOG10" })
    {
      this.RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
    }

    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext data)
    {
      double num = data.GetNumber(context, 0);
      if (num <= 0.0)
      {
        context.Error = CalcError.Num;
        return 0.0;
      }
      return Math.Log10(num);
    }
  }
}
