/*
 * Evaluates HSTACK by placing the columns of every argument side by side. A first pass rejects
 * null arguments and measures the result: its height is the tallest area and its width is the sum
 * of all area widths. A second pass copies each area's columns from left to right, advancing one
 * shared target column. Rows below a shorter area are filled with #N/A errors.
 */
using System;
using System.Collections.Generic;

// HSTACK([values1], [values2],…)
namespace GrapeCity.Documents.Excel.Functions;

internal class HStackFunction : ValueFunction
{
    public HStackFunction()
        : base(new string[] { "HSTACK" })
    {
        RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Value) });
        RepeatedArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Value });
        AcceptsBlanks = true;
    }

    public override RangeReference Evaluate2(ICalcState context, IEvaluationContext args)
    {
        var first = args.GetValue(context, 0);
        if (context.Error != 0)
            return null;
        // A null list here is treated as having no further arguments.
        var rest = args.GetValues(context, 1);
        if (context.Error != 0)
            return null;
        var arrays = new List<RangeReference>();
        arrays.Add(first);
        if (rest != null)
            arrays.AddRange(rest);
        int maxRows = 0;
        int totalColumns = 0;
        int targetColumn = 0;
        foreach (var array in arrays)
        {
            if (array != null)
            {
                // Each area of a multi-area reference counts as its own block, taken in area
                // order.
                for (int area = 0; area < array.AreaCount; area++)
                {
                    var range = array.GetItem(area);
                    maxRows = Math.Max(maxRows, range.RowCount);
                    totalColumns += range.ColumnCount;
                }
            }
            else
            {
                // A single null argument fails the whole call with CalcError.Value.
                context.Error = CalcError.Value;
                return null;
            }
        }
        var grid = new CellGrid3(maxRows, totalColumns, default(CalcValue), ZOrderMode.Default, PoolMode.None);
        foreach (var array in arrays)
        {
            for (int area = 0; area < array.AreaCount; area++)
            {
                var range = array.GetItem(area);
                for (int column = 0; column < range.ColumnCount; column++)
                {
                    for (int row = 0; row < maxRows; row++)
                    {
                        // Example: a 3x1 area beside a 1x2 area gives a 3x3 grid whose last two
                        // columns hold CalcError.NA in their second and third rows.
                        if (row < range.RowCount)
                            grid[row, targetColumn] = range.GetCell(row, column);
                        else
                            grid[row, targetColumn] = new CalcValue { Error = CalcError.NA };
                    }
                    targetColumn++;
                }
            }
        }
        var result = new CellRange4(context.Options, true);
        result.OnSetArea(grid);
        return result;
    }
}
