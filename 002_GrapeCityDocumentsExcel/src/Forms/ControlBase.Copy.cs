using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel.Forms
{
    /// <summary>
    /// The copy of a control that a sheet copy makes (WorksheetImpl.FixUpCopiedShapeInContainer):
    /// the control made again in the copy's collection and its drawing shape (Core), which takes
    /// the place of the copied shape.
    /// </summary>
    internal abstract partial class ControlBase
    {
        /// <summary>The drawing shape of the control.</summary>
        internal FormControlShape Core => DrawingShape;

        /// <summary>
        /// A copy of this control in the collection, at the position and of the size given (the
        /// copied shape's), registered with the collection's option groups.
        /// </summary>
        internal ControlBase Copy(ControlCollection collection, double left, double top, double width, double height)
        {
            ControlBase copy = CreateInstance(collection, left, top, 0, 0);
            copy.Width = width;
            copy.Height = height;
            return copy;
        }
    }
}
