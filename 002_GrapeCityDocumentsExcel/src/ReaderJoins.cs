// The conditional format rule's type (ST_CfType: cellIs, expression, colorScale, dataBar, iconSet,
// top10, uniqueValues, duplicateValues, containsText ..., timePeriod, aboveAverage) as the rule
// readers name it is the rule type the rules keep (ConditionalFormat2.r).
global using ConditionalFormatType = GrapeCity.Documents.Excel.ConditionalRuleType;

namespace GrapeCity.Documents.Excel
{
    using System.Collections.Generic;

    /// <summary>
    /// The value list filter (an autoFilter column's filters element) under the letters its JSON
    /// element readers use: e blank (the blanks are shown), g the values (filter val), h the date
    /// group items (dateGroupItem).
    /// </summary>
    internal static class FilterReaderNames
    {
        extension(ValuesFilter filter)
        {
            public bool e { get => filter.IncludeBlanks; set => filter.IncludeBlanks = value; }

            public HashSet<object> g => filter.Values;

            public List<DateGroupItem> h => filter.DateItems;
        }
    }
}
