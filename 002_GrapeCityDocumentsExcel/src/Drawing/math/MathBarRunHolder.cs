/*
 * Holds one FillFormat under BarRun; Clone copies memberwise and gives the copy the result of
 * BarRun.Clone() whenever BarRun is set.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class MathBarRunHolder
    {
        public FillFormat BarRun { get; set; }

        public MathBarRunHolder Clone()
        {
            var item = (MathBarRunHolder)MemberwiseClone();
            if (BarRun != null)
            {
                item.BarRun = BarRun.Clone();
            }
            return item;
        }
    }
}
