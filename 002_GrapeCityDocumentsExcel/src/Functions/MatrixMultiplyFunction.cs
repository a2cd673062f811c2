/*
 * Multiplies two numeric ranges as matrices. Both ranges are copied into local arrays, and every
 * cell must be a number. Each result cell is the dot product of a row of the first with a column
 * of the second, returned as a new CellRange4. Errors set context.Error and return null.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
  internal class MatrixMultiplyFunction : ValueFunction
  {

    public MatrixMultiplyFunction()
      : base(new string[] { "MMULT" })
    {
      this.RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value) });
      this.AcceptsBlanks = true;
    }

    public override RangeReference Evaluate2(ICalcState context, IEvaluationContext data)
    {
      RangeReference data1 = data.GetValue(context, 0);
      RangeReference data2 = data.GetValue(context, 1);
      if (data1 == null || data2 == null)
        throw new ArgumentException("arrayA or arrayB");
      int num1 = data1.RowCount;
      int num2 = data1.ColumnCount;
      int rows2 = data2.RowCount;
      int num3 = data2.ColumnCount;
      // The column count of the first range must equal the row count of the second. A 2x3 times a
      // 3x4 passes and yields 2x4, while 2x3 times 2x3 gives #VALUE!.
      if (num2 != rows2)
      {
        context.Error = CalcError.Value;
        return null;
      }
      double[,] numArray1 = new double[num1, num2];
      double[,] numArray2 = new double[rows2, num3];
      double[,] numArray3 = new double[num1, num3];
      for (int index1 = 0; index1 < num1; ++index1)
      {
        for (int index2 = 0; index2 < num2; ++index2)
        {
          // An error cell passes its own error through; any non-number cell gives #VALUE!.
          CalcValue value = data1.GetCell(index1, index2);
          if (value.Kind == CellValueType2.Error)
          {
            context.Error = value.Error;
            return null;
          }
          if (value.Kind != CellValueType2.Number)
          {
            context.Error = CalcError.Value;
            return null;
          }
          numArray1[index1, index2] = value.Number;
        }
      }
      for (int index1 = 0; index1 < rows2; ++index1)
      {
        for (int index2 = 0; index2 < num3; ++index2)
        {
          CalcValue value = data2.GetCell(index1, index2);
          if (value.Kind == CellValueType2.Error)
          {
            context.Error = value.Error;
            return null;
          }
          if (value.Kind != CellValueType2.Number)
          {
            context.Error = CalcError.Value;
            return null;
          }
          numArray2[index1, index2] = value.Number;
        }
      }
      // Each result cell sums over the shared dimension. For [[1,2]] times [[3],[4]], the single
      // cell is 1*3 + 2*4 = 11.
      for (int index1 = 0; index1 < num1; ++index1)
      {
        for (int index2 = 0; index2 < num3; ++index2)
        {
          double num4 = 0.0;
          for (int index3 = 0; index3 < rows2; ++index3)
            num4 += numArray1[index1, index3] * numArray2[index3, index2];
          numArray3[index1, index2] = num4;
        }
      }
      // The result range takes the first argument's Owner.
      CellRange4 range = new CellRange4(data1.Owner, true);
      range.SetNumbers(numArray3);
      return range;
    }
  }
}
