namespace GrapeCity.Documents.Excel.Forms
{
    /// <summary>
    /// Represents a form control with text content.
    /// </summary>
    public interface IContentControl : IControl
    {
        /// <summary>
        /// Gets or sets a value indicating whether the text of the control is locked.
        /// </summary>
        bool LockedText { get; set; }

        /// <summary>
        /// Gets or sets the text of the control.
        /// </summary>
        string Text { get; set; }
    }
}
