using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Forms
{
    /// <summary>
    /// Represents a collection of form controls.
    /// </summary>
    public interface IControlCollection : IReadOnlyList<IControl>
    {
        /// <summary>
        /// Gets a form control included in the current page by its name.
        /// </summary>
        /// <param name="name">the control name to find.</param>
        /// <returns>a control with the given name, null if not found.</returns>
        IControl this[string name] { get; }

        /// <summary>
        /// Adds a Button form control.
        /// </summary>
        /// <param name="left">The distance, in points, from the left edge of the control to the left edge of cell A1 on the worksheet.</param>
        /// <param name="top">The distance, in points, from the top edge of the control to the top edge of cell A1.</param>
        /// <param name="width">The width, in points, of the button.</param>
        /// <param name="height">The height, in points, of the button.</param>
        /// <returns>a Button form control</returns>
        IButton AddButton(double left, double top, double width, double height);

        /// <summary>
        /// Adds a DropDown form control.
        /// </summary>
        /// <param name="left">The distance, in points, from the left edge of the control to the left edge of cell A1 on the worksheet.</param>
        /// <param name="top">The distance, in points, from the top edge of the control to the top edge of cell A1.</param>
        /// <param name="width">The width, in points, of the list box.</param>
        /// <param name="height">The height, in points, of the list box.</param>
        /// <returns>a DropDown form control.</returns>
        IDropDown AddDropDown(double left, double top, double width, double height);

        /// <summary>
        /// Adds a CheckBox form control.
        /// </summary>
        /// <param name="left">The distance, in points, from the left edge of the control to the left edge of cell A1 on the worksheet.</param>
        /// <param name="top">The distance, in points, from the top edge of the control to the top edge of cell A1.</param>
        /// <param name="width">The width, in points, of the checkbox.</param>
        /// <param name="height">The height, in points, of the checkbox.</param>
        /// <returns>a CheckBox form control.</returns>
        ICheckBox AddCheckBox(double left, double top, double width, double height);

        /// <summary>
        /// Adds a Spinner form control.
        /// </summary>
        /// <param name="left">The distance, in points, from the left edge of the control to the left edge of cell A1 on the worksheet.</param>
        /// <param name="top">The distance, in points, from the top edge of the control to the top edge of cell A1.</param>
        /// <param name="width">The width, in points, of the list box.</param>
        /// <param name="height">The height, in points, of the list box.</param>
        /// <returns>a Spinner form control.</returns>
        ISpinner AddSpinner(double left, double top, double width, double height);

        /// <summary>
        /// Adds a ListBox form control.
        /// </summary>
        /// <param name="left">The distance, in points, from the left edge of the control to the left edge of cell A1 on the worksheet.</param>
        /// <param name="top">The distance, in points, from the top edge of the control to the top edge of cell A1.</param>
        /// <param name="width">The width, in points, of the list box.</param>
        /// <param name="height">The height, in points, of the list box.</param>
        /// <returns>a ListBox form control.</returns>
        IListBox AddListBox(double left, double top, double width, double height);

        /// <summary>
        /// Adds an OptionButton form control.
        /// </summary>
        /// <param name="left">The distance, in points, from the left edge of the control to the left edge of cell A1 on the worksheet.</param>
        /// <param name="top">The distance, in points, from the top edge of the control to the top edge of cell A1.</param>
        /// <param name="width">The width, in points, of the option button.</param>
        /// <param name="height">The height, in points, of the option button.</param>
        /// <returns>an OptionButton form control</returns>
        IOptionButton AddOptionButton(double left, double top, double width, double height);

        /// <summary>
        /// Adds a GroupBox form control.
        /// </summary>
        /// <param name="left">The distance, in points, from the left edge of the control to the left edge of cell A1 on the worksheet.</param>
        /// <param name="top">The distance, in points, from the top edge of the control to the top edge of cell A1.</param>
        /// <param name="width">The width, in points, of the group box.</param>
        /// <param name="height">The height, in points, of the group box.</param>
        /// <returns>a GroupBox form control.</returns>
        IGroupBox AddGroupBox(double left, double top, double width, double height);

        /// <summary>
        /// Adds a Label form control.
        /// </summary>
        /// <param name="left">The distance, in points, from the left edge of the control to the left edge of cell A1 on the worksheet.</param>
        /// <param name="top">The distance, in points, from the top edge of the control to the top edge of cell A1.</param>
        /// <param name="width">The width, in points, of the label.</param>
        /// <param name="height">The height, in points, of the label.</param>
        /// <returns>a Label form control.</returns>
        ILabel AddLabel(double left, double top, double width, double height);

        /// <summary>
        /// Adds a ScrollBar form control.
        /// </summary>
        /// <param name="left">The distance, in points, from the left edge of the control to the left edge of cell A1 on the worksheet.</param>
        /// <param name="top">The distance, in points, from the top edge of the control to the top edge of cell A1.</param>
        /// <param name="width">The width, in points, of the scroll bar.</param>
        /// <param name="height">The height, in points, of the scroll bar.</param>
        /// <returns>a ScrollBar form control.</returns>
        IScrollBar AddScrollBar(double left, double top, double width, double height);

        /// <summary>
        /// Gets the index of a form control.
        /// </summary>
        /// <param name="control">the control to find.</param>
        /// <returns><paramref name="control"/>'s index, -1 if Not found.</returns>
        int IndexOf(IControl control);

        /// <summary>
        /// Clears all worksheet controls.
        /// </summary>
        void Clear();
    }
}
