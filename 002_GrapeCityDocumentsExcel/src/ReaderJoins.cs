// The conditional format rule's type (ST_CfType: cellIs, expression, colorScale, dataBar, iconSet,
// top10, uniqueValues, duplicateValues, containsText ..., timePeriod, aboveAverage) as the rule
// readers name it is the rule type the rules keep (ConditionalFormat2.r).
global using ConditionalFormatType = GrapeCity.Documents.Excel.ConditionalRuleType;

namespace GrapeCity.Documents.Excel
{
    using System.Collections.Generic;

}
