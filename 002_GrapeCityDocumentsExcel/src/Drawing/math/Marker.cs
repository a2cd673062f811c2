/*
 * Pairs a Highlight symbol with a FillFormat, and DataLabel holds one of these as its Layout.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class Marker
    {
        private Highlight symbol;

        private FillFormat fill;

        public Highlight Symbol { get => symbol; set => symbol = value; }

        public FillFormat Fill { get => fill; set => fill = value; }

        /// <summary>
        /// The clone shares both the Highlight and the FillFormat with the original.
        /// </summary>
        public Marker Clone()
        {
            return (Marker)MemberwiseClone();
        }
    }
}
