/*
 * Helpers that grow arrays under a capped growth policy and wrap plain double data as calculation
 * values.
 */
using System;

namespace GrapeCity.Documents.Excel
{
	internal static class NumericArrayExtensions
	{
		private const int MaxGrowth = 1048576;

		public static T[] Resize<T>(this T[] array, int size = int.MaxValue, int minSize = 0)
		{
			int length = array.Length;
			// The requested size is capped at twice the current length. Above 1,048,576 it is cut
			// to that value, or to length + 1,048,576 once the array is already that big. minSize
			// overrides both caps. Example: length 10 gives 20, length 2,000,000 gives 3,048,576,
			// and length 0 with minSize 4 gives 4.
			if (size > length * 2)
			{
				size = length * 2;
			}
			if (size > MaxGrowth)
			{
				if (length < MaxGrowth)
				{
					size = MaxGrowth;
				}
				else
				{
					size = length + MaxGrowth;
				}
			}
			if (size < minSize)
			{
				size = minSize;
			}
			// If no growth is needed, the same array is returned, not a copy.
			if (size <= length)
			{
				return array;
			}
			T[] result = new T[size];
			Array.Copy(array, result, length);
			return result;
		}

		public static CellGrid3 ToCellMatrix(double[,] values)
		{
			if (values == null)
			{
				return null;
			}
			int rows = values.GetLength(0);
			int columns = values.GetLength(1);
			// Keeps the array's shape and stores each entry as a Number.
			CellGrid3 grid = new CellGrid3(rows, columns, default(CalcValue), ZOrderMode.Default, PoolMode.None);
			for (int r = 0; r < rows; r++)
			{
				for (int c = 0; c < columns; c++)
				{
					CalcValue value = default(CalcValue);
					value.Number = values[r, c];
					grid[r, c] = value;
				}
			}
			return grid;
		}

		public static CalcValue[] ToCellValues(double[] values)
		{
			// Null input yields null rather than an empty array.
			if (values == null)
			{
				return null;
			}
			int count = values.GetLength(0);
			CalcValue[] result = new CalcValue[count];
			for (int i = 0; i < count; i++)
			{
				CalcValue value = default(CalcValue);
				value.Number = values[i];
				result[i] = value;
			}
			return result;
		}
	}
}
