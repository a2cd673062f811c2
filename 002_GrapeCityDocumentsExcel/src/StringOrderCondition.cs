using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Orders a text cell against the text of an operand using StringCompareHelper.a and the
    /// condition's operator. Non-text cells follow fixed rules. When flag e is set, a number
    /// compared with a text operand counts as less than the text. A boolean counts as greater than
    /// any text and passes NotEqualsTo, GreaterThan and GreaterThanOrEqualsTo without the operand
    /// being evaluated. Every other cell fails.
    /// </summary>
    internal class StringOrderCondition : ConditionBase
    {
        public StringOrderCondition(CompareOperator a, ValidationValue b) : base(a, b)
        { }

        public override bool Evaluate(ICalcHost a, 
int b, int c, object d,
bool e)
        {
            var f = false;

            if (d is string)
            {
                var str = (string)d;
                object val;
                try
                {
                    // Formula errors are thrown again with the cell address so the failing cell
                    // can be found.
                    val = validationValue.Evaluate(a, b, c);
                }
                catch (InvalidFormulaException ex)
                {
                    throw new InvalidFormulaException($"The condition's formula in {new CellRange5(b, c, 1, 1)} is invalid! [{ex.Message}]");
                }
                // A null operand fails every text cell; any non-null result, number or not, is
                // compared through its ToString text.
                if (val != null)
                {
                    var b1 = val.ToString();
                    f = CompareStrings(str, b1);
                }
            }
            else if (e && d is double)
            {
                object val;
                try
                {
                    val = validationValue.Evaluate(a, b, c);
                }
                catch (InvalidFormulaException ex)
                {
                    throw new InvalidFormulaException($"The condition's formula in {new CellRange5(b, c, 1, 1)} is invalid! [{ex.Message}]");
                }
                if (val is string)
                {
                    // Number against text: only the operators that hold when the number sorts
                    // before the text pass.
                    if (comparisonOperator == CompareOperator.LessThan || comparisonOperator == CompareOperator.LessThanOrEqualsTo || comparisonOperator == CompareOperator.NotEqualsTo)
                    {
                        f = true;
                    }
                }
            }
            else if (d is bool)
            {
                if (comparisonOperator == CompareOperator.NotEqualsTo || comparisonOperator == CompareOperator.GreaterThan ||
comparisonOperator == CompareOperator.GreaterThanOrEqualsTo)
                {
                    f = true;
                }
            }

            return f;
        }

        private bool CompareStrings(string a, string b)
        {
            var f = false;

            if (a == null || b == null)
                return false;
            // An operator outside the six cases leaves f false, so the cell fails.
            switch (comparisonOperator)
            {
                case CompareOperator.GreaterThan:
                    f = 
StringCompareHelper.a(a, b) > 0;
                    break;

                case CompareOperator.LessThan:
                    f = 
StringCompareHelper.a(a, b) < 0;
                    break;

                case CompareOperator.EqualsTo:
                    f = 
StringCompareHelper.a(a, b) == 0;
                    break;

                case CompareOperator.GreaterThanOrEqualsTo:
                    f = 
StringCompareHelper.a(a, b) >= 0;
                    break;

                case CompareOperator.LessThanOrEqualsTo:
                    f = 
StringCompareHelper.a(a, b) <= 0;
                    break;

                case CompareOperator.NotEqualsTo:
                    f = 
StringCompareHelper.a(a, b) != 0;
                    break;
            }

            return f;
        }
    }
}
