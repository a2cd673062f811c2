/*
 * Holds a Word SoftEdge's radius in a readonly field, read once by the constructor and fixed
 * afterwards.
 */
using GrapeCity.Documents.Word;

namespace GrapeCity.Documents.Fields
{
    internal class SoftEdgeEffect
    {
        private readonly float radius;

        internal float Radius
        {
            get
            {
                return this.radius;
            }
        }

        internal SoftEdgeEffect(SoftEdge softEdge)
        {
            this.radius = softEdge.Radius;
        }
    }
}
