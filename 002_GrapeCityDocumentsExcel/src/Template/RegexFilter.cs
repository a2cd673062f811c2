/*
 * Matches a column's values against the regular expression held in Text. The pattern is compiled
 * on first use and reused after that. An invalid pattern surfaces as InvalidTemplateException
 * carrying the pattern and the parser's message. Evaluate has no index path and tests every row
 * with RowMatches.
 */
using System;
using System.Text.RegularExpressions;
using GrapeCity.Documents.Excel;
namespace GrapeCity.Documents.Excel.Template
{
    internal class RegexFilter : FilterBase, Criteria
    {
        private Regex regex;
        public RegexFilter(string[] columns) : base(columns)
        {
        }
        private Regex GetRegex()
        {
            if (this.regex == null)
            {
                try
                {
                    // A null Text throws ArgumentNullException, which derives from
                    // ArgumentException, so it is reported in the same way.
                    this.regex = new Regex(Text);
                }
                catch (ArgumentException ex)
                {
                    throw new InvalidTemplateException(string.Format("Invalid regular expression pattern: '{0}'. {1}", Text, ex.Message));
                }
            }
            return this.regex;
        }
        public override bool RowMatches(int row, TableDataSourceNode node, DataSourceScope scope, EvalSettings settings)
        {
            return ApplyPredicate(row, node, scope, settings, new FilterBase.RowPredicate(this.MatchesPattern));
        }
        private bool MatchesPattern(DataSourceScope scope, EvalSettings settings, object value, TableDataSourceNode node, int row)
        {
            // Null cells never match, even for a pattern that matches empty text.
            if (value == null)
            {
                return false;
            }
            string valueText = Convert.ToString(value);
            // IsMatch is not anchored, so the pattern ab matches the text cab; ^ and $ are needed
            // for a whole-value match.
            return GetRegex().IsMatch(valueText);
        }
        public override CellRefSet Evaluate(TableDataSourceNode node, DataSourceScope scope, EvalSettings settings)
        {
            CellRefSet result = new CellRefSet();
            for (int i = 0; i < node.Table.GetRowCount(); i++)
            {
                if (RowMatches(i, node, scope, settings))
                {
                    result.f(i, 1, true);
                }
            }
            return result;
        }
    }
}
