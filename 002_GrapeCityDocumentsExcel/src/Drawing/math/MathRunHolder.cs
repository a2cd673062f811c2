/*
 * Holds a FillFormat under Run; Clone copies memberwise and gives the copy Run.Clone() when Run is
 * set.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class MathRunHolder
    {
        public FillFormat Run { get; set; }

        public MathRunHolder Clone()
        {
            var item = (MathRunHolder)MemberwiseClone();
            if (Run != null)
            {
                item.Run = Run.Clone();
            }
            return item;
        }
    }
}
