/*
 * Wraps one FillFormat and is held by Border. Clone keeps the same FillFormat in the copy.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class Outline2
    {
        private FillFormat fill;

        public FillFormat Fill { get => fill; set => fill = value; }

        public Outline2 Clone()
        {
            return (Outline2)MemberwiseClone();
        }
    }
}
