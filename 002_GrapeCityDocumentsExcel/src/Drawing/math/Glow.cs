/*
 * Wraps one FillFormat, and Clone keeps that same FillFormat in the copy, so Shadow.Clone inherits
 * the shared fill.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class Glow
    {
        private FillFormat fill;

        public FillFormat Fill { get => fill; set => fill = value; }

        public Glow Clone()
        {
            return (Glow)MemberwiseClone();
        }
    }
}
