using System.Collections.Generic;
using System.Globalization;

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// An array constant of a template formula ({1,2,3}): the numbers between its braces, in
    /// order, written back as one row.
    /// </summary>
    internal sealed class ArrayConstant : Expression2
    {
        public ArrayConstant(List<object> values)
        {
            this.Values = values ?? new List<object>();
        }

        public List<object> Values { get; }

        public override bool IsVolatile => false;

        public override void WriteFormula(FormulaWriter writer, FormulaContext2 context)
        {
            List<string> items = new List<string>();
            foreach (object value in this.Values)
            {
                items.Add(System.Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            writer.Append("{" + string.Join(",", items) + "}");
        }
    }
}
