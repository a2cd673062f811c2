/*
 * Wraps one HorizontalPosition as LineBreak; Clone returns a memberwise copy holding that same
 * value.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class MathLineBreakHolder
    {
        public HorizontalPosition LineBreak { get; set; }

        public MathLineBreakHolder Clone()
        {
            var item = (MathLineBreakHolder)MemberwiseClone();
            return item;
        }
    }
}
