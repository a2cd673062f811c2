/*
 * Inverts a square numeric range by Gauss-Jordan elimination. The cells are copied into one array
 * while a second array starts as the identity. Every row operation on the first is mirrored on the
 * second, so once the first is diagonal and each row is divided by its pivot, the second holds the
 * inverse. The result is returned as a new CellRange4; on an error, context.Error is set and null
 * is returned.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
  internal class InverseMatrixFunction : ValueFunction
  {

    public InverseMatrixFunction()
      : base(new string[] { "MINVERSE" })
    {
      this.RequiredArguments = new ParameterList(ExpectedValueTypes.Value, 1);
      this.AcceptsBlanks = true;
    }

    public override RangeReference Evaluate2(ICalcState context, IEvaluationContext data)
    {
      RangeReference data1 = data.GetValue(context, 0);
      if (data1 == null)
        throw new ArgumentException("value");
      // Only the shape is checked here, so a non-square range such as 2x3 gives #VALUE!.
      if (data1.RowCount != data1.ColumnCount)
      {
        context.Error = CalcError.Value;
        return null;
      }
      int size = data1.RowCount;
      double[,] numArray1 = new double[size, size];
      double[,] numArray2 = new double[size, size];
      data1.Prepare();
      for (int index1 = 0; index1 < size; ++index1)
      {
        for (int index2 = 0; index2 < size; ++index2)
        {
          // An error cell passes its own error through. Blanks, text and logical values give
          // #VALUE!, because only numbers are accepted.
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
          numArray2[index1, index2] = index1 == index2 ? 1.0 : 0.0;
        }
      }
      for (int index1 = 0; index1 < size; ++index1)
      {
        // A zero pivot is swapped with the first lower row that has a nonzero entry in this
        // column. The identity side is swapped too, so both arrays stay in step. If no such row
        // exists, the matrix is singular and #NUM! is returned.
        if (numArray1[index1, index1] == 0.0)
        {
          bool flag = false;
          for (int index2 = index1 + 1; !flag && index2 < size; ++index2)
          {
            if (numArray1[index2, index1] != 0.0)
            {
              for (int index3 = index1; index3 < size; ++index3)
              {
                double num = numArray1[index1, index3];
                numArray1[index1, index3] = numArray1[index2, index3];
                numArray1[index2, index3] = num;
              }
              for (int index3 = 0; index3 < size; ++index3)
              {
                double num = numArray2[index1, index3];
                numArray2[index1, index3] = numArray2[index2, index3];
                numArray2[index2, index3] = num;
              }
              flag = true;
            }
          }
          if (!flag)
          {
            context.Error = CalcError.Num;
            return null;
          }
        }
        // Rows above as well as below the pivot are cleared, so after the last column only the
        // diagonal of the first array is nonzero.
        for (int index2 = 0; index2 < size; ++index2)
        {
          if (index2 != index1 && numArray1[index2, index1] != 0.0)
          {
            double num = numArray1[index2, index1] / numArray1[index1, index1];
            for (int index3 = index1; index3 < size; ++index3)
              numArray1[index2, index3] -= num * numArray1[index1, index3];
            for (int index3 = 0; index3 < size; ++index3)
              numArray2[index2, index3] -= num * numArray2[index1, index3];
          }
        }
      }
      // Dividing each row by its diagonal entry completes the inverse. For example, [[2,0],[0,4]]
      // yields [[0.5,0],[0,0.25]].
      for (int index1 = 0; index1 < size; ++index1)
      {
        double num = numArray1[index1, index1];
        for (int index2 = 0; index2 < size; ++index2)
          numArray2[index1, index2] /= num;
      }
      // The result range takes the input's Owner and is filled from the inverse array.
      CellRange4 range = new CellRange4(data1.Owner, true);
      range.SetNumbers(numArray2);
      return range;
    }
  }
}
