/*
 * Handles form controls during shape copy and paste. CreateShape checks whether the destination
 * host belongs to the control's own worksheet. If it does, the control is duplicated straight into
 * that sheet's control collection and null is returned. If it doesn't, a DrawingNode is returned
 * that carries the control and the insert row and column. PasteShape later turns such a node into
 * a new control on the target sheet. It shifts the control's position when a reuse group is given,
 * and it keeps the source control's name when that name is free in the destination.
 */
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel.Forms
{
    /// <summary>
    /// An implementation of <see cref="ShapeFactoryBase"/> for form controls.
    /// </summary>
    internal class ControlShapeConverter : ShapeFactoryBase
    {
        /// <inheritdoc/>
        public DrawingShape CreateShape(IControl control, IDrawingHost shapes, FormControlShape newAnchor, int insertRow, int insertColumn)
        {
            ControlBase control2 = (ControlBase)control;

            var sheet = (IWorksheet)shapes.bp;
            // Any destination other than this sheet's own data host counts as cross-worksheet, and
            // so does a host with no sheet. The casts to object make this a reference comparison.
            if (sheet == null || (object)((DrawingSheetHost)sheet).SheetDataAccess != (object)shapes)
            {
                // copy across worksheets
                return new DrawingNode(shapes)
                {
                    DrawingGroup = control2,
                    RowIndex = insertRow,
                    FormulaText = insertColumn
                };
            }

            // deep copy within same worksheet
            control2.CreateInstance((ControlCollection)(object)sheet.Controls, newAnchor.Left, newAnchor.Top, insertRow, insertColumn);

            // the copy is already placed on the worksheet
            return null;
        }

        /// <inheritdoc/>
        public IShape GetShape(IControl control)
        {
            // The shape returned belongs to control itself.
            return ((ControlBase)control).Shape;
        }

        /// <inheritdoc/>
        public override DrawingShape PasteShape(IWorksheet sheet, DrawingNode meta, ShapeGroup reuse)
        {
            ControlBase control = meta.DrawingGroup as ControlBase;
            if (control == null)
            {
                // A node whose payload isn't a ControlBase produces no shape.
                return null;
            }

            ControlCollection dest = (ControlCollection)(object)sheet.Controls;

            double left = control.Left;
            double top = control.Top;

            int insertRow = meta.RowIndex;
            int insertColumn = meta.FormulaText;

            // apply relative position offset
            DrawingShape origin = control.DrawingShape.ParentGroup;
            // Both an original parent group and a reuse group are needed to shift the control. For
            // example, with the origin group at (100, 50), the reuse group at (160, 80) and the
            // control at (110, 60), the new position is (170, 90).
            if (origin != null && reuse != null)
            {
                left += reuse.Left - origin.Left;
                top += reuse.Top - origin.Top;
                // The row and column offsets are zeroed because the group shift is already in left
                // and top.
                insertRow = 0;
                insertColumn = 0;
            }

            ControlBase duplicate = control.CreateInstance(dest, left, top, insertRow, insertColumn, reuse);

            string originalName = control.Name;
            // The source name is given back only if no control in the destination answers to it.
            // Otherwise the duplicate keeps whatever name CreateInstance gave it.
            if (dest[originalName] == null)
            {
                // restore original name on duplicate
                duplicate.Name = originalName;
            }

            return duplicate.DrawingShape;
        }
    }
}
