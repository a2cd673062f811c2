using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The shape range a form control answers with (IControl.ShapeRange): the shapes it is drawn
    /// by, in the order given (ControlBase gives its one shape).
    /// </summary>
    internal sealed class ShapeRangeOfShapes : IShapeRange
    {
        private readonly List<IShape> shapes;

        public ShapeRangeOfShapes(params IShape[] shapes)
        {
            this.shapes = new List<IShape>(shapes);
        }
    }
}
