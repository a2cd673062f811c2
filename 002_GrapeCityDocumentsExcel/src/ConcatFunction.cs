/*
 * Concatenates the text forms of two arguments. It does this either once for single values or cell
 * by cell over arrays through BroadcastHelper.Broadcast, with a conversion error reported in place
 * of text.
 */
#nullable disable

namespace GrapeCity.Documents.Excel
{
    internal class ConcatFunction : TextFunction
	{
		public ConcatFunction()
			: base(new string[] { "Concat" })
		{
			RequiredArguments = new ParameterList(ExpectedValueTypes.Element, 2);
			this.RequiresRange = true;
			ReturnsArray = true;
		}

		public override string EvaluateText(ICalcState state, IEvaluationContext context)
		{
			CalcError err = CalcError.None;
			// Both conversions write into the same err, which is checked once after the join; the
			// joined string is returned even then, with the error set on state.
			string result = ValueComparer.ToText(ref err, context.Scope, context.GetCellInfo(state, 0)) + ValueComparer.ToText(ref err, context.Scope, context.GetCellInfo(state, 1));
			if (err != CalcError.None)
            {
				state.Error = err;
            }
			return result;
		}

		public override RangeReference EvaluateRef(ICalcState state, IEvaluationContext context)
		{
			var info = context.Scope;

			var operation = new System.Func<CalcValue, CalcValue, CalcValue>((a, b) =>
			{
				CalcError err = CalcError.None;
				string c = ValueComparer.ToText(ref err, info, a) + ValueComparer.ToText(ref err, info, b);
				CalcValue ret;
				if (err != CalcError.None)
				{
					ret = new CalcValue { Error = err };
				}
				else
				{
					ret = new CalcValue { Text = c };
				}
				return ret;
			});

			// convertValueToText is false, so cells beyond the shared extent of the two arrays
			// become NA errors.
			return BroadcastHelper.Broadcast(state, context, true, operation, false);
		}
	}
}
