namespace GrapeCity.Documents.Excel.Forms
{
    /// <summary>
    /// Specifies the orientation of a ScrollBar or a Slider.
    /// </summary>
    public enum FormControlOrientation
    {
        /// <summary>
        /// The control has a horizontal orientation.
        /// </summary>
        Horizontal,
        /// <summary>
        /// The control has a vertical orientation.
        /// </summary>
        Vertical
    }
}
