using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal partial interface IConditionalFormats
    {
        /// <summary>The cells the rules hold over the visible column and row spans, column by column, with the rules of each run of rows.</summary>
        ConditionalSpanResult GetRuleSpans(IList<IndexSpan> columns, IList<IndexSpan> rows);
    }
}
