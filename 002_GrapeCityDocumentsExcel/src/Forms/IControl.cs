using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel.Forms
{
    /// <summary>
    /// Represents a form control.
    /// </summary>
    public interface IControl
    {
        /// <summary>
        /// Gets the parent object of the current form control.
        /// </summary>
        object Parent { get; }

        /// <summary>
        /// Gets the type of the current form control.
        /// </summary>
        FormControlType FormControlType { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the user can interact with the control.
        /// </summary>
        bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the height of the current object, in points.
        /// </summary>
        double Height { get; set; }

        /// <summary>
        /// Gets or sets the distance, in points, from the left edge of the current control to the left edge of cell A1.
        /// </summary>
        double Left { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to allow changes to the control. True to lock the control for editing. False to prevent changes.
        /// </summary>
        bool Locked { get; set; }

        /// <summary>
        /// Gets or sets a value indicating how the current object is attached to the cells below it.
        /// </summary>
        Placement Placement { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the current control is printed.
        /// </summary>
        bool PrintObject { get; set; }

        /// <summary>
        /// Gets or sets the distance, in points, from the top edge of the current control to the top edge of cell A1.
        /// </summary>
        double Top { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether an object is visible.
        /// </summary>
        bool Visible { get; set; }

        /// <summary>
        /// Gets or sets the width, in points, of the current object.
        /// </summary>
        double Width { get; set; }

        /// <summary>
        /// Gets current control's z-order.
        /// </summary>
        int ZOrder { get; }

        /// <summary>
        /// True to move a form control to the end of a CommentControlCollection or DrawingObjectCollection.
        /// <para>
        /// NOTE: The ZOrder property of the current control instance won't change after calling this method, you need to query a new instance in the DrawingObjectCollection to get the updated value.
        /// </para>
        /// </summary>
        /// <returns>True if the operation succeeded, otherwise False.</returns>
        bool BringToFront();

        /// <summary>
        /// Deletes the control.
        /// </summary>
        void Delete();

        /// <summary>
        /// True to move a shape to the start of a DrawingObjectCollection.
        /// </summary>
        /// <returns>True if the operation succeeded, otherwise False.</returns>
        bool SendToBack();

        # region Properties from IDrawingObject

        /// <summary>
        /// Gets A range that covers a picture, shape, comment, or form control.
        /// </summary>
        IRange BottomRightCell { get; }

        /// <summary>
        /// Gets or sets the name of the object.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets A range that covers a picture, shape, comment, or form control.
        /// </summary>
        IRange TopLeftCell { get; }

        /// <summary>
        /// Provides access to an IShapeRange object that represents the form control.
        /// </summary>
        #region Properties from IShapeRange

        IShapeRange ShapeRange { get; }

        #endregion Properties from IShapeRange

        # endregion Properties from IDrawingObject
    }
}
