/*
 * Wraps a Text string; strings are immutable, so the memberwise Clone is independent of the
 * source.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class MathTextHolder
    {
        public string Text { get; set; }

        public MathTextHolder Clone()
        {
            var item = (MathTextHolder)MemberwiseClone();
            return item;
        }
    }
}
