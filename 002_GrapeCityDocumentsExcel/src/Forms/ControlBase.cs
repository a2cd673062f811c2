/*
 * Holds the state shared by every form control: the control collection it belongs to (Sheet), its
 * placed drawing shape and its form-model binding. Position, size, lock, placement and z-order are
 * forwarded to the drawing shape, while enabled and visible live in the binding. A control counts
 * as attached while Sheet is set; Delete detaches it, after which members that reach through
 * Sheet, such as Locale or the cell properties, fail. Subclasses supply the control type, the
 * renderer and the instance and copy factories.
 */
using System;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Forms;

namespace GrapeCity.Documents.Excel.Forms
{
    internal abstract partial class ControlBase : IControl
    {
        /// <summary>
        /// Becomes null once Delete has run; Parent and Name use null-conditional access so they
        /// still work on a detached control.
        /// </summary>
        private ControlCollection sheet;

        private FormControlShape drawingShape;

        private FormContextBinding controlModel;

        public abstract ControlPeer CreateRenderer();

        public abstract FormControlType FormControlType
        {
            get;
        }

        public abstract ControlBase CreateInstance(ControlCollection controls, double left, double top, int row, int column, ShapeGroup group = null);

        public abstract ControlBase CreateCopy();

        public ControlCollection Sheet
        {
            get
            {
                return sheet;
            }

            set
            {
                sheet = value;
            }
        }

        public LocaleSettings Locale
        {
            get
            {
                // Dereferences Sheet, so this throws when the control is detached.
                return ((SpreadsheetDocument)((Workbook)Sheet.Worksheet.Workbook).Model).Culture;
            }
        }

        public FormControlShape DrawingShape
        {
            get
            {
                return drawingShape;
            }

            set
            {
                drawingShape = value;
            }
        }

        public FormContextBinding ControlModel
        {
            get
            {
                return controlModel;
            }

            set
            {
                controlModel = value;
            }
        }

        public object Parent
        {
            get
            {
                return Sheet?.Worksheet;
            }
        }

        public bool Enabled
        {
            get
            {
                // A missing or zero length means enabled; any other length means disabled.
                return ControlModel.ShapeSettings.i.Length.GetValueOrDefault() == 0;
            }

            set
            {
                var withBlock = ControlModel.ShapeSettings.i;
                // Enabling clears the length to null rather than 0, and the drawing record keeps
                // the inverse flag in at.cf.
                withBlock.Length = value ? (int?)default : 1;

                ControlModel.Drawing.at.cf = !value;
            }
        }

        public double Height
        {
            get
            {
                return DrawingShape.Height;
            }

            set
            {
                // Width, Height, Left and Top all reject NaN, infinity and negative values before
                // touching the shape; zero is allowed.
                ValidateDimension(value);
                DrawingShape.Height = value;
            }
        }

        public double Left
        {
            get
            {
                return DrawingShape.Left;
            }

            set
            {
                ValidateDimension(value);
                DrawingShape.Left = value;
            }
        }

        public bool Locked
        {
            get
            {
                return DrawingShape.Locked;
            }

            set
            {
                DrawingShape.Locked = value;
            }
        }

        public GrapeCity.Documents.Excel.Drawing.Placement Placement
        {
            get
            {
                return DrawingShape.PlacementOption;
            }

            set
            {
                DrawingShape.PlacementOption = value;
            }
        }

        public bool PrintObject
        {
            get
            {
                return DrawingShape.IsTextLocked;
            }

            set
            {
                DrawingShape.IsTextLocked = value;
            }
        }

        public double Top
        {
            get
            {
                return DrawingShape.Top;
            }

            set
            {
                ValidateDimension(value);
                DrawingShape.Top = value;
            }
        }

        public bool Visible
        {
            get
            {
                return ControlModel.Drawing.ao.l;
            }

            set
            {
                ControlModel.Drawing.ao.l = value;
            }
        }

        public double Width
        {
            get
            {
                return DrawingShape.Width;
            }

            set
            {
                ValidateDimension(value);
                DrawingShape.Width = value;
            }
        }

        public int ZOrder
        {
            get
            {
                return DrawingShape.ZOrder;
            }
        }

        public IShapeRange ShapeRange
        {
            get
            {
                // Builds a new range over a new shape wrapper on each call, or null when there is
                // no drawing shape.
                var s = Shape;
                if (s != null)
                {
                    return new ShapeRangeOfShapes(s);
                }

                return null;
            }
        }

        public IShape Shape
        {
            get
            {
                // A new ShapeFormat wrapper is created on each call, so callers should not rely on
                // getting the same object back.
                var shape = DrawingShape;
                if (shape == null)
                {
                    return null;
                }

                IShape s = new ShapeFormat(shape);
                if (s != null)
                {
                    return s;
                }

                var worksheet = Sheet.Worksheet;
                return worksheet.Shapes[shape.Name];
            }
        }

        public IRange BottomRightCell
        {
            get
            {
                return RangeFactory.CreateBlock((DrawingSheetHost)Sheet.Worksheet, DrawingShape.HorizontalEnd, DrawingShape.VerticalEnd, 1, 1, false);
            }
        }

        public string Name
        {
            get
            {
                return DrawingShape.Name;
            }

            set
            {
                // Null and whitespace-only names are rejected first; the rename then goes through
                // the collection, and a detached control ignores the new name.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                if (string.IsNullOrWhiteSpace(value))
                {
                    throw new ArgumentException("Value can't be empty.", "value");
                }

                Sheet?.Rename(this, value);
            }
        }

        public IRange TopLeftCell
        {
            get
            {
                return RangeFactory.CreateBlock((DrawingSheetHost)Sheet.Worksheet, DrawingShape.IsTextBoxShape, DrawingShape.IsPictureShape, 1, 1, false);
            }
        }

        public bool BringToFront()
        {
            var shape = Shape;
            // The result reports whether the move changed the position, so a control already at
            // the front gives false.
            var position = shape.ZOrderPosition;
            shape.ZOrder(ZOrderType.BringToFront);
            return position != shape.ZOrderPosition;
        }

        public void Delete()
        {
            // A second Delete throws, because the first call clears Sheet.
            if (Sheet == null)
            {
                throw new System.ObjectDisposedException(Name);
            }

            // The shape's host is found through Sheet.Worksheet, so Sheet is cleared only after
            // both the control and its shape have been removed.
            Sheet.RemoveControl(this);
            var shape = DrawingShape;
            if (shape != null)
            {
                var host = (DrawingSheetHost)Sheet.Worksheet;
                var s = ((GrapeCity.Documents.Excel.Drawing.IDrawingHost)host.SheetDataAccess).Shapes;
                s.RemoveShape(shape);
            }

            Sheet = null;
        }

        public bool SendToBack()
        {
            var shape = Shape;
            // As with BringToFront, a control already at the back gives false.
            var position = shape.ZOrderPosition;
            shape.ZOrder(ZOrderType.SendToBack);
            return position != shape.ZOrderPosition;
        }

        protected static void ValidateDimension(double value)
        {
            // Example: 0 passes, while -1, NaN and positive infinity throw
            // ArgumentOutOfRangeException.
            if (double.IsNaN(value) || double.IsInfinity(value) || value < 0)
            {
                throw new ArgumentOutOfRangeException("value");
            }
        }
    }
}
