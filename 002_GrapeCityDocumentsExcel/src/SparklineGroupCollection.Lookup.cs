using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal partial class SparklineGroupCollection
    {
        /// <summary>
        /// The sparklines whose cells lie in the range, each with its group, in the order of the
        /// groups (Worksheet2.GetSparklineData: the sparklines a page of cells draws).
        /// </summary>
        public IList<Tuple<SparklineGroup, Sparkline2>> GetSparklinesIn(CellRange5 range)
        {
            List<Tuple<SparklineGroup, Sparkline2>> result = new List<Tuple<SparklineGroup, Sparkline2>>();
            foreach (SparklineGroup group in this.groups)
            {
                foreach (Sparkline2 sparkline in group.Sparklines)
                {
                    if (IsIn(range, RowOf(sparkline), ColumnOf(sparkline)))
                    {
                        result.Add(Tuple.Create(group, sparkline));
                    }
                }
            }
            return result;
        }
    }
}
