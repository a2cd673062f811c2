using System;
using System.Collections.Generic;
using System.Globalization;

// DROP, EXPAND, CHOOSEROWS, CHOOSECOLS, WRAPROWS and WRAPCOLS: the array shaping functions that
// the registry lists beside VSTACK, HSTACK, TOROW, TOCOL and TAKE.
namespace GrapeCity.Documents.Excel.Functions;

/// <summary>
/// What the array shaping functions share: the source array of one area, whole-number
/// arguments and the grid they return.
/// </summary>
internal static class ArrayShape
{
    /// <summary>
    /// The first argument: an array or a range of one area; anything else is #VALUE!.
    /// </summary>
    public static RangeReference GetArray(ICalcState context, IEvaluationContext args)
    {
        RangeReference array = args.GetValue(context, 0);
        if (context.Error != CalcError.None)
        {
            return null;
        }
        if (array == null || array.AreaCount > 1)
        {
            context.Error = CalcError.Value;
            return null;
        }
        return array;
    }

    public static bool IsOmitted(IEvaluationContext args, int index)
    {
        return args.IsMissing(index) || args.IsOmitted(index);
    }

    /// <summary>
    /// A count argument, truncated toward zero as Excel truncates counts (2.9 is 2, -2.9 is -2).
    /// </summary>
    public static int GetCount(ICalcState context, IEvaluationContext args, int index)
    {
        double number = args.GetNumber(context, index);
        if (context.Error != CalcError.None)
        {
            return 0;
        }
        if (Math.Abs(number) >= int.MaxValue)
        {
            context.Error = CalcError.Num;
            return 0;
        }
        return (int)Math.Truncate(number);
    }

    /// <summary>
    /// One cell of an index argument as a whole number: numbers are truncated, TRUE is 1, text
    /// must read as a number; an error cell gives its error.
    /// </summary>
    public static int ToIndex(CalcValue value, ref CalcError error)
    {
        switch (value.Kind)
        {
            case CellValueType2.Number:
                return (int)Math.Truncate(Math.Max(Math.Min(value.Number, int.MaxValue), int.MinValue));
            case CellValueType2.Logical:
                return value.Logical ? 1 : 0;
            case CellValueType2.Error:
                error = value.Error;
                return 0;
            case CellValueType2.Text:
                double number;
                if (value.Text != null && double.TryParse(value.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out number))
                {
                    return (int)Math.Truncate(number);
                }
                error = CalcError.Value;
                return 0;
            default:
                error = CalcError.Value;
                return 0;
        }
    }

    /// <summary>
    /// The value that fills new cells: the pad argument's first cell, or #N/A when it is omitted.
    /// </summary>
    public static CalcValue GetPadValue(ICalcState context, IEvaluationContext args, int index)
    {
        if (IsOmitted(args, index))
        {
            return new CalcValue { Error = CalcError.NA };
        }
        RangeReference pad = args.GetValue(context, index);
        if (pad == null || pad.RowCount == 0 || pad.ColumnCount == 0)
        {
            return new CalcValue { Error = CalcError.NA };
        }
        return pad.GetCell(0, 0);
    }

    public static RangeReference ToResult(ICalcState context, CellGrid3 grid)
    {
        CellRange4 result = new CellRange4(context.Options, true);
        result.OnSetArea(grid);
        return result;
    }

    /// <summary>
    /// The positions picked by the index arguments from start on, each read cell by cell: 1 is
    /// the first, -1 the last; 0 or a position past the end is #VALUE!.
    /// </summary>
    public static List<int> GetPositions(ICalcState context, IEvaluationContext args, int start, int count)
    {
        List<int> positions = new List<int>();
        RangeReference[] values = args.GetValues(context, start);
        if (context.Error != CalcError.None)
        {
            return null;
        }
        foreach (RangeReference value in values ?? new RangeReference[0])
        {
            if (value == null)
            {
                context.Error = CalcError.Value;
                return null;
            }
            for (int row = 0; row < value.RowCount; row++)
            {
                for (int column = 0; column < value.ColumnCount; column++)
                {
                    CalcError error = CalcError.None;
                    int position = ToIndex(value.GetCell(row, column), ref error);
                    if (error != CalcError.None)
                    {
                        context.Error = error;
                        return null;
                    }
                    if (position == 0 || Math.Abs(position) > count)
                    {
                        context.Error = CalcError.Value;
                        return null;
                    }
                    positions.Add(position > 0 ? position - 1 : count + position);
                }
            }
        }
        return positions;
    }
}

