/*
 * BYROW: splits the first argument into row slices, resolves the lambda given as the second
 * argument once per row, and returns a one-column array of the results. The two static helpers are
 * shared with ByColFunction. CanEvaluateByRow does the first argument check, and ApplyPerRow
 * drives the lambda's Listener, binding one slice before each Resolve and clearing its
 * ArgumentStack afterwards.
 */
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel.Functions;

internal class ByRowFunction : GrapeCity.Documents.Excel.ValueFunction
{
	public ByRowFunction()
		: base(new string[1] { "BYROW" })
	{
		RequiredArguments = new ParameterList(new GrapeCity.Documents.Excel.ParameterDescriptor(ExpectedValueTypes.Value), new GrapeCity.Documents.Excel.ParameterDescriptor(ExpectedValueTypes.Value));
		AcceptsBlanks = true;
	}

	public override RangeReference Evaluate2(ICalcState context, IEvaluationContext args)
	{
		if (!ByRowFunction.CanEvaluateByRow(context, args))
		{
			context.Error = CalcError.Value;
			return ArrayHelpers.ErrorResult(context);
		}
		RangeReference source = args.GetValue(context, 0);
		// Rejects a null source, a blank source that is not a single cell, and a source whose
		// Cells sequence has more than one entry.
		if (source == null || (!source.IsSingleCell && source.IsBlank) || source.Cells.Count() > 1)
		{
			context.Error = CalcError.Value;
			return ArrayHelpers.ErrorResult(context);
		}
		RangeReference[] array = source.GetPrecedents(AxisKind.Row, context);
		if (array == null || array.Length == 0)
		{
			context.Error = CalcError.Value;
			return ArrayHelpers.ErrorResult(context);
		}
		// One row per slice and a single column, so a 3-by-2 source gives a 3-by-1 grid.
		CellGrid3 results = new CellGrid3(array.Length, 1, default(CalcValue), ZOrderMode.Default, PoolMode.None);
		RangeReference function = args.GetValue(context, 1);
		if (function == null || !function.IsWhole)
		{
			context.Error = CalcError.Value;
			return ArrayHelpers.ErrorResult(context);
		}
		return ApplyPerRow(context, array, function, results, byRow: true);
	}

	/// <summary>
	/// Checks only that the lambda argument at index 1 is present and IsWhole, and that the source
	/// at index 0 is not null. Shape checks are left to the callers.
	/// </summary>
	public static bool CanEvaluateByRow(ICalcState context, IEvaluationContext args)
	{
		RangeReference function = args.GetValue(context, 1);
		if (function == null || !function.IsWhole)
		{
			return false;
		}
		if (args.GetValue(context, 0) == null)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Resolves the lambda once per item and stores each single-cell result at [i, 0] when byRow is
	/// set, or at [0, i] otherwise. It then wraps the grid in a new CellRange4.
	/// </summary>
	public static RangeReference ApplyPerRow(ICalcState context, RangeReference[] items, RangeReference function, CellGrid3 values, bool byRow)
	{
		for (int i = 0; i < items.Length; i++)
		{
			RangeReference item = items[i];
			// Each call sees a one-element argument list holding only the current slice, bound
			// before Resolve.
			List<RangeReference> list = new List<RangeReference> { item };
			function.Listener.SetArray(list);
			RangeReference result = function.Listener.Resolve(context);
			// An error raised while resolving is written onto the result so it lands in that slot,
			// and context.Push() is called before the shape check.
			if (context.Error != 0)
			{
				result.OnSetError(context.Error);
				context.Push();
			}
			// A by-row lambda may return at most one column and a by-column lambda at most one
			// row. Otherwise the whole call fails with CalcError.Calc, and the argument stack is
			// cleared before returning.
			if (byRow && result.ColumnCount > 1 || !byRow && result.RowCount > 1)
			{
				context.Error = CalcError.Calc;
				function.Listener.ArgumentStack.Clear();
				return ArrayHelpers.ErrorResult(context);
			}
			if (byRow)
			{
				values[i, 0] = result.Evaluate(context);
			}
			else
			{
				values[0, i] = result.Evaluate(context);
			}
			// Clearing after every slice stops one call's arguments from being seen by the next.
			function.Listener.ArgumentStack.Clear();
		}
		CellRange4 range = new CellRange4(context.Options, true);
		range.OnSetArea(values);
		return range;
	}
}
