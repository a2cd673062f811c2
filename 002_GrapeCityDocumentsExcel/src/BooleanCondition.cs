/*
 * Compares a cell against a fixed boolean by ranking values: any non-boolean cell ranks 0, false
 * ranks 1 and true ranks 2, and the two ranks are then compared with the operator.
 */
namespace GrapeCity.Documents.Excel
{
    internal class BooleanCondition : ConditionBase
    {
        private bool value;

        public BooleanCondition(CompareOperator a, bool b) : base(a, null)
        {
            comparisonOperator = a;
            this.value = b;
        }

        public override bool Evaluate(ICalcHost a, 
int b, int c, object d,
bool e)
        {
            // Example: stored true gives f = 2; a cell holding false gives g = 1, so LessThan is
            // true and GreaterThan is false; a text cell gives g = 0.
            int f = this.value ? 
2 : 1, g = d is bool ? (bool)d ? 2 : 1 : 0;

            switch (comparisonOperator)
            {
                case CompareOperator.EqualsTo:
                    return g == f;

                case CompareOperator.NotEqualsTo:
                    return g != f;

                case CompareOperator.GreaterThan:
                    return g > f;

                case CompareOperator.GreaterThanOrEqualsTo:
                    return g >= f;

                case CompareOperator.LessThan:
                    return g < f;

                // Covers LessThanOrEqualsTo and any operator value not listed above.
                default:
                    return g <= f;
            }
        }
    }
}
