/*
 * Holds a FillFormat under Separator. Clone copies memberwise and, when Separator is non-null,
 * gives the copy the result of Separator.Clone().
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class MathSeparatorHolder
    {
        public FillFormat Separator { get; set; }

        public MathSeparatorHolder Clone()
        {
            var item = (MathSeparatorHolder)MemberwiseClone();
            if (Separator != null)
            {
                item.Separator = Separator.Clone();
            }
            return item;
        }
    }
}
