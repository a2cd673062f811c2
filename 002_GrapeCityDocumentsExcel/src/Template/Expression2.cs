using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// A node of a parsed template formula: its operands (l, also Operands), whether it refers to a null
    /// literal (k, as the parser's null check sets it), whether its value may change between
    /// evaluations (IsVolatile: when any operand's may), and how it writes itself back as formula text (axf).
    /// </summary>
    internal abstract class Expression2
    {
        public bool k;

        public List<Expression2> l = new List<Expression2>();

        public IEnumerable<Expression2> Operands => this.l;

        public virtual bool IsVolatile => this.l.Any(operand => operand != null && operand.IsVolatile);

        /// <summary>Writes the expression as formula text.</summary>
        public abstract void axf(FormulaWriter writer, FormulaContext2 context);
    }
}
