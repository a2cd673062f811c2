using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// A node of a parsed template formula: its operands (OperandList, also Operands), whether it refers to a null
    /// literal (RefersToNull, as the parser's null check sets it), whether its value may change between
    /// evaluations (IsVolatile: when any operand's may), and how it writes itself back as formula text (WriteFormula).
    /// </summary>
    internal abstract class Expression2
    {
        public bool RefersToNull;

        public List<Expression2> OperandList = new List<Expression2>();

        public IEnumerable<Expression2> Operands => this.OperandList;

        public virtual bool IsVolatile => this.OperandList.Any(operand => operand != null && operand.IsVolatile);

        /// <summary>Writes the expression as formula text.</summary>
        public abstract void WriteFormula(FormulaWriter writer, FormulaContext2 context);
    }
}
