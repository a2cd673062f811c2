using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The criteria of one auto filter column (values, top/bottom, custom comparisons, dynamic
    /// dates, colours, icons): what it filters by, its operator, the rows of a column it keeps, the
    /// values it selects, and a copy. qz, ra, rb and aie are the same members under the letters the
    /// filter code calls them by.
    /// </summary>
    internal interface FilterCriteria
    {
        /// <summary>The first criterion (a value set, a number, a colour, an icon...).</summary>
        object Criteria { get; }

        /// <summary>The second criterion, where the operator takes two.</summary>
        object SecondaryCriteria { get; }

        AutoFilterOperator Operator { get; }

        /// <summary>The spans of the given rows whose cell in the column meets the criteria.</summary>
        IEnumerable<IndexSpan> GetMatchingRanges(ICalcHost host, int column, IEnumerable<IndexSpan> rows);

        /// <summary>The values (or their texts) the criteria select on the sheet.</summary>
        HashSet<object> GetValues(Worksheet3 sheet, bool useText = false);

        FilterCriteria Clone();

        object qz => Criteria;

        object ra => SecondaryCriteria;

        AutoFilterOperator rb => Operator;

        IEnumerable<IndexSpan> aie(ICalcHost host, int column, IEnumerable<IndexSpan> rows) => GetMatchingRanges(host, column, rows);
    }
}
