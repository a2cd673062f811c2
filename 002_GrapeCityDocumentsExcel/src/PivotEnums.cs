/*
 * Enumerations shared by the pivot-table code: field-button kinds for layout conditions, cache
 * source kinds, sort orders, filter operators and metrics, filter categories, layout forms and
 * field axes. All of them except PivotLayoutForm are internal.
 */
namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// PivotTableModel sets a condition's Mode to Button for field-button cells, to Origin and
    /// TopRight for the corner blocks, and to Normal for page values, labels and data cells. None
    /// is 0, so it is the default.
    /// </summary>
    internal enum FieldButtonMode
    {
        None = 0,
        Normal,
        Data,
        All,
        Origin,
        Button,
        TopRight,
    }


    internal enum PivotCacheSourceType
    {
        Worksheet = 0,
        Consolidation,
        External,
        Scenario
    }


    /// <summary>
    /// Single-letter codes in declared order from 0; reordering changes their numeric values.
    /// </summary>
    internal enum PivotAxisCode
    {
        B = 0,
        D,
        E,
        M,
        N,
        S,
    }


    internal enum PivotSortType
    {
        None = 0,
        Ascending,
        Descending,
        AscendingAlpha,
        DescendingAlpha,
        AscendingNatural,
        DescendingNatural,
    }


    /// <summary>
    /// With no explicit values, members count from 0 in declared order, so EqualsTo is the default.
    /// </summary>
    internal enum NumericFilterOperator
    {

        EqualsTo,


        NotEqualsTo,


        GreaterThan,


        GreaterThanOrEqualsTo,


        LessThan,


        LessThanOrEqualsTo,


        Between,


        NotBetween,
    }


    internal enum TopNMetric
    {


        Count,


        Percent,


        Sum,
    }



    internal enum TextFilterOperator
    {
        EqualsTo,
        NotEqualsTo,
        BeginsWith,
        DoesNotBeginWith,
        EndsWith,
        DoesNotEndWith,
        Contains,
        DoesNotContain,
        GreaterThan,
        GreaterThanOrEqualsTo,
        LessThan,
        LessThanOrEqualsTo,
        Between,
        NotBetween,
    }


    internal enum DateFilterOperator
    {
        EqualsTo,
        NotEqualsTo,
        Before,
        BeforeEqualsTo,
        After,
        AfterEqualsTo,
        Between,
        NotBetween,
        Today,
        Yesterday,
        Tomorrow,
        Last7Days,
        ThisMonth,
        LastMonth,
        NextMonth,
        ThisWeek,
        LastWeek,
        NextWeek,
        NextQuarter,
        ThisQuarter,
        LastQuarter,
        NextYear,
        ThisYear,
        LastYear,
        Q1,
        Q2,
        Q3,
        Q4,
        M1,
        M2,
        M3,
        M4,
        M5,
        M6,
        M7,
        M8,
        M9,
        M10,
        M11,
        M12,
        YearToDate,
        DateToDate,
    }


    /// <summary>
    /// Top and Bottom are +1 and -1, so the value can serve as a sign multiplier.
    /// </summary>
    internal enum TopBottomDirection
    {



        Top = 1,



        Bottom = -1,
    }


    /// <summary>
    /// Groups pivot filters into caption, date, value and top-10 kinds.
    /// </summary>
    internal enum PivotFilterCategory
    {


        Caption,


        Date,


        Value,


        Top10,
    }


    /// <summary>
    /// This is the only public enum here, and Compact is 0 and so the default. PivotTableModel's
    /// IsCompactForm, IsOutlineForm and IsTabularForm derive the same three forms from its own
    /// flags.
    /// </summary>
    public enum PivotLayoutForm
    {
        Compact,
        Outline,
        Tabular
    }


    /// <summary>
    /// None comes last, so its value is 2 and default(FieldAxis) is Row, not None.
    /// </summary>
    internal enum FieldAxis
    {


        Row,


        Column,


        None,
    }
}
