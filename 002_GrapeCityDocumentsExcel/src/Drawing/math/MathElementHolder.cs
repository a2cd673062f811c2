/*
 * Wraps one OnOffState value as Element; Clone returns a memberwise copy of it.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class MathElementHolder
    {
        public OnOffState Element { get; set; }

        public MathElementHolder Clone()
        {
            var item = (MathElementHolder)MemberwiseClone();
            return item;
        }
    }
}
