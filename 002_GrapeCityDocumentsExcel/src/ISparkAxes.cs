namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the axes of the sparkline group.
    /// </summary>
    public interface ISparkAxes
    {
        /// <summary>
        /// Gets the horizontal axis.
        /// </summary>
        ISparkHorizontalAxis Horizontal { get;}

        /// <summary>
        /// Gets the vertical axis.
        /// </summary>
        ISparkVerticalAxis Vertical { get;}
  }
}
