/*
 * Evaluates TAKE, keeping a number of rows and columns from the start of an array, or from its end
 * when a count is negative. When both count arguments are single values, one block is copied out
 * of the array. When either count is an array, a grid shaped by their largest dimensions is filled
 * cell by cell with the outcome of checking the counts at each position.
 */
using System;

// TAKE( "Array",  "Rows",  ["Columns"])
namespace GrapeCity.Documents.Excel.Functions;

internal class TakeFunction : ValueFunction
{
    public TakeFunction()
        : base(new string[] { "TAKE" })
    {
        RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value) });
        AcceptsBlanks = true;
    }

    public override RangeReference Evaluate2(ICalcState context, IEvaluationContext args)
    {
        var array = args.GetValue(context, 0);
        var rowsArg = args.GetValue(context, 1);
        var columnsArg = args.GetValue(context, 2);
        if (context.Error != 0)
            return null;
        // cols collects the largest row count of the two count arguments and rows their largest
        // column count, each at least 1; the array-count grid below is cols high and rows wide.
        int cols = 1, rows = 1;
        cols = Math.Max(cols, (rowsArg == null) ? 0 : rowsArg.RowCount);
        cols = Math.Max(cols, (columnsArg == null) ? 0 : columnsArg.RowCount);
        rows = Math.Max(rows, (rowsArg == null) ? 0 : rowsArg.ColumnCount);
        rows = Math.Max(rows, (columnsArg == null) ? 0 : columnsArg.ColumnCount);
        CellGrid3 grid;
        int rowNum;
        int colNum;
        int takeColumns;
        int takeRows;
        int targetRow;
        int targetColumn;
        if (rows == 1 && cols == 1)
        {
            // The block case needs a non-null array with a single area.
            if (array == null || array.AreaCount > 1)
            {
                context.Error = CalcError.Value;
                return null;
            }
            CalcError error = CalcError.None;
            // Reads the row count at position 0,0 of its argument, with no reference validation.
            rowNum = CalcHelpers.GetInteger(context, rowsArg, ref error, 0, 0, CalcHelpers.ReferenceValidationMode.None);
            if (error != 0)
            {
                context.Error = error;
                return null;
            }
            // An omitted row count keeps every row.
            rowNum = (rowsArg == null) ? array.RowCount : rowNum;
            // A zero row count gives CalcError.Calc.
            if (rowNum == 0)
            {
                context.Error = CalcError.Calc;
                return null;
            }
            error = CalcError.None;
            // The column count is read with LogicalIsInvalid validation, unlike the row count.
            colNum = CalcHelpers.GetInteger(context, columnsArg, ref error, 0, 0, CalcHelpers.ReferenceValidationMode.LogicalIsInvalid);
            if (error != 0)
            {
                context.Error = error;
                return null;
            }
            colNum = ((columnsArg == null) ? array.ColumnCount : colNum);
            if (colNum == 0)
            {
                context.Error = CalcError.Calc;
                return null;
            }
            // Magnitudes are capped at the array size, so asking for 7 rows of a 5-row array takes
            // 5.
            takeColumns = Math.Min(Math.Abs(colNum), array.ColumnCount);
            takeRows = Math.Min(Math.Abs(rowNum), array.RowCount);
            grid = new CellGrid3(takeRows, takeColumns, default(CalcValue), ZOrderMode.Default, PoolMode.None);
            // A positive count starts at index 0, and a negative one at the count plus the size,
            // floored at 0: -2 rows of a 5-row array start at row 3, while -7 starts at row 0 and
            // takes all 5.
            rowNum = ((rowNum < 0) ? Math.Max(0, rowNum + array.RowCount) : 0);
            colNum = ((colNum < 0) ? Math.Max(0, colNum + array.ColumnCount) : 0);
            targetRow = 0;
            targetColumn = 0;
            for (int row = rowNum; row < rowNum + takeRows; row++)
            {
                for (int column = colNum; column < colNum + takeColumns; column++)
                {
                    grid[targetRow, targetColumn++] = array.GetCell(row, column);
                }
                targetRow++;
                targetColumn = 0;
            }
        }
        else
        {
            grid = new CellGrid3(cols, rows, default(CalcValue), ZOrderMode.Default, PoolMode.None);
            for (int row = 0; row < cols; row++)
            {
                for (int column = 0; column < rows; column++)
                {
                    CalcError error2 = CalcError.None;
                    // Each cell reads the counts at its own position in the count arguments.
                    rowNum = CalcHelpers.GetInteger(context, rowsArg, ref error2, row, column, CalcHelpers.ReferenceValidationMode.None);
                    if (error2 != 0)
                    {
                        grid[row, column] = new CalcValue
                        {
                            Error = error2
                        };
                        continue;
                    }
                    if (rowNum == 0)
                    {
                        grid[row, column] = new CalcValue
                        {
                            Error = CalcError.Calc
                        };
                        continue;
                    }
                    error2 = CalcError.None;
                    colNum = CalcHelpers.GetInteger(context, columnsArg, ref error2, row, column, CalcHelpers.ReferenceValidationMode.LogicalIsInvalid);
                    if (error2 != 0)
                    {
                        grid[row, column] = new CalcValue
                        {
                            Error = error2
                        };
                        continue;
                    }
                    if (colNum == 0)
                    {
                        grid[row, column] = new CalcValue
                        {
                            Error = CalcError.Calc
                        };
                        continue;
                    }
                    // A pair that passes every check also stores CalcError.Value, so each cell of
                    // this grid holds an error.
                    grid[row, column] = new CalcValue
                    {
                        Error = CalcError.Value
                    };
                }
            }
        }
        var result = new CellRange4(context.Options, true);
        result.OnSetArea(grid);
        return result;
    }
}
