namespace GrapeCity.Documents.Excel.Forms
{
    /// <summary>
    /// Represents an OptionButton form control.
    /// </summary>
    public interface IOptionButton : IControl<IOptionButton>, IContentControl, ICellLinkControl<bool>
    {
        /// <summary>
        /// A GroupBox that contains the current option button.
        /// </summary>
        IGroupBox GroupBox { get; }

        /// <summary>
        /// Specifies whether the option button is checked.
        /// </summary>
        bool IsChecked { get; set; }
    }
}
