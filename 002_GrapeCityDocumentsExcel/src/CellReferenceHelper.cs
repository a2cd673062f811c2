using System.Text;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Cell addresses in the A1 form: "B12", "$C$3", "AA" (a column alone), "7" (a row alone).
    /// Rows and columns are counted from 0; a part the address does not give reads as -1.
    /// GetRow is the row of an address, GetColumn its column (or the column of an address in a char buffer: the
    /// "r" attribute of a cell as the xlsx readers hold it), e and GetColumnName the letters of a
    /// column.
    /// </summary>
    internal static class CellReferenceHelper
    {
        /// <summary>The row of an address (0 for "A1"), or -1 when it has no row.</summary>
        public static int GetRow(string reference)
        {
            if (string.IsNullOrEmpty(reference))
            {
                return -1;
            }
            int row;
            Parse(reference.ToCharArray(), 0, reference.Length, out row, out _);
            return row;
        }

        /// <summary>The column of an address (0 for "A1"), or -1 when it has no column.</summary>
        public static int GetColumn(string reference)
        {
            if (string.IsNullOrEmpty(reference))
            {
                return -1;
            }
            int column;
            Parse(reference.ToCharArray(), 0, reference.Length, out _, out column);
            return column;
        }

        /// <summary>The column of the address in buffer from start up to end (not included).</summary>
        public static int GetColumn(char[] buffer, int start, int end)
        {
            int column;
            Parse(buffer, start, end, out _, out column);
            return column;
        }

        /// <summary>The letters of a column: 0 is "A", 25 "Z", 26 "AA", 16383 "XFD".</summary>
        public static string e(int column)
        {
            if (column < 0)
            {
                return string.Empty;
            }
            StringBuilder letters = new StringBuilder();
            int value = column + 1;
            while (value > 0)
            {
                int digit = (value - 1) % 26;
                letters.Insert(0, (char)('A' + digit));
                value = (value - 1) / 26;
            }
            return letters.ToString();
        }

        public static string GetColumnName(int column)
        {
            return e(column);
        }

        public static string GetColumnLetter(int column)
        {
            return e(column);
        }

        public static string ColumnIndexToName(int column)
        {
            return e(column);
        }

        private static void Parse(char[] buffer, int start, int end, out int row, out int column)
        {
            int index = start;
            long columnValue = 0;
            long rowValue = 0;
            bool hasColumn = false, hasRow = false;
            if (index < end && buffer[index] == '$')
            {
                index++;
            }
            while (index < end)
            {
                char ch = buffer[index];
                int letter = ch >= 'A' && ch <= 'Z' ? ch - 'A' : ch >= 'a' && ch <= 'z' ? ch - 'a' : -1;
                if (letter < 0)
                {
                    break;
                }
                columnValue = columnValue * 26 + letter + 1;
                hasColumn = true;
                index++;
                if (columnValue > int.MaxValue)
                {
                    break;
                }
            }
            if (index < end && buffer[index] == '$')
            {
                index++;
            }
            while (index < end && buffer[index] >= '0' && buffer[index] <= '9')
            {
                rowValue = rowValue * 10 + (buffer[index] - '0');
                hasRow = true;
                index++;
                if (rowValue > int.MaxValue)
                {
                    break;
                }
            }
            column = hasColumn && columnValue <= int.MaxValue ? (int)columnValue - 1 : -1;
            row = hasRow && rowValue > 0 && rowValue <= int.MaxValue ? (int)rowValue - 1 : -1;
        }
    }
}
