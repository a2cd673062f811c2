/*
 * Captures a Word Glow's radius and its color, the latter passed through ColorConverter.g, into
 * readonly fields that stay fixed after construction.
 */
using System.Drawing;
using GrapeCity.Documents.Word;

namespace GrapeCity.Documents.Fields
{
    internal class GlowEffect
    {
        private readonly Color color;

        private readonly float radius;

        internal Color Color
        {
            get
            {
                return this.color;
            }
        }

        internal float Radius
        {
            get
            {
                return this.radius;
            }
        }

        internal GlowEffect(Glow glow)
        {
            // The conversion runs once here, not on each Color read.
            this.color = ColorConverter.g(glow.Color);
            this.radius = glow.Radius;
        }

    }
}
