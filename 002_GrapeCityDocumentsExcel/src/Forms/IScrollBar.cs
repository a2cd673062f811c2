namespace GrapeCity.Documents.Excel.Forms
{
    /// <summary>
    /// Represents a ScrollBar form control.
    /// </summary>
    public interface IScrollBar : IControl<IScrollBar>, IRangeBase
    {
        /// <summary>
        /// Gets or sets the amount by which the value changes when you click the scroll bar on either side of the slider. The value must range from 1 to 30000.
        /// </summary>
        int LargeChange { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates whether the slider is horizontal or vertical.
        /// </summary>
        FormControlOrientation Orientation { get; set; }
    }
}
