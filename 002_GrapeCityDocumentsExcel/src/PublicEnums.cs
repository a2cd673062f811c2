/*
 * Public option enums for the workbook API, covering reference styles, sheet and tab types,
 * sorting, special cells, sparklines, table style elements, theme fonts, totals, validation,
 * alignment, views, pivot filters, properties, save formats, search and printing. Many give each
 * member an explicit integer, so the value a member casts to or from does not depend on order; the
 * rest number from 0 in declared order. Two are [Flags] sets whose non-zero members are single
 * bits, apart from UsedRangeType.All, which combines them.
 */
using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Backed by short instead of int; A1 is 0.
    /// </summary>
    public enum ReferenceStyle : short
    {
        A1 = 0,
        R1C1 = 1,
    }

    public enum SheetType
    {
        Worksheet = 0,
        Chart = 1,
    }

    /// <summary>
    /// Values jump from 1 to 3 and no member has value 2, so casting 2 yields an unnamed
    /// SheetTabType.
    /// </summary>
    public enum SheetTabType
    {
        TableSheet = 0,
        GanttSheet = 1,
        ReportSheet = 3,
    }

    public enum SlicerSortOrder
    {
        Ascending,


        Descending,
    }

    /// <summary>
    /// TextAsNumbers is 0, so an unset field means TextAsNumbers, not Normal.
    /// </summary>
    public enum SortDataOption
    {
        TextAsNumbers = 0,
        Normal = 1,
    }

    public enum SortOnType
    {
        Values = 0,
        CellColor = 1,
        FontColor = 2,
        CellIcon = 3,
    }

    public enum SortOrder
    {
        Ascending = 0,
        Descending = 1,
    }

    public enum SortOrientation
    {
        Rows = 0,
        Columns = 1,
    }

    /// <summary>
    /// Members are single bits and can be combined: Numbers | TextValues is 3, and adding Logical
    /// gives 7; 0x08 is not used.
    /// </summary>
    [Flags]
    public enum SpecialCellsValue
    {
        Errors = 0x10,
        Logical = 0x04,
        Numbers = 0x01,
        TextValues = 0x02,
    }

    public enum SparkScale
    {
        SparkScaleGroup,


        SparkScaleSingle,


        SparkScaleCustom,
    }

    public enum SparkType
    {
        Line,


        Column,


        ColumnStacked100,
    }

    public enum SparklineRowCol
    {
        NonSquare = 0,
        RowsSquare = 1,
        ColumnsSquare = 2,
    }

    /// <summary>
    /// Implicit numbering from 0 in declared order makes AllFormatConditions 0 and CellPicture 12;
    /// inserting a member in the middle shifts every later value.
    /// </summary>
    public enum SpecialCellType
    {
        AllFormatConditions,


        AllValidation,


        Blanks,


        Comments,


        Constants,


        Formulas,


        LastCell,


        SameFormatConditions,


        SameValidation,


        Visible,


        MergedCells,


        Tags,


        CellPicture,
    }

    public enum SpreadJSTabStripPosition
    {
        Bottom = 0,
        Top = 1,
        Left = 2,
        Right = 3,
    }

    public enum SubtotalLocationType
    {
        Top,
        Bottom,
    }

    public enum SummaryColumn
    {
        Right,
        Left,
    }

    public enum SummaryRow
    {
        Below,
        Above,
    }
    /// <summary>
    /// Its 45 members, WholeTable 0 to TimelineSelectedTimeBlockSpace 44, do not line up with
    /// TableStylePart. GrandTotalRow sits at 3 and GrandTotalColumn at 6, so FirstColumn is 4 here
    /// but 3 there, and a plain integer cast between the two enums changes meaning.
    /// </summary>
    public enum TableStyleElementType
    {
        WholeTable,


        HeaderRow,


        TotalRow,


        GrandTotalRow,


        FirstColumn,


        LastColumn,


        GrandTotalColumn,


        FirstRowStripe,


        SecondRowStripe,


        FirstColumnStripe,


        SecondColumnStripe,


        FirstHeaderCell,


        LastHeaderCell,


        FirstTotalCell,


        LastTotalCell,


        FirstSubtotalColumn,


        SecondSubtotalColumn,


        ThirdSubtotalColumn,


        FirstSubtotalRow,


        SecondSubtotalRow,


        ThirdSubtotalRow,


        BlankRow,


        FirstColumnSubheading,


        SecondColumnSubheading,


        ThirdColumnSubheading,


        FirstRowSubheading,


        SecondRowSubheading,


        ThirdRowSubheading,


        PageFieldLabels,


        PageFieldValues,


        UnselectedItemWithData,


        UnselectedItemWithNoData,


        SelectedItemWithData,


        SelectedItemWithNoData,


        HoveredUnselectedItemWithData,


        HoveredSelectedItemWithData,


        HoveredUnselectedItemWithNoData,


        HoveredSelectedItemWithNoData,


        TimelineSelectionLabel,


        TimelineTimeLevel,


        TimelinePeriodLabels1,


        TimelinePeriodLabels2,


        TimelineSelectedTimeBlock,


        TimelineUnselectedTimeBlock,


        TimelineSelectedTimeBlockSpace,
    }
    public enum ThemeFont
    {
        None,


        Major,


        Minor,
    }
    public enum TimePeriods
    {
        Today,


        Yesterday,


        Last7Days,


        ThisWeek,


        LastWeek,


        LastMonth,


        Tomorrow,


        NextWeek,


        NextMonth,


        ThisMonth,
    }

    /// <summary>
    /// Bottom is 0 and Top is 1, so an unset field reads Bottom.
    /// </summary>
    public enum TopBottom
    {
        Bottom = 0,
        Top = 1,
    }

    /// <summary>
    /// Values run 0 to 9 with None at 0 and Custom at 9.
    /// </summary>
    public enum TotalsCalculation
    {
        None = 0,
        Sum = 1,
        Average = 2,
        Count = 3,
        CountNums = 4,
        Min = 5,
        Max = 6,
        StdDev = 7,
        Var = 8,
        Custom = 9,
    }

    /// <summary>
    /// None takes implicit value 0, so the numbers run 0 to 4 with no gap.
    /// </summary>
    public enum UnderlineType
    {
        None,
        Single = 1,
        Double = 2,
        SingleAccounting = 3,
        DoubleAccounting = 4,
    }

    /// <summary>
    /// Each member from Data (1) to Table (65536) is one bit, 2^0 to 2^16; All is 131071, which is
    /// 2^17 - 1, every one of those 17 bits set. A member added at a higher bit is not covered by
    /// All unless All's value is raised as well.
    /// </summary>
    [Flags]
    public enum UsedRangeType
    {
        None = 0,
        Data = 1,
        Style = 2,
        Axis = 4,
        Chart = 8,
        Comment = 16,
        ConditionalFormatting = 32,
        DataValidation = 64,
        Filter = 128,
        Hyperlink = 256,
        Merge = 512,
        Picture = 1024,
        PivotTable = 2048,
        Slicer = 4096,
        Shape = 8192,
        Sort = 16384,
        Sparkline = 32768,
        Table = 65536,
        All = 131071,
    }

    public enum ValidationAlertStyle
    {
        Stop = 0,
        Warning = 1,
        Information = 2,
    }

    public enum ValidationOperator
    {
        Between = 0,
        NotBetween = 1,
        Equal = 2,
        NotEqual = 3,
        Greater = 4,
        Less = 5,
        GreaterEqual = 6,
        LessEqual = 7,
    }

    /// <summary>
    /// Numbered implicitly: Normal 0, Always 1, Minimum 2, Never 3.
    /// </summary>
    public enum ValueQuoteType
    {
        Normal,
        Always,
        Minimum,
        Never,
    }

    public enum VerticalAlignment
    {
        Top = 0,
        Center = 1,
        Bottom = 2,
        Justify = 3,
        Distributed = 4,
    }

    public enum ViewType
    {
        NormalView = 0,
        PageBreakPreview = 1,
        PageLayoutView = 2,
    }

    /// <summary>
    /// Hidden is 0, so an unset field reads Hidden, not Visible.
    /// </summary>
    public enum Visibility
    {
        Hidden = 0,
        Visible = 1,
        VeryHidden = 2,
    }

    /// <summary>
    /// Explicit values run from 0 to 64 without gaps; M1 to M12 are 26 to 37, and Q1 to Q4 are 42
    /// to 45.
    /// </summary>
    public enum PivotFilterType
    {
        CaptionBeginsWith = 0,
        CaptionBetween = 1,
        CaptionContains = 2,
        CaptionEndsWith = 3,
        CaptionEqual = 4,
        CaptionGreaterThan = 5,
        CaptionGreaterThanOrEqual = 6,
        CaptionLessThan = 7,
        CaptionLessThanOrEqual = 8,
        CaptionNotBeginsWith = 9,
        CaptionNotBetween = 10,
        CaptionNotContains = 11,
        CaptionNotEndsWith = 12,
        CaptionNotEqual = 13,
        DateBetween = 14,
        DateEqual = 15,
        DateNewerThan = 16,
        DateNewerThanOrEqual = 17,
        DateNotBetween = 18,
        DateNotEqual = 19,
        DateOlderThan = 20,
        DateOlderThanOrEqual = 21,
        LastMonth = 22,
        LastQuarter = 23,
        LastWeek = 24,
        LastYear = 25,
        M1 = 26,
        M2 = 27,
        M3 = 28,
        M4 = 29,
        M5 = 30,
        M6 = 31,
        M7 = 32,
        M8 = 33,
        M9 = 34,
        M10 = 35,
        M11 = 36,
        M12 = 37,
        NextMonth = 38,
        NextQuarter = 39,
        NextWeek = 40,
        NextYear = 41,
        Q1 = 42,
        Q2 = 43,
        Q3 = 44,
        Q4 = 45,
        ThisMonth = 46,
        ThisQuarter = 47,
        ThisWeek = 48,
        ThisYear = 49,
        Today = 50,
        Tomorrow = 51,
        ValueBetween = 52,
        ValueEqual = 53,
        ValueGreaterThan = 54,
        ValueGreaterThanOrEqual = 55,
        ValueLessThan = 56,
        ValueLessThanOrEqual = 57,
        ValueNotBetween = 58,
        ValueNotEqual = 59,
        YearToDate = 60,
        Yesterday = 61,
        Percent = 62,
        Sum = 63,
        Count = 64,
    }

    /// <summary>
    /// Regular is 0 by implicit numbering; Blank is 3.
    /// </summary>
    public enum PivotLineType
    {
        Regular,


        Subtotal,


        GrandTotal,


        Blank,
    }

    public enum PropertyType
    {
        Number = 0,
        Boolean = 1,
        DateTime = 2,
        String = 3,
        Double = 4,
    }

    public enum ReadingOrder
    {
        Context = 0,
        LeftToRight = 1,
        RightToLeft = 2,
    }

    /// <summary>
    /// Explicit values run 0 to 6; Xlsx is 0, the value of an unset field.
    /// </summary>
    public enum SaveFileFormat
    {
        Xlsx = 0,
        Csv = 1,
        Pdf = 2,
        Xlsm = 3,
        Html = 4,
        Xltx = 5,
        Sjs = 6,
    }

    public enum SearchDirection
    {
        Next = 0,
        Previous = 1,
    }

    public enum SearchOrder
    {
        ByRows = 0,
        ByColumns = 1,
    }

    public enum PrintErrors
    {
        Displayed = 0,
        Blank = 1,
        Dash = 2,
        NA = 3,
    }

    public enum PrintLocation
    {
        NoComments = 0,
        SheetEnd = 1,
        InPlace = 2,
    }

    /// <summary>
    /// Values rise with resolution, from Dpi72 at 0 to Dpi2400 at 7.
    /// </summary>
    public enum PrintQuality
    {
        Dpi72 = 0,
        Dpi96 = 1,
        Dpi144 = 2,
        Dpi200 = 3,
        Dpi300 = 4,
        Dpi600 = 5,
        Dpi1200 = 6,
        Dpi2400 = 7,
    }
}
