/*
 * Evaluates AutoTextIndex from two logical flags: the first chooses the state's column instead of
 * its depth as the index, and the second chooses CellReferenceHelper.e text instead of a one-based
 * number.
 */
namespace GrapeCity.Documents.Excel
{
    internal class AutoTextIndexFunction : ElementFunction
    {
        public AutoTextIndexFunction()
            : base(new string[] { "AutoTextIndex" })
        {
            RequiredArguments = new ParameterList(ExpectedValueTypes.Logical, 2);
        }

        protected override CalcValue EvaluateValue(ICalcState state, IEvaluationContext context)
        {
            bool hasArgument1 = context.GetFlag(state, 0);
            bool hasArgument2 = context.GetFlag(state, 1);

            int index = 0;
            if (hasArgument1)
            {
                index = state.Column;
            }
            else
            {
                index = state.Depth;
            }

            CalcValue res;
            res = default;
            if (hasArgument2)
            {
                res.Text = CellReferenceHelper.e(index);
            }
            else
            {
                // The number is one-based, so column or depth 0 gives 1.
                res.Number = index + 1;
            }
            return res;

        }
    }
}
