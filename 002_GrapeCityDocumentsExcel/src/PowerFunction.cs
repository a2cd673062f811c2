/*
 * Power operator. The single-value path delegates to Functions.PowerFunction.EvaluatePower. The
 * array path converts each pair of cells to numbers and passes them to ComputePower, cell by cell
 * through BroadcastHelper.Broadcast.
 */
using System;

namespace GrapeCity.Documents.Excel
{
	internal class PowerFunction : NumberFunction
	{
		public PowerFunction()
			: base(new string[] { "Exp" })
		{
			RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 2);
			this.RequiresRange = true;
			ReturnsArray = true;
		}

		protected override double EvaluateNumber2(ICalcState state, IEvaluationContext context)
		{
			return Functions.PowerFunction.EvaluatePower(state, context);
		}

		public override RangeReference EvaluateRef(ICalcState state, IEvaluationContext context)
		{
			IIndexedValues info = context.Scope;
			FormatContext culture = context.Culture;
			var func = new Func<CalcValue, CalcValue, CalcValue>((a, b) =>
			{
				CalcError err = CalcError.None;
				// Both conversions use the captured scope and culture and share err, so a failure
				// on either side makes the cell an error and skips ComputePower.
				double da = ValueConverter.ToNumber(a, ref err, info, culture);
				double db = ValueConverter.ToNumber(b, ref err, info, culture);
				CalcValue ret = default(CalcValue);
				if (err != CalcError.None)
				{
					ret.Error = err;
				}
				else
				{
					// A failure inside ComputePower also becomes the cell's error instead of a
					// number.
					double result = Functions.PowerFunction.ComputePower(da, db, ref err);
					if (err != CalcError.None)
					{
						ret.Error = err;
					}
					else
					{
						ret.Number = result;
					}
				}
				return ret;
			});
			return BroadcastHelper.Broadcast(state, context, true, func);
		}
	}
}
