/*
 * Filter criteria that keep rows whose cell matches a set of listed values, a set of date or time
 * groups, or blanks. GetMatchingRanges turns each cell into a comparison value, then tries blanks,
 * exact set membership, loose number or case-insensitive text comparison against each listed
 * value, and finally the date items, merging matching rows into spans. Blank markers passed to the
 * constructor become the IncludeBlanks flag, and GetValues hands them back as null. Values and
 * DateItems are created empty on first read, and Clone copies both so a clone does not share them.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class ValuesFilter : FilterCriteria
    {
        /// <summary>
        /// Holds the listed values without blank markers. It stays null until the constructor fills
        /// it or Values is first read.
        /// </summary>
        private HashSet<object> values;

        private DateGroupLevel dateGrouping;

        private List<DateGroupItem> dateItems;

        /// <summary>
        /// When true, blank cells are kept. The constructor sets it when a blank marker was listed.
        /// </summary>
        public bool IncludeBlanks;

        public DateGroupLevel DateGrouping
        {
            get
            {
                return dateGrouping;
            }
            set
            {
                dateGrouping = value;
            }
        }

        /// <summary>
        /// Reading Values creates the set, so checks such as Values.Count in GetMatchingRanges
        /// never see null.
        /// </summary>
        public HashSet<object> Values
        {
            get
            {
                if (values == null)
                {
                    values = new HashSet<object>();
                }
                return values;
            }
        }

        public List<DateGroupItem> DateItems
        {
            get
            {
                if (dateItems == null)
                {
                    dateItems = new List<DateGroupItem>();
                }
                return dateItems;
            }
        }

        public bool IsMultiSelect
        {
            get
            {
                return isMultiSelect;
            }
            set
            {
                isMultiSelect = value;
            }
        }

        public object Criteria => Values;

        public object SecondaryCriteria => null;

        public AutoFilterOperator Operator => AutoFilterOperator.Values;

        /// <summary>
        /// On by default. It makes GetMatchingRanges compare host.GetAddress(row, column) instead
        /// of the raw value.
        /// </summary>
        private bool isMultiSelect = true;

        public ValuesFilter()
        {
        }

        public ValuesFilter(IEnumerable<object> values)
        {
            this.values = new HashSet<object>(values);
            // An empty string, null or "=" in the list stands for blanks: all three are removed
            // from the set and IncludeBlanks is set. For example, {"A", "", "="} leaves {"A"} with
            // IncludeBlanks true.
            if (this.values.Contains(string.Empty) || this.values.Contains(null) || this.values.Contains("="))
            {
                IncludeBlanks = true;
                this.values.Remove(string.Empty);
                this.values.Remove(null);
                this.values.Remove("=");
            }
        }

        public IEnumerable<IndexSpan> GetMatchingRanges(ICalcHost host, int column, IEnumerable<IndexSpan> rows)
        {
            List<IndexSpan> list = new List<IndexSpan>();
            IndexSpan current = default(IndexSpan);
            foreach (IndexSpan rowSpan in rows)
            {
                for (int row = rowSpan.iux; row < rowSpan.iuy; row++)
                {
                    object cellValue = null;
                    object rawValue = host.GetCellValue(row, column, false, true);
                    // A non-null text from CellTextFormatter.GetSpecialText takes precedence;
                    // otherwise multi-select compares host.GetAddress and single select compares
                    // the raw value.
                    string text = CellTextFormatter.GetSpecialText(rawValue, host.Workbook.Culture);
                    if (text != null)
                    {
                        cellValue = text;
                    }
                    else if (IsMultiSelect)
                    {
                        cellValue = host.GetAddress(row, column);
                    }
                    else
                    {
                        cellValue = rawValue;
                    }
                    if (cellValue != null)
                    {
                        // Comparison values are trimmed, so surrounding spaces do not affect
                        // matching and a cell holding only spaces counts as blank.
                        cellValue = ((string)cellValue).Trim();
                    }
                    bool matched = false;
                    // Blank cells match only when IncludeBlanks is set, whatever else is listed.
                    if (cellValue == null || cellValue.Equals(string.Empty))
                    {
                        if (IncludeBlanks)
                        {
                            matched = true;
                        }
                    }
                    else if (Values.Count == 0 && DateItems.Count == 0)
                    {
                        // With no values and no date items listed, the filter works as
                        // blank-or-not: IncludeBlanks false keeps every non-blank row, and
                        // IncludeBlanks true keeps only the blanks.
                        if (!IncludeBlanks)
                        {
                            matched = true;
                        }
                    }
                    else if (Values.Contains(cellValue))
                    {
                        // An exact hit in the set uses the set's own equality; the loop below
                        // handles looser matches.
                        matched = true;
                    }
                    else
                    {
                        // Each listed value is tried in turn. When CellValueConverter.a accepts
                        // the cell, the criterion is converted by CellValueConverter.b with the
                        // workbook culture and compared as a double. Otherwise the texts are
                        // compared ignoring case under the invariant culture, so "abc" matches
                        // "ABC".
                        foreach (object criterion in Values)
                        {
                            if (CellValueConverter.a(cellValue))
                            {
                                double? number = CellValueConverter.b(criterion, host.Workbook.Culture);
                                if (number.HasValue && number.Equals(Convert.ToDouble(cellValue)))
                                {
                                    matched = true;
                                    break;
                                }
                            }
                            else if (cellValue is bool)
                            {
                                bool? boolean = CellValueConverter.ToLogical(criterion);
                                if (boolean.HasValue && boolean.Equals(Convert.ToBoolean(cellValue)))
                                {
                                    matched = true;
                                    break;
                                }
                            }
                            else if ((criterion.ToString()).Equals((cellValue as string), StringComparison.InvariantCultureIgnoreCase))
                            {
                                matched = true;
                                break;
                            }
                        }
                        // Date items are tried only when CellValueConverter.a accepts the cell,
                        // using the value host.SetNumber returns for it, and only DateTime or
                        // TimeSpan results are grouped. A match from the listed values stays true
                        // whatever the date items give.
                        if (DateItems.Count > 0 && CellValueConverter.a(cellValue))
                        {
                            object dateValue = host.SetNumber(row, column, Convert.ToDouble(cellValue));
                            if (dateValue is DateTime || dateValue is TimeSpan)
                            {
                                foreach (DateGroupItem item in DateItems)
                                {
                                    DateTime dateTime;
                                    if (dateValue is DateTime)
                                    {
                                        dateTime = (DateTime)dateValue;
                                        // For a DateTime, every item is checked, because continue
                                        // moves on to the next item instead of stopping at the
                                        // first match.
                                        switch (item.Unit)
                                        {
                                        case DateGroupUnit.Year:
                                            if (dateTime.Year == item.Year)
                                            {
                                                matched = true;
                                            }
                                            // A month item also needs its year, and a day item its
                                            // year and month. Other parts are tested on their own,
                                            // and any item that matches is enough.
                                            continue;
                                        case DateGroupUnit.Month:
                                            if (dateTime.Year == item.Year && dateTime.Month == item.Month)
                                            {
                                                matched = true;
                                            }
                                            continue;
                                        case DateGroupUnit.Day:
                                            if (dateTime.Year == item.Year && dateTime.Month == item.Month && dateTime.Day == item.Day)
                                            {
                                                matched = true;
                                            }
                                            continue;
                                        case DateGroupUnit.Hour:
                                            if (dateTime.Hour == item.Hour)
                                            {
                                                matched = true;
                                            }
                                            continue;
                                        case DateGroupUnit.Minute:
                                            if (dateTime.Minute == item.Minute)
                                            {
                                                matched = true;
                                            }
                                            continue;
                                        case DateGroupUnit.Second:
                                            if (dateTime.Second == item.Second)
                                            {
                                                matched = true;
                                            }
                                            continue;
                                        default:
                                            continue;
                                        }
                                    }
                                    TimeSpan timeSpan = (TimeSpan)dateValue;
                                    // A TimeSpan is tested only on its Hours, Minutes or Seconds
                                    // component; Year, Month and Day items never match it, and the
                                    // loop stops at the first match. For example, an Hour item of
                                    // 2 matches a span of 1 day 2 hours, since Hours is 2.
                                    switch (item.Unit)
                                    {
                                    case DateGroupUnit.Hour:
                                        if (timeSpan.Hours == item.Hour)
                                        {
                                            matched = true;
                                        }
                                        break;
                                    case DateGroupUnit.Minute:
                                        if (timeSpan.Minutes == item.Minute)
                                        {
                                            matched = true;
                                        }
                                        break;
                                    case DateGroupUnit.Second:
                                        if (timeSpan.Seconds == item.Second)
                                        {
                                            matched = true;
                                        }
                                        break;
                                    case DateGroupUnit.Year:
                                        break;
                                    case DateGroupUnit.Month:
                                        break;
                                    case DateGroupUnit.Day:
                                        break;
                                    }
                                    if (matched)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // Matching rows are merged into spans the same way as in the other filters: a
                    // match at current.iuy extends current through c, and any other match starts a
                    // new span at row.
                    if (matched)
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
            return list;
        }

        public HashSet<object> GetValues(Worksheet3 sheet, bool useText = false)
        {
            // Ignores sheet and useText and returns a fresh copy of Values, plus null when
            // IncludeBlanks is set, so a filter built from {"A", ""} returns {"A", null}. Date
            // items are not included.
            HashSet<object> hashSet = new HashSet<object>();
            foreach (object value in Values)
            {
                hashSet.Add(value);
            }
            if (IncludeBlanks)
            {
                hashSet.Add(null);
            }
            return hashSet;
        }

        public FilterCriteria Clone()
        {
            // Each DateGroupItem is cloned too, so editing the clone's items leaves this filter's
            // items alone; the listed values themselves are shared.
            ValuesFilter clone = (ValuesFilter)MemberwiseClone();
            if (dateItems != null)
            {
                clone.dateItems = new List<DateGroupItem>();
                foreach (DateGroupItem item in dateItems)
                {
                    clone.dateItems.Add(item.Clone());
                }
            }
            if (values != null)
            {
                clone.values = new HashSet<object>();
                foreach (object value in values)
                {
                    clone.values.Add(value);
                }
            }
            return clone;
        }
    }
}
