/*
 * Selects the top or bottom N values, or N percent of them, among the numeric values of a set of
 * ranges, and passes a cell whose numeric value is one of them. The kept values are computed
 * lazily by either Evaluate or GetCount and cached for the instance. ComputeTop and ComputeBottom
 * scan the values once, keeping a list of at most N entries. Clone copies both the cached values
 * and the ranges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel
{
    internal class TopBottomCondition : IFilterEvaluator
    {
        /// <summary>
        /// Null until the first Evaluate or GetCount; afterwards holds the kept values.
        /// </summary>
        private List<double> values;

        private IEnumerable<CellRange5> ranges;

        private readonly bool isPercent;

        private readonly bool isBottom;

        private readonly int rank;

        /// <summary>
        /// Number of entries in the kept list, computing it first if needed.
        /// </summary>
        public int GetCount(ICalcHost a)
        {
            if (values == null)
            {
                this.Compute(a);
            }

            return values.Count;
        }

        public TopBottomCondition(IEnumerable<CellRange5> a, bool b, bool c, int d)
        {
            ranges = a;
            isPercent = b;
            isBottom = c;
            rank = d;
        }

        public bool Evaluate(ICalcHost a, 
int b, int c, object d,
bool e)
        {
            if (d == null)
                return false;
            var o1 = CellValueConverter.b(d, a.Workbook.Culture);
            if (o1.HasValue)
            {
                if (values == null)
                    this.Compute(a);
                // Exact double equality against the kept values.
                return values.Contains((double)o1);
            }

            return false;
        }

        private void Compute(ICalcHost a)
        {
            values = new List<double>();
            var a1 = 
0;
            if (isPercent)
            {
                // Percent mode: the count of numeric values times rank percent, floored, with a
                // minimum of 1. Example: 25 values at rank 10 give floor(2.5) = 2; 5 values at
                // rank 10 give 0, which becomes 1.
                a1 = (int)Math.Floor(a.GetNumericValues(this.ranges).Count() * (rank * 0.01));
                if (a1 == 0)
                {
                    a1 = 1;
                }
            }
            else
            {
                a1 = rank;
            }

            // Only a non-percent rank of 0 reaches this; the list stays empty, so no cell passes.
            if (a1 == 0)
                return;

            if (isBottom)
            {
                this.ComputeBottom(a, a1);
            }
            else
            {
                this.ComputeTop(a, a1);
            }
        }

        /// <summary>
        /// Starts the list with Double.MinValue as a sentinel threshold that fills one of the b
        /// slots. Once b entries are held, a value not equal to the threshold replaces the entry
        /// equal to the threshold, and ListStatistics.a sets the new threshold. Example b = 2,
        /// values 5, 3, 8: [Min] becomes [Min, 5], then the sentinel is removed and 3 added to give
        /// [5, 3].
        /// </summary>
        private void ComputeTop(ICalcHost a, int b)
        {
            double minValue = Double.MinValue;
            values.Add(minValue);
            foreach (var d in a.GetNumericValues(this.ranges))
            {
                if (d >= minValue)
                {
                    if (values.Count < b)
                        values.Add(d);
                    else if (d != minValue)
                    {
                        // Remove takes out only the first entry equal to the threshold, so only
                        // one entry is replaced per value.
                        values.Remove(minValue);
                        values.Add(d);
                        minValue = ListStatistics.a(values);
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of ComputeTop, with Double.MaxValue as the starting sentinel and ListStatistics.c
        /// giving the new threshold after each replacement.
        /// </summary>
        private void ComputeBottom(ICalcHost a, int b)
        {
            double maxValue = Double.MaxValue;
            values.Add(maxValue);
            foreach (var d in a.GetNumericValues(this.ranges))
            {
                if (d <= maxValue)
                {
                    if (values.Count < b)
                        values.Add(d);
                    else if (d != maxValue)
                    {
                        values.Remove(maxValue);
                        values.Add(d);
                        maxValue = ListStatistics.c(values);
                    }
                }
            }
        }

        public TopBottomCondition Clone()
        {
            var f = (TopBottomCondition)MemberwiseClone();
            if (values != null)
            {
                f.values = new List<double>(values);
            }

            if (ranges != null)
            {
                f.ranges = new List<CellRange5>(ranges);
            }

            return f;
        }
    }
}
