using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The type of a pivot filter as the pivot table definition stores it (the filter's type
    /// attribute, ST_PivotFilterType): the values of the public <see cref="PivotFilterType"/>
    /// (a kind converts to it by a cast) and Unknown, which the public type lacks (a filter read
    /// without a type, or of a type this model does not evaluate; such filters are dropped).
    /// </summary>
    internal enum PivotFilterKind
    {
        Unknown = -1,
        CaptionBeginsWith = PivotFilterType.CaptionBeginsWith,
        CaptionBetween = PivotFilterType.CaptionBetween,
        CaptionContains = PivotFilterType.CaptionContains,
        CaptionEndsWith = PivotFilterType.CaptionEndsWith,
        CaptionEqual = PivotFilterType.CaptionEqual,
        CaptionGreaterThan = PivotFilterType.CaptionGreaterThan,
        CaptionGreaterThanOrEqual = PivotFilterType.CaptionGreaterThanOrEqual,
        CaptionLessThan = PivotFilterType.CaptionLessThan,
        CaptionLessThanOrEqual = PivotFilterType.CaptionLessThanOrEqual,
        CaptionNotBeginsWith = PivotFilterType.CaptionNotBeginsWith,
        CaptionNotBetween = PivotFilterType.CaptionNotBetween,
        CaptionNotContains = PivotFilterType.CaptionNotContains,
        CaptionNotEndsWith = PivotFilterType.CaptionNotEndsWith,
        CaptionNotEqual = PivotFilterType.CaptionNotEqual,
        DateBetween = PivotFilterType.DateBetween,
        DateEqual = PivotFilterType.DateEqual,
        DateNewerThan = PivotFilterType.DateNewerThan,
        DateNewerThanOrEqual = PivotFilterType.DateNewerThanOrEqual,
        DateNotBetween = PivotFilterType.DateNotBetween,
        DateNotEqual = PivotFilterType.DateNotEqual,
        DateOlderThan = PivotFilterType.DateOlderThan,
        DateOlderThanOrEqual = PivotFilterType.DateOlderThanOrEqual,
        LastMonth = PivotFilterType.LastMonth,
        LastQuarter = PivotFilterType.LastQuarter,
        LastWeek = PivotFilterType.LastWeek,
        LastYear = PivotFilterType.LastYear,
        M1 = PivotFilterType.M1,
        M2 = PivotFilterType.M2,
        M3 = PivotFilterType.M3,
        M4 = PivotFilterType.M4,
        M5 = PivotFilterType.M5,
        M6 = PivotFilterType.M6,
        M7 = PivotFilterType.M7,
        M8 = PivotFilterType.M8,
        M9 = PivotFilterType.M9,
        M10 = PivotFilterType.M10,
        M11 = PivotFilterType.M11,
        M12 = PivotFilterType.M12,
        NextMonth = PivotFilterType.NextMonth,
        NextQuarter = PivotFilterType.NextQuarter,
        NextWeek = PivotFilterType.NextWeek,
        NextYear = PivotFilterType.NextYear,
        Q1 = PivotFilterType.Q1,
        Q2 = PivotFilterType.Q2,
        Q3 = PivotFilterType.Q3,
        Q4 = PivotFilterType.Q4,
        ThisMonth = PivotFilterType.ThisMonth,
        ThisQuarter = PivotFilterType.ThisQuarter,
        ThisWeek = PivotFilterType.ThisWeek,
        ThisYear = PivotFilterType.ThisYear,
        Today = PivotFilterType.Today,
        Tomorrow = PivotFilterType.Tomorrow,
        ValueBetween = PivotFilterType.ValueBetween,
        ValueEqual = PivotFilterType.ValueEqual,
        ValueGreaterThan = PivotFilterType.ValueGreaterThan,
        ValueGreaterThanOrEqual = PivotFilterType.ValueGreaterThanOrEqual,
        ValueLessThan = PivotFilterType.ValueLessThan,
        ValueLessThanOrEqual = PivotFilterType.ValueLessThanOrEqual,
        ValueNotBetween = PivotFilterType.ValueNotBetween,
        ValueNotEqual = PivotFilterType.ValueNotEqual,
        YearToDate = PivotFilterType.YearToDate,
        Yesterday = PivotFilterType.Yesterday,
        Percent = PivotFilterType.Percent,
        Sum = PivotFilterType.Sum,
        Count = PivotFilterType.Count,
    }

    /// <summary>
    /// The names and codes of the pivot filter kinds. In the package (the filter's type attribute)
    /// a kind is its name with a lower-case first letter ("captionBeginsWith", "count"; the month
    /// and quarter kinds keep their upper-case "M1" and "Q1"). In the JSON document a kind is a
    /// condition type and an operator: condition type 0 the caption (label) filters, 1 the date
    /// filters, 2 the value filters and 3 the top-10 filters (count, percent, sum), the operator the
    /// kind's place in its group. Condition types below 2 name no data field.
    /// </summary>
    internal static class FilterTypeNames
    {
        private static readonly PivotFilterKind[][] Groups = new PivotFilterKind[][]
        {
            new PivotFilterKind[]
            {
                PivotFilterKind.CaptionBeginsWith, PivotFilterKind.CaptionBetween, PivotFilterKind.CaptionContains,
                PivotFilterKind.CaptionEndsWith, PivotFilterKind.CaptionEqual, PivotFilterKind.CaptionGreaterThan,
                PivotFilterKind.CaptionGreaterThanOrEqual, PivotFilterKind.CaptionLessThan, PivotFilterKind.CaptionLessThanOrEqual,
                PivotFilterKind.CaptionNotBeginsWith, PivotFilterKind.CaptionNotBetween, PivotFilterKind.CaptionNotContains,
                PivotFilterKind.CaptionNotEndsWith, PivotFilterKind.CaptionNotEqual,
            },
            new PivotFilterKind[]
            {
                PivotFilterKind.DateBetween, PivotFilterKind.DateEqual, PivotFilterKind.DateNewerThan,
                PivotFilterKind.DateNewerThanOrEqual, PivotFilterKind.DateNotBetween, PivotFilterKind.DateNotEqual,
                PivotFilterKind.DateOlderThan, PivotFilterKind.DateOlderThanOrEqual, PivotFilterKind.LastMonth,
                PivotFilterKind.LastQuarter, PivotFilterKind.LastWeek, PivotFilterKind.LastYear,
                PivotFilterKind.M1, PivotFilterKind.M2, PivotFilterKind.M3, PivotFilterKind.M4, PivotFilterKind.M5,
                PivotFilterKind.M6, PivotFilterKind.M7, PivotFilterKind.M8, PivotFilterKind.M9, PivotFilterKind.M10,
                PivotFilterKind.M11, PivotFilterKind.M12, PivotFilterKind.NextMonth, PivotFilterKind.NextQuarter,
                PivotFilterKind.NextWeek, PivotFilterKind.NextYear, PivotFilterKind.Q1, PivotFilterKind.Q2,
                PivotFilterKind.Q3, PivotFilterKind.Q4, PivotFilterKind.ThisMonth, PivotFilterKind.ThisQuarter,
                PivotFilterKind.ThisWeek, PivotFilterKind.ThisYear, PivotFilterKind.Today, PivotFilterKind.Tomorrow,
                PivotFilterKind.YearToDate, PivotFilterKind.Yesterday,
            },
            new PivotFilterKind[]
            {
                PivotFilterKind.ValueBetween, PivotFilterKind.ValueEqual, PivotFilterKind.ValueGreaterThan,
                PivotFilterKind.ValueGreaterThanOrEqual, PivotFilterKind.ValueLessThan, PivotFilterKind.ValueLessThanOrEqual,
                PivotFilterKind.ValueNotBetween, PivotFilterKind.ValueNotEqual,
            },
            new PivotFilterKind[]
            {
                PivotFilterKind.Count, PivotFilterKind.Percent, PivotFilterKind.Sum,
            },
        };

        /// <summary>The package name of a filter's kind (the type attribute).</summary>
        public static string GetTypeName(PivotFieldInfo filter)
        {
            return GetTypeName(filter.Kind);
        }

        public static string GetTypeName(PivotFilterKind kind)
        {
            string name = kind.ToString();
            if (name.Length > 1 && char.IsDigit(name[1]))
            {
                return name;
            }
            return char.ToLowerInvariant(name[0]) + name.Substring(1);
        }

        /// <summary>The type name the JSON document writes for the filter (the same as the package's).</summary>
        public static string k(PivotFieldInfo filter)
        {
            return GetTypeName(filter.Kind);
        }

        /// <summary>
        /// Whether the filter is a value filter (a value comparison or a top-10 filter over a data
        /// field), which the field's value-filter clear removes; label and date filters are the others.
        /// </summary>
        public static bool l(PivotFieldInfo filter)
        {
            return IsValueFilter(filter.Kind);
        }

        public static bool IsValueFilter(PivotFilterKind kind)
        {
            int group = GroupOf(kind);
            return group == 2 || group == 3;
        }

        /// <summary>The JSON condition type and operator of a kind; (-1, -1) for Unknown.</summary>
        public static Tuple<int, int> f(PivotFilterKind kind)
        {
            for (int group = 0; group < Groups.Length; group++)
            {
                int index = Array.IndexOf(Groups[group], kind);
                if (index >= 0)
                {
                    return Tuple.Create(group, index);
                }
            }
            return Tuple.Create(-1, -1);
        }

        /// <summary>The kind of a JSON condition type and operator; Unknown when they name none.</summary>
        public static PivotFilterKind a(int conditionType, int filterOperator)
        {
            if (conditionType < 0 || conditionType >= Groups.Length)
            {
                return PivotFilterKind.Unknown;
            }
            PivotFilterKind[] group = Groups[conditionType];
            if (filterOperator < 0 || filterOperator >= group.Length)
            {
                return PivotFilterKind.Unknown;
            }
            return group[filterOperator];
        }

        private static int GroupOf(PivotFilterKind kind)
        {
            return f(kind).Item1;
        }
    }
}
