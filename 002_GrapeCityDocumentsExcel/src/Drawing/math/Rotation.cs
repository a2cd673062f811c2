/*
 * Wraps one MathKerningValue as Angle and is held by ShapeGeometry. Clone copies the field as
 * MemberwiseClone does.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class Rotation
    {
        private MathKerningValue angle;

        public MathKerningValue Angle { get => angle; set => angle = value; }

        public Rotation Clone()
        {
            return (Rotation)MemberwiseClone();
        }
    }
}
