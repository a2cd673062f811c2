/*
 * Holds one MathJustification, and StartAlias reads and writes through Start, so both names always
 * see the same value.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class Gradient2
    {
        private MathJustification start;

        public MathJustification Start { get => start; set => start = value; }

        public MathJustification StartAlias { get => Start; set => Start = value; }

        public Gradient2 Clone()
        {
            return (Gradient2)MemberwiseClone();
        }
    }
}
