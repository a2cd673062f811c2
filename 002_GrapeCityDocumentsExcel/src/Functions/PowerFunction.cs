/*
 * Raises a number to a power. EvaluatePower reads both arguments and passes the context's current
 * error into ComputePower, then writes back whatever ComputePower leaves in its ref error.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
  internal class PowerFunction : NumberFunction
  {

    public PowerFunction()
      : base(new string[] { "POWER" })
    {
      this.RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number) });
    }

    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext data)
    {
      return PowerFunction.EvaluatePower(context, data);
    }

    public static double EvaluatePower(ICalcState context, IEvaluationContext data)
    {
      double value1 = data.GetNumber(context, 0);
      double num = data.GetNumber(context, 1);
      CalcError ce = context.Error;
      double d = PowerFunction.ComputePower(value1, num, ref ce);
      context.Error = ce;
      return d;
    }

    public static double ComputePower(double number, double power, ref CalcError error)
    {
      // The magnitude of the power is applied first. A NaN result, such as -8 raised to 0.5,
      // becomes #NUM!.
      double d = Math.Pow(number, Math.Abs(power));
      if (double.IsNaN(d))
      {
        error = CalcError.Num;
        return 0.0;
      }
      if (power <= 0.0)
      {
        // 0 raised to 0 gives #NUM!; any other base raised to 0 gives 1.
        if (power == 0.0)
        {
          if (number != 0.0)
            return 1.0;
          error = CalcError.Num;
          return 0.0;
        }
        // A negative power takes the reciprocal of the positive-power result. If that result is 0,
        // as with 0 raised to -2, the answer is #DIV/0!. If it overflowed, Math.Pow is called
        // again with the signed power.
        if (d == 0.0)
        {
          error = CalcError.Div0;
          return 0.0;
        }
        d = Math.Abs(d) < 1.7976931348623157E+308 ? 1.0 / d : Math.Pow(number, power);
      }
      // Results larger than double.MaxValue give #NUM!, and subnormal results become 0.
      double num = Math.Abs(d);
      if (num > 1.7976931348623157E+308)
      {
        error = CalcError.Num;
        return 0.0;
      }
      return num >= 2.2250738585072014E-308 ? d : 0.0;
    }
  }
}
