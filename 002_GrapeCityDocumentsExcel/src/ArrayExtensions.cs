/*
 * Array helpers. TryGetSpan exposes one array slot as a one-element span without copying.
 * SliceArray copies a window of a one- or two-dimensional array into a new object array. Each
 * source position is offset by the difference between range.g or range.h and the given row or
 * column, and positions outside the source stay null.
 */
using System;

namespace GrapeCity.Documents.Excel
{
  internal static class ArrayExtensions
  {
    /// <summary>
    /// A null array throws. An index outside 0..Length-1, such as 3 on a three-element array, gives
    /// false and an empty span. Otherwise the span aliases the slot, so writing through it changes
    /// the array.
    /// </summary>
    public static bool TryGetSpan<T>(this T[] array, int index, out Span<T> span)
    {
      if (array == null)
        throw new ArgumentNullException(nameof (array));
      if (index < 0 || index >= array.Length)
      {
        span = Span<T>.Empty;
        return false;
      }
      span = array.AsSpan<T>().Slice(index, 1);
      return true;
    }

    public static object SliceArray(object value, int row, int column, CellRange range)
    {
      if (value == null || !value.GetType().IsArray)
        return null;
      Array array = (Array) value;
      int rank = array.Rank;
      if (rank == 1)
      {
        int length = array.Length;
        if (length == 0 || row < 0 || range.g < 0)
          return null;
        // When range.j is 1 this branch wins even if range.i is also 1; when neither is 1, a
        // one-dimensional input falls through to the final null.
        bool flag1 = range.j == 1;
        bool flag2 = range.i == 1;
        if (flag1)
        {
          object[] objArray = new object[range.i];
          // Example: row 2, range.g 5 and range.i 3 over a four-element source give offset 3,
          // reading indexes 3, 4 and 5; only index 3 exists, so the result is [source[3], null,
          // null].
          int num = range.g - row;
          for (int index = 0; index < range.i; ++index)
          {
            int sourceIndex = index + num;
            if (sourceIndex >= 0 && sourceIndex < length)
              objArray[index] = array.GetValue(sourceIndex);
          }
          return objArray;
        }
        if (flag2)
        {
          object[] objArray = new object[range.j];
          int num = range.h - column;
          for (int index = 0; index < range.j; ++index)
          {
            int sourceIndex = index + num;
            if (sourceIndex >= 0 && sourceIndex < length)
              objArray[index] = array.GetValue(sourceIndex);
          }
          return objArray;
        }
      }
      else if (rank == 2)
      {
        int length1 = array.GetLength(0);
        int length2 = array.GetLength(1);
        if (length1 == 0 || length2 == 0 || row < 0 || column < 0 || range.g < 0 || range.h < 0)
          return null;
        // The result is always range.i by range.j. Cells whose source row or column falls outside
        // the array are left null.
        object[,] objArray = new object[range.i, range.j];
        int num1 = range.g - row;
        int num2 = range.h - column;
        for (int index1 = 0; index1 < range.i; ++index1)
        {
          for (int index2 = 0; index2 < range.j; ++index2)
          {
            int sourceRow = index1 + num1;
            int sourceColumn = index2 + num2;
            if (sourceRow >= 0 && sourceRow < length1 && sourceColumn >= 0 && sourceColumn < length2)
              objArray[index1, index2] = array.GetValue(sourceRow, sourceColumn);
          }
        }
        return objArray;
      }
      return null;
    }
  }
}
