/*
 * Evaluates TOROW, laying an array's cells out as one row. The ignore and scan-order arguments may
 * themselves be arrays; the grid takes the larger of their row and column counts, and is at least
 * 1x1. When both are single values, BuildRow collects every cell that survives the filter into a
 * new row that replaces the grid. Otherwise each grid cell is given the first surviving value that
 * FindFirst finds for the settings at that position. ShouldInclude holds the filter rules for
 * modes 0 to 3.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Functions;

internal class ToRowFunction : ValueFunction
{
    public ToRowFunction()
        : base(new string[] { "TOROW" })
    {
        RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value) });
        AcceptsBlanks = true;
    }

    public override RangeReference Evaluate2(ICalcState context, IEvaluationContext args)
    {
        var array = args.GetValue(context, 0);
        var ignore = args.GetValue(context, 1);
        var scanByColumn = args.GetValue(context, 2);
        if (context.Error != 0)
            return null;
        int rows = 1;
        int columns = 1;
        // Example: an ignore argument of 1x4 and a scan-order argument of 3x1 produce a 3x4 grid.
        rows = Math.Max(rows, (ignore == null) ? 0 : ignore.RowCount);
        rows = Math.Max(rows, (scanByColumn == null) ? 0 : scanByColumn.RowCount);
        columns = Math.Max(columns, (ignore == null) ? 0 : ignore.ColumnCount);
        columns = Math.Max(columns, (scanByColumn == null) ? 0 : scanByColumn.ColumnCount);
        var grid = new CellGrid3(rows, columns, default(CalcValue), ZOrderMode.Default, PoolMode.None);
        // A missing or blank array puts CalcError.Value in every cell, and no settings are read.
        if (array == null || array.IsBlank)
            CalcHelpers.FillWithError(ref grid, CalcError.Value);
        else
        {
            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    CalcError error = CalcError.None;
                    // The mode is taken from this cell's position in the ignore argument, using
                    // LogicalIsInvalid validation.
                    int ignoreMode = CalcHelpers.GetInteger(context, ignore, ref error, row, column, CalcHelpers.ReferenceValidationMode.LogicalIsInvalid);
                    if (error != 0)
                        grid[row, column] = new CalcValue { Error = error };
                    else if (ignoreMode < 0 || ignoreMode > 3)
                        grid[row, column] = new CalcValue { Error = CalcError.Value };
                    else
                    {
                        error = CalcError.None;
                        bool byColumn = CalcHelpers.GetBoolean(context, scanByColumn, ref error, row, column);
                        if (error != 0)
                            grid[row, column] = new CalcValue { Error = error };
                        else if (rows == 1 && columns == 1)
                        {
                            var built = ToRowFunction.BuildRow(array, ignoreMode, byColumn);
                            // A row with no surviving cells becomes CalcError.Calc.
                            if (built == null)
                                grid[row, column] = new CalcValue { Error = CalcError.Calc };
                            else
                                grid = built;
                        }
                        else
                        {
                            grid[row, column] = ToRowFunction.FindFirst(array, ignoreMode, byColumn);
                        }
                    }
                }
            }
        }
        var result = new CellRange4(context.Options, true);
        result.OnSetArea(grid);
        return result;
    }

    private static bool ShouldInclude(RangeReference range, int row, int column, int ignoreMode)
    {
        CalcValue value = range.GetCell(row, column);
        // Mode 1 skips Empty cells, mode 2 skips Error cells, and mode 3 skips both; the default
        // arm only sees modes that Evaluate2 has already rejected.
        switch (ignoreMode)
        {
            case 0:
                return true;
            case 1:
                if (value.Kind == CellValueType2.Empty)
                    return false;
                break;
            case 2:
                if (value.Kind == CellValueType2.Error)
                    return false;
                break;
            case 3:
                if (value.Kind == CellValueType2.Empty)
                    return false;
                if (value.Kind == CellValueType2.Error)
                    return false;
                break;
            default:
                return false;
        }
        return true;
    }

    private static CellGrid3 BuildRow(RangeReference array, int ignoreMode, bool byColumn)
    {
        var values = new List<CalcValue>();
        // Areas are visited in order, each scanned fully before the next.
        for (int area = 0; area < array.AreaCount; area++)
        {
            RangeReference range = array.GetItem(area);
            // For a 2x3 area holding 1, 2, 3 above 4, 5, 6, row order gives 1 2 3 4 5 6 and column
            // order gives 1 4 2 5 3 6.
            if (!byColumn)
            {
                for (int row = 0; row < range.RowCount; row++)
                {
                    for (int column = 0; column < range.ColumnCount; column++)
                    {
                        if (ToRowFunction.ShouldInclude(range, row, column, ignoreMode))
                            values.Add(range.GetCell(row, column));
                    }
                }
            }
            else
            {
                for (int column = 0; column < range.ColumnCount; column++)
                {
                    for (int row = 0; row < range.RowCount; row++)
                    {
                        if (ToRowFunction.ShouldInclude(range, row, column, ignoreMode))
                            values.Add(range.GetCell(row, column));
                    }
                }
            }
        }
        // Returning null lets the caller report CalcError.Calc.
        if (values.Count == 0)
            return null;
        // The kept values fill a single row, left to right, in scan order.
        CellGrid3 grid = new CellGrid3(1, values.Count, default(CalcValue), ZOrderMode.Default, PoolMode.None);
        for (int index = 0; index < values.Count; index++)
        {
            grid[0, index] = values[index];
        }
        return grid;
    }

    /// <summary>
    /// Uses the same scan order and filter as BuildRow, but stops at the first survivor.
    /// </summary>
    private static CalcValue FindFirst(RangeReference array, int ignoreMode, bool byColumn)
    {
        CalcValue result = default(CalcValue);
        for (int area = 0; area < array.AreaCount; area++)
        {
            RangeReference range = array.GetItem(area);
            if (!byColumn)
            {
                for (int row = 0; row < range.RowCount; row++)
                {
                    for (int column = 0; column < range.ColumnCount; column++)
                    {
                        if (ToRowFunction.ShouldInclude(range, row, column, ignoreMode))
                            return range.GetCell(row, column);
                    }
                }
            }
            else
            {
                for (int column = 0; column < range.ColumnCount; column++)
                {
                    for (int row = 0; row < range.RowCount; row++)
                    {
                        if (ToRowFunction.ShouldInclude(range, row, column, ignoreMode))
                            return range.GetCell(row, column);
                    }
                }
            }
        }
        // With no survivor in any area, the result is a value holding CalcError.Calc.
        result.Error = CalcError.Calc;
        return result;
    }
}
