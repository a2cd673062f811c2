/*
 * Wraps an int FontSize; Clone is a memberwise copy, so the number is copied outright.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class MathFontSizeValue
    {
        public int FontSize { get; set; }

        public MathFontSizeValue Clone()
        {
            var item = (MathFontSizeValue)MemberwiseClone();
            return item;
        }
    }
}
