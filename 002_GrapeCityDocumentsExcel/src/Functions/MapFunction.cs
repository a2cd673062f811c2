/*
 * MAP: takes one or more arrays followed by a lambda, and lines them up cell by cell on a grid as
 * large as the largest array. It resolves the lambda once per cell with one item from each array.
 * Arrays smaller than the grid supply CalcError.NA at the missing positions. When a call returns a
 * lambda, the variable scopes opened during that call are moved onto the returned operand, so it
 * can be stored as a cell value.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Functions;

internal class MapFunction : GrapeCity.Documents.Excel.ValueFunction
{
	public MapFunction()
		: base(new string[1] { "MAP" })
	{
		RequiredArguments = new ParameterList(new GrapeCity.Documents.Excel.ParameterDescriptor(ExpectedValueTypes.Value), new GrapeCity.Documents.Excel.ParameterDescriptor(ExpectedValueTypes.Value));
		RepeatedArguments = new ParameterList(new GrapeCity.Documents.Excel.ParameterDescriptor(ExpectedValueTypes.Value));
		AcceptsBlanks = true;
	}

	public override RangeReference Evaluate2(ICalcState context, IEvaluationContext args)
	{
		// Grid size starts at 1 by 1 and grows to the largest row and column counts among the
		// arrays.
		int num = 1;
		int num2 = 1;
		List<RangeReference> list = new List<RangeReference>();
		int num3 = 0;
		// Every argument but the last is an array, so there are Depth - 1 of them.
		for (int i = 0; i < args.Depth - 1; i++)
		{
			RangeReference argument = args.GetValue(context, i);
			if (argument == null)
			{
				context.Error = CalcError.Value;
				return ArrayHelpers.ErrorResult(context);
			}
			// Counts multi-cell references only. Literal arrays and single cells are not counted.
			if (!argument.IsSingleCell && argument.Kind == OperandKind.Reference)
			{
				num3++;
			}
			num = System.Math.Max(argument.RowCount, num);
			num2 = System.Math.Max(argument.ColumnCount, num2);
			list.Add(argument);
		}
		if (context.Error != 0)
		{
			return ArrayHelpers.ErrorResult(context);
		}
		// A multi-cell reference must be the only array. Two such references, or one plus any
		// other array (Depth above 2), give CalcError.Value. MAP(A1:B2, f) passes, while
		// MAP(A1:B2, {1,2}, f) fails.
		if (num3 > 1 || (num3 == 1 && args.Depth > 2))
		{
			context.Error = CalcError.Value;
			return ArrayHelpers.ErrorResult(context);
		}
		RangeReference function = args.GetValue(context, args.Depth - 1);
		if (function == null || !function.IsWhole)
		{
			context.Error = CalcError.Value;
			return ArrayHelpers.ErrorResult(context);
		}
		// The listener is asked IsOptionalAt with the number of arrays passed. A false answer
		// gives CalcError.Value.
		if (!function.Listener.IsOptionalAt(args.Depth - 1))
		{
			context.Error = CalcError.Value;
			return ArrayHelpers.ErrorResult(context);
		}
		// Each array is split to the full grid with values copied. With A1:A2 and one single
		// value, the grid is 2 by 1 and the second array's slot [1, 0] stays null.
		List<RangeReference[,]> list2 = ArrayHelpers.SplitToArrays(list, context, num, num2);
		CellGrid3 results = new CellGrid3(num, num2, default(CalcValue), ZOrderMode.Default, PoolMode.None);
		for (int j = 0; j < num; j++)
		{
			for (int k = 0; k < num2; k++)
			{
				// One item per array, in argument order, so the lambda's parameters line up with
				// the arrays.
				List<RangeReference> list3 = GetItemsAt(list2, context, j, k);
				function.Listener.SetArray(list3);
				// Level is saved so that any scopes opened by this Resolve can be counted
				// afterwards.
				int num4 = context.Level;
				RangeReference result = function.Listener.Resolve(context);
				// Each call must give one cell; otherwise the whole MAP fails with CalcError.Calc.
				if (result.RowCount > 1 || result.ColumnCount > 1)
				{
					context.Error = CalcError.Calc;
					function.Listener.ArgumentStack.Clear();
					return ArrayHelpers.ErrorResult(context);
				}
				// The result is itself a lambda. For each level added during Resolve, the current
				// variables are pushed onto the operand's Scopes and Level is lowered. Level 3
				// before and 5 after pushes two dictionaries and restores Level to 3.
				if (result.Listener != null)
				{
					Operand operand = context.Sheet.Workbook.ep(result.Listener);
					num4 = context.Level - num4;
					for (int l = 0; l < num4; l++)
					{
						Dictionary<string, RangeReference> value = context.GetVariables();
						context.Level--;
						if (operand.Scopes == null)
						{
							operand.Scopes = new Stack<Dictionary<string, RangeReference>>();
						}
						operand.Scopes.Push(value);
					}
					results[j, k] = new CalcValue
					{
						Lambda = operand
					};
				}
				else
				{
					results[j, k] = result.Evaluate(context);
				}
				// Any error left after the cell is produced replaces its value with that error,
				// and context.Push() is called before the next cell.
				if (context.Error != 0)
				{
					results[j, k] = new CalcValue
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
	/// Returns one item per array at [row, column]. A null slot, where an array is smaller than the
	/// grid, becomes a CalcError.NA operand.
	/// </summary>
	private static List<RangeReference> GetItemsAt(List<RangeReference[,]> arrays, ICalcState context, int row, int column)
	{
		List<RangeReference> list = new List<RangeReference>();
		foreach (RangeReference[,] array in arrays)
		{
			if (array[row, column] == null)
			{
				CellRange4 missing = new CellRange4(context.Options, true);
				missing.OnSetError(CalcError.NA);
				list.Add(missing);
			}
			else
			{
				list.Add(array[row, column]);
			}
		}
		return list;
	}
}
