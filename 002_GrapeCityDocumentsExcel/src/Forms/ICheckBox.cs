namespace GrapeCity.Documents.Excel.Forms
{
    /// <summary>
    /// Represents a CheckBox form control.
    /// </summary>
    public interface ICheckBox : IControl<ICheckBox>, IContentControl, ICellLinkControl<bool?>
    {
        /// <summary>
        /// Specifies whether the element is checked.
        /// </summary>
        bool? IsChecked { get; set; }
    }
}
