/*
 * Passes or fails a cell by evaluating a formula operand at the cell's row and column and reading
 * the result as a logical value; the cell's own value is not used. A formula that can't be parsed
 * or run is reported again with the cell address, and a null logical result counts as false.
 */
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel
{
    internal class FormulaCondition : IFilterEvaluator
    {
        private ValidationValue formula;

        public FormulaCondition(ValidationValue a)
        {
            formula = a;
        }

        public bool Evaluate(ICalcHost a, 
int b, int c, object d,
bool e)
        {

            bool? result;
            try
            {
                result = formula.GetBooleanValue(a, b, c);
            }
            catch (InvalidFormulaException ex)
            {
                // The new message names a 1×1 range at (b, c) and appends the original message;
                // the original exception is not attached as the inner exception.
                throw new InvalidFormulaException($"The formula condition's formula in {new CellRange5(b, c, 1, 1)} is invalid! [{ex.Message}]");
            }

            if (result == null)
                return false;
            else
                return (bool)result;
        }

        public FormulaCondition Clone()
        {
            var clone = (FormulaCondition)MemberwiseClone();
            if (formula != null)
            {
                // The clone gets an operand copy without the cached parsed formula, so it parses
                // its own on first use.
                clone.formula = formula.CloneWithoutFormula();
            }
            return clone;
        }
    }
}
