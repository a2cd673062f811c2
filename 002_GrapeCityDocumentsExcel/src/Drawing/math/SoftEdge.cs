/*
 * Wraps one FillFormat. Reflection clones this type, but this Clone keeps the same FillFormat in
 * the copy.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class SoftEdge
    {
        private FillFormat fill;

        public FillFormat Fill { get => fill; set => fill = value; }

        public SoftEdge Clone()
        {
            return (SoftEdge)MemberwiseClone();
        }
    }
}
