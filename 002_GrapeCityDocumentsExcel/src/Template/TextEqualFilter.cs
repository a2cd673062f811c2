/*
 * Performs a case-insensitive text match on one column, with wildcard support. MatchesText turns
 * the cell into a string. When WildcardHelper finds a wildcard in Text, both strings go to
 * TextMatcher with the culture from the evaluation settings; otherwise invariant-culture,
 * case-insensitive equality decides. Evaluate tests each row through RowMatches with no index.
 */
using System;
using GrapeCity.Documents.Excel;
namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// Represents the comparison query for the text equal to the specified string, ignoring case and supporting wildcards.
    /// </summary>
    internal class TextEqualFilter : FilterBase, Criteria
    {
        public TextEqualFilter(string[] columns) : base(columns)
        {
        }
        public override bool RowMatches(int row, TableDataSourceNode node, DataSourceScope scope, EvalSettings settings)
        {
            return ApplyPredicate(row, node, scope, settings, new FilterBase.RowPredicate(this.MatchesText));
        }
        private bool MatchesText(DataSourceScope scope, EvalSettings settings, object value, TableDataSourceNode node, int row)
        {
            // Convert.ToString formats numbers with the current culture, so 1.5 can become 1,5
            // under a culture that uses a comma as the decimal separator.
            string valueText = Convert.ToString(value);
            FormatContext culture = settings.State.Culture;
            bool matched;
            if (WildcardHelper.HasWildcard(Text))
            {
                matched = TextMatcher.IsMatch(valueText, Text, false, true, false, culture);
            }
            else
            {
                // Without wildcards, ABC equals abc; the culture read above is used only in the
                // wildcard branch.
                matched = string.Equals(valueText, Text, StringComparison.InvariantCultureIgnoreCase);
            }
            return matched;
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
