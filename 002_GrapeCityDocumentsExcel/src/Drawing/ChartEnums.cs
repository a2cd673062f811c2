namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The chart types a chart or one of its series can take. Zero is no type: the chart and the
    /// series treat default(ChartType) as "not set" and refuse it as a new type.
    /// </summary>
    public enum ChartType
    {
        ColumnClustered = 1,
        ColumnStacked,
        ColumnStacked100,
        Column3D,
        ColumnClustered3D,
        ColumnStacked3D,
        ColumnStacked1003D,
        BarClustered,
        BarStacked,
        BarStacked100,
        BarClustered3D,
        BarStacked3D,
        BarStacked1003D,
        Line,
        LineStacked,
        LineStacked100,
        LineMarkers,
        LineMarkersStacked,
        LineMarkersStacked100,
        Line3D,
        Pie,
        Pie3D,
        PieOfPie,
        PieExploded,
        PieExploded3D,
        BarOfPie,
        Doughnut,
        DoughnutExploded,
        Area,
        AreaStacked,
        AreaStacked100,
        Area3D,
        AreaStacked3D,
        AreaStacked1003D,
        XYScatter,
        XYScatterLines,
        XYScatterLinesNoMarkers,
        XYScatterSmooth,
        XYScatterSmoothNoMarkers,
        Bubble,
        Bubble3DEffect,
        Radar,
        RadarMarkers,
        RadarFilled,
        Surface,
        SurfaceWireframe,
        SurfaceTopView,
        SurfaceTopViewWireframe,
        StockHLC,
        StockOHLC,
        StockVHLC,
        StockVOHLC,
        Combo,
        Treemap,
        Sunburst,
        Histogram,
        Pareto,
        BoxWhisker,
        Waterfall,
        Funnel,
        RegionMap,
    }

    /// <summary>The axis group a series or an axis belongs to.</summary>
    public enum AxisGroup
    {
        Primary = 1,
        Secondary,
    }

    /// <summary>
    /// Where the other axis crosses an axis: automatically, at the maximum or the minimum, or at
    /// a given value (Custom; Value is its other version's name).
    /// </summary>
    public enum AxisCrosses
    {
        Automatic,
        Maximum,
        Minimum,
        Custom,
        Value = Custom,
    }

    /// <summary>Where a chart's legend stands.</summary>
    public enum LegendPosition
    {
        Bottom,
        Corner,
        Custom,
        Left,
        Right,
        Top,
    }

    /// <summary>The kind of a chart axis.</summary>
    public enum AxisType
    {
        Category,
        Value,
        SeriesAxis,
    }

    /// <summary>How the length of an error bar is given.</summary>
    public enum ErrorBarType
    {
        Custom,
        FixedValue,
        Percentage,
        StDev,
        StError,
    }

    /// <summary>Which side of a data point an error bar is drawn to.</summary>
    public enum ErrorBarInclude
    {
        Both,
        Minus,
        None,
        Plus,
    }

    /// <summary>The regression a trendline is fitted by.</summary>
    public enum TrendlineType
    {
        Exponential,
        Linear,
        Logarithmic,
        MovingAvg,
        Polynomial,
        Power,
    }

    /// <summary>How the bins of a histogram series are made.</summary>
    public enum BinsType
    {
        BinsTypeAutomatic,
        BinsTypeCategorical,
        BinsTypeBinCount,
        BinsTypeBinSize,
    }

    /// <summary>
    /// The chart groups a chart keeps its series in: one group per plot kind, 2D and 3D apart.
    /// </summary>
    internal enum ChartGroupType
    {
        AreaGroup,
        Area3DGroup,
        BarGroup,
        Bar3DGroup,
        ColumnGroup,
        Column3DGroup,
        LineGroup,
        Line3DGroup,
        PieGroup,
        Pie3DGroup,
        DoughnutGroup,
        RadarGroup,
        SurfaceGroup,
        XYGroup,
        OtherGroup,
    }

    /// <summary>The part of a chart a change notice is about.</summary>
    internal enum ChartChangeTarget
    {
        SeriesCollection,
        Series,
        Point,
        CategoryAxis,
        ChartGroup,
    }
}

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>The legend positions of the chart schema (ST_LegendPos).</summary>
    internal enum AxisPosition2
    {
        b,
        tr,
        l,
        r,
        t,
    }

    /// <summary>How empty cells are plotted (ST_DispBlanksAs).</summary>
    internal enum BlanksAs
    {
        span,
        gap,
        zero,
    }

    /// <summary>
    /// The layouts of an extended (chartex) chart (the series' layoutId). The first one is the
    /// default value.
    /// </summary>
    internal enum ChartExType
    {
        boxWhisker,
        clusteredColumn,
        funnel,
        paretoLine,
        regionMap,
        sunburst,
        treemap,
        waterfall,
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>Where the axis of a data bar stands in its cell.</summary>
    public enum DataBarAxisPosition
    {
        Automatic,
        Midpoint,
        None,
    }

    /// <summary>The direction a pivot layout walks: along a row or down a column.</summary>
    internal enum AxisDirection
    {
        Row,
        Column,
    }
}
