namespace GrapeCity.Documents.Excel.Forms
{
    /// <summary>
    /// Represents a DropDown form control.
    /// </summary>
    public interface IDropDown : IControl<IDropDown>, ISelector<DropDownItem>
    {
        /// <summary>
        /// Gets or sets the number of lines in the drop-down list.
        /// </summary>
        int DropDownLines { get; set; }
    }
}
