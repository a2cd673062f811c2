namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The criterion of a dynamic date filter (this month, Q1, yesterday, ...): a cell passes when
    /// its value reads as a number (a date's serial number) that the date test accepts. Without a
    /// test no cell passes.
    /// </summary>
    internal class DynamicCriterion : IFilterEvaluator
    {
        private readonly NumberPredicate predicate;

        public DynamicCriterion(NumberPredicate predicate)
        {
            this.predicate = predicate;
        }

        public bool Evaluate(ICalcHost host, int row, int column, object value, bool flag)
        {
            double number;
            return this.predicate != null && CalcHelper.f(value, out number, FormatContext.e) && this.predicate(number);
        }
    }
}
