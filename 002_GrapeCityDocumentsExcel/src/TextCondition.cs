using System;
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Matches a cell's text against a pattern. A pattern with wildcards goes to
    /// TextMatcher.IsMatch with the workbook culture; any other pattern needs a case-insensitive
    /// invariant-culture equal string. The negate flag turns the result around.
    /// </summary>
    internal class TextCondition : IFilterEvaluator
    {
        private readonly string pattern;

        private readonly bool negate;

        public TextCondition(string a, bool b = false)
        {
            this.pattern = a;
            this.negate = b;
        }

        public bool Evaluate(ICalcHost a, int b, int c, object d, bool e)
        {
            // Convert.ToString turns null into an empty string, so an empty cell matches an empty
            // pattern; numbers are formatted with the current culture, not the workbook culture.
            var str = Convert.ToString(d);

            var exceptParams = a.Workbook.Culture;

            bool f;
            if (WildcardHelper.HasWildcard(this.pattern))
            {
                f = TextMatcher.IsMatch(str, this.pattern, false, true, false, exceptParams);
            }
            else
            {
                f = string.Equals(str, this.pattern, StringComparison.InvariantCultureIgnoreCase);
            }

            // XOR with negate: a match with negate set fails, and a non-match with negate set
            // passes.
            return f ^ this.negate;
        }
    }
}
