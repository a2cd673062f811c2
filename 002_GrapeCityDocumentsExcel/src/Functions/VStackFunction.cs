/*
 * Evaluates VSTACK by placing the rows of every argument one under another. A first pass rejects
 * null arguments and measures the result: its width is the widest area and its height is the sum
 * of all area heights. A second pass copies each area's rows from top to bottom, advancing one
 * shared target row. Columns to the right of a narrower area are filled with #N/A errors.
 */
using System;
using System.Collections.Generic;

// VSTACK( [values1],[values2],…)
namespace GrapeCity.Documents.Excel.Functions;

internal class VStackFunction : ValueFunction
{
    public VStackFunction()
        : base(new string[] { "VSTACK" })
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
        // A null list of remaining arguments is treated as an empty one.
        var rest = args.GetValues(context, 1);
        if (context.Error != 0)
            return null;
        var arrays = new List<RangeReference>();
        arrays.Add(first);
        if (rest != null)
            arrays.AddRange(rest);
        int maxColumns = 0;
        int totalRows = 0;
        int targetRow = 0;
        foreach (var array in arrays)
        {
            if (array != null)
            {
                // Every area of a multi-area reference is stacked as a separate block, in area
                // order.
                for (int area = 0; area < array.AreaCount; area++)
                {
                    var range = array.GetItem(area);
                    maxColumns = Math.Max(maxColumns, range.ColumnCount);
                    totalRows += range.RowCount;
                }
            }
            else
            {
                // Any null argument fails the whole call with CalcError.Value.
                context.Error = CalcError.Value;
                return null;
            }
        }
        var grid = new CellGrid3(totalRows, maxColumns, default(CalcValue), ZOrderMode.Default, PoolMode.None);
        foreach (var array in arrays)
        {
            for (int area = 0; area < array.AreaCount; area++)
            {
                var range = array.GetItem(area);
                for (int row = 0; row < range.RowCount; row++)
                {
                    for (int column = 0; column < maxColumns; column++)
                    {
                        // Example: a 1x3 area above a 2x1 area gives a 3x3 grid whose second and
                        // third rows hold CalcError.NA in their last two columns.
                        if (column < range.ColumnCount)
                            grid[targetRow, column] = range.GetCell(row, column);
                        else
                            grid[targetRow, column] = new CalcValue { Error = CalcError.NA };
                    }
                    targetRow++;
                }
            }
        }
        var result = new CellRange4(context.Options, true);
        result.OnSetArea(grid);
        return result;
    }
}
