namespace GrapeCity.Documents.Excel.Forms
{
    /// <summary>
    /// Represents a cell linked form control.
    /// </summary>
    public interface ICellLinkControl : IControl
    {
        /// <summary>
        /// True if the shading gives the appearance of a three-dimensional object, otherwise, False.
        /// </summary>
        bool Display3DShading { get; set; }

        /// <summary>
        /// Gets the linked cell range of the control.
        /// </summary>
        IRange LinkedCell { get; set; }
    }

    /// <summary>
    /// Represents a cell linked form control with a value.
    /// </summary>
    /// <typeparam name="T">The type of the control value.</typeparam>
    public interface ICellLinkControl<T> : ICellLinkControl
    {
        /// <summary>
        /// Gets the value of the control.
        /// </summary>
        T Value { get; set; }
    }
}
