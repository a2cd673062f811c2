/*
 * Holds a Glow and two Shape2 references, and Clone replaces each non-null one with its own Clone.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class Shadow
    {
        private Glow glow;

        private Shape2 offset;

        private Shape2 blur;

        public Glow Glow { get => glow; set => glow = value; }

        public Shape2 Offset { get => offset; set => offset = value; }

        public Shape2 Blur { get => blur; set => blur = value; }

        public Shadow Clone()
        {
            // Null fields stay null. The copied Glow still holds the original's FillFormat, since
            // Glow.Clone is a MemberwiseClone.
            Shadow clone = (Shadow)MemberwiseClone();
            if (glow != null)
            {
                clone.glow = glow.Clone();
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
