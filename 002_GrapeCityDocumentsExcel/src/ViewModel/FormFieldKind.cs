namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// Specifies the kind of a form field.
    /// </summary>
    internal enum FormFieldKind
    {
        /// <summary>
        /// Indicates the field is a check box.
        /// </summary>
        CheckBox,
        /// <summary>
        /// Indicates the field is a text field.
        /// </summary>
        TextBox,
        /// <summary>
        /// Indicates the field is a list box.
        /// </summary>
        ListBox,
        /// <summary>
        /// Indicates the field is a combo box.
        /// </summary>
        ComboBox,
        /// <summary>
        /// Indicates the field is a radio button item.
        /// </summary>
        RadioButtonItem,
        /// <summary>
        /// Indicates the field is a radio button group.
        /// </summary>
        RadioButtonGroup,
        /// <summary>
        /// Indicates the field is a button field with no visible Off state.
        /// </summary>
        PushButton,
        /// <summary>
        /// Indicates the field is a signature field.
        /// </summary>
        Signature
    }
}
