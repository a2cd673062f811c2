/*
 * Computes the determinant of a square numeric range. Cells are copied row by row into a local
 * array, and Gaussian elimination with row swaps makes the array upper triangular. The result is
 * the diagonal product times the sign collected from the swaps.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
  internal class DeterminantFunction : NumberFunction
  {

    public DeterminantFunction()
      : base(new string[] { "MDETERM" })
    {
      this.RequiredArguments = new ParameterList(ExpectedValueTypes.Value, 1);
      this.AcceptsBlanks = true;
    }

    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext data)
    {
      RangeReference data1 = data.GetValue(context, 0);
      if (data1 == null)
        throw new ArgumentException("value");
      // A range with several areas or a non-square shape, such as 2x3, gives #VALUE! before
      // anything is read.
      if (data1.AreaCount > 1 || data1.RowCount != data1.ColumnCount)
      {
        context.Error = CalcError.Value;
        return 0.0;
      }
      int size = data1.RowCount;
      double[,] numArray = new double[size, size];
      data1.Prepare();
      int num1 = 0;
      // One value is read per pass for as long as IsEmpty returns true. Counter k maps to row k /
      // size and column k % size, so k = 5 in a 3x3 range fills row 1, column 2. An error cell
      // passes its own error through; any other non-number gives #VALUE!.
      while (data1.IsEmpty())
      {
        CalcValue value = data1.GetValue();
        if (value.Kind == CellValueType2.Error)
        {
          context.Error = value.Error;
          return 0.0;
        }
        if (value.Kind != CellValueType2.Number)
        {
          context.Error = CalcError.Value;
          return 0.0;
        }
        numArray[num1 / size, num1 % size] = value.Number;
        ++num1;
      }
      double num2 = 1.0;
      for (int index1 = 0; index1 < size - 1; ++index1)
      {
        // A zero pivot is replaced by the first lower row with a nonzero entry in this column, and
        // each swap flips the sign. If no such row exists, the determinant is 0.
        if (numArray[index1, index1] == 0.0)
        {
          bool flag = false;
          for (int index2 = index1 + 1; !flag && index2 < size; ++index2)
          {
            if (numArray[index2, index1] != 0.0)
            {
              for (int index3 = index1; index3 < size; ++index3)
              {
                double num3 = numArray[index1, index3];
                numArray[index1, index3] = numArray[index2, index3];
                numArray[index2, index3] = num3;
              }
              num2 *= -1.0;
              flag = true;
            }
          }
          if (!flag)
            return 0.0;
        }
        // Each lower row has a multiple of the pivot row subtracted so its entry in this column
        // becomes 0. For example, rows [2,1] and [4,5] become [2,1] and [0,3], giving a
        // determinant of 2 * 3 = 6.
        for (int index2 = index1 + 1; index2 < size; ++index2)
        {
          if (numArray[index2, index1] != 0.0)
          {
            double num3 = numArray[index2, index1] / numArray[index1, index1];
            for (int index3 = index1; index3 < size; ++index3)
              numArray[index2, index3] -= num3 * numArray[index1, index3];
          }
        }
      }
      for (int index = 0; index < size; ++index)
        num2 *= numArray[index, index];
      return num2;
    }
  }
}
