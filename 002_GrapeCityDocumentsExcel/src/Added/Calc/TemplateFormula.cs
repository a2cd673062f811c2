using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// A resolved argument of a template formula (a literal, a path to report nodes, a named range
    /// or a function call): evaluated in a formula context it gives its list of values.
    /// </summary>
    internal interface FormulaArgument
    {
        IReadOnlyList<CellValue2> Evaluate(FormulaContext context);
    }

    /// <summary>
    /// A function of template formulas (ADD, SUM, COUNT, CONCAT, PageNumber, ...), registered by
    /// FormulaResolver under its Name and called with the resolved arguments of a call.
    /// </summary>
    internal abstract class TemplateFunction
    {
        private readonly string name;

        protected TemplateFunction(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// Gives a list of values, a single value, any other object (wrapped as a value by the call)
        /// or null.
        /// </summary>
        public abstract object Evaluate(FormulaContext context, IList<FormulaArgument> arguments);
    }
}
