namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents points of the sparkline group.
    /// </summary>
    public interface ISparkPoints
    {
        /// <summary>
        /// Gets the first ISparkColor object.
        /// </summary>
        ISparkColor Firstpoint { get;}

        /// <summary>
        /// Gets the high ISparkColor object.
        /// </summary>
        ISparkColor Highpoint { get;}
        /// <summary>
        /// Gets the last ISparkColor object.
        /// </summary>
        ISparkColor Lastpoint { get;}

        /// <summary>
        /// Gets the low ISparkColor object.
        /// </summary>
        ISparkColor Lowpoint { get;}

        /// <summary>
        /// Gets the markers ISparkColor object.
        /// </summary>
        ISparkColor Markers { get;}

        /// <summary>
        /// Gets the negative ISparkColor object.
        /// </summary>
        ISparkColor Negative { get;}
  }
}
