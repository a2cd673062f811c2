/*
 * Holds the radius and grow-bounds flag read from a Word Blur when the object is built; both
 * fields are readonly, so the values stay fixed afterwards.
 */
using GrapeCity.Documents.Word;

namespace GrapeCity.Documents.Fields
{
    internal class BlurEffect
    {
        private readonly float radius;

        private readonly bool growBounds;

        internal float Radius
        {
            get
            {
                return this.radius;
            }
        }

        internal bool GrowBounds
        {
            get
            {
                return this.growBounds;
            }
        }

        internal BlurEffect(Blur blur)
        {
            this.radius = blur.Radius;
            this.growBounds = blur.GrowBounds;
        }
    }
}
