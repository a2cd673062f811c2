/*
 * Wraps an int Weight; Clone returns a memberwise copy with the same number.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class MathWeightValue
    {
        public int Weight { get; set; }

        public MathWeightValue Clone()
        {
            var item = (MathWeightValue)MemberwiseClone();
            return item;
        }
    }
}
