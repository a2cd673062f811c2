/*
 * Captures a Word PresetShadow's type, angle and distance, with its color passed through
 * ColorConverter.g, into readonly fields that do not change after construction.
 */
using System;
using System.Drawing;
using GrapeCity.Documents.Word;

namespace GrapeCity.Documents.Fields
{
    internal class PresetShadowEffect
    {
        private readonly Color color;

        private readonly PresetShadowType shadowType;

        private readonly float angle;

        private readonly float distance;

        internal Color Color
        {
            get
            {
                return this.color;
            }
        }

        internal PresetShadowType ShadowType
        {
            get
            {
                return this.shadowType;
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

        internal PresetShadowEffect(PresetShadow shadow)
        {
            this.color = ColorConverter.g(shadow.Color);
            // Any PresetShadowType the source has is kept, but ShapeEffectSet never builds this
            // for NoShadow, so instances made there carry some other type.
            this.shadowType = shadow.Type;
            this.angle = shadow.Angle;
            this.distance = shadow.Distance;
        }

    }
}
