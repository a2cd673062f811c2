/*
 * REDUCE: folds the cells of the second argument into an accumulator that starts from the first
 * argument. It resolves the lambda in the third argument with (accumulator, item) for each cell,
 * row by row, and returns the final accumulator. Whatever each call returns becomes the next
 * accumulator as it is, and no intermediate values are kept.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Functions;

internal class ReduceFunction : GrapeCity.Documents.Excel.ValueFunction
{
	public ReduceFunction()
		: base(new string[1] { "REDUCE" })
	{
		RequiredArguments = new ParameterList(new GrapeCity.Documents.Excel.ParameterDescriptor(ExpectedValueTypes.Value), new GrapeCity.Documents.Excel.ParameterDescriptor(ExpectedValueTypes.Value), new GrapeCity.Documents.Excel.ParameterDescriptor(ExpectedValueTypes.Value));
		AcceptsBlanks = true;
	}

	public override RangeReference Evaluate2(ICalcState context, IEvaluationContext args)
	{
		RangeReference accumulator = args.GetValue(context, 0);
		// A missing initial value becomes a cleared CellRange4.
		if (accumulator == null)
		{
			accumulator = new CellRange4(context.Options, true);
			accumulator.OnClear();
		}
		RangeReference source = args.GetValue(context, 1);
		RangeReference function = args.GetValue(context, 2);
		// A blank source is rejected here with CalcError.Value, along with a null source or an
		// invalid lambda.
		if (source == null || source.IsBlank || function == null || !function.IsWhole)
		{
			context.Error = CalcError.Value;
			return ArrayHelpers.ErrorResult(context);
		}
		int rowCount = source.RowCount;
		int columnCount = source.ColumnCount;
		if (source.Kind == OperandKind.Reference)
		{
			context.Sheet.Workbook.em(source);
		}
		RangeReference[,] array;
		// A single cell is used directly, without slicing.
		if (source.RowCount == 1 && source.ColumnCount == 1)
		{
			array = new RangeReference[1, 1] { { source } };
		}
		else
		{
			// Without copyValues, slices stay as GetPrecedents returned them, references included.
			array = ArrayHelpers.ToCellArray(source, context, rowCount, columnCount);
		}
		for (int i = 0; i < rowCount; i++)
		{
			for (int j = 0; j < columnCount; j++)
			{
				RangeReference item = array[i, j];
				// A call that resolved to null is replaced by a cleared value before the next item
				// is passed.
				if (accumulator == null)
				{
					accumulator = new CellRange4(context.Options, true);
					accumulator.OnClear();
				}
				List<RangeReference> list = new List<RangeReference> { accumulator, item };
				function.Listener.SetArray(list);
				// For initial 0, items {1,2,3} and an adding lambda, the accumulator goes 1, then
				// 3, then 6, and 6 is returned.
				accumulator = function.Listener.Resolve(context);
				function.Listener.ArgumentStack.Clear();
			}
		}
		return accumulator;
	}
}
