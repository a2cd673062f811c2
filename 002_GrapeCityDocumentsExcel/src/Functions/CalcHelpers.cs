using System;
using System.Globalization;

namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// Reading the array arguments of the dynamic-array functions (TAKE, DROP, TEXTBEFORE,
    /// TEXTAFTER, ...) cell by cell: t gives the cell for a result position, a one-cell argument
    /// standing for every position, a one-row or one-column argument repeating along the other
    /// direction; GetInteger (also v) reads it as a whole number.
    /// </summary>
    internal static partial class CalcHelpers
    {
        /// <summary>
        /// Whether a logical value is refused (#VALUE!) or read as 1 or 0.
        /// </summary>
        internal enum ReferenceValidationMode
        {
            None,
            LogicalIsInvalid,
        }

        /// <summary>
        /// The argument's cell for result position (row, column); positions past a larger argument
        /// give #N/A, an omitted argument an empty cell.
        /// </summary>
        public static CalcValue GetArgumentCell(RangeReference argument, int row, int column)
        {
            if (argument == null)
            {
                return default(CalcValue);
            }
            int r = argument.RowCount == 1 ? 0 : row;
            int c = argument.ColumnCount == 1 ? 0 : column;
            if (r >= argument.RowCount || c >= argument.ColumnCount)
            {
                return new CalcValue { Error = CalcError.NA };
            }
            return argument.GetCell(r, c);
        }

        /// <summary>
        /// The argument's cell for (row, column) as a whole number truncated toward zero: text
        /// must read as a number (#VALUE! otherwise), a logical is 1 or 0 unless the mode refuses
        /// it, an empty or omitted argument is 0, an error cell gives its error and a number
        /// beyond the int range #NUM!.
        /// </summary>
        public static int GetInteger(ICalcState context, RangeReference argument, ref CalcError error, int row, int column, ReferenceValidationMode mode)
        {
            CalcValue value = GetArgumentCell(argument, row, column);
            double number;
            switch (value.Kind)
            {
                case CellValueType2.Number:
                    number = value.Number;
                    break;
                case CellValueType2.Logical:
                    if (mode == ReferenceValidationMode.LogicalIsInvalid)
                    {
                        error = CalcError.Value;
                        return 0;
                    }
                    number = value.Logical ? 1d : 0d;
                    break;
                case CellValueType2.Text:
                    if (value.Text == null || !double.TryParse(value.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out number))
                    {
                        error = CalcError.Value;
                        return 0;
                    }
                    break;
                case CellValueType2.Error:
                    error = value.Error;
                    return 0;
                case CellValueType2.Empty:
                    return 0;
                default:
                    error = CalcError.Value;
                    return 0;
            }
            number = Math.Truncate(number);
            if (number > int.MaxValue || number < int.MinValue)
            {
                error = CalcError.Num;
                return 0;
            }
            return (int)number;
        }
    }
}
