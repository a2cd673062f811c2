/*
 * Wraps a single Bounds, and Clone copies it through Bounds.Clone so the new Connector does not
 * hold the same Bounds object.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class Connector
    {
        private Bounds bounds;

        public Bounds Bounds { get => bounds; set => bounds = value; }

        public Connector Clone()
        {
            Connector clone = (Connector)MemberwiseClone();
            // A null bounds is left null, since calling Clone on it would throw.
            if (bounds != null)
            {
                clone.bounds = bounds.Clone();
            }
            return clone;
        }
    }
}
