/*
 * Holds an ErrorBar and a Shape2, both nullable.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class Trendline
    {
        private ErrorBar pattern;

        private Shape2 extent;

        public ErrorBar Pattern { get => pattern; set => pattern = value; }

        public Shape2 Extent { get => extent; set => extent = value; }

        /// <summary>
        /// The clone shares both the ErrorBar and the Shape2 with the original.
        /// </summary>
        public Trendline Clone()
        {
            return (Trendline)MemberwiseClone();
        }
    }
}
