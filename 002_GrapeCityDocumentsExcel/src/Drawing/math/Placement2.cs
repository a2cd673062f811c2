/*
 * Wraps a Rank, which Shape2 holds as its Primary. Clone gives the copy its own Rank through
 * Rank.Clone.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class Placement2
    {
        private Rank rank;

        public Rank Rank { get => rank; set => rank = value; }

        public Placement2 Clone()
        {
            Placement2 clone = (Placement2)MemberwiseClone();
            if (rank != null)
            {
                clone.rank = rank.Clone();
            }
            return clone;
        }
    }
}
