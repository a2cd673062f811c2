/*
 * Wraps an int Kerning; the memberwise Clone copies the number itself.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class MathKerningValue
    {
        public int Kerning { get; set; }

        public MathKerningValue Clone()
        {
            var item = (MathKerningValue)MemberwiseClone();
            return item;
        }
    }
}
