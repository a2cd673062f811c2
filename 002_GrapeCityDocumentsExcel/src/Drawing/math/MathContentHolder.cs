/*
 * Wraps one EquationAlignment value as Content; Clone returns a memberwise copy with that same
 * value.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class MathContentHolder
    {
        public EquationAlignment Content { get; set; }

        public MathContentHolder Clone()
        {
            var item = (MathContentHolder)MemberwiseClone();
            return item;
        }
    }
}
