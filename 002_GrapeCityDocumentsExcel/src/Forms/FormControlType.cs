namespace GrapeCity.Documents.Excel.Forms
{
    /// <summary>
    /// The FormControlType enum is used to indicate the type of a form control.
    /// </summary>
    public enum FormControlType
    {
        /// <summary>
        /// Indicates a button form control.
        /// </summary>
        Button,
        /// <summary>
        /// Indicates a checkbox form control.
        /// </summary>
        CheckBox,
        /// <summary>
        /// Indicates a dropdown list form control.
        /// </summary>
        DropDown,
        /// <summary>
        /// Indicates a group box form control.
        /// </summary>
        GroupBox,
        /// <summary>
        /// Indicates a label form control.
        /// </summary>
        Label,
        /// <summary>
        /// Indicates a list box control.
        /// </summary>
        ListBox,
        /// <summary>
        /// Indicates an option button form control.
        /// </summary>
        OptionButton,
        /// <summary>
        /// Indicates a scroll bar form control.
        /// </summary>
        ScrollBar,
        /// <summary>
        /// Indicates a spinner form control.
        /// </summary>
        Spinner
    }
}
