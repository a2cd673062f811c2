using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The auto filter a pivot filter's criteria sit in (the filter's z: one column, whose filter
    /// is applied to the captions of a field's items or to the aggregates of an axis's items),
    /// made from the filter's kind and values where no &lt;autoFilter&gt; was read with it: the
    /// caption, date and value comparisons become custom conditions ("between" two of them, "not
    /// between" either of two), the relative date kinds a dynamic filter, and the count, percent
    /// and sum kinds a top-10 filter (the sum kind keeps the items whose values add up to the amount).
    /// </summary>
    internal static class PivotFilterCriteria
    {
        public static AutoFilterColumn CreateColumn(PivotFilterKind kind, string value1, string value2, bool isTop, double amount)
        {
            AutoFilterColumn column = new AutoFilterColumn();
            column.Range = new CellRange5(0, 0, 1, 1);
            column.Items[0].Filter = Create(kind, value1, value2, isTop, amount);
            return column;
        }

        public static FilterCriteria Create(PivotFilterKind kind, string value1, string value2, bool isTop, double amount)
        {
            switch (kind)
            {
                case PivotFilterKind.Count:
                case PivotFilterKind.Percent:
                case PivotFilterKind.Sum:
                    {
                        Top10Filter top = new Top10Filter(-1, kind == PivotFilterKind.Percent, isTop);
                        top.Amount = amount;
                        top.AccumulateSum = kind == PivotFilterKind.Sum;
                        return top;
                    }
                case PivotFilterKind.CaptionBeginsWith:
                    return Conditions(AutoFilterOperator.And, "=" + value1 + "*");
                case PivotFilterKind.CaptionNotBeginsWith:
                    return Conditions(AutoFilterOperator.And, "<>" + value1 + "*");
                case PivotFilterKind.CaptionEndsWith:
                    return Conditions(AutoFilterOperator.And, "=*" + value1);
                case PivotFilterKind.CaptionNotEndsWith:
                    return Conditions(AutoFilterOperator.And, "<>*" + value1);
                case PivotFilterKind.CaptionContains:
                    return Conditions(AutoFilterOperator.And, "=*" + value1 + "*");
                case PivotFilterKind.CaptionNotContains:
                    return Conditions(AutoFilterOperator.And, "<>*" + value1 + "*");
                case PivotFilterKind.CaptionEqual:
                case PivotFilterKind.DateEqual:
                case PivotFilterKind.ValueEqual:
                    return Conditions(AutoFilterOperator.And, "=" + value1);
                case PivotFilterKind.CaptionNotEqual:
                case PivotFilterKind.DateNotEqual:
                case PivotFilterKind.ValueNotEqual:
                    return Conditions(AutoFilterOperator.And, "<>" + value1);
                case PivotFilterKind.CaptionGreaterThan:
                case PivotFilterKind.DateNewerThan:
                case PivotFilterKind.ValueGreaterThan:
                    return Conditions(AutoFilterOperator.And, ">" + value1);
                case PivotFilterKind.CaptionGreaterThanOrEqual:
                case PivotFilterKind.DateNewerThanOrEqual:
                case PivotFilterKind.ValueGreaterThanOrEqual:
                    return Conditions(AutoFilterOperator.And, ">=" + value1);
                case PivotFilterKind.CaptionLessThan:
                case PivotFilterKind.DateOlderThan:
                case PivotFilterKind.ValueLessThan:
                    return Conditions(AutoFilterOperator.And, "<" + value1);
                case PivotFilterKind.CaptionLessThanOrEqual:
                case PivotFilterKind.DateOlderThanOrEqual:
                case PivotFilterKind.ValueLessThanOrEqual:
                    return Conditions(AutoFilterOperator.And, "<=" + value1);
                case PivotFilterKind.CaptionBetween:
                case PivotFilterKind.DateBetween:
                case PivotFilterKind.ValueBetween:
                    return Conditions(AutoFilterOperator.And, ">=" + value1, "<=" + value2);
                case PivotFilterKind.CaptionNotBetween:
                case PivotFilterKind.DateNotBetween:
                case PivotFilterKind.ValueNotBetween:
                    return Conditions(AutoFilterOperator.Or, "<" + value1, ">" + value2);
                case PivotFilterKind.Unknown:
                    return null;
                default:
                    {
                        DynamicFilterType dynamicType;
                        if (Enum.TryParse(kind.ToString(), out dynamicType))
                        {
                            return new DynamicFilter(dynamicType);
                        }
                        return null;
                    }
            }
        }

        private static FilterCriteria Conditions(AutoFilterOperator op, string first, string second = null)
        {
            CustomFilter filter = new CustomFilter(op);
            filter.ParseCriteria(first);
            if (second != null)
            {
                filter.ParseCriteria(second);
            }
            return filter;
        }
    }
}
