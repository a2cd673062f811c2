/*
 * Returns e raised to one number. Overflow to infinity, or NaN, reports #NUM! unless an error is
 * already set. Subnormal results such as Math.Exp(-740) become 0.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
  internal class ExpFunction : NumberFunction
  {

    public ExpFunction()
      : base(new string[] { "EXP" })
    {
      this.RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
    }

    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext data)
    {
      double num = Math.Exp(data.GetNumber(context, 0));
      if (!(num <= double.MaxValue))
      {
        if (context.Error == CalcError.None)
          context.Error = CalcError.Num;
        return 0.0;
      }
      return Math.Abs(num) < 2.2250738585072014E-308 ? 0.0 : num;
    }
  }
}
