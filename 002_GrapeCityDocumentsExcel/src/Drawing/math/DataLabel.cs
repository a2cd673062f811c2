/*
 * Holds a Marker and two Shape2 references, each nullable and stored as given.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class DataLabel
    {
        private Marker layout;

        private Shape2 leader;

        private Shape2 trail;

        public Marker Layout { get => layout; set => layout = value; }

        public Shape2 Leader { get => leader; set => leader = value; }

        public Shape2 Trail { get => trail; set => trail = value; }

        /// <summary>
        /// The clone shares the Marker and both Shape2 objects with the original, and nothing below
        /// this level is copied.
        /// </summary>
        public DataLabel Clone()
        {
            return (DataLabel)MemberwiseClone();
        }
    }
}
