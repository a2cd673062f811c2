/*
 * Groups an Outline2 with two Shape2 references, all nullable and stored exactly as assigned.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class Border
    {
        private Outline2 outline;

        private Shape2 top;

        private Shape2 bottom;

        public Outline2 Outline { get => outline; set => outline = value; }

        public Shape2 Top { get => top; set => top = value; }

        public Shape2 Bottom { get => bottom; set => bottom = value; }

        /// <summary>
        /// The clone points at the same Outline2 and Shape2 objects as the original.
        /// </summary>
        public Border Clone()
        {
            return (Border)MemberwiseClone();
        }
    }
}
