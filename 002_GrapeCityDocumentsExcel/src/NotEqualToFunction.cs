namespace GrapeCity.Documents.Excel
{
	/// <summary>
	/// Scalar not-equal operator. Both numbers are first normalised through ValueComparer2.h, then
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
			var ll = ValueComparer2.h(context.GetNumber(state, 0));
			var rr = ValueComparer2.h(context.GetNumber(state, 1));
			return !(ll == rr);
		}
	}
}
