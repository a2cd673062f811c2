namespace GrapeCity.Documents.Excel
{
	/// <summary>
	/// Scalar not-equal operator. Both numbers are first normalised through MathHelpers.RoundTo15Digits, then
	/// compared with ==.
	/// </summary>
	internal class NotEqualToFunction : LogicalFunction
	{
		public NotEqualToFunction()
			: base(new string[] { "NotEqualTo" })
		{
			RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 2);
			this.RequiresRange = true;
		}

		public override bool EvaluateBool(ICalcState state, IEvaluationContext context)
		{
			var ll = MathHelpers.RoundTo15Digits(context.GetNumber(state, 0));
			var rr = MathHelpers.RoundTo15Digits(context.GetNumber(state, 1));
			return !(ll == rr);
		}
	}
}
