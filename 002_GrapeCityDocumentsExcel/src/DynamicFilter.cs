/*
 * Runs a date- or average-based auto-filter on one column. GetMatchingRanges picks an evaluator
 * from DynamicType, tests each row's raw cell value in the given regions, and returns the matching
 * rows as merged spans. Each run records those spans as one-column ranges and clears the cached
 * set, which GetValues rebuilds from the ranges on its first call. Clone copies the recorded
 * ranges and set so a copy can run independently.
 */
using System.Collections.Generic;

#nullable disable
namespace GrapeCity.Documents.Excel
{
    internal class DynamicFilter : FilterCriteria
    {
        /// <summary>
        /// Ranges of the rows matched by the last GetMatchingRanges run; null before the first run.
        /// </summary>
        private List<CellRange5> _filteredData;
        /// <summary>
        /// Cached result of GetValues; reset to null by each GetMatchingRanges run.
        /// </summary>
        private HashSet<object> _filteredDataSet;

        public DynamicFilterType DynamicType { get; set; }

        public string FromValue { get; set; }

        public string ToValue { get; set; }

        /// <summary>
        /// Always reports false and ignores writes, because cells are tested by raw value and never
        /// by formatted text.
        /// </summary>
        public bool UsesFormattedValue { get => false; set { } }

        /// <summary>
        /// Returns the DynamicType value itself rather than criteria text.
        /// </summary>
        public object Criteria => DynamicType;

        public object SecondaryCriteria => null;

        public AutoFilterOperator Operator => AutoFilterOperator.Dynamic;

        public DynamicFilter(DynamicFilterType dynamicType = DynamicFilterType.None)
        {
            this.DynamicType = dynamicType;
        }

        public IEnumerable<IndexSpan> GetMatchingRanges(ICalcHost sheet, int columnOffset, IEnumerable<IndexSpan> regions)
        {
            IndexSpan recentMatchedRegion = new IndexSpan();
            List<IndexSpan> filteredRows = new List<IndexSpan>();

            IFilterEvaluator filter = null;
            NumberPredicate op = null;

            // Finds the bounding rows over all regions, with maxRow as the last row since End is
            // exclusive. Example: regions Begin 2 End 5 and Begin 10 End 12 give minRow 2 and
            // maxRow 11, so the range covers 10 rows, including the gap rows 5 to 9.
            var minRow = int.MaxValue;
            var maxRow = int.MinValue;
            foreach (var region in regions)
            {
                if (region.Begin < minRow)
                    minRow = region.Begin;

                if (region.End - 1 > maxRow)
                    maxRow = region.End - 1;
            }
            // This single bounding range is what the average filters compute over.
            IEnumerable<CellRange5> range = new CellRange5[1] { new CellRange5(minRow, columnOffset, maxRow - minRow + 1, 1) };
            new CellRangeList(range);
            // Date types only choose a predicate here; it is wrapped into a DynamicCriterion after
            // the switch. None compares each cell with an empty string.
            switch (DynamicType)
            {
                case DynamicFilterType.None:
                    filter = new StringOrderCondition(CompareOperator.EqualsTo, new ValidationValue(string.Empty, FormatContext.Current, ValidationType.Custom));
                    break;
                case DynamicFilterType.Today:
                    op = new NumberPredicate(DateChecks.IsToday);
                    break;
                case DynamicFilterType.Yesterday:
                    op = new NumberPredicate(DateChecks.IsYesterday);
                    break;
                case DynamicFilterType.Tomorrow:
                    op = new NumberPredicate(DateChecks.IsTomorrow);
                    break;
                case DynamicFilterType.ThisWeek:
                    op = new NumberPredicate(DateChecks.IsInThisWeek);
                    break;
                case DynamicFilterType.LastWeek:
                    op = new NumberPredicate(DateChecks.IsInPreviousWeek);
                    break;
                case DynamicFilterType.NextWeek:
                    op = new NumberPredicate(DateChecks.IsInNextWeek);
                    break;
                case DynamicFilterType.ThisMonth:
                    op = new NumberPredicate(DateChecks.IsSameMonth);
                    break;
                case DynamicFilterType.LastMonth:
                    op = new NumberPredicate(DateChecks.IsPreviousMonth);
                    break;
                case DynamicFilterType.NextMonth:
                    op = new NumberPredicate(DateChecks.IsNextMonth);
                    break;
                case DynamicFilterType.ThisQuarter:
                    op = new NumberPredicate(DateChecks.IsSameQuarter);
                    break;
                case DynamicFilterType.LastQuarter:
                    op = new NumberPredicate(DateChecks.IsPreviousQuarter);
                    break;
                case DynamicFilterType.NextQuarter:
                    op = new NumberPredicate(DateChecks.IsNextQuarter);
                    break;
                case DynamicFilterType.ThisYear:
                    op = new NumberPredicate(DateChecks.IsSameYear);
                    break;
                case DynamicFilterType.LastYear:
                    op = new NumberPredicate(DateChecks.IsPreviousYear);
                    break;
                case DynamicFilterType.NextYear:
                    op = new NumberPredicate(DateChecks.IsNextYear);
                    break;
                case DynamicFilterType.YearToDate:
                    op = new NumberPredicate(DateChecks.IsYearToDate);
                    break;
                case DynamicFilterType.Q1:
                    op = new NumberPredicate(DateChecks.IsFirstQuarter);
                    break;
                case DynamicFilterType.Q2:
                    op = new NumberPredicate(DateChecks.IsSecondQuarter);
                    break;
                case DynamicFilterType.Q3:
                    op = new NumberPredicate(DateChecks.IsThirdQuarter);
                    break;
                case DynamicFilterType.Q4:
                    op = new NumberPredicate(DateChecks.IsFourthQuarter);
                    break;
                case DynamicFilterType.M1:
                    op = new NumberPredicate(DateChecks.IsJanuary);
                    break;
                case DynamicFilterType.M2:
                    op = new NumberPredicate(DateChecks.IsFebruary);
                    break;
                case DynamicFilterType.M3:
                    op = new NumberPredicate(DateChecks.IsMarch);
                    break;
                case DynamicFilterType.M4:
                    op = new NumberPredicate(DateChecks.IsApril);
                    break;
                case DynamicFilterType.M5:
                    op = new NumberPredicate(DateChecks.IsMay);
                    break;
                case DynamicFilterType.M6:
                    op = new NumberPredicate(DateChecks.IsJune);
                    break;
                case DynamicFilterType.M7:
                    op = new NumberPredicate(DateChecks.IsJuly);
                    break;
                case DynamicFilterType.M8:
                    op = new NumberPredicate(DateChecks.IsAugust);
                    break;
                case DynamicFilterType.M9:
                    op = new NumberPredicate(DateChecks.IsSeptember);
                    break;
                case DynamicFilterType.M10:
                    op = new NumberPredicate(DateChecks.IsOctober);
                    break;
                case DynamicFilterType.M11:
                    op = new NumberPredicate(DateChecks.IsNovember);
                    break;
                case DynamicFilterType.M12:
                    op = new NumberPredicate(DateChecks.IsDecember);
                    break;
                case DynamicFilterType.AboveAverage:
                case DynamicFilterType.BelowAverage:
                    // AboveAverage and BelowAverage differ only in the isGreaterThan flag passed
                    // to AverageCondition.
                    var isGreaterThan = DynamicType == DynamicFilterType.AboveAverage;
                    filter = new AverageCondition(range, isGreaterThan, false, 0, CultureSources.Default);
                    break;
            }

            // Every type except the two average types and None has its predicate wrapped here.
            if (DynamicType != DynamicFilterType.AboveAverage && DynamicType != DynamicFilterType.BelowAverage && DynamicType != DynamicFilterType.None)
            {
                filter = new DynamicCriterion(op);
            }

            // Consecutive matching rows grow one span, as in the custom filter, so matches in
            // adjacent regions can merge into one span.
            recentMatchedRegion = new IndexSpan();
            foreach (var region in regions)
            {
                for (int rowIndex = region.Begin; rowIndex < region.End; rowIndex++)
                {
                    // The raw cell value is passed to the evaluator, with no text formatting.
                    if (filter != null && filter.Evaluate(sheet, rowIndex, columnOffset, sheet.GetCellValue(rowIndex, columnOffset, false, true), false))
                    {
                        if (rowIndex == recentMatchedRegion.End)
                        {
                            recentMatchedRegion.Size++;
                        }
                        else
                        {
                            if (recentMatchedRegion.Begin >= 0 && recentMatchedRegion.Size > 0)
                            {
                                filteredRows.Add(recentMatchedRegion);
                            }

                            recentMatchedRegion.Begin = rowIndex;
                            recentMatchedRegion.Size = 1;
                        }
                    }
                }
            }

            // Adds the last open span, which no later match pushed out.
            if (recentMatchedRegion.Begin >= 0 && recentMatchedRegion.Size > 0)
                filteredRows.Add(recentMatchedRegion);

            // Recording new ranges invalidates any cached value set.
            _filteredDataSet = null;
            _filteredData = new List<CellRange5>();
            foreach (var item in filteredRows)
            {
                _filteredData.Add(new CellRange5 { Row = item.Begin, Column = columnOffset, RowCount = item.Size, ColumnCount = 1 });
            }

            return filteredRows;
        }

