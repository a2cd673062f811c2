/*
 * Returns the logarithm of the first number in the base given by the second number.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
  internal class LogFunction : NumberFunction
  {

    public LogFunction()
      : base(new string[] { "LOG" })
    {
      this.RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number, 10, false, false) });
    }

    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext data)
    {
      double num1 = data.GetNumber(context, 0);
      double num2 = data.GetNumber(context, 1);
      // A non-positive number or base gives #NUM!. Base 1 gives #DIV/0!, because the natural log
      // of 1 is 0 and would be the divisor.
      if (num1 <= 0.0 || num2 <= 0.0)
      {
        context.Error = CalcError.Num;
        return 0.0;
      }
      if (num2 == 1.0)
      {
        context.Error = CalcError.Div0;
        return 0.0;
      }
      // The quotient from Math.Log(num1, num2) is passed through MathHelpers.RoundTo15Digits
      // before it is returned.
      return MathHelpers.RoundTo15Digits(Math.Log(num1, num2));
    }
  }
}
