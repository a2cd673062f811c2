/*
 * Pairs a Sequence with a MathLineBreakHolder, and Clone gives the copy the results of cloning
 * both instead of the same references.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class Bounds
    {
        private Sequence scale;

        private MathLineBreakHolder transform;

        public Sequence Scale { get => scale; set => scale = value; }

        public MathLineBreakHolder Transform { get => transform; set => transform = value; }

        public Bounds Clone()
        {
            // MemberwiseClone first copies both references. The null checks then replace only the
            // non-null ones, so a missing scale or transform stays null in the clone.
            Bounds clone = (Bounds)MemberwiseClone();
            if (scale != null)
            {
                // Sequence.Clone is itself a MemberwiseClone, so the copy's Value starts equal to
                // the original's but can change independently.
                clone.scale = scale.Clone();
            }
            if (transform != null)
            {
                clone.transform = transform.Clone();
            }
            return clone;
        }
    }
}
