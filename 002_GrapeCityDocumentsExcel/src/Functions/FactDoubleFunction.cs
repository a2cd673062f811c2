/*
 * Computes the double factorial by multiplying n, n-2, n-4 and so on while the factor stays above
 * 1, so 7 gives 7 * 5 * 3 = 105.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
  internal class FactDoubleFunction : NumberFunction
  {
    public FactDoubleFunction()
      : base(new string[] { "FACTDOUBLE" })
    {
      this.RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
    }

    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext data)
    {
      RangeReference data1 = data.GetValue(context, 0);
      // A reference must be exactly one cell in one area. A logical value is rejected with #VALUE!
      // before any conversion happens.
      if (data1.Kind == OperandKind.Reference && (data1.AreaCount != 1 || data1.RowCount != 1 || data1.ColumnCount != 1))
      {
        context.Error = CalcError.Value;
        return 0.0;
      }
      if (data1.ValueType == CellValueType2.Logical)
      {
        context.Error = CalcError.Value;
        return 0.0;
      }
      double number = data1.EvaluateNumber(context);
      if (context.Error != CalcError.None)
        return 0.0;
      double num = 1.0;
      // The helper converts the number to an int and reports failures as #NUM!. Only 0 to 300 is
      // accepted, and 0 or 1 skips the loop and returns 1.
      int valueEx = NumberConverter.ToIntOrSetError(number, context, CalcError.Num);
      if (valueEx < 0 || valueEx > 300)
      {
        context.Error = CalcError.Num;
        return 0.0;
      }
      for (int index = valueEx; index > 1; index -= 2)
        num *= index;
      return num;
    }
  }
}
