/*
 * Filter criteria that keep rows by the icon in one column's display values. GetMatchingRanges
 * compares each row's icon set and index with the filter's and merges matching rows into spans. It
 * also records the matched cells as one-column ranges and clears the value cache, so GetValues,
 * which builds and caches its set from those ranges, reflects the last matching pass; before any
 * pass it returns an empty set. With the NoIcon operator, the rows kept are the ones whose display
 * value is null.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class IconFilter : FilterCriteria
    {
        /// <summary>
        /// Fixed at construction. It decides whether rows match a chosen icon or match rows whose
        /// display value is null.
        /// </summary>
        private readonly AutoFilterOperator filterOperator;

        private List<CellRange5> matchedRanges;

        private HashSet<object> cachedValues;

        public IconSetType2 IconSet
        {
            get
            {
                return iconSet;
            }
            set
            {
                iconSet = value;
            }
        }

        /// <summary>
        /// Always false; the setter ignores the value.
        /// </summary>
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

        public object Criteria
        {
            get
            {
                // A new IconSetSpec is built on every read, so changing the returned object does
                // not change the filter.
                return new IconSetSpec
                {
                    Icon = IconSet,
                    IconIndex = IconIndex
                };
            }
        }

        public object SecondaryCriteria => null;

        public AutoFilterOperator Operator => filterOperator;

        private IconSetType2 iconSet = IconSetType2.IconNoIcons;

        /// <summary>
        /// -1 means no icon is chosen; with that, or with IconNoIcons, only the NoIcon operator can
        /// match anything.
        /// </summary>
        public int IconIndex = -1;

        public IconFilter(IconSetType2 iconSet = IconSetType2.IconNoIcons, int iconIndex = -1, AutoFilterOperator filterOperator = AutoFilterOperator.Icon)
        {
            IconSet = iconSet;
            IconIndex = iconIndex;
            this.filterOperator = filterOperator;
        }

        public IEnumerable<IndexSpan> GetMatchingRanges(ICalcHost host, int column, IEnumerable<IndexSpan> rows)
        {
            List<IndexSpan> list = new List<IndexSpan>();
            // Nothing can match, so an empty list is returned early, leaving matchedRanges and
            // cachedValues from any earlier pass in place.
            if (this.filterOperator != AutoFilterOperator.NoIcon && (IconSet == IconSetType2.IconNoIcons || IconIndex < 0))
            {
                return list;
            }
            IndexSpan current = default(IndexSpan);
            foreach (IndexSpan rowSpan in rows)
            {
                for (int row = rowSpan.iux; row < rowSpan.iuy; row++)
                {
                    bool matched = false;
                    object displayValue = host.GetDisplayValue(row, column);
                    if (this.filterOperator == AutoFilterOperator.NoIcon)
                    {
                        if (displayValue == null)
                        {
                            matched = true;
                        }
                    }
                    else
                    {
                        if (displayValue == null)
                        {
                            continue;
                        }
                        // A non-null display value is taken as an IconSetSpec and matches only
                        // when both its set and its index equal the filter's.
                        IconSetSpec icon = (IconSetSpec)displayValue;
                        if (icon.Icon == IconSet && icon.IconIndex == IconIndex)
                        {
                            matched = true;
                        }
                    }
                    if (matched)
                    {
                        // A match at current.iuy extends current through c. Otherwise, the
                        // previous span is saved when its c is nonzero, and a new span starts at
                        // row.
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

        public HashSet<object> GetValues(Worksheet3 sheet, bool useText = false)
        {
            // useText only counts on the call that builds the cache; later calls return the same
            // set whatever they pass.
            if (cachedValues == null)
            {
                cachedValues = new HashSet<object>();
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
                                    // In text mode, each matched cell adds sheet.GetAddress(row,
                                    // column).
                                    cachedValues.Add(sheet.GetAddress(row, column));
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (object value in sheet.GetValues(matchedRanges, false))
                        {
                            cachedValues.Add(value);
                        }
                    }
                }
            }
            return cachedValues;
        }

        public FilterCriteria Clone()
        {
            // MemberwiseClone would share the collections, so both are copied into new ones; the
            // elements inside are still shared.
            IconFilter clone = (IconFilter)MemberwiseClone();
            if (matchedRanges != null)
            {
                clone.matchedRanges = new List<CellRange5>();
                clone.matchedRanges.AddRange(matchedRanges);
            }
            if (cachedValues != null)
            {
                clone.cachedValues = new HashSet<object>();
                foreach (object value in cachedValues)
                {
                    clone.cachedValues.Add(value);
                }
            }
            return clone;
        }
    }
}
