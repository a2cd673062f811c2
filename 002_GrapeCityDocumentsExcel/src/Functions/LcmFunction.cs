/*
 * Folds every numeric value in a repeated argument list into a running long that starts at 1,
 * using num / IntegerHelpers.GreatestCommonDivisor(num, v) * v. An argument is walked value by
 * value when IsSingleCell is true and read once otherwise. Logical values, negatives, multi-area
 * references and unconvertible values stop with an error, and a zero value makes the result 0.
 */
namespace GrapeCity.Documents.Excel.Functions
{
  internal class LcmFunction : NumberFunction
  {
    public LcmFunction()
      : base(new string[] { "LCM" })
    {
      this.RepeatedArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Value });
    }

    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext data)
    {
      IEvaluationContext list = data.Nest(0);
      // When IsOmitted(0) returns false, evaluation ends with #N/A.
      if (!data.IsOmitted(0))
      {
        context.Error = CalcError.NA;
        return 0.0;
      }
      // If every argument is null, nothing is folded in and the result stays 1.
      long num = 1;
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
          double result;
          if (data1.IsSingleCell)
          {
            data1.Prepare();
            while (data1.IsEmpty())
            {
              if (data1.ValueType == CellValueType2.Logical)
              {
                context.Error = CalcError.Value;
                return 0.0;
              }
              // In this walked branch an empty value returns 0 at once, whereas the single-value
              // branch below skips empties.
              if (data1.ValueType == CellValueType2.Empty)
                return 0.0;
              if (MathHelpers.TryGetDoubleArgument(ref calcError, data1, out result))
              {
                // context.Error takes whatever the conversion left in calcError, even on success.
                // A negative value then overrides it with #NUM!.
                context.Error = calcError;
                if (result < 0.0)
                {
                  context.Error = CalcError.Num;
                  return 0.0;
                }
                if (result == 0.0)
                  return 0.0;
                // Dividing before multiplying keeps the intermediate value smaller. The casts
                // truncate fractions, so 4.9 counts as 4.
                num = num / IntegerHelpers.GreatestCommonDivisor(num, (long) result) * (long) result;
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
          else
          {
            if (data1.ValueType == CellValueType2.Logical)
            {
              context.Error = CalcError.Value;
              return 0.0;
            }
            if (data1.ValueType != CellValueType2.Empty)
            {
              if (MathHelpers.TryGetDoubleArgument(ref calcError, data1, out result))
              {
                context.Error = calcError;
                if (result < 0.0)
                {
                  context.Error = CalcError.Num;
                  return 0.0;
                }
                if (result == 0.0)
                  return 0.0;
                num = num / IntegerHelpers.GreatestCommonDivisor(num, (long) result) * (long) result;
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
