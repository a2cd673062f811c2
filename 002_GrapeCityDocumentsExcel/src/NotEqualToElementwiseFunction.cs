/*
 * Elementwise inequality operator that negates ValueComparer.ValuesEqual. It runs either once or
 * cell by cell over two arrays through BroadcastHelper.Broadcast, producing logical results or the
 * comparison's error.
 */
using System;

namespace GrapeCity.Documents.Excel
{
	internal class NotEqualToElementwiseFunction : LogicalFunction
	{
		public NotEqualToElementwiseFunction()
			: base(new string[] { "NotEqualTo" })
		{
			RequiredArguments = new ParameterList(ExpectedValueTypes.Element, 2);
			this.RequiresRange = true;
			ReturnsArray = true;
		}

		public override bool EvaluateBool(ICalcState state, IEvaluationContext context)
		{
			var err = CalcError.None;
			var info = context.Scope;
			var left = context.GetCellInfo(state, 0);
			var right = context.GetCellInfo(state, 1);

			// The negated result is returned even when err is set; the caller sees the failure
			// through state.Error.
			var r = ! ValueComparer.ValuesEqual(ref err, info, left ,right);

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
				bool c = !ValueComparer.ValuesEqual(ref err, info, a, b);
				// Each cell gets either the error from ValuesEqual or the negated result, so a
				// failing pair marks only its own cell.
				CalcValue ret = default(CalcValue);
				if (err != CalcError.None)
				{
					ret.Error = err;
				}
				else
				{
					ret.Logical = c;
				}
				return ret;
			});
			return BroadcastHelper.Broadcast(state, context, true, func);
		}
	}
}
