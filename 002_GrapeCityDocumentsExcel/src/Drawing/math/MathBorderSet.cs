/*
 * Groups a MathScriptSettings under Box with First and Second Shape2 values. Clone starts from a
 * memberwise copy, then replaces each non-null member with that member's own Clone() result,
 * leaving null members null.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class MathBorderSet
    {
        public MathScriptSettings Box { get; set; }

        public Shape2 First { get; set; }

        public Shape2 Second { get; set; }

        public MathBorderSet Clone()
        {
            var item = (MathBorderSet)MemberwiseClone();
            if (Box != null)
            {
                item.Box = Box.Clone();
            }
            if (First != null)
            {
                item.First = First.Clone();
            }
            if (Second != null)
            {
                item.Second = Second.Clone();
            }
            return item;
        }
    }
}
