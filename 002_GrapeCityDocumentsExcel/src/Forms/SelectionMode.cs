namespace GrapeCity.Documents.Excel.Forms
{
    /// <summary>
    /// Specifies the selection mode of a ListBox control.
    /// </summary>
    public enum SelectionMode
    {
        /// <summary>
        /// Only one item can be selected.
        /// </summary>
        Single,
        /// <summary>
        /// Multiple items can be selected.
        /// </summary>
        Multiple,
        /// <summary>
        /// Only one item can be selected, but the selecting states of two neighbered items can be inverted by using the shift key.
        /// </summary>
        Extended,
    }
}
