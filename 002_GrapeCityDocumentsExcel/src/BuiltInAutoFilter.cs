/*
 * Builds and runs a custom auto-filter on one sheet column. ParseCriteria turns criteria text such
 * as ">=10" or "a*" into FilterCondition entries, and GetFilter turns each entry into a text,
 * numeric or string-order evaluator. GetMatchingRanges joins one or two evaluators with And or Or,
 * tests every row of the given regions and returns the matching rows as merged spans. Each
 * completed run also records those spans as one-column ranges and drops the cached value set, so a
 * later GetValues reads the matched cells once and caches them. Clone copies the conditions and
 * recorded data so a copy can filter on its own.
 */
using GrapeCity.Documents.Excel.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Conditions are joined by _filterOperator, but only the And value changes the join; any other
    /// stored operator is evaluated as Or in GetMatchingRanges.
    /// </summary>
    internal class CustomFilter : FilterCriteria
    {
        /// <summary>
        /// Alternatives are tried left to right, so the two-character operators come before the
        /// one-character ones: "&lt;=5" matches "&lt;=" rather than "&lt;". The ^ anchor means only
        /// one leading operator is ever stripped.
        /// </summary>
        public const string OperatorPattern = "^(<>|>=|<=|=|>|<)";
        /// <summary>
        /// A * or ? anywhere in the criteria text makes ParseCriteria build a wildcard condition.
        /// </summary>
        public const string WildcardPattern = "[*?]";
        /// <summary>
        /// Created lazily by Conditions. ParseCriteria appends to it, and GetMatchingRanges only
        /// produces matches when it holds one or two entries.
        /// </summary>
        private List<FilterCondition> _criteria;
        private AutoFilterOperator _filterOperator = AutoFilterOperator.Or;

        /// <summary>
        /// One-column ranges of the rows matched by the last completed GetMatchingRanges run; null
        /// until such a run happens.
        /// </summary>
        private List<CellRange5> _filteredData;
        /// <summary>
        /// Value cache that GetValues builds from _filteredData; set back to null whenever new
        /// ranges are recorded.
        /// </summary>
        private HashSet<object> _filteredDataSet;
        private bool _excludesBlanks;
        private bool _usesFormattedValue;

        public bool ExcludesBlanks
        {
            get
            {
                return _excludesBlanks;
            }
            set
            {
                _excludesBlanks = value;
            }
        }

        /// <summary>
        /// Setting false stores Or, which replaces any other operator that was passed to the
        /// constructor.
        /// </summary>
        public bool IsAnd
        {
            get
            {
                return _filterOperator == AutoFilterOperator.And;
            }
            set
            {
                _filterOperator = value ? AutoFilterOperator.And : AutoFilterOperator.Or;
            }
        }

        /// <summary>
        /// Never returns null because the list is created on first read, so callers can add
        /// conditions to it directly.
        /// </summary>
        public IList<FilterCondition> Conditions
        {
            get
            {
                if (_criteria == null)
                    _criteria = new List<FilterCondition>();

                return _criteria;
            }
        }

        /// <summary>
        /// When the cell text formatter returns null for a cell, this flag makes GetMatchingRanges
        /// test the cell address instead of the raw value.
        /// </summary>
        public bool UsesFormattedValue
        {
            get
            {
                return _usesFormattedValue;
            }
            set
            {
                _usesFormattedValue = value;
            }
        }

        /// <summary>
        /// Returns the first condition as criteria text, or null when there are no conditions. For
        /// example, GreaterThanOrEqual with Value "10" gives "&gt;=10".
        /// </summary>
        public object Criteria
        {
            get
            {
                if (Conditions.Count == 0)
                    return null;

                return BaseValueToString(Conditions[0]);
            }
        }

        /// <summary>
        /// Same text form as Criteria, but for the second condition; null unless at least two
        /// conditions exist.
        /// </summary>
        public object SecondaryCriteria
        {
            get
            {
                if (Conditions.Count < 2)
                    return null;

                return BaseValueToString(Conditions[1]);
            }
        }

        public AutoFilterOperator Operator
        {
            get
            {
                return _filterOperator;
            }
        }

        public CustomFilter(AutoFilterOperator filterOperator = AutoFilterOperator.Or)
        {
            _filterOperator = filterOperator;
        }

        /// <summary>
        /// Returns the matched rows as spans in scan order; also records them so GetValues can
        /// collect their values later.
        /// </summary>
        public IEnumerable<IndexSpan> GetMatchingRanges(ICalcHost sheet, int columnOffset, IEnumerable<IndexSpan> regions)
        {
            List<IndexSpan> filteredRows = new List<IndexSpan>();
            // No conditions or more than two give no matches. This early return also leaves the
            // previously recorded ranges and the cached set unchanged.
            if (Conditions.Count < 1 || Conditions.Count > 2)
                return filteredRows;

            // GetFilter can rewrite a date condition's Value to a serial number, so the stored
            // conditions may change during this call.
            IFilterEvaluator filter = GetFilter(Conditions[0]);
            IFilterEvaluator filter2 = null;
            if (Conditions.Count == 2)
                filter2 = GetFilter(Conditions[1]);

            // With a single condition its evaluator is used as is; with two, both are wrapped in
            // one composite joined by IsAnd.
            IFilterEvaluator valueFilter = filter;
            if (filter2 != null)
            {
                var logicalOperator = FilterJoin.Or;
                if (IsAnd)
                    logicalOperator = FilterJoin.And;
                valueFilter = new CompositeCondition(logicalOperator, filter, filter2);
            }

            // Holds the span being grown. Each matching row right after it extends the span, and a
            // match that is not adjacent pushes the finished span and starts a new one. Example:
            // matches at rows 3, 4, 5 and 8 give spans Begin 3 Size 3 and Begin 8 Size 1. Matches
            // at the end of one region and the start of an adjacent next region merge into one
            // span.
            IndexSpan recentMatchedRegion = new IndexSpan();
            foreach (var region in regions)
            {
                for (int rowIndex = region.Begin; rowIndex < region.End; rowIndex++)
                {
                    object valueToFilter = null;

                    // This choice looks only at the first condition. When that condition is
                    // numeric, the raw cell value is tested instead of its text, even if a second
                    // condition compares text.
                    var compareAsNumber = filter is NumericCondition;

                    var culture = sheet.Workbook.Culture;
                    bool treatValueAsText = UsesFormattedValue;
                    var v = sheet.GetCellValue(rowIndex, columnOffset, false, true);
                    var txt = CellTextFormatter.Format(v, culture);
                    // The formatter's text is used unless the first condition is numeric. When the
                    // formatter gives null, the cell address is tested if UsesFormattedValue is
                    // set, and otherwise the raw value is tested.
                    if (txt != null)
                    {
                        valueToFilter = compareAsNumber ? v : txt;
                    }
                    else if (treatValueAsText)
                    {
                        valueToFilter = sheet.GetAddress(rowIndex, columnOffset);
                    }
                    else
                    {
                        valueToFilter = v;
                    }

                    if (valueFilter.Evaluate(sheet, rowIndex, columnOffset, valueToFilter, false))
                    {
                        if (rowIndex == recentMatchedRegion.End)
                        {
                            recentMatchedRegion.Size++;
                        }
                        else
                        {
                            // The guard skips the empty starting span, so only real matches are
                            // added.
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

            // The last open span has no later non-adjacent match to push it out, so it is added
            // here.
            if (recentMatchedRegion.Begin >= 0 && recentMatchedRegion.Size > 0)
                filteredRows.Add(recentMatchedRegion);

            // Clearing the cached value set forces GetValues to rebuild from the spans recorded
            // by this run.
            _filteredDataSet = null;
            // Each span becomes a one-column range at columnOffset, with Row taken from Begin and
            // RowCount from Size.
            _filteredData = new List<CellRange5>();
            foreach (var item in filteredRows)
            {
                _filteredData.Add(new CellRange5 { Row = item.Begin, Column = columnOffset, RowCount = item.Size, ColumnCount = 1 });
            }

            return filteredRows;
        }

        /// <summary>
        /// The set is cached after the first call, so the valuesAsObject argument only takes effect
        /// on the first call after GetMatchingRanges.
        /// </summary>
        public HashSet<object> GetValues(Worksheet3 sheet, bool valuesAsObject = false)
        {
            if (_filteredDataSet != null)
                return _filteredDataSet;

            _filteredDataSet = new HashSet<object>();
            // Before GetMatchingRanges has run there are no recorded ranges and an empty set is returned and
            // cached.
            if (_filteredData != null)
            {
                // Stores the address of every recorded cell instead of its value. Both branches
                // fill a HashSet, so equal entries from different rows are kept once.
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
                    // Reads the values of all recorded ranges in a single call to the sheet.
                    foreach (var item in sheet.GetValues(_filteredData, false))
                    {
                        _filteredDataSet.Add(item);
                    }
                }
            }

            return _filteredDataSet;
        }

        /// <summary>
        /// Puts the operator symbol in front of the condition's value. An operator outside the six
        /// listed cases adds no prefix, and a null Value appends nothing.
        /// </summary>
        private string BaseValueToString(FilterCondition baseValue)
        {
            string text = string.Empty;
            switch (baseValue.Operator)
            {
                case ComparisonOperator.GreaterThan:
                    text += ">";
                    break;
                case ComparisonOperator.GreaterThanOrEqual:
                    text += ">=";
                    break;
                case ComparisonOperator.LessThan:
                    text += "<";
                    break;
                case ComparisonOperator.LessThanOrEqual:
                    text += "<=";
                    break;
                case ComparisonOperator.NotEqual:
                    text += "<>";
                    break;
                case ComparisonOperator.Equal:
                    text += "=";
                    break;
                default:
                    break;
            }
            text += baseValue.Value;

            return text;
        }

        /// <summary>
        /// Chooses the evaluator for one condition. Wildcard conditions match text by ValuePattern;
        /// otherwise the value is tried as a number, then as a date, and finally falls back to
        /// string ordering. An operator outside the six mapped cases compares with EqualsTo.
        /// </summary>
        private IFilterEvaluator GetFilter(FilterCondition baseValue)
        {
            IFilterEvaluator filter = null;

            if (baseValue.HasWildcard)
            {
                filter = new TextCondition(baseValue.ValuePattern, baseValue.IsExactMatch);
            }
            else
            {
                CompareOperator biOperator = CompareOperator.EqualsTo;

                switch (baseValue.Operator)
                {
                    case ComparisonOperator.Equal:
                        biOperator = CompareOperator.EqualsTo;
                        break;
                    case ComparisonOperator.GreaterThan:
                        biOperator = CompareOperator.GreaterThan;
                        break;
                    case ComparisonOperator.GreaterThanOrEqual:
                        biOperator = CompareOperator.GreaterThanOrEqualsTo;
                        break;
                    case ComparisonOperator.LessThan:
                        biOperator = CompareOperator.LessThan;
                        break;
                    case ComparisonOperator.LessThanOrEqual:
                        biOperator = CompareOperator.LessThanOrEqualsTo;
                        break;
                    case ComparisonOperator.NotEqual:
                        biOperator = CompareOperator.NotEqualsTo;
                        break;
                }

                double doubleBaseValue;
                // double.TryParse without a format provider parses with the current culture. The
                // parsed number itself is not used; the original text goes into the
                // ValidationValue.
                if (double.TryParse(baseValue.Value, out doubleBaseValue))
                {
                    filter = new NumericCondition(biOperator, new ValidationValue(baseValue.Value, FormatContext.Current, ValidationType.Decimal));
                    (filter as NumericCondition).IsInteger = false;
                }
                else
                {
                    DateTime dtBaseValue;
                    // NoCurrentDateDefault gives a time-only text such as "10:30" the date
                    // 1/1/0001 instead of today's date.
                    if (DateTime.TryParse(baseValue.Value, null, System.Globalization.DateTimeStyles.NoCurrentDateDefault, out dtBaseValue))
                    {
                        // The date is rewritten in the condition as an invariant-culture serial
                        // number, so later reads of Value and Criteria show the number, not the
                        // original text.
                        baseValue.Value = OleDateConverter.ToOaDateAdjusted(dtBaseValue).ToString(System.Globalization.CultureInfo.InvariantCulture);
                        // The date is compared numerically against the rewritten serial, with
                        // Custom type, whereas plain numbers above use Decimal.
                        filter = new NumericCondition(biOperator, new ValidationValue(baseValue.Value, FormatContext.Current, ValidationType.Custom));
                    }
                    else
                    {
                        // Text that is neither a number nor a date goes to StringOrderCondition
                        // with the same mapped operator.
                        filter = new StringOrderCondition(biOperator, new ValidationValue(baseValue.Value, FormatContext.Current, ValidationType.Custom));
                    }
                }
            }

            return filter;
        }

        /// <summary>
        /// Parses one criteria text and appends one condition to any existing ones, throwing on
        /// some wildcard forms listed below. value must not be null, since Regex.Match throws on
        /// null. For wildcard conditions, Value keeps the text after the operator, while
        /// ValuePattern may get an extra * depending on the operator.
        /// </summary>
        public void ParseCriteria(string value)
        {
            var regex = WildcardPattern;
            var startRegex = OperatorPattern;
            var hasWildcard = Regex.Match(value, regex, RegexOptions.CultureInvariant);
            var op = Regex.Match(value, startRegex, RegexOptions.CultureInvariant);
            // Because the pattern is anchored with ^, only the leading operator is removed: ">=a*"
            // leaves "a*".
            string rightPartOftheValue = Regex.Replace(value, startRegex, "", RegexOptions.CultureInvariant);
            string wildcardValue = rightPartOftheValue;
            if (hasWildcard.Success)
            {
                if (op.Success)
                {
                    bool starts = rightPartOftheValue.StartsWith("*", StringComparison.Ordinal);
                    bool ends = rightPartOftheValue.EndsWith("*", StringComparison.Ordinal);

                    switch (op.Value)
                    {
                        // The pattern is the text as written, and the match is marked exact.
                        case "<>":
                            Conditions.Add(new FilterCondition()
                            {
                                Operator = ComparisonOperator.NotEqual,
                                HasWildcard = true,
                                Value = rightPartOftheValue,
                                ValuePattern = wildcardValue,
                                IsExactMatch = true,
                            });
                            break;
                        // Operator is left at its default value and IsExactMatch stays false.
                        case "=":
                            Conditions.Add(new FilterCondition()
                            {
                                HasWildcard = true,
                                Value = rightPartOftheValue,
                                ValuePattern = wildcardValue,
                            });
                            break;
                        // Example: "<ab*" gives the pattern "*ab*". Text that starts with *
                        // throws. A wildcard only in the middle, as in "<a?b", becomes a plain
                        // LessThan condition without HasWildcard.
                        case "<":
                            if (!starts && ends)
                            {
                                wildcardValue = "*" + wildcardValue;
                                Conditions.Add(new FilterCondition()
                                {
                                    Operator = ComparisonOperator.LessThan,
                                    HasWildcard = true,
                                    Value = rightPartOftheValue,
                                    ValuePattern = wildcardValue,
                                });
                            }
                            else if (!starts)
                            {
                                Conditions.Add(new FilterCondition()
                                {
                                    Operator = ComparisonOperator.LessThan,
                                    Value = rightPartOftheValue,
                                });
                            }
                            else
                            {
                                throw new ArgumentException(LocalizedMessages.ExceptionInvalidArgument + value);
                            }
                            break;
                        // Example: ">*ab" gives "*ab*", and ">ab*" drops the trailing * to give
                        // "*ab". Text that both starts and ends with * throws, and a wildcard only
                        // in the middle gives a plain GreaterThan condition.
                        case ">":
                            if (starts && !ends)
                            {
                                wildcardValue = rightPartOftheValue + "*";
                                Conditions.Add(new FilterCondition()
                                {
                                    Operator = ComparisonOperator.GreaterThan,
                                    HasWildcard = true,
                                    Value = rightPartOftheValue,
                                    ValuePattern = wildcardValue,
                                });
                            }
                            else if (!starts && ends)
                            {
                                wildcardValue = "*" + rightPartOftheValue.Substring(0, rightPartOftheValue.Length - 1);
                                Conditions.Add(new FilterCondition()
                                {
                                    Operator = ComparisonOperator.GreaterThan,
                                    HasWildcard = true,
                                    Value = rightPartOftheValue,
                                    ValuePattern = wildcardValue,
                                });
                            }
                            else if (!starts)
                            {
                                Conditions.Add(new FilterCondition()
                                {
                                    Operator = ComparisonOperator.GreaterThan,
                                    Value = rightPartOftheValue,
                                });
                            }
                            else
                            {
                                throw new ArgumentException(LocalizedMessages.ExceptionInvalidArgument + value);
                            }
                            break;
                        // Follows the same rules as "<", but the wildcard condition is marked
                        // exact-match.
                        case "<=":
                            if (!starts && ends)
                            {
                                wildcardValue = "*" + wildcardValue;
                                Conditions.Add(new FilterCondition()
                                {
                                    Operator = ComparisonOperator.LessThanOrEqual,
                                    HasWildcard = true,
                                    Value = rightPartOftheValue,
                                    ValuePattern = wildcardValue,
                                    IsExactMatch = true,
                                });
                            }
                            else if (!starts)
                            {
                                Conditions.Add(new FilterCondition()
                                {
                                    Operator = ComparisonOperator.LessThanOrEqual,
                                    Value = rightPartOftheValue,
                                });
                            }
                            else
                            {
                                throw new ArgumentException(LocalizedMessages.ExceptionInvalidArgument + value);
                            }
                            break;
                        // Builds the same patterns as ">", with the wildcard conditions marked
                        // exact-match.
                        case ">=":
                            if (starts && !ends)
                            {
                                wildcardValue = rightPartOftheValue + "*";
                                Conditions.Add(new FilterCondition()
                                {
                                    Operator = ComparisonOperator.GreaterThanOrEqual,
                                    HasWildcard = true,
                                    Value = rightPartOftheValue,
                                    ValuePattern = wildcardValue,
                                    IsExactMatch = true,
                                });
                            }
                            else if (!starts && ends)
                            {
                                wildcardValue = "*" + rightPartOftheValue.Substring(0, rightPartOftheValue.Length - 1);
                                Conditions.Add(new FilterCondition()
                                {
                                    Operator = ComparisonOperator.GreaterThanOrEqual,
                                    HasWildcard = true,
                                    Value = rightPartOftheValue,
                                    ValuePattern = wildcardValue,
                                    IsExactMatch = true,
                                });
                            }
                            else if (!starts)
                            {
                                Conditions.Add(new FilterCondition()
                                {
                                    Operator = ComparisonOperator.GreaterThanOrEqual,
                                    Value = rightPartOftheValue,
                                });
                            }
                            else
                            {
                                throw new ArgumentException(LocalizedMessages.ExceptionInvalidArgument + value);
                            }
                            break;
                    }

                }
                else
                {
                    // A wildcard with no leading operator is handled like "=": the operator is
                    // left at its default value.
                    Conditions.Add(new FilterCondition()
                    {
                        HasWildcard = true,
                        Value = rightPartOftheValue,
                        ValuePattern = wildcardValue,
                    });
                }
            }
            else if (op.Success)
            {
                // Without wildcards, the operator is mapped directly and the remaining text is
                // kept as Value.
                ComparisonOperator filterOperator = ComparisonOperator.Equal;
                switch (op.Value)
                {
                    case "<>":
                        filterOperator = ComparisonOperator.NotEqual;
                        break;
                    case "<":
                        filterOperator = ComparisonOperator.LessThan;
                        break;
                    case ">":
                        filterOperator = ComparisonOperator.GreaterThan;
                        break;
                    case "<=":
                        filterOperator = ComparisonOperator.LessThanOrEqual;
                        break;
                    case ">=":
                        filterOperator = ComparisonOperator.GreaterThanOrEqual;
                        break;
                    case "=":
                        filterOperator = ComparisonOperator.Equal;
                        break;
                }

                Conditions.Add(new FilterCondition()
                {
                    Operator = filterOperator,
                    Value = rightPartOftheValue,
                });
            }
            else
            {
                // With no operator and no wildcard, only Value is set, so Operator keeps its
                // default value.
                Conditions.Add(new FilterCondition()
                {
                    Value = rightPartOftheValue,
                });
            }
        }

        /// <summary>
        /// Starts from a memberwise copy, then gives the copy its own lists, set and condition
        /// copies. This way a later run, or GetFilter rewriting a condition's value, does not
        /// affect the original. Range entries and set items are added as they are.
        /// </summary>
        public FilterCriteria Clone()
        {
            var af = (CustomFilter)MemberwiseClone();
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
            if (_criteria != null)
            {
                af._criteria = new List<FilterCondition>();
                foreach (var item in _criteria)
                {
                    af._criteria.Add(item.Clone());
                }
            }
            return af;
        }

    }

    /// <summary>
    /// Parsed form of one criterion. Value is the text after the operator and is what Criteria
    /// shows. ValuePattern is the pattern used only when HasWildcard is set, and IsExactMatch is
    /// passed on to the text match.
    /// </summary>
    internal class FilterCondition
    {
        private bool _hasWildcard;
        private bool _isExactMatch;
        private ComparisonOperator _operator;
        private string _value;
        private string _valuePattern;

        public bool HasWildcard
        {
            get
            {
                return _hasWildcard;
            }
            set
            {
                _hasWildcard = value;
            }
        }

        public bool IsExactMatch
        {
            get
            {
                return _isExactMatch;
            }
            set
            {
                _isExactMatch = value;
            }
        }

        public ComparisonOperator Operator
        {
            get
            {
                return _operator;
            }
            set
            {
                _operator = value;
            }
        }

        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        public string ValuePattern
        {
            get
            {
                return _valuePattern;
            }
            set
            {
                _valuePattern = value;
            }
        }

        /// <summary>
        /// All fields are value types or strings, so the memberwise copy does not share anything
        /// mutable with the original.
        /// </summary>
        public FilterCondition Clone()
        {
            return (FilterCondition)MemberwiseClone();
        }
    }
}
