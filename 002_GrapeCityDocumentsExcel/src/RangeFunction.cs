/*
 * Builds the smallest single rectangle that encloses every range of two reference arguments. The
 * references are first resolved against the current sheet and validated together. A missing
 * reference gives a Value error, and a validation error ends the call with no result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
	internal class RangeFunction : ReferenceFunction
	{
		public RangeFunction()
			: base(new string[] { "Range" })
		{
			RequiredArguments = new ParameterList(ExpectedValueTypes.Reference, 2);
			this.RequiresRange = true;
		}

		public override IEnumerable<CellReference> EnumerateResults(ICalcState state, IEvaluationContext context)
		{
			CalcError err = CalcError.None;
			var areaL = context.GetReferences(state, 0);
			if (areaL == null)
			{
				state.Error = CalcError.Value;
				return null;
			}

			var areaR = context.GetReferences(state, 1);
			if (areaR == null)
			{
				state.Error = CalcError.Value;
				return null;
			}

			CellRange4 refPool = new CellRange4(state.Options, true);
			refPool.SetReferences(areaL);
			CellRange4 refPool2 = new CellRange4(state.Options, true);
			refPool2.SetReferences(areaR);
			// Minimums start at int.MaxValue and maximums at int.MinValue, so the first range seen
			// sets all four bounds.
			int minColumn = int.MaxValue;
			int maxColumn = int.MinValue;
			int minRow = int.MaxValue;
			int maxRow = int.MinValue;
			var rrListL = refPool.ShiftReferences(state.Sheet.Name, ref err);
			var rrListR = refPool2.ShiftReferences(state.Sheet.Name, ref err);
			ReferenceRangeValidator.ValidateReferenceRange(rrListL.Concat(rrListR), ref err);
			if (err != CalcError.None)
			{
				state.Error = err;
				return null;
			}

			if (rrListL != null)
			{
				// Ranges from both lists widen the same four bounds. For example, left rows 2-4,
				// columns 1-1 and right rows 6-7, columns 3-5 give rows 2-7, columns 1-5.
				foreach (var rr in rrListL)
				{
					if (minColumn > rr.StartColumn) minColumn = rr.StartColumn;
					if (minRow > rr.StartRow) minRow = rr.StartRow;
					if (maxColumn < rr.EndColumn) maxColumn = rr.EndColumn;
					if (maxRow < rr.EndRow) maxRow = rr.EndRow;
				}
			}

			if (rrListR != null)
			{
				foreach (var rr in rrListR)
				{
					if (minColumn > rr.StartColumn) minColumn = rr.StartColumn;
					if (minRow > rr.StartRow) minRow = rr.StartRow;
					if (maxColumn < rr.EndColumn) maxColumn = rr.EndColumn;
					if (maxRow < rr.EndRow) maxRow = rr.EndRow;
				}
			}

			// The result is always one range, however many inputs there were. Its sheet index and
			// name come from the first left reference only, and First() needs the left list to
			// hold at least one entry.
			CellReference rref = new CellReference
			{
				Flags = CellReferenceFlags.Row | CellReferenceFlags.Column | CellReferenceFlags.Range,
				StartColumn = minColumn,
				EndColumn = maxColumn,
				StartRow = minRow,
				EndRow = maxRow,
				SheetIndex = rrListL.First().SheetIndex,
				SheetName = rrListL.First().SheetName
			};
			return new[] { rref };
		}
	}
}
