namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>Where the tick marks of a chart axis stand against the axis line.</summary>
    public enum TickMark
    {
        None,
        Inside,
        Outside,
        Cross,
    }

    /// <summary>Where the tick labels of a chart axis stand: nowhere, at the low or high end of the other axis, or next to the axis.</summary>
    public enum TickLabelPosition
    {
        None,
        Low,
        High,
        NextToAxis,
    }

    /// <summary>The unit of the scale of a date axis.</summary>
    public enum TimeUnit
    {
        Days,
        Months,
        Years,
    }

    /// <summary>How the values of a value axis are scaled.</summary>
    public enum ScaleType
    {
        Linear,
        Logarithmic,
    }
}
