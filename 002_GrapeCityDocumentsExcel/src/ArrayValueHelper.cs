namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The part of an array value that falls on a piece of the range it is written to.
    /// </summary>
    internal static class ArrayValueHelper
    {
        /// <summary>
        /// The values of <paramref name="value"/> (an array laid from the cell startRow, startColumn:
        /// a two-dimensional array by rows and columns, a one-dimensional one as a single row) that
        /// fall on the cells of <paramref name="part"/>, as a new two-dimensional array the size of
        /// the part; cells beyond the array get null.
        /// </summary>
        public static object[,] Slice(object value, int startRow, int startColumn, CellRange5 part)
        {
            object[,] result = new object[part.RowCount, part.ColumnCount];
            System.Array array = value as System.Array;
            if (array == null)
            {
                return result;
            }
            int rowOffset = part.Row - startRow;
            int columnOffset = part.Column - startColumn;
            for (int i = 0; i < part.RowCount; i++)
            {
                for (int j = 0; j < part.ColumnCount; j++)
                {
                    int row = rowOffset + i;
                    int column = columnOffset + j;
                    if (array.Rank == 2)
                    {
                        if (row < array.GetLength(0) && column < array.GetLength(1))
                        {
                            result[i, j] = array.GetValue(array.GetLowerBound(0) + row, array.GetLowerBound(1) + column);
                        }
                    }
                    else if (array.Rank == 1 && row == 0 && column < array.Length)
                    {
                        result[i, j] = array.GetValue(array.GetLowerBound(0) + column);
                    }
                }
            }
            return result;
        }
    }
}
