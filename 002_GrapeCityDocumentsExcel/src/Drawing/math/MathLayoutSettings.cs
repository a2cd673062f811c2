/*
 * Holds five MathElementHolder slots and one FillFormat, each reachable under two names. Start,
 * Origin, UpperLimit, LowerLimit, Base and GridLines have no storage of their own and only forward
 * to Head, Left, Upper, Lower, Bottom and Grid. Clone copies memberwise and then replaces each
 * non-null backing member with its Clone() result.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class MathLayoutSettings
    {
        public MathElementHolder Head { get; set; }

        /// <summary>
        /// Setting Start replaces Head, and reading Head afterwards returns that same object, so
        /// the two names can never disagree.
        /// </summary>
        public MathElementHolder Start
        {
            get { return Head; }
            set { Head = value; }
        }

        public MathElementHolder Left { get; set; }

        public MathElementHolder Origin
        {
            get { return Left; }
            set { Left = value; }
        }

        public MathElementHolder Upper { get; set; }

        public MathElementHolder UpperLimit
        {
            get { return Upper; }
            set { Upper = value; }
        }

        public MathElementHolder Lower { get; set; }

        public MathElementHolder LowerLimit
        {
            get { return Lower; }
            set { Lower = value; }
        }

        public MathElementHolder Bottom { get; set; }

        public MathElementHolder Base
        {
            get { return Bottom; }
            set { Bottom = value; }
        }

        public FillFormat Grid { get; set; }

        public FillFormat GridLines
        {
            get { return Grid; }
            set { Grid = value; }
        }

        /// <summary>
        /// Only the backing properties are cloned here. The aliases need no extra step because they
        /// read those same properties, so item.Start returns the cloned Head.
        /// </summary>
        public MathLayoutSettings Clone()
        {
            var item = (MathLayoutSettings)MemberwiseClone();
            if (Head != null)
            {
                item.Head = Head.Clone();
            }
            if (Left != null)
            {
                item.Left = Left.Clone();
            }
            if (Upper != null)
            {
                item.Upper = Upper.Clone();
            }
            if (Lower != null)
            {
                item.Lower = Lower.Clone();
            }
            if (Bottom != null)
            {
                item.Bottom = Bottom.Clone();
            }
            if (Grid != null)
            {
                item.Grid = Grid.Clone();
            }
            return item;
        }
    }
}
