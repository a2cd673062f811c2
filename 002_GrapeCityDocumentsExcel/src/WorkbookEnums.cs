using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Where a size is measured for: the screen, a PDF page, or whole device pixels.
    /// </summary>
    internal enum RenderTarget
    {
        Screen,
        Pdf,
        Pixel,
    }

    /// <summary>
    /// The kind of an auto filter criterion.
    /// </summary>
    public enum AutoFilterOperator
    {
        None,
        And,
        Or,
        Top10Items,
        Bottom10Items,
        Top10Percent,
        Bottom10Percent,
        Values,
        CellColor,
        FontColor,
        Icon,
        Dynamic,
        NoFill,
        AutomaticFontColor,
        NoIcon,
    }

    /// <summary>
    /// A theme color. The values are the theme indexes that spreadsheet files store, where 0 is
    /// the first light color (background 1) and 1 the first dark color (text 1); None is no theme
    /// color.
    /// </summary>
    public enum ThemeColor
    {
        None = -1,
        Light1 = 0,
        Dark1 = 1,
        Light2 = 2,
        Dark2 = 3,
        Accent1 = 4,
        Accent2 = 5,
        Accent3 = 6,
        Accent4 = 7,
        Accent5 = 8,
        Accent6 = 9,
        Hyperlink = 10,
        FollowedHyperlink = 11,
    }

    /// <summary>
    /// The subtotals a pivot field shows; several can be set at once.
    /// </summary>
    [Flags]
    public enum SubtotalType
    {
        None = 0,
        Automatic = 1,
        Sum = 1 << 1,
        Count = 1 << 2,
        Average = 1 << 3,
        Max = 1 << 4,
        Min = 1 << 5,
        Product = 1 << 6,
        CountNums = 1 << 7,
        StdDev = 1 << 8,
        StdDevP = 1 << 9,
        Var = 1 << 10,
        VarP = 1 << 11,
    }

    /// <summary>
    /// How the values of a pivot data field are summed up.
    /// </summary>
    public enum ConsolidationFunction
    {
        Sum,
        Count,
        Average,
        Max,
        Min,
        Product,
        CountNums,
        StdDev,
        StdDevp,
        Var,
        Varp,
        DistinctCount,
        Unknown,
    }

    /// <summary>
    /// The calculation a pivot data field shows its values with.
    /// </summary>
    public enum PivotFieldCalculation
    {
        NoAdditionalCalculation,
        DifferenceFrom,
        PercentOf,
        PercentDifferenceFrom,
        RunningTotal,
        PercentOfRow,
        PercentOfColumn,
        PercentOfTotal,
        Index,
        PercentOfParentRow,
        PercentOfParentColumn,
        PercentOfParent,
        PercentRunningTotal,
        RankAscending,
        RankDecending,
        Every,
    }

    /// <summary>
    /// How a chart plots empty cells.
    /// </summary>
    public enum DisplayBlanksAs
    {
        NotPlotted,
        Zero,
        Interpolated,
    }

    /// <summary>
    /// The kind of data a validation accepts, in the order of the file format's type list.
    /// </summary>
    public enum ValidationType
    {
        None,
        Whole,
        Decimal,
        List,
        Date,
        Time,
        TextLength,
        Custom,
    }

    /// <summary>
    /// What a copy pastes; the parts can be combined.
    /// </summary>
    [Flags]
    public enum PasteType
    {
        Default = 0,
        Values = 1,
        Formulas = 1 << 1,
        Formats = 1 << 2,
        NumberFormats = 1 << 3,
        ColumnWidths = 1 << 4,
        RowHeights = 1 << 5,
    }

    /// <summary>
    /// Where cells move when cells are inserted.
    /// </summary>
    public enum InsertShiftDirection
    {
        Auto,
        Down,
        Right,
    }

    /// <summary>
    /// Where cells move when cells are deleted.
    /// </summary>
    public enum DeleteShiftDirection
    {
        Auto,
        Left,
        Up,
    }

    /// <summary>
    /// How a background picture fills its cell.
    /// </summary>
    public enum BackgroundImageLayout
    {
        Stretch,
        Center,
        Zoom,
        None,
    }

    /// <summary>
    /// The area of a pivot table a field is in.
    /// </summary>
    public enum PivotFieldOrientation
    {
        Hidden,
        RowField,
        ColumnField,
        PageField,
        DataField,
    }

    /// <summary>
    /// The window a hyperlink opens in.
    /// </summary>
    public enum HyperLinkTargetType
    {
        Blank,
        Self,
        Parent,
        Top,
    }

    /// <summary>
    /// When formulas are recalculated.
    /// </summary>
    public enum CalculationMode
    {
        Automatic,
        Semiautomatic,
        Manual,
    }

    /// <summary>
    /// What happens to a formula that cannot be parsed while a file is read.
    /// </summary>
    public enum InvalidFormulaHandling
    {
        Throw,
        Preserve,
        Discard,
        DiscardFormulaOnly,
    }

    /// <summary>
    /// The edges and inner lines of a range's borders.
    /// </summary>
    public enum BordersIndex
    {
        EdgeLeft,
        EdgeTop,
        EdgeBottom,
        EdgeRight,
        InsideVertical,
        InsideHorizontal,
        DiagonalDown,
        DiagonalUp,
    }

    /// <summary>
    /// The pattern of a cell fill.
    /// </summary>
    public enum Pattern
    {
        Automatic = -1,
        None = 0,
        Solid,
        Gray50,
        Gray75,
        Gray25,
        Horizontal,
        Vertical,
        Down,
        Up,
        Checker,
        SemiGray75,
        LightHorizontal,
        LightVertical,
        LightDown,
        LightUp,
        Grid,
        CrissCross,
        Gray16,
        Gray8,
        LinearGradient,
        RectangularGradient,
    }

    /// <summary>
    /// How the threshold of a color scale, data bar or icon set is given.
    /// </summary>
    public enum ConditionValueTypes
    {
        None,
        Number,
        LowestValue,
        HighestValue,
        Percent,
        Formula,
        Percentile,
        AutomaticMin,
        AutomaticMax,
    }

    /// <summary>
    /// The kind of value a custom function parameter or result takes.
    /// </summary>
    public enum FunctionValueType
    {
        Number,
        Text,
        Boolean,
        Object,
        Variant,
    }
}
