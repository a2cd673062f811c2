/*
 * Wraps a FontName string; strings are immutable, so the memberwise Clone stands apart from the
 * source.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class MathFontNameHolder
    {
        public string FontName { get; set; }

        public MathFontNameHolder Clone()
        {
            var item = (MathFontNameHolder)MemberwiseClone();
            return item;
        }
    }
}
