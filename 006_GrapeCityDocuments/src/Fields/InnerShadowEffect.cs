/*
 * Snapshot of a Word InnerShadow: the color, passed through ColorConverter.g, plus blur, angle and
 * distance, held in readonly fields set once by the constructor.
 */
using System.Drawing;
using GrapeCity.Documents.Word;

namespace GrapeCity.Documents.Fields
{
    internal class InnerShadowEffect
    {
        private readonly Color color;
        private readonly float blur;
        private readonly float angle;
        private readonly float distance;

        internal Color Color
        {
            get
            {
                return this.color;
            }
        }

        internal float Blur
        {
            get
            {
                return this.blur;
            }
        }

        internal float Angle
        {
            get
            {
                return this.angle;
            }
        }

        internal float Distance
        {
            get
            {
                return this.distance;
            }
        }

        internal InnerShadowEffect(InnerShadow shadow)
        {
            // ShapeEffectSet creates this only when shadow.Color.e is true, so the conversion here
            // sees only such colors.
            this.color = ColorConverter.g(shadow.Color);
            this.blur = shadow.Blur;
            this.angle = shadow.Angle;
            this.distance = shadow.Distance;
        }
    }
}
