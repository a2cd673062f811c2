/*
 * Computes the intersection of two reference arguments. Both are resolved into rectangular ranges
 * against the current sheet and validated together. Every overlapping pair of left and right
 * ranges then adds its overlap rectangle, and no overlap at all gives a Null error with an empty
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

#nullable disable

namespace GrapeCity.Documents.Excel
{
	internal class IntersectFunction : ReferenceFunction
	{
		public IntersectFunction()
			: base(new string[] { "Intersect" })
		{
			RequiredArguments = new ParameterList(ExpectedValueTypes.Reference, 2);
			this.RequiresRange = true;
		}

		public override IEnumerable<CellReference> EnumerateResults(ICalcState state, IEvaluationContext context)
		{
			CalcError err = CalcError.None;
			var areaL = context.GetReferences(state, 0);
			// A missing reference on either side gives a Value error and no result.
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
			var refResult = new List<CellReference>();
			// Both shifts write into the same err, so the validation and the check below see a
			// failure from either side.
			var rrList1 = refPool.ShiftReferences(state.Sheet.Name, ref err);
			var rrList2 = refPool2.ShiftReferences(state.Sheet.Name, ref err);
			ReferenceRangeValidator.ValidateReferenceRange(rrList1.Concat(rrList2), ref err);
			if (err != CalcError.None)
			{
				state.Error = err;
				return null;
			}

			foreach (var rr1 in rrList1)
			{
				foreach (var rr2 in rrList2)
				{
					// Pairs are skipped only when separated on an axis, and bounds are inclusive,
					// so rows 1-3 and 3-6 overlap in row 3. For example, rows 1-5, columns 1-3
					// against rows 4-8, columns 2-6 give rows 4-5, columns 2-3.
					if (rr2.StartRow > rr1.EndRow || rr2.EndRow < rr1.StartRow || rr2.StartColumn > rr1.EndColumn || rr2.EndColumn < rr1.StartColumn)
						continue;
					CellReference intersected = new CellReference();
					intersected.Flags = CellReferenceFlags.Row | CellReferenceFlags.Column | CellReferenceFlags.Range;
					intersected.StartRow = Math.Max(rr1.StartRow, rr2.StartRow);
					intersected.EndRow = Math.Min(rr1.EndRow, rr2.EndRow);
					intersected.StartColumn = Math.Max(rr1.StartColumn, rr2.StartColumn);
					intersected.EndColumn = Math.Min(rr1.EndColumn, rr2.EndColumn);
					// The result takes the left range's sheet.
					intersected.SheetIndex = rr1.SheetIndex;
					intersected.SheetName = rr1.SheetName;
					// Each overlapping pair adds its own entry; overlaps are neither merged nor
					// deduplicated.
					refResult.Add(intersected);
				}
			}

			// An empty result sets a Null error, but the empty list is still returned.
			if (refResult.Count == 0)
			{
				err = CalcError.Null;
			}

			if (err != CalcError.None)
			{
				state.Error = err;
			}

			return refResult;
		}
	}
}