/// <summary>
/// CHOOSEROWS(array, row_num1, [row_num2], ...): the rows at the given positions, in the order
/// given; negative positions count from the end.
/// </summary>
internal class ChooseRowsFunction : ValueFunction
{
    public ChooseRowsFunction()
        : base(new string[] { "CHOOSEROWS" })
    {
        RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value) });
        RepeatedArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Value });
        AcceptsBlanks = true;
    }

    public override RangeReference Evaluate2(ICalcState context, IEvaluationContext args)
    {
        RangeReference array = ArrayShape.GetArray(context, args);
        if (array == null)
        {
            return null;
        }
        List<int> rows = ArrayShape.GetPositions(context, args, 1, array.RowCount);
        if (rows == null)
        {
            return null;
        }
        CellGrid3 grid = new CellGrid3(rows.Count, array.ColumnCount, default(CalcValue), ZOrderMode.Default, PoolMode.None);
        for (int row = 0; row < rows.Count; row++)
        {
            for (int column = 0; column < array.ColumnCount; column++)
            {
                grid[row, column] = array.GetCell(rows[row], column);
            }
        }
        return ArrayShape.ToResult(context, grid);
    }
}

/// <summary>
/// CHOOSECOLS(array, col_num1, [col_num2], ...): the columns at the given positions, in the
/// order given; negative positions count from the end.
/// </summary>
internal class ChooseColumnsFunction : ValueFunction
{
    public ChooseColumnsFunction()
        : base(new string[] { "CHOOSECOLS" })
    {
        RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value) });
        RepeatedArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Value });
        AcceptsBlanks = true;
    }

    public override RangeReference Evaluate2(ICalcState context, IEvaluationContext args)
    {
        RangeReference array = ArrayShape.GetArray(context, args);
        if (array == null)
        {
            return null;
        }
        List<int> columns = ArrayShape.GetPositions(context, args, 1, array.ColumnCount);
        if (columns == null)
        {
            return null;
        }
        CellGrid3 grid = new CellGrid3(array.RowCount, columns.Count, default(CalcValue), ZOrderMode.Default, PoolMode.None);
        for (int row = 0; row < array.RowCount; row++)
        {
            for (int column = 0; column < columns.Count; column++)
            {
                grid[row, column] = array.GetCell(row, columns[column]);
            }
        }
        return ArrayShape.ToResult(context, grid);
    }
}

/// <summary>
/// DROP(array, rows, [columns]): the array without its first rows and columns (for positive
/// counts) or its last ones (for negative counts); dropping every row or column is #CALC!.
/// </summary>
internal class DropFunction : ValueFunction
{
    public DropFunction()
        : base(new string[] { "DROP" })
    {
        RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number) });
        AcceptsBlanks = true;
    }

    public override RangeReference Evaluate2(ICalcState context, IEvaluationContext args)
    {
        RangeReference array = ArrayShape.GetArray(context, args);
        if (array == null)
        {
            return null;
        }
        int rows = ArrayShape.IsOmitted(args, 1) ? 0 : ArrayShape.GetCount(context, args, 1);
        int columns = ArrayShape.IsOmitted(args, 2) ? 0 : ArrayShape.GetCount(context, args, 2);
        if (context.Error != CalcError.None)
        {
            return null;
        }
        int keepRows = array.RowCount - Math.Min(Math.Abs(rows), array.RowCount);
        int keepColumns = array.ColumnCount - Math.Min(Math.Abs(columns), array.ColumnCount);
        if (keepRows == 0 || keepColumns == 0)
        {
            context.Error = CalcError.Calc;
            return null;
        }
        // Dropping 2 leading rows starts at row 2; dropping trailing rows starts at row 0.
        int firstRow = rows > 0 ? rows : 0;
        int firstColumn = columns > 0 ? columns : 0;
        CellGrid3 grid = new CellGrid3(keepRows, keepColumns, default(CalcValue), ZOrderMode.Default, PoolMode.None);
        for (int row = 0; row < keepRows; row++)
        {
            for (int column = 0; column < keepColumns; column++)
            {
                grid[row, column] = array.GetCell(firstRow + row, firstColumn + column);
            }
        }
        return ArrayShape.ToResult(context, grid);
    }
}

