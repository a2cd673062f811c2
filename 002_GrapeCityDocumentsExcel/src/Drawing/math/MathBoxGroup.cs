/*
 * Wraps one MathTextStyle as Group; Clone is a plain memberwise copy with no nested Clone call.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class MathBoxGroup
    {
        public MathTextStyle Group { get; set; }

        public MathBoxGroup Clone()
        {
            var item = (MathBoxGroup)MemberwiseClone();
            return item;
        }
    }
}
