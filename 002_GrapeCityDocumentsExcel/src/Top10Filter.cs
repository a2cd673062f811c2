/*
 * Top or bottom N filter criteria for one column, counted in items or in percent.
 * GetMatchingRanges either runs a TopBottomCondition over the column block spanned by the given
 * rows and merges passing rows into spans, or, with AccumulateSum, takes the largest or smallest
 * numeric values until their sum reaches Amount. Only the first path records matchedRanges and
 * clears the cache that GetValues builds from them. Operator is derived from IsTop and IsPercent,
 * and Clone copies both collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    internal class Top10Filter : FilterCriteria
    {
        private List<CellRange5> matchedRanges;

        private HashSet<object> cachedValues;

        public bool IsPercent;

        private double threshold;

        private bool accumulateSum;

        public double Threshold
        {
            get
            {
                return threshold;
            }
            set
            {
                threshold = value;
            }
        }

        public bool IsMultiSelect
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// Reports Amount, boxed as a double.
        /// </summary>
        public object Criteria => Amount;

        public object SecondaryCriteria => null;

        /// <summary>
        /// IsTop picks Top or Bottom and IsPercent picks Percent or Items, so IsTop false with
        /// IsPercent true gives Bottom10Percent.
        /// </summary>
        public AutoFilterOperator Operator
        {
            get
            {
                if (IsTop)
                {
                    if (IsPercent)
                    {
                        return AutoFilterOperator.Top10Percent;
                    }
                    return AutoFilterOperator.Top10Items;
                }
                if (IsPercent)
                {
                    return AutoFilterOperator.Bottom10Percent;
                }
                return AutoFilterOperator.Bottom10Items;
            }
        }

        public bool IsTop = true;

        /// <summary>
        /// -1 until set. The constructor takes an int, but the field is a double, so it can hold
        /// fractions when set directly.
        /// </summary>
        public double Amount = -1.0;

        public Top10Filter(int amount = -1, bool isPercent = false, bool isTop = true)
        {
            Amount = amount;
            this.IsPercent = isPercent;
            IsTop = isTop;
        }

        public bool AccumulateSum
        {
            get
            {
                return accumulateSum;
            }
            set
            {
                accumulateSum = value;
            }
        }

        public IEnumerable<IndexSpan> GetMatchingRanges(ICalcHost host, int column, IEnumerable<IndexSpan> rows)
        {
            if (AccumulateSum)
            {
                return this.GetAccumulatedRanges(host, column, rows);
            }
            List<IndexSpan> list = new List<IndexSpan>();
            // firstRow and lastRow bound all the given spans, lastRow being the largest iuy minus
            // one. For example, spans with iux 2 and 8 and iuy 5 and 10 give rows 2 to 9, a block
            // of 8 rows that includes the gap.
            int firstRow = int.MaxValue;
            int lastRow = int.MinValue;
            foreach (IndexSpan rowSpan in rows)
            {
                if (rowSpan.iux < firstRow)
                {
                    firstRow = rowSpan.iux;
                }
                if (rowSpan.iuy - 1 > lastRow)
                {
                    lastRow = rowSpan.iuy - 1;
                }
            }
            // The condition ranks values over that one-column block and gets !IsTop as its bottom
            // flag. Convert.ToInt32 rounds Amount to the nearest int with ties to even, so 2.5
            // becomes 2.
            TopBottomCondition condition = new TopBottomCondition(new CellRangeList(new CellRange5[] { new CellRange5(firstRow, column, lastRow - firstRow + 1, 1) }), this.IsPercent, !IsTop, Convert.ToInt32(Amount));
            IndexSpan current = default(IndexSpan);
            foreach (IndexSpan rowSpan in rows)
            {
                for (int row = rowSpan.iux; row < rowSpan.iuy; row++)
                {
                    // Each row's own value is tested against the condition, and passing rows are
                    // merged into spans in row order.
                    if (condition.Evaluate(host, row, column, host.GetCellValue(row, column, false, true), false))
                    {
                        if (row == current.iuy)
                        {
                            current.c++;
                            continue;
                        }
                        if (current.iux >= 0 && current.c != 0)
                        {
                            list.Add(current);
                        }
                        current.iux = row;
                        current.c = 1;
                    }
                }
            }
            if (current.iux >= 0 && current.c != 0)
            {
                list.Add(current);
            }
            // Resets the cache so the next GetValues call rebuilds it from these matches.
            cachedValues = null;
            matchedRanges = new List<CellRange5>();
            foreach (IndexSpan span in list)
            {
                matchedRanges.Add(new CellRange5
                {
                    Row = span.iux,
                    Column = column,
                    RowCount = span.c,
                    ColumnCount = 1
                });
            }
            return list;
        }

        private IEnumerable<IndexSpan> GetAccumulatedRanges(ICalcHost host, int column, IEnumerable<IndexSpan> rows)
        {
            // Works on the numeric values of the given rows in the column. The returned spans are
            // the rows that hold the taken values.
            List<int> valueRows = new List<int>();
            List<double> values = new List<double>();
            foreach (IndexSpan rowSpan in rows)
            {
                for (int row = rowSpan.iux; row < rowSpan.iuy; row++)
                {
                    object value = host.GetCellValue(row, column, false, true);
                    // Only cells that CellValueConverter.IsNumber accepts take part; all other
                    // cells are skipped.
                    if (CellValueConverter.IsNumber(value))
                    {
                        valueRows.Add(row);
                        values.Add(Convert.ToDouble(value));
                    }
                }
            }
            List<int> order;
            if (IsTop)
            {
                // Ranks value positions by value, descending for top and ascending for bottom. The
                // LINQ sort is stable, so equal values keep their row order.
                order = (from index in Enumerable.Range(0, values.Count) orderby values[index] descending select index).ToList();
            }
            else
            {
                order = (from index in Enumerable.Range(0, values.Count) orderby values[index] select index).ToList();
            }
            double sum = 0.0;
            CellRefSet ranges = new CellRefSet();
            // Takes rows in rank order, passing each to ranges.p with 1, and stops after the row
            // that brings the sum to Amount or more. For example, values 50, 30 and 20 with Amount
            // 60 take 50 (sum 50) and then 30 (sum 80). If the sum never reaches Amount, every
            // numeric row is taken.
            foreach (int index in order)
            {
                sum += values[index];
                ranges.p(valueRows[index], 1);
                if (sum >= Amount)
                {
                    break;
                }
            }
            // Unlike the other path, this path leaves matchedRanges and cachedValues as they were.
            return ranges.ToList();
        }

        public HashSet<object> GetValues(Worksheet3 sheet, bool useText = false)
        {
            // Cached until the next non-accumulated matching pass; useText only counts on the call
            // that builds the cache.
            if (this.cachedValues == null)
            {
                this.cachedValues = new HashSet<object>();
                if (matchedRanges != null)
                {
                    if (useText)
                    {
                        foreach (CellRange5 range in matchedRanges)
                        {
                            for (int column = range.StartColumn; column < range.EndColumn; column++)
                            {
                                for (int row = range.StartRow; row < range.EndRow; row++)
                                {
                                    this.cachedValues.Add(sheet.GetAddress(row, column));
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (object value in sheet.GetValues(matchedRanges, false))
                        {
                            this.cachedValues.Add(value);
                        }
                    }
                }
            }
            return this.cachedValues;
        }

        public FilterCriteria Clone()
        {
            // MemberwiseClone would share the collections, so both are copied into new ones; their
            // elements are shared.
            Top10Filter clone = (Top10Filter)MemberwiseClone();
            if (matchedRanges != null)
            {
                clone.matchedRanges = new List<CellRange5>();
                clone.matchedRanges.AddRange(matchedRanges);
            }
            if (this.cachedValues != null)
            {
                clone.cachedValues = new HashSet<object>();
                foreach (object value in this.cachedValues)
                {
                    clone.cachedValues.Add(value);
                }
            }
            return clone;
        }
    }
}
