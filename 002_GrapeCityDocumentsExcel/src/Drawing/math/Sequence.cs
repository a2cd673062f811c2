/*
 * Holds a single int. Bounds uses it as Scale and clones it, so each Bounds copy gets its own
 * Value.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class Sequence
    {
        private int value;

        public int Value { get => this.value; set => this.value = value; }

        public Sequence Clone()
        {
            return (Sequence)MemberwiseClone();
        }
    }
}
