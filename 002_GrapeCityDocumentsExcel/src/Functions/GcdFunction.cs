/*
 * Folds every numeric value in a repeated argument list into a running long through
 * IntegerHelpers.GreatestCommonDivisor, starting from 0. An argument is walked value by value when
 * IsSingleCell is true and read once otherwise. Logical values, negatives, multi-area references
 * and unconvertible values stop evaluation with an error and 0.
 */
namespace GrapeCity.Documents.Excel.Functions
{
  internal class GcdFunction : NumberFunction
  {
    public GcdFunction()
      : base(new string[] { "GCD" })
    {
      this.RepeatedArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Value });
    }

    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext data)
    {
      IEvaluationContext list = data.Nest(0);
      // When IsOmitted(0) returns false, the function reports #N/A before reading any argument.
      if (!data.IsOmitted(0))
      {
        context.Error = CalcError.NA;
        return 0.0;
      }
      // If every argument is null or empty, nothing is folded in and the result stays 0.
      long num = 0;
      // calcError starts from the context's existing error and collects conversion errors. On a
      // failure that error is reported, or #NUM! or #VALUE! if none was set.
      CalcError calcError = context.Error;
      for (int index = 0; index < list.Depth; ++index)
      {
        RangeReference data1 = list.GetValue(context, index);
        if (data1 != null)
        {
          if (data1.Kind == OperandKind.Reference && data1.AreaCount > 1)
          {
            context.Error = CalcError.Value;
            return 0.0;
          }
          if (data1.IsSingleCell)
          {
            data1.Prepare();
            // One value is read per pass while IsEmpty returns true. Empty values are skipped
            // rather than folded in.
            while (data1.IsEmpty())
            {
              if (data1.ValueType == CellValueType2.Logical)
              {
                context.Error = CalcError.Value;
                return 0.0;
              }
              if (data1.ValueType != CellValueType2.Empty)
              {
                double result;
                if (MathHelpers.TryGetDoubleArgument(ref calcError, data1, out result))
                {
                  if (result < 0.0)
                  {
                    if (calcError == CalcError.None)
                      calcError = CalcError.Num;
                    context.Error = calcError;
                    return 0.0;
                  }
                  // The (long) cast truncates toward zero, so 12.7 contributes 12.
                  num = IntegerHelpers.GreatestCommonDivisor(num, (long) result);
                }
                else
                {
                  if (calcError == CalcError.None)
                    calcError = CalcError.Value;
                  context.Error = calcError;
                  return 0.0;
                }
              }
            }
          }
          else
          {
            // This branch applies the same rules to a single value: a logical value gives #VALUE!
            // and an empty value is ignored.
            if (data1.ValueType == CellValueType2.Logical)
            {
              context.Error = CalcError.Value;
              return 0.0;
            }
            if (data1.ValueType != CellValueType2.Empty)
            {
              double result;
              if (MathHelpers.TryGetDoubleArgument(ref calcError, data1, out result))
              {
                if (result < 0.0)
                {
                  if (calcError == CalcError.None)
                    calcError = CalcError.Num;
                  context.Error = calcError;
                  return 0.0;
                }
                num = IntegerHelpers.GreatestCommonDivisor(num, (long) result);
              }
              else
              {
                if (calcError == CalcError.None)
                  calcError = CalcError.Value;
                context.Error = calcError;
                return 0.0;
              }
            }
          }
        }
      }
      return num;
    }
  }
}
