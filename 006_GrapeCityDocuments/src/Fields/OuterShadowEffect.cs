/*
 * Snapshot of a Word OuterShadow: color, alignment, blur, angle and distance, scale and skew on
 * each axis, and the rotate-with-object flag. All ten values are read once in the constructor into
 * readonly fields and exposed through getters.
 */
using System.Drawing;
using GrapeCity.Documents.Word;

namespace GrapeCity.Documents.Fields
{
    internal class OuterShadowEffect
    {
        private readonly Color color;

        /// <summary>
        /// Non-nullable here even though the source alignment is nullable; the constructor unwraps
        /// it.
        /// </summary>
        private readonly RectangleAlignment alignment;

        private readonly float blur;

        private readonly float angle;

        private readonly float distance;

        private readonly float scaleX;

        private readonly float scaleY;

        private readonly float skewX;

        private readonly float skewY;

        /// <summary>
        /// Kept as given; nothing in this class acts on it.
        /// </summary>
        private readonly bool rotateWithObject;

        internal Color Color
        {
            get
            {
                return this.color;
            }
        }

        internal RectangleAlignment Alignment
        {
            get
            {
                return this.alignment;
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

        internal float ScaleX
        {
            get
            {
                return this.scaleX;
            }
        }

        internal float ScaleY
        {
            get
            {
                return this.scaleY;
            }
        }

        internal float SkewX
        {
            get
            {
                return this.skewX;
            }
        }

        internal float SkewY
        {
            get
            {
                return this.skewY;
            }
        }

        internal bool RotateWithObject
        {
            get
            {
                return this.rotateWithObject;
            }
        }

        internal OuterShadowEffect(OuterShadow shadow)
        {
            // The color goes through ColorConverter.g once here, not on each read.
            this.color = ColorConverter.g(shadow.Color);
            // Reading Value on a null alignment throws InvalidOperationException, so
            // shadow.Alignment must have a value; ShapeEffectSet checks HasValue before creating
            // this.
            this.alignment = shadow.Alignment.Value;
            this.blur = shadow.Blur;
            this.angle = shadow.Angle;
            this.distance = shadow.Distance;
            this.scaleX = shadow.ScaleX;
            this.scaleY = shadow.ScaleY;
            this.skewX = shadow.SkewX;
            this.skewY = shadow.SkewY;
            this.rotateWithObject = shadow.RotateWithObject;
        }

    }
}
