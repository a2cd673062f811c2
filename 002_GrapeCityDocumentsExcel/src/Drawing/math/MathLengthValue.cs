/*
 * Wraps an int Length; Clone returns a memberwise copy carrying the same number.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class MathLengthValue
    {
        public int Length { get; set; }

        public MathLengthValue Clone()
        {
            var item = (MathLengthValue)MemberwiseClone();
            return item;
        }
    }
}
