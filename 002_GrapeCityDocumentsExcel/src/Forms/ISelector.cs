namespace GrapeCity.Documents.Excel.Forms
{
    /// <summary>
    /// Represents a selector with list items.
    /// </summary>
    public interface ISelector : IControl, ICellLinkControl<int>
    {
        /// <summary>
        /// Gets or sets the item source Range.
        /// </summary>
        IRange ItemsSourceRange { get; set; }

        /// <summary>
        /// Gets or sets the index of the selected item.
        /// </summary>
        int SelectedIndex { get; set; }
    }

    /// <summary>
    /// Represents a selector with items.
    /// </summary>
    /// <typeparam name="T">The type of the items.</typeparam>
    public interface ISelector<T> : ISelector, IControl, ICellLinkControl<int> where T : SelectorItem
    {
        /// <summary>
        /// Gets all items.
        /// </summary>
        System.Collections.Generic.IList<T> Items { get; }

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        T SelectedItem { get; set; }
    }
}
