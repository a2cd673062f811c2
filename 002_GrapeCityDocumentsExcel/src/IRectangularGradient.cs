namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the gradient used for fill.
    /// </summary>
    public interface IRectangularGradient
    {
        /// <summary>
        /// Gets the IColorStops object.
        /// </summary>
        IColorStops ColorStops { get;}

        /// <summary>
        /// Gets or sets the ratio in the gradient used for fill.
        /// </summary>
        double Bottom { get; set; }

        /// <summary>
        /// Gets or sets the ratio in the gradient used for fill.
        /// </summary>
        double Left { get; set; }

        /// <summary>
        /// Gets or sets the ratio in the gradient used for fill.
        /// </summary>
        double Right { get; set; }

        /// <summary>
        /// Gets or sets the ratio in the gradient used for fill.
        /// </summary>
        double Top { get; set; }
  }
}
