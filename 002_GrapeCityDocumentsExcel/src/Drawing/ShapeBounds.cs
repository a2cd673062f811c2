/*
 * Mutable record of a named shape's position and size as doubles plus an integer stacking order;
 * each property reads or writes its field directly without validation.
 */
namespace GrapeCity.Documents.Excel.Drawing
{
    internal class ShapeBounds
    {
        private string name;

        private double left;

        private double top;

        private double width;

        private double height;

        /// <summary>
        /// Stays 0 until assigned.
        /// </summary>
        private int zOrder;

        public string Name { get => name; set => name = value; }

        public double Left { get => left; set => left = value; }

        public double Top { get => top; set => top = value; }

        public double Width { get => width; set => width = value; }

        public double Height { get => height; set => height = value; }

        public int ZOrder { get => zOrder; set => zOrder = value; }
    }
}
