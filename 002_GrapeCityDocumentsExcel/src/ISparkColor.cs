namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the color of the sparkline group.
    /// </summary>
    public interface ISparkColor
    {
        /// <summary>
        /// Gets a IFormatColor object.
        /// </summary>
        IFormatColor Color { get;}

        /// <summary>
        /// Indicate whether color of the sparkline group is visible or not.
        /// </summary>
        bool Visible { get; set; }
  }
}
