/*
 * Holds four MathElementHolder references, a Rotation and a FillFormat, each nullable and stored
 * exactly as assigned.
 */
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class ShapeGeometry
    {
        private MathElementHolder anchor;

        private MathElementHolder position;

        private MathElementHolder size;

        private Rotation rotation;

        private MathElementHolder offset;

        private FillFormat fill;

        public MathElementHolder Anchor { get => anchor; set => anchor = value; }

        public MathElementHolder Position { get => position; set => position = value; }

        public MathElementHolder Size { get => size; set => size = value; }

        public Rotation Rotation { get => rotation; set => rotation = value; }

        public MathElementHolder Offset { get => offset; set => offset = value; }

        public FillFormat Fill { get => fill; set => fill = value; }

        /// <summary>
        /// The clone shares all six objects with the original, including the Rotation, whose own
        /// Clone is not called here.
        /// </summary>
        public ShapeGeometry Clone()
        {
            return (ShapeGeometry)MemberwiseClone();
        }
    }
}
