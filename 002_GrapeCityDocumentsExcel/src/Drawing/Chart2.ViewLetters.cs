namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The chart under the letters the chart view code (ChartOptionsBuilder) reads it by: m its axes,
    /// j its chart type, ab how it shows blank cells (BlankCellDisplay).
    /// </summary>
    internal partial class Chart2
    {
        internal AxisCollection m => this.Axes;

        internal ChartType j => this.ChartType;

        internal DisplayBlanksAs ab => this.BlankCellDisplay;
    }

    /// <summary>The chart's axes: a(type, group) finds the axis of that type in that group (GetAxis), as the data labels' number format reads it.</summary>
    internal partial class AxisCollection
    {
        public Axis2 a(AxisType type, AxisGroup axisGroup) => this.GetAxis(type, axisGroup);
    }
}