/// <summary>
/// EXPAND(array, rows, [columns], [pad_with]): the array grown to the given size, new cells
/// holding pad_with (#N/A when omitted); an omitted size keeps the array's, a smaller one is
/// #VALUE!.
/// </summary>
internal class ExpandFunction : ValueFunction
{
    public ExpandFunction()
        : base(new string[] { "EXPAND" })
    {
        RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Value) });
        AcceptsBlanks = true;
    }

    public override RangeReference Evaluate2(ICalcState context, IEvaluationContext args)
    {
        RangeReference array = ArrayShape.GetArray(context, args);
        if (array == null)
        {
            return null;
        }
        int rows = ArrayShape.IsOmitted(args, 1) ? array.RowCount : ArrayShape.GetCount(context, args, 1);
        int columns = ArrayShape.IsOmitted(args, 2) ? array.ColumnCount : ArrayShape.GetCount(context, args, 2);
        if (context.Error != CalcError.None)
        {
            return null;
        }
        if (rows < array.RowCount || columns < array.ColumnCount)
        {
            context.Error = CalcError.Value;
            return null;
        }
        CalcValue pad = ArrayShape.GetPadValue(context, args, 3);
        if (context.Error != CalcError.None)
        {
            return null;
        }
        CellGrid3 grid = new CellGrid3(rows, columns, default(CalcValue), ZOrderMode.Default, PoolMode.None);
        for (int row = 0; row < rows; row++)
        {
            for (int column = 0; column < columns; column++)
            {
                grid[row, column] = row < array.RowCount && column < array.ColumnCount ? array.GetCell(row, column) : pad;
            }
        }
        return ArrayShape.ToResult(context, grid);
    }
}

/// <summary>
/// WRAPROWS(vector, wrap_count, [pad_with]) and WRAPCOLS(vector, wrap_count, [pad_with]): a row
/// or column of values laid out in rows (or columns) of wrap_count values, the last one padded
/// with pad_with (#N/A when omitted). A two-dimensional source is #VALUE!, a count below 1 #NUM!.
/// </summary>
internal abstract class WrapFunctionBase : ValueFunction
{
    private readonly bool byRows;

    protected WrapFunctionBase(string name, bool byRows)
        : base(new string[] { name })
    {
        this.byRows = byRows;
        RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Value) });
        AcceptsBlanks = true;
    }

    public override RangeReference Evaluate2(ICalcState context, IEvaluationContext args)
    {
        RangeReference vector = ArrayShape.GetArray(context, args);
        if (vector == null)
        {
            return null;
        }
        if (vector.RowCount > 1 && vector.ColumnCount > 1)
        {
            context.Error = CalcError.Value;
            return null;
        }
        int wrap = ArrayShape.GetCount(context, args, 1);
        if (context.Error != CalcError.None)
        {
            return null;
        }
        if (wrap < 1)
        {
            context.Error = CalcError.Num;
            return null;
        }
        CalcValue pad = ArrayShape.GetPadValue(context, args, 2);
        if (context.Error != CalcError.None)
        {
            return null;
        }
        int count = vector.RowCount * vector.ColumnCount;
        int lines = (count + wrap - 1) / wrap;
        // WRAPROWS(A1:A5, 2) gives 3 rows of 2; WRAPCOLS(A1:A5, 2) gives 2 rows of 3 columns.
        CellGrid3 grid = byRows
            ? new CellGrid3(lines, wrap, default(CalcValue), ZOrderMode.Default, PoolMode.None)
            : new CellGrid3(wrap, lines, default(CalcValue), ZOrderMode.Default, PoolMode.None);
        for (int line = 0; line < lines; line++)
        {
            for (int item = 0; item < wrap; item++)
            {
                int index = line * wrap + item;
                CalcValue value = index < count
                    ? (vector.RowCount == 1 ? vector.GetCell(0, index) : vector.GetCell(index, 0))
                    : pad;
                if (byRows)
                {
                    grid[line, item] = value;
                }
                else
                {
                    grid[item, line] = value;
                }
            }
        }
        return ArrayShape.ToResult(context, grid);
    }
}

internal class WrapRowsFunction : WrapFunctionBase
{
    public WrapRowsFunction()
        : base("WRAPROWS", true)
    {
    }
}

internal class WrapColumnsFunction : WrapFunctionBase
{
    public WrapColumnsFunction()
        : base("WRAPCOLS", false)
    {
    }
}
