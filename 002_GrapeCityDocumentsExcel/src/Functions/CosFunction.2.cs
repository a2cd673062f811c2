/*
 * Computes the cosine of one number in radians. Very large inputs are rejected, and results too
 * small to be normal doubles are flushed to zero.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
  internal class CosFunction : NumberFunction
  {

    public CosFunction()
      : base(new string[] { "COS" })
    {
      this.RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
    }

    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext data)
    {
      double number = data.GetNumber(context, 0);
      // The negated test also catches NaN. Magnitudes of 134217728 or more report #NUM!, unless an
      // earlier error is already recorded.
      if (!(Math.Abs(number) < 1.34217728E+08))
      {
        if (context.Error == CalcError.None)
          context.Error = CalcError.Num;
        return 0.0;
      }
      double num = Math.Cos(number);
      // Results smaller in magnitude than the smallest normal double become exactly 0.
      return Math.Abs(num) < 2.2250738585072014E-308 ? 0.0 : num;
    }
  }
}
