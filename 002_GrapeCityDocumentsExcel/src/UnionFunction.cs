/*
 * Joins two reference arguments into one list of ranges. The left ranges, resolved against the
 * current sheet, come first and the right ones follow, with nothing merged or deduplicated. A
 * missing reference gives a Value error.
 */
using System.Collections.Generic;

#nullable disable

namespace GrapeCity.Documents.Excel
{
    internal class UnionFunction : ReferenceFunction
    {
		public UnionFunction()
			: base(new string[] { "Union" })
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
			var refResult = new List<CellReference>();
			// Both shifts share err; a null list from either shift adds no ranges.
			var rrList3 = refPool.ShiftReferences(state.Sheet.Name, ref err);
			if (rrList3 != null)
			{
				foreach (var item in rrList3)
				{
					refResult.Add(item);
				}
			}

			rrList3 = refPool2.ShiftReferences(state.Sheet.Name, ref err);
			if (rrList3 != null)
			{
				foreach (var item in rrList3)
				{
					refResult.Add(item);
				}
			}

			// Validation covers the combined list, and a failure here still returns the full list
			// alongside the error set on state.
			ReferenceRangeValidator.ValidateReferenceRange(refResult, ref err);

			if (err != CalcError.None)
			{
				state.Error = err;
			}

			return refResult;
		}
	}
}
