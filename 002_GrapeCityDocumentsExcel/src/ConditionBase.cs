/*
 * Holds the comparison operator and the comparison operand shared by the operator-based
 * conditions; the default Evaluate rejects every cell, so subclasses override it.
 */
namespace GrapeCity.Documents.Excel
{
    internal abstract class ConditionBase : IFilterEvaluator
    {
        protected CompareOperator comparisonOperator;

        /// <summary>
        /// The comparison operand; it can be null, as BooleanCondition passes null here.
        /// </summary>
        protected ValidationValue validationValue;

        public ConditionBase(CompareOperator a, ValidationValue b)
        {
            comparisonOperator = a;
            this.validationValue = b;
        }

        public virtual bool Evaluate(ICalcHost a, 
int b, int c, object d,
bool e)
        {
            return false;
        }
    }
}
