namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the horizontal axis of the sparkline group.
    /// </summary>
    public interface ISparkHorizontalAxis
    {
        /// <summary>
        /// Gets the ISparkColor object.
        /// </summary>
        ISparkColor Axis { get;}

        /// <summary>
        /// Specify whether the horizontal axis using date axis or not.
        /// </summary>
        bool IsDateAxis { get;}

        /// <summary>
        /// Specify whether plot order is display by right to left of the sparkline group or not.
        /// </summary>
        bool RightToLeftPlotOrder { get; set; }
  }
}
