using System;
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Compares a cell's numeric value with a numeric operand using the condition's operator.
    /// IsInteger changes the equality tests so that the cell value is floored before comparing. A
    /// cell with no numeric value passes only under NotEqualsTo, and an operand with no numeric
    /// value fails every cell.
    /// </summary>
    internal class NumericCondition : ConditionBase
    {
        private bool isInteger;

        public bool IsInteger
        {
            get { return isInteger; }
            set { isInteger = value; }
        }

        public NumericCondition(CompareOperator a, ValidationValue b) : base(a, b) { }

        public override bool Evaluate(ICalcHost a, 
int b, int c, object d,
bool e)
        {
            var f = CellValueConverter.b(d, a.Workbook.Culture);
            if (!f.HasValue)
                return comparisonOperator == CompareOperator.NotEqualsTo;

            // The operand is evaluated at the cell's row and column, so a relative formula can
            // give a different bound for each cell.
            var g = validationValue.GetNumericValue(a, b, c);

            if (!g.HasValue)
                return false;

            double h = (double)g;
            return this.Compare(f, h);
        }

        private bool Compare(double? a, double b)
        {
            var f = false;
            switch (comparisonOperator)
            {
                case CompareOperator.EqualsTo:
                    
if (this.IsInteger)
                    {
                        // Example: cell 3.7 floors to 3 and equals an operand of 3; cell −2.5
                        // floors to −3.
                        return b == Math.Floor((double)a);
                    }
                    else
                    {
                        return a == b;
                    }

                case CompareOperator.NotEqualsTo:
                    
if (this.IsInteger)
                    {
                        return !(b == Math.Floor((double)a));
                    }
                    else
                    {
                        return !(a == b);
                    }

                case CompareOperator.GreaterThan:
                    return a > b;
                case CompareOperator.GreaterThanOrEqualsTo:
                    return a >= b;
                case CompareOperator.LessThan:
                    return a < b;
                case CompareOperator.LessThanOrEqualsTo:
                    return a <= b;
                // Any operator outside the six handled cases fails the cell.
                default:
                    return f;
            }
        }
    }
}
