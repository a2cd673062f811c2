using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Forms
{
    /// <summary>
    /// Represents a ListBox form control.
    /// </summary>
    public interface IListBox : IControl<IListBox>, ISelector<ListBoxItem>
    {
        /// <summary>
        /// Gets or sets the selection mode of a list box.
        /// </summary>
        SelectionMode SelectionMode { get; set; }

        /// <summary>
        /// Gets all selected items in the current list box.
        /// </summary>
        ICollection<ListBoxItem> SelectedItems { get; }
    }
}
