/*
 * Elementwise less-or-equal operator using ValueComparer.CompareValues. It runs once or cell by
 * cell over two arrays through BroadcastHelper.Broadcast, giving logical results or the
 * comparison's error.
 */
using System;

namespace GrapeCity.Documents.Excel
{
	internal class LessThanOrEqualToElementwiseFunction : LogicalFunction
	{
		public LessThanOrEqualToElementwiseFunction() : base(new string[] { "LessThanOrEqualTo" })
		{
			RequiredArguments = new ParameterList(ExpectedValueTypes.Element, 2);
			this.RequiresRange = true;
			ReturnsArray = true;
		}

		public override bool EvaluateBool(ICalcState state, IEvaluationContext context)
		{
			var err = CalcError.None;
			// A zero or negative CompareValues result means true; the result is returned even when
			// err is set, with the error passed to state.
			var r = ValueComparer.CompareValues(ref err, context.Scope, context.GetCellInfo(state, 0),
				context.GetCellInfo(state, 1), false) <= 0;
			if (err != CalcError.None)
            {
				state.Error = err;
            }
			return r;
        }

		public override RangeReference EvaluateRef(ICalcState state, IEvaluationContext context)
		{
			var info = context.Scope;
			var func = new Func<CalcValue, CalcValue, CalcValue>((a, b) =>
			{
				CalcError err = CalcError.None;
				int c = ValueComparer.CompareValues(ref err, info, a, b, false);
				// Each cell gets either the comparison error or the logical result, so a failing
				// pair marks only its own cell.
				CalcValue ret = default(CalcValue);
				if (err != CalcError.None)
				{
					ret.Error = err;
				}
				else
				{
					ret.Logical = c <= 0;
				}
				return ret;
			});
			return BroadcastHelper.Broadcast(state, context, true, func);
		}
	}
}
