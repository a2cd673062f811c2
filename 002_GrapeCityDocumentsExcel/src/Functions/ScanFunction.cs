/*
 * SCAN: like REDUCE, it feeds (accumulator, item) to the lambda in the third argument for each
 * cell of the second argument, row by row, but it records every intermediate accumulator. It
 * returns a grid the same shape as the source. A result larger than one cell aborts with
 * CalcError.Calc, and per-cell errors stay in their own cells.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Functions;

internal class ScanFunction : GrapeCity.Documents.Excel.ValueFunction
{
	public ScanFunction()
		: base(new string[1] { "SCAN" })
	{
		RequiredArguments = new ParameterList(new GrapeCity.Documents.Excel.ParameterDescriptor(ExpectedValueTypes.Value), new GrapeCity.Documents.Excel.ParameterDescriptor(ExpectedValueTypes.Value), new GrapeCity.Documents.Excel.ParameterDescriptor(ExpectedValueTypes.Value));
		AcceptsBlanks = true;
	}

	public override RangeReference Evaluate2(ICalcState context, IEvaluationContext args)
	{
		RangeReference accumulator = args.GetValue(context, 0);
		if (accumulator == null)
		{
			accumulator = new CellRange4(context.Options, true);
			accumulator.OnClear();
		}
		RangeReference source = args.GetValue(context, 1);
		RangeReference function = args.GetValue(context, 2);
		if (source == null || function == null || !function.IsWhole)
		{
			context.Error = CalcError.Value;
			return ArrayHelpers.ErrorResult(context);
		}
		// A multi-area source that evaluates to an error ends the call with that error.
		if (source.IsMultiArea && source.ValueType == CellValueType2.Error)
		{
			context.Error = source.ErrorValue;
			return ArrayHelpers.ErrorResult(context);
		}
		int rowCount = source.RowCount;
		int columnCount = source.ColumnCount;
		RangeReference[,] array;
		if (source.RowCount == 1 && source.ColumnCount == 1)
		{
			array = new RangeReference[1, 1] { { source } };
		}
		else
		{
			// Values are copied so non-reference cells become standalone operands.
			array = ArrayHelpers.ToCellArray(source, context, rowCount, columnCount, true);
		}
		CellGrid3 results = new CellGrid3(rowCount, columnCount, default(CalcValue), ZOrderMode.Default, PoolMode.None);
		for (int i = 0; i < rowCount; i++)
		{
			for (int j = 0; j < columnCount; j++)
			{
				RangeReference item = array[i, j];
				// A slot the slicing did not fill is passed to the lambda as CalcError.NA.
				if (item == null)
				{
					item = new CellRange4(context.Options, true);
					item.OnSetError(CalcError.NA);
				}
				List<RangeReference> list = new List<RangeReference> { accumulator, item };
				function.Listener.SetArray(list);
				RangeReference result = function.Listener.Resolve(context);
				// An error during Resolve is written onto the result and context.Push() is called
				// before the shape check.
				if (context.Error != 0)
				{
					result.OnSetError(context.Error);
					context.Push();
				}
				// Each step must produce one cell. Otherwise the whole scan fails with
				// CalcError.Calc after the argument stack is cleared.
				if (result.RowCount > 1 || result.ColumnCount > 1)
				{
					context.Error = CalcError.Calc;
					function.Listener.ArgumentStack.Clear();
					return ArrayHelpers.ErrorResult(context);
				}
				// The step's result, even an error, is the next accumulator. For {1,2;3,4} with 0
				// and addition, the grid becomes {1,3;6,10}.
				accumulator = result;
				results[i, j] = result.Evaluate(context);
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
}
