/*
 * Shared pieces for the array-producing functions: an error range, an error value, and the
 * conversion of a range or array argument into a row-by-column grid of one-cell operands. MAP,
 * REDUCE and SCAN then walk that grid cell by cell.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Functions;

internal static class ArrayHelpers
{
	/// <summary>
	/// The new range carries whatever error the context holds at this moment, so callers set
	/// context.Error before calling.
	/// </summary>
	public static RangeReference ErrorResult(ICalcState context)
	{
		CellRange4 range = new CellRange4(context.Options, true);
		range.OnSetError(context.Error);
		return range;
	}

	public static CalcValue ErrorValue(CalcError error)
	{
		return new CalcValue
		{
			Error = error
		};
	}

	/// <summary>
	/// Every argument is converted to the same caller-given grid size, with values copied, so the
	/// grids can be indexed in step.
	/// </summary>
	public static List<RangeReference[,]> SplitToArrays(List<RangeReference> args, ICalcState context, int rowCount, int columnCount)
	{
		List<RangeReference[,]> list = new List<RangeReference[,]>();
		for (int i = 0; i < args.Count; i++)
		{
			list.Add(ToCellArray(args[i], context, rowCount, columnCount, true));
		}
		return list;
	}

	/// <summary>
	/// Slices source into rows with GetPrecedents(AxisKind.Row), then slices each row into cells
	/// with GetPrecedents(AxisKind.Column), and places cell j of row i at [i, j]. The source must
	/// fit within rowCount by columnCount. Any slots it does not reach stay null.
	/// </summary>
	public static RangeReference[,] ToCellArray(RangeReference source, ICalcState context, int rowCount, int columnCount, bool copyValues = false)
	{
		RangeReference[,] array = new RangeReference[rowCount, columnCount];
		RangeReference[] array2 = source.GetPrecedents(AxisKind.Row, context);
		for (int i = 0; i < array2.Length; i++)
		{
			RangeReference[] array3 = array2[i].GetPrecedents(AxisKind.Column, context);
			for (int j = 0; j < array3.Length; j++)
			{
				// With copyValues, a one-by-one non-reference slice is replaced by a fresh
				// CellRange4 that holds its value. References are kept as they are.
				if (copyValues && array3[j].Kind != OperandKind.Reference && array3[j].RowCount == 1 && array3[j].ColumnCount == 1)
				{
					CellRange4 cell = new CellRange4(context.Options, true);
					cell.OnSetValue(array3[j].GetCell(0, 0));
					array[i, j] = cell;
				}
				else
				{
					array[i, j] = array3[j];
				}
			}
		}
		return array;
	}
}
