/*
 * MAKEARRAY: validates a row count and a column count, then resolves the lambda in the third
 * argument once per cell with that cell's 1-based row and column numbers, and returns the grid of
 * results. A result larger than one cell aborts the call with CalcError.Calc. An error from a
 * single call is kept in its own cell and evaluation goes on.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Functions;

internal class MakeArrayFunction : GrapeCity.Documents.Excel.ValueFunction
{
	public MakeArrayFunction()
		: base(new string[1] { "MAKEARRAY" })
	{
		RequiredArguments = new ParameterList(new GrapeCity.Documents.Excel.ParameterDescriptor(ExpectedValueTypes.Number, 1, false, false), new GrapeCity.Documents.Excel.ParameterDescriptor(ExpectedValueTypes.Number, 1, false, false), new GrapeCity.Documents.Excel.ParameterDescriptor(ExpectedValueTypes.Value));
		ResultMode = LookupResultMode.LookResultAsSingleValue;
	}

	public override RangeReference Evaluate2(ICalcState context, IEvaluationContext args)
	{
		RangeReference rowsArgument = args.GetValue(context, 0);
		// An argument that already holds an error is returned unchanged, with the row argument
		// checked first.
		if (rowsArgument.ValueType == CellValueType2.Error)
		{
			return rowsArgument;
		}
		RangeReference columnsArgument = args.GetValue(context, 1);
		if (columnsArgument.ValueType == CellValueType2.Error)
		{
			return columnsArgument;
		}
		// Both counts are read as doubles. An error raised while reading either one ends the call
		// at the following check.
		double num = rowsArgument.ri(context);
		double num2 = columnsArgument.ri(context);
		if (context.Error != 0)
		{
			return ArrayHelpers.ErrorResult(context);
		}
		// Counts must be whole numbers of at least 1: 2.5 or 0 gives CalcError.Value, while 3
		// passes.
		if (num % 1.0 != 0.0 || num2 % 1.0 != 0.0 || num < 1.0 || num2 < 1.0)
		{
			context.Error = CalcError.Value;
			return ArrayHelpers.ErrorResult(context);
		}
		// Whole numbers outside the int range set context.Error to Num and become 0.
		int num3 = NumberConverter.ToIntOrSetError(num, context);
		int num4 = NumberConverter.ToIntOrSetError(num2, context);
		RangeReference function = args.GetValue(context, 2);
		if (function == null || !function.IsWhole)
		{
			context.Error = CalcError.Value;
			return ArrayHelpers.ErrorResult(context);
		}
		// num3 rows by num4 columns, filled row by row.
		CellGrid3 results = new CellGrid3(num3, num4, default(CalcValue), ZOrderMode.Default, PoolMode.None);
		for (int i = 0; i < num3; i++)
		{
			for (int j = 0; j < num4; j++)
			{
				// Slot [0, 1], for example, calls the lambda with 1 and 2.
				List<RangeReference> list = CreateIndexArguments(context, i + 1, j + 1);
				function.Listener.SetArray(list);
				RangeReference result = function.Listener.Resolve(context);
				// An error during Resolve is written onto the result and context.Push() is called
				// before the result is read.
				if (context.Error != 0)
				{
					result.OnSetError(context.Error);
					context.Push();
				}
				// Each call must yield one cell. Otherwise the whole array fails with
				// CalcError.Calc after the argument stack is cleared.
				if (result.RowCount > 1 || result.ColumnCount > 1)
				{
					context.Error = CalcError.Calc;
					function.Listener.ArgumentStack.Clear();
					return ArrayHelpers.ErrorResult(context);
				}
				results[i, j] = result.Evaluate(context);
				// An error raised while evaluating the result replaces that cell's value with the
				// error, and the loop moves on.
				if (context.Error != 0)
				{
					results[i, j] = new CalcValue
					{
						Error = context.Error
					};
					context.Push();
				}
				function.Listener.ArgumentStack.Clear();
			}
		}
		CellRange4 range = new CellRange4(context.Options, true);
		range.OnSetArea(results);
		return range;
	}

	/// <summary>
	/// Builds two number operands, row before column, in the order the lambda receives them.
	/// </summary>
	private static List<RangeReference> CreateIndexArguments(ICalcState context, int row, int column)
	{
		List<RangeReference> list = new List<RangeReference>();
		CellRange4 rowIndex = new CellRange4(context.Options, true);
		rowIndex.OnSetNumber(row);
		list.Add(rowIndex);
		CellRange4 columnIndex = new CellRange4(context.Options, true);
		columnIndex.OnSetNumber(column);
		list.Add(columnIndex);
		return list;
	}
}
