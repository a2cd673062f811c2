/*
 * Groups a MathSeparatorHolder under Delimiter with Open and Close Shape2 values. Clone makes a
 * memberwise copy, then swaps in the Clone() result for each member that is non-null.
 * MathSeparatorHolder.Clone in turn clones its own Separator fill, so the copy's delimiter fill is
 * a separate object too.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class MathDelimiterGroup
    {
        public MathSeparatorHolder Delimiter { get; set; }

        public Shape2 Open { get; set; }

        public Shape2 Close { get; set; }

        public MathDelimiterGroup Clone()
        {
            var item = (MathDelimiterGroup)MemberwiseClone();
            if (Delimiter != null)
            {
                item.Delimiter = Delimiter.Clone();
            }
            if (Open != null)
            {
                item.Open = Open.Clone();
            }
            if (Close != null)
            {
                item.Close = Close.Clone();
            }
            return item;
        }
    }
}
