/*
 * Groups a MathNaryOperator, a RunPropertiesModel and a MathTextHolder. Clone copies memberwise
 * and replaces each non-null member with its Clone() result. MathNaryOperator.Clone is itself
 * memberwise, so the holders inside Shape stay shared between source and copy.
 */
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class MathShapeInfo
    {
        public MathNaryOperator Shape { get; set; }

        public RunPropertiesModel Fill { get; set; }

        public MathTextHolder Outline { get; set; }

        public MathShapeInfo Clone()
        {
            var item = (MathShapeInfo)MemberwiseClone();
            if (Shape != null)
            {
                item.Shape = Shape.Clone();
            }
            if (Fill != null)
            {
                item.Fill = Fill.Clone();
            }
            if (Outline != null)
            {
                item.Outline = Outline.Clone();
            }
            return item;
        }
    }
}
