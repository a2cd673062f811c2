namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the vertical axis of the sparkline group.
    /// </summary>
    public interface ISparkVerticalAxis
    {
        /// <summary>
        /// Gets and sets the user Max scale value.
        /// </summary>
        double CustomMaxScaleValue { get; set; }

        /// <summary>
        /// Gets and sets the user Min scale value.
        /// </summary>
        double CustomMinScaleValue { get; set; }

        /// <summary>
        /// Specify the axis type.
        /// </summary>
        SparkScale MaxScaleType { get; set; }

        /// <summary>
        /// Specify the axis type.
        /// </summary>
        SparkScale MinScaleType { get; set; }
  }
}
