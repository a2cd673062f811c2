/*
 * Computes the factorial of the sum of all values divided by the product of their factorials. Each
 * value is floored and must lie between 0 and 170. The floored values are summed into num1 and
 * their factorials multiplied into num2, then MathHelpers.Factorial(num1) / num2 is returned.
 * CollectFlooredValues gathers every cell of an argument whose IsSingleCell is true.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Functions
{
  internal class MultinomialFunction : NumberFunction
  {

    public MultinomialFunction()
      : base(new string[] { "MULTINOMIAL" })
    {
      this.RepeatedArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Value });
    }

    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext data)
    {
      RangeReference[] values = data.GetValues(context, 0);
      // A null or empty argument array throws, instead of setting a calculation error.
      if (values == null || values.Length < 1)
        throw new ArgumentException(nameof (values));
      long num1 = 0;
      double num2 = 1.0;
      for (int index = 0; index < values.Length; ++index)
      {
        if (values[index].AreaCount > 1)
        {
          context.Error = CalcError.Value;
          return 0.0;
        }
        // When IsSingleCell is true, every cell of the argument is collected; otherwise GetValue
        // is read once. Both paths floor the value, so 2.9 counts as 2.
        if (values[index].IsSingleCell)
        {
          RangeReference range = values[index];
          List<double> vals = new List<double>();
          MultinomialFunction.CollectFlooredValues(range, vals, context);
          if (context.Error != CalcError.None)
            return 0.0;
          foreach (double val in vals)
          {
            if (val < 0.0 || val > 170.0)
            {
              context.Error = CalcError.Num;
              return 0.0;
            }
            num1 = num1 + (long) val;
            num2 *= MathHelpers.Factorial((long) val);
          }
        }
        else
        {
          CalcValue v = values[index].GetValue();
          if (context.Error != CalcError.None)
            return 0.0;
          CalcError ce = CalcError.None;
          double valueOrCalc = Math.Floor(ArgumentReader.ToNumber(v, ref ce, context.Options.Culture, context));
          if (ce != CalcError.None)
          {
            context.Error = ce;
            return 0.0;
          }
          if (valueOrCalc < 0.0 || valueOrCalc > 170.0)
          {
            context.Error = CalcError.Num;
            return 0.0;
          }
          num1 = num1 + (long) valueOrCalc;
          num2 *= MathHelpers.Factorial((long) valueOrCalc);
        }
      }
      // The sum must also stay within 0 to 170, so values 100 and 80 are rejected even though each
      // is in range on its own.
      if (num1 < 0L || num1 > 170L)
      {
        context.Error = CalcError.Num;
        return 0.0;
      }
      // For values 2 and 3, this gives 5! / (2! * 3!) = 120 / 12 = 10.
      return MathHelpers.Factorial(num1) / num2;
    }

    /// <summary>
    /// Reads cells row by row and adds each floored number to the list. The first conversion error
    /// is stored in context.Error and breaks only the current row's loop. Each later row then stops
    /// after its first GetCell, because context.Error is checked at that point.
    /// </summary>
    private static void CollectFlooredValues(RangeReference range, List<double> values, ICalcState context)
    {
      for (int index1 = 0; index1 < range.RowCount; ++index1)
      {
        for (int index2 = 0; index2 < range.ColumnCount; ++index2)
        {
          CalcValue v = range.GetCell(index1, index2);
          if (context.Error != CalcError.None)
            break;
          CalcError ce = CalcError.None;
          double valueOrCalc = Math.Floor(ArgumentReader.ToNumber(v, ref ce, context.Options.Culture, context));
          if (ce != CalcError.None)
          {
            context.Error = ce;
            break;
          }
          values.Add(valueOrCalc);
        }
      }
    }
  }
}
