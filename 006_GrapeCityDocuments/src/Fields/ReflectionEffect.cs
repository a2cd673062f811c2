/*
 * Snapshot of a Word Reflection: alignment, angle, distance and blur, scale and skew per axis,
 * four opacity values with an opacity angle, and the rotate-with-object flag. The constructor
 * reads all fourteen values once into readonly fields. Unlike the glow and shadow classes, it
 * holds no color.
 */
using GrapeCity.Documents.Word;

namespace GrapeCity.Documents.Fields
{
    internal class ReflectionEffect
    {
        /// <summary>
        /// Stored non-nullable; the source value is unwrapped in the constructor.
        /// </summary>
        private readonly RectangleAlignment alignment;

        /// <summary>
        /// Blur, angle and distance are taken straight from the source in whatever units it uses;
        /// this class does no conversion.
        /// </summary>
        private readonly float blur;

        private readonly float angle;

        private readonly float distance;

        private readonly float scaleX;

        private readonly float scaleY;

        private readonly float skewX;

        private readonly float skewY;

        /// <summary>
        /// Stored unchanged along with endOpacity, the two opacity positions and opacityAngle;
        /// there is no clamping or ordering check, so a start position above the end position is
        /// kept as is.
        /// </summary>
        private readonly float startOpacity;

        private readonly float endOpacity;

        private readonly float startOpacityPosition;

        private readonly float endOpacityPosition;

        private readonly float opacityAngle;

        /// <summary>
        /// Kept as given; this class does not act on it.
        /// </summary>
        private readonly bool rotateWithObject;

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

        internal float StartOpacity
        {
            get
            {
                return this.startOpacity;
            }
        }

        internal float EndOpacity
        {
            get
            {
                return this.endOpacity;
            }
        }

        internal float StartOpacityPosition
        {
            get
            {
                return this.startOpacityPosition;
            }
        }

        internal float EndOpacityPosition
        {
            get
            {
                return this.endOpacityPosition;
            }
        }

        internal float OpacityAngle
        {
            get
            {
                return this.opacityAngle;
            }
        }

        internal bool RotateWithObject
        {
            get
            {
                return this.rotateWithObject;
            }
        }

        internal ReflectionEffect(Reflection reflection)
        {
            // Alignment must have a value or reading Value throws InvalidOperationException;
            // ShapeEffectSet only builds this after reflection.Alignment.HasValue is true.
            this.alignment = reflection.Alignment.Value;
            // Every remaining value is copied without conversion; no color is involved, so
            // ColorConverter is not used here.
            this.blur = reflection.Blur;
            this.angle = reflection.Angle;
            this.distance = reflection.Distance;
            this.scaleX = reflection.ScaleX;
            this.scaleY = reflection.ScaleY;
            this.skewX = reflection.SkewX;
            this.skewY = reflection.SkewY;
            this.startOpacity = reflection.StartOpacity;
            this.endOpacity = reflection.EndOpacity;
            this.startOpacityPosition = reflection.StartOpacityPosition;
            this.endOpacityPosition = reflection.EndOpacityPosition;
            this.opacityAngle = reflection.OpacityAngle;
            this.rotateWithObject = reflection.RotateWithObject;
        }

    }
}