        /// <summary>
        /// The set is built once and cached until the next GetMatchingRanges, so the valuesAsObject argument
        /// only counts on the first call.
        /// </summary>
        public HashSet<object> GetValues(Worksheet3 sheet, bool valuesAsObject = false)
        {
            if (_filteredDataSet != null)
                return _filteredDataSet;

            _filteredDataSet = new HashSet<object>();
            if (_filteredData != null)
            {
                // Stores addresses instead of values; in both branches the HashSet keeps duplicate
                // entries only once.
                if (valuesAsObject)
                {
                    foreach (var item in _filteredData)
                    {
                        for (int column = item.StartColumn; column < item.EndColumn; column++)
                        {
                            for (int row = item.StartRow; row < item.EndRow; row++)
                            {
                                _filteredDataSet.Add(sheet.GetAddress(row, column));
                            }
                        }
                    }
                }
                else
                {
                    foreach (var item in sheet.GetValues(_filteredData, false))
                    {
                        _filteredDataSet.Add(item);
                    }
                }
            }

            return _filteredDataSet;
        }

        /// <summary>
        /// Range list and value set are copied so the clone's later GetMatchingRanges or GetValues does not
        /// change this filter.
        /// </summary>
        public FilterCriteria Clone()
        {
            // DynamicType, FromValue and ToValue come across with the memberwise copy.
            var af = (DynamicFilter)MemberwiseClone();
            if (_filteredData != null)
            {
                af._filteredData = new List<CellRange5>();
                af._filteredData.AddRange(_filteredData);
            }
            if (_filteredDataSet != null)
            {
                af._filteredDataSet = new HashSet<object>();
                foreach (var item in _filteredDataSet)
                {
                    af._filteredDataSet.Add(item);
                }
            }
            return af;
        }
    }
}
