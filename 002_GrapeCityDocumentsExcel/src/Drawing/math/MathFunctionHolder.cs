/*
 * Wraps one MathFontStyle as Value; Clone is a plain memberwise copy with no nested Clone.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class MathFunctionHolder
    {
        public MathFontStyle Value { get; set; }

        public MathFunctionHolder Clone()
        {
            var item = (MathFunctionHolder)MemberwiseClone();
            return item;
        }
    }
}
