/*
 * Holds a SoftEdge and two Shape2 references, and Clone replaces each non-null one with its own
 * Clone.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class Reflection
    {
        private SoftEdge softEdge;

        private Shape2 offset;

        private Shape2 blur;

        public SoftEdge SoftEdge { get => softEdge; set => softEdge = value; }

        public Shape2 Offset { get => offset; set => offset = value; }

        public Shape2 Blur { get => blur; set => blur = value; }

        public Reflection Clone()
        {
            // Each of these Clones is one level deep. SoftEdge.Clone keeps the same FillFormat,
            // and Shape2.Clone copies only its object list, so objects below those stay shared.
            // Null fields stay null.
            Reflection clone = (Reflection)MemberwiseClone();
            if (softEdge != null)
            {
                clone.softEdge = softEdge.Clone();
            }
            if (offset != null)
            {
                clone.offset = offset.Clone();
            }
            if (blur != null)
            {
                clone.blur = blur.Clone();
            }
            return clone;
        }
    }
}
