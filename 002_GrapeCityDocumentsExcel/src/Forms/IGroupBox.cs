namespace GrapeCity.Documents.Excel.Forms
{
    /// <summary>
    /// Represents a group box form control.
    /// </summary>
    public interface IGroupBox : IControl<IGroupBox>, IContentControl
    {
        /// <summary>
        /// True if the shading gives the appearance of a three-dimensional object, otherwise, False.
        /// </summary>
        bool Display3DShading { get; set; }
    }
}
