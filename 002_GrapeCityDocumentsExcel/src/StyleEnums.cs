namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The dynamic filters of an auto filter column: relative to the average or to today's date
    /// (days, weeks, months, quarters, years), or a fixed quarter (Q1..Q4) or month (M1..M12) of
    /// any year.
    /// </summary>
    public enum DynamicFilterType
    {
        None,
        AboveAverage,
        BelowAverage,
        Tomorrow,
        Today,
        Yesterday,
        NextWeek,
        ThisWeek,
        LastWeek,
        NextMonth,
        ThisMonth,
        LastMonth,
        NextQuarter,
        ThisQuarter,
        LastQuarter,
        NextYear,
        ThisYear,
        LastYear,
        YearToDate,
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
    }

    /// <summary>
    /// The kind of a colour scale: two or three colour stops, the preset green scale, or stops set
    /// one by one (Custom). TwoColor and TwoColorScale name the same two-stop scale in the two
    /// versions of the rule code.
    /// </summary>
    public enum ColorScaleType
    {
        Custom,
        TwoColorScale,
        ThreeColorScale,
        MinMaxGreenColorScale,
        TwoColor = TwoColorScale,
    }

    /// <summary>The direction a data bar grows in; Context follows the sheet's direction.</summary>
    public enum DataBarDirection
    {
        Context,
        LeftToRight,
        RightToLeft,
    }

    /// <summary>How a data bar is filled.</summary>
    public enum DataBarFillType
    {
        Solid,
        Gradient,
    }

    /// <summary>Whether a data bar has a border line.</summary>
    public enum DataBarBorderType
    {
        None,
        Solid,
    }

    /// <summary>Whether the bars of negative values take their own colour or the positive one.</summary>
    public enum DataBarNegativeColorType
    {
        Color,
        SameAsPositive,
    }

    /// <summary>
    /// The outcome of a comparison with the average of a range (AboveAverageCondition2's
    /// AboveBelow): above, below, equal or above, equal or below, or a number of standard
    /// deviations above or below.
    /// </summary>
    public enum AboveBelow
    {
        AboveAverage,
        BelowAverage,
        EqualAboveAverage,
        EqualBelowAverage,
        AboveStdDev,
        BelowStdDev,
    }

    /// <summary>The kinds of conditional format a FormatCondition wrapper reports.</summary>
    public enum FormatConditionType
    {
        CellValue,
        Expression,
        ColorScale,
        Databar,
        Top10,
        IconSets,
        UniqueValues,
        TextString,
        BlanksCondition,
        TimePeriod,
        AboveAverageCondition,
        NoBlanksCondition,
        ErrorsCondition,
        NoErrorsCondition,
    }

    /// <summary>
    /// The icons of the built-in icon sets in IconSetConverter's table order: NoCellIcon is 0 and
    /// icon type n is the table's entry n - 1, named after the set and its index.
    /// </summary>
    public enum IconType
    {
        NoCellIcon = 0,
        Icon3Arrows2, Icon3Arrows1, Icon3Arrows0,
        Icon3ArrowsGray2, Icon3ArrowsGray1, Icon3ArrowsGray0,
        Icon3Flags2, Icon3Flags1, Icon3Flags0,
        Icon3TrafficLights12, Icon3TrafficLights11, Icon3TrafficLights10,
        Icon4TrafficLights0,
        Icon3TrafficLights22, Icon3TrafficLights21, Icon3TrafficLights20,
        Icon3Signs1, Icon3Signs0,
        Icon3Symbols2, Icon3Symbols1, Icon3Symbols0,
        Icon3Symbols22, Icon3Symbols21, Icon3Symbols20,
        Icon4Arrows2, Icon4Arrows1,
        Icon4ArrowsGray2, Icon4ArrowsGray1,
        Icon4RedToBlack3, Icon4RedToBlack2, Icon4RedToBlack1, Icon4RedToBlack0,
        Icon5Quarters3, Icon5Quarters2, Icon5Quarters1, Icon5Quarters0,
        Icon5Rating0,
        Icon4Rating0, Icon4Rating1, Icon4Rating2, Icon4Rating3,
        Icon3Stars2, Icon3Stars1, Icon3Stars0,
        Icon3Triangles2, Icon3Triangles1, Icon3Triangles0,
        Icon5Boxes4, Icon5Boxes3, Icon5Boxes2, Icon5Boxes1, Icon5Boxes0,
    }

    /// <summary>Where a cell decoration icon stands in its cell (stored as its number).</summary>
    public enum IconPosition
    {
        Left,
        Right,
        LeftOfText,
        RightOfText,
    }

    /// <summary>
    /// The input method mode a data validation asks for, as the file format names them (parsed
    /// from the file's text without regard to case).
    /// </summary>
    public enum IMEModeType
    {
        NoControl,
        Off,
        On,
        Disabled,
        Hiragana,
        FullKatakana,
        HalfKatakana,
        FullAlpha,
        HalfAlpha,
        FullHangul,
        HalfHangul,
    }

    /// <summary>The form in which a submit-form action sends the fields.</summary>
    public enum FormFieldSubmitFormatType
    {
        Html,
        Fdf,
        Xfdf,
        Pdf,
    }

    /// <summary>
    /// How a template cell fills its range when it expands: not set, overwriting the cells below or
    /// right, filling the range, or inside its container.
    /// </summary>
    internal enum FillMode2
    {
        Unset,
        Overwrite,
        FillRange,
        Container,
    }

    /// <summary>The kind of a cell or shape fill setting.</summary>
    internal enum FillKind
    {
        Solid,
        Gradient,
        Pattern,
    }

    /// <summary>
    /// The marker drawn at a chart series' points.
    /// </summary>
    public enum MarkerStyle
    {
        None,
        Automatic,
        Square,
        Diamond,
        Triangle,
        X,
        Star,
        Dot,
        Dash,
        Circle,
        Plus,
        Picture,
    }
}

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>The shading direction of a two-colour gradient fill (of a shape, a comment, a chart element).</summary>
    public enum GradientStyle
    {
        Horizontal,
        Vertical,
        DiagonalUp,
        DiagonalDown,
        FromCorner,
        FromCenter,
    }

    /// <summary>How a drawing colour is given: not at all, automatic, by RGB or by theme.</summary>
    public enum SolidColorType
    {
        None,
        Automatic,
        RGB,
        Theme,
    }

    /// <summary>The orientation of text in a text frame or an axis label.</summary>
    public enum TextDirection
    {
        Horizontal,
        Vertical,
        Rotate90,
        Rotate270,
        Stacked,
        RotateAll,
    }

    /// <summary>The VML fill types (the names as the vml fill element's type attribute gives them).</summary>
    internal enum FillKind
    {
        solid,
        gradient,
        gradientRadial,
        tile,
        pattern,
        frame,
    }
}

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>The DrawingML path fill modes: how a path's fill is lightened or darkened.</summary>
    internal enum FillModes
    {
        none,
        norm,
        lighten,
        lightenLess,
        darken,
        darkenLess,
    }

    /// <summary>The DrawingML scheme colour names (a:schemeClr val).</summary>
    internal enum OoThemeColorKind
    {
        bg1,
        tx1,
        bg2,
        tx2,
        accent1,
        accent2,
        accent3,
        accent4,
        accent5,
        accent6,
        hlink,
        folHlink,
        phClr,
        dk1,
        lt1,
        dk2,
        lt2,
    }

    /// <summary>How a chart style's colours vary over the series (cs:variation method).</summary>
    internal enum OoColorVariation
    {
        cycle,
        withinLinear,
        acrossLinear,
        withinLinearReversed,
        acrossLinearReversed,
    }

    /// <summary>A text paragraph's horizontal alignment (a:pPr algn).</summary>
    internal enum HorizontalAlignment2
    {
        l,
        ctr,
        r,
        just,
        dist,
    }
}
